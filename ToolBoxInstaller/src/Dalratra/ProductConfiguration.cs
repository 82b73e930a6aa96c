/*
 * Reads an XML file of /components/component elements into a ProductConfiguration holding the
 * install directory and one ProductInfo per element, in document order. Any failure (a missing
 * required attribute, an unreadable file or bad XML) is written to the log in targetDir and makes
 * the whole result null, so callers treat null as a configuration error.
 */
using System;
using System.Xml;
using System.Collections;

namespace Dalratra
{
    class ProductConfiguration
    {
        public string TargetDir;
        public ArrayList Products = new ArrayList();


        /// <summary>
        /// Returns null rather than a partial list as soon as any element is incomplete; a file
        /// with no matching elements yields a configuration with an empty Products list.
        /// </summary>
        public static ProductConfiguration FromFile(string targetDir, string fileName)
        {
            try
            {
                ProductConfiguration productConfiguration = new ProductConfiguration();
                productConfiguration.TargetDir = targetDir;

                XmlDocument doc = new XmlDocument();
                doc.Load(fileName);
                XmlNodeList nodeList = doc.SelectNodes("/components/component");
                for (int i = 0; i < nodeList.Count; i++)
                {
                    XmlNode productNode = nodeList[i];

                    ProductInfo info = new ProductInfo();
                    // A missing controls attribute makes this line throw, which the catch below
                    // logs and turns into null.
                    string controls = productNode.Attributes["controls"].Value;
                    // Repeated separators leave empty entries, e.g. "A, B" splits into "A", "" and
                    // "B".
                    info.Controls = controls.Split(new char[] { ',', ';', ' ' });

                    XmlAttribute attrib;

                    attrib = productNode.Attributes["assembly"];
                    if (attrib != null)
                    {
                        info.Assembly = attrib.Value;
                    }
                    else
                    {
                        ToolBoxInstaller.Log("CONFIGURATION", "'assembly' attribute is not specified in the config file.", targetDir);
                        return null;
                    }

                    attrib = productNode.Attributes["assemblypath"];
                    if (attrib != null)
                    {
                        info.AssemblyPath = attrib.Value;
                    }
                    else
                    {
                        ToolBoxInstaller.Log("CONFIGURATION", "'assemblypath' attribute is not specified in the config file.", targetDir);
                        return null;
                    }

                    attrib = productNode.Attributes["tabname"];
                    if (attrib != null)
                    {
                        info.TabName = attrib.Value;
                    }
                    else
                    {
                        ToolBoxInstaller.Log("CONFIGURATION", "'tabname' attribute is not specified in the config file.", targetDir);
                        return null;
                    }

                    productConfiguration.Products.Add(info);
                }
                return productConfiguration;
            }
            catch (Exception ex)
            {
                ToolBoxInstaller.Log("CONFIGURATION", ex, targetDir);
                return null;
            }

        }
    }

}
