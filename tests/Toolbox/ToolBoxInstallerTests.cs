using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using EnvDTE;
using IdeStandIn;
using Xunit;

namespace Dalratra.Tests.Toolbox
{
	/// <summary>Toolbox components of this assembly, which the install test puts on the stand-in IDE's toolbox.</summary>
	public class SampleGrid : System.ComponentModel.Component { }

	public class SampleChart : Control { }

	/// <summary>
	/// The toolbox installer (003). Windows need a display: run under xvfb-run.
	/// </summary>
	public class ToolBoxInstallerTests
	{
		static string NewDir()
		{
			string dir = Path.Combine(Path.GetTempPath(), "toolbox-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		static string Log(string dir)
		{
			string log = Path.Combine(dir, "ToolboxVS8.log");
			return File.Exists(log) ? File.ReadAllText(log) : "";
		}

		/// <summary>
		/// Runs ToolBoxInstaller.Main on its own thread; the first message box it shows is read
		/// (Mono's MessageBoxForm keeps its text in msgbox_text) and closed. Returns caption and text.
		/// </summary>
		static string[] RunMain(params string[] args)
		{
			string[] box = null;
			Exception error = null;
			System.Threading.Thread thread = new System.Threading.Thread(() =>
			{
				System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
				timer.Tick += (s, e) =>
				{
					Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
					if (form != null && box == null)
					{
						FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
						box = new[] { form.Text, (string)text.GetValue(form) };
						form.Close();
					}
				};
				timer.Start();
				try { ToolBoxInstaller.Main(args); }
				catch (Exception ex) { error = ex; }
				timer.Dispose();
			});
			thread.IsBackground = true;
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			Assert.True(thread.Join(TimeSpan.FromSeconds(60)), "ToolBoxInstaller.Main did not return");
			Assert.Null(error);
			return box;
		}

		[Fact]
		public void WrongArgumentsShowUsage()
		{
			Assert.Equal(new[] { "Toolbox Installer", "Syntax invalid!" }, RunMain("/install", "only-two"));
		}

		[Fact]
		public void ConfigWithoutAttributeIsRefused()
		{
			string dir = NewDir();
			try
			{
				string config = Path.Combine(dir, "toolbox.xml");
				File.WriteAllText(config, "<components><component controls='Grid' assembly='Grid' assemblypath='Grid.dll'/></components>");
				// The target folder's trailing backslash is dropped, so the log lands in dir.
				Assert.Equal(new[] { "Error", "ToolBox Configuration error" }, RunMain("/install", dir + "\\", config));
				Assert.Equal("CONFIGURATION - 'tabname' attribute is not specified in the config file." + Environment.NewLine, Log(dir));
			}
			finally { Directory.Delete(dir, true); }
		}

		[Theory]
		[InlineData("controls='A' assemblypath='A.dll' tabname='T'", "CONFIGURATION - 'assembly' attribute is not specified")]
		[InlineData("controls='A' assembly='A' tabname='T'", "CONFIGURATION - 'assemblypath' attribute is not specified")]
		[InlineData("assembly='A' assemblypath='A.dll' tabname='T'", "CONFIGURATION - Object reference not set")]
		public void MissingAttributeDiscardsTheList(string attributes, string logged)
		{
			string dir = NewDir();
			try
			{
				string config = Path.Combine(dir, "toolbox.xml");
				File.WriteAllText(config, "<components><component controls='B' assembly='B' assemblypath='B.dll' tabname='T'/><component " + attributes + "/></components>");
				Assert.Null(ProductConfiguration.FromFile(dir, config));
				Assert.StartsWith(logged, Log(dir));
			}
			finally { Directory.Delete(dir, true); }
		}

		/// <summary>
		/// The whole start as README gives it: the ole32 stand-in lets Execute run, and Mono's
		/// missing COM activation ends each IDE version in the log.
		/// </summary>
		[Fact]
		public void StartEndsAtComActivationUnderMono()
		{
			string dir = NewDir();
			try
			{
				string config = Path.Combine(dir, "toolbox.xml");
				File.WriteAllText(config, "<components><component controls='Grid' assembly='Grid' assemblypath='Grid.dll' tabname='T'/></components>");
				// CodeBase, not Location: xunit may run a shadow copy, without the files beside the exe.
				string exe = new Uri(typeof(ToolBoxInstaller).Assembly.CodeBase).LocalPath;
				ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + exe + "\" /install \"" + dir + "\" \"" + config + "\"") { UseShellExecute = false, RedirectStandardError = true };
				StringBuilder stderr = new StringBuilder();
				using (System.Diagnostics.Process process = System.Diagnostics.Process.Start(start))
				{
					process.ErrorDataReceived += (s, e) => stderr.AppendLine(e.Data);
					process.BeginErrorReadLine();
					if (!process.WaitForExit(60000)) { process.Kill(); Assert.Fail("ToolBoxInstaller.exe did not end"); }
					process.WaitForExit();
					Assert.True(process.ExitCode == 0, stderr.ToString());
				}
				string log = Log(dir);
				Assert.Contains("INSTALL(VS 2005) - Unmanaged activation is not supported", log);
				Assert.Contains("INSTALL(VS Orcas) - Unmanaged activation is not supported", log);
			}
			finally { Directory.Delete(dir, true); }
		}

		static ToolBoxInstaller NewInstaller(Progress frm, ProductConfiguration config, DTE dte)
		{
			ToolBoxInstaller installer = (ToolBoxInstaller)Activator.CreateInstance(typeof(ToolBoxInstaller),
				BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { frm, config, EnvVersion.VS2005 }, null);
			installer.Dte = dte;
			return installer;
		}

		static string[] TabNames(DTE dte)
		{
			ToolBox toolBox = (ToolBox)dte.Windows.Item(EnvDTE.Constants.vsWindowKindToolbox).Object;
			return toolBox.ToolBoxTabs.Cast<ToolBoxTab>().Select(t => t.Name).ToArray();
		}

		static string[] ItemNames(DTE dte, string tabName)
		{
			ToolBox toolBox = (ToolBox)dte.Windows.Item(EnvDTE.Constants.vsWindowKindToolbox).Object;
			ToolBoxItems items = toolBox.ToolBoxTabs.Cast<ToolBoxTab>().Single(t => t.Name == tabName).ToolBoxItems;
			return Enumerable.Range(1, items.Count).Select(i => items.Item(i).Name).OrderBy(n => n).ToArray();
		}

		[Fact]
		public void InstallAndUninstallOnStandInIde()
		{
			string dir = NewDir();
			try
			{
				string assembly = typeof(SampleGrid).Assembly.Location;
				string config = Path.Combine(dir, "toolbox.xml");
				File.WriteAllText(config, "<components>"
					+ "<component controls='SampleGrid;SampleChart' assembly='Dalratra.Tests' assemblypath='" + assembly + "' tabname='Dalratra Tools'/>"
					+ "<component controls='SampleChart' assembly='Dalratra.Tests' assemblypath='" + assembly + "' tabname=''/>"
					+ "</components>");
				ProductConfiguration configuration = ProductConfiguration.FromFile(dir, config);
				StandInDte dte = new StandInDte();
				// Two earlier installs left their copies in the tab, whose name differs in case only.
				ToolBoxItems earlier = dte.ToolBox.ToolBoxTabs.Add("dalratra tools").ToolBoxItems;
				earlier.Add("Dalratra.Tests", assembly, vsToolBoxItemFormat.vsToolBoxItemFormatDotNETComponent);
				earlier.Add("Dalratra.Tests", assembly, vsToolBoxItemFormat.vsToolBoxItemFormatDotNETComponent);
				string[] installed = { "Pointer", "SampleChart", "SampleGrid" };

				using (Progress frm = new Progress())
				{
					ToolBoxInstaller installer = NewInstaller(frm, configuration, dte);
					installer.Install();
					Assert.Equal(new[] { "General", "dalratra tools", "DalratraComponents" }, TabNames(dte));
					Assert.Equal(installed, ItemNames(dte, "dalratra tools"));
					Assert.Equal(installed, ItemNames(dte, "DalratraComponents"));

					installer.Uninstall();
					// The first tab is left with its Pointer and deleted; the second keeps SampleGrid,
					// which its component does not name.
					Assert.Equal(new[] { "General", "DalratraComponents" }, TabNames(dte));
					Assert.Equal(new[] { "Pointer", "SampleGrid" }, ItemNames(dte, "DalratraComponents"));
				}
				Assert.Equal("", Log(dir));
			}
			finally { Directory.Delete(dir, true); }
		}
	}
}
