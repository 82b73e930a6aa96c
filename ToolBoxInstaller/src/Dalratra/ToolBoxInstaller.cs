/*
 * Adds or removes controls in the Visual Studio toolbox through the DTE automation model, once for
 * each of two environment versions. Main checks the arguments, loads the ProductConfiguration and
 * runs Execute per version; Execute registers a COM message filter, starts a DTE instance through
 * Init, then dispatches to Install or Uninstall. Those wait until no other instance of that
 * version is running, then walk the products, grouping them by tab with one ToolBoxVS2005 per tab
 * name. Errors are appended to a log file in the target directory rather than shown.
 */
using System;
using EnvDTE;
using EnvDTE80;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Dalratra
{
	/// <summary>
	/// Chooses the automation ProgID and the label used in status messages.
	/// </summary>
	enum EnvVersion
	{
		VS2005,
		VS2008
	}

	/// <summary>
	/// COM message filter interface, registered through CoRegisterMessageFilter so COM consults
	/// this class when a call to the automation server is rejected or pending.
	/// </summary>
	[ComImport, Guid("00000016-0000-0000-C000-000000000046"),
	InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface IMessageFilter
	{
		/// <summary>
		/// PreserveSig passes the int result straight to COM instead of mapping it to an exception.
		/// </summary>
		[PreserveSig]
		int HandleInComingCall(
			int dwCallType, 
			IntPtr hTaskCaller, 
			int dwTickCount, 
			IntPtr lpInterfaceInfo);

		[PreserveSig]
		int RetryRejectedCall(
			IntPtr hTaskCallee, 
			int dwTickCount, 
			int dwRejectType);

		[PreserveSig]
		int MessagePending(
			IntPtr hTaskCallee, 
			int dwTickCount, 
			int dwPendingType);
	}

	internal class ToolBoxInstaller: IMessageFilter
	{
		ProductConfiguration config;
		public DTE Dte;

		private string progId;
		Progress _frm;
		string _versionName;

		[DllImport("ole32.dll")]
		private static extern int CoRegisterMessageFilter(
			IMessageFilter newFilter,
            out IMessageFilter oldFilter
		);

		private ToolBoxInstaller(Progress frm, ProductConfiguration config, EnvVersion version)
		{
			_frm = frm;
			this.config = config;
			switch(version)
			{
				case EnvVersion.VS2005:
					progId = "VisualStudio.DTE.8.0";
					_versionName = "VS 2005";
					break;
				case EnvVersion.VS2008:
					progId = "VisualStudio.DTE.9.0";
					_versionName = "VS Orcas";
                    break;
			}
		}

		private void AddToToolBox()
		{
			ToolBoxVS2005 toolBox = null;
			// One ToolBoxVS2005 per tab name, so products sharing a tab reuse one wrapper and each
			// wrapper is cleaned up once in finally.
			Dictionary<string, ToolBoxVS2005> toolBoxes = new Dictionary<string, ToolBoxVS2005>();
			try
			{
				for (int i = 0; i < config.Products.Count; ++i)
				{
					ProductInfo info = (ProductInfo)config.Products[i];

					if (toolBoxes.ContainsKey(info.TabName))
					{
						toolBox = toolBoxes[info.TabName];
					}
					else
					{
						toolBox = new ToolBoxVS2005(this.Dte, info.TabName);
						toolBoxes.Add(info.TabName, toolBox);
					}

					_frm.SetStatus("Removing " + info.Assembly + " from the " + _versionName + " toolbox...");
					Application.DoEvents();

					// Items with the configured names are deleted from the tab before the assembly
					// is added again.
					toolBox.purgeControls(info.Controls);


					// Joins the install directory and the relative path, e.g. C:\App and
					// bin\Grid.dll give C:\App\bin\Grid.dll; a rooted AssemblyPath is used as
					// given.
					string path = System.IO.Path.Combine(config.TargetDir, info.AssemblyPath);

					_frm.SetStatus("Installing " + info.Assembly + " to the " + _versionName + " toolbox...");
					Application.DoEvents();

					toolBox.addControl(info.Assembly, path);
				}
			}
			catch (Exception ex)
			{
				// An exception stops the remaining products; those already processed stay as they
				// are.
				Log("AddToToolBox(" + _versionName + ")", ex);
			}
			finally
			{
				foreach (ToolBoxVS2005 t in toolBoxes.Values)
				{
					CleanUp(t);
				}
			}

		}


		private void RemoveFromToolBox()
		{
			ToolBoxVS2005 toolBox = null;
			Dictionary<string, ToolBoxVS2005> toolBoxes = new Dictionary<string, ToolBoxVS2005>();
			try
			{
				for (int i = 0; i < config.Products.Count; ++i)
				{
					ProductInfo info = (ProductInfo)config.Products[i];

					if (toolBoxes.ContainsKey(info.TabName))
					{
						toolBox = toolBoxes[info.TabName];
					}
					else
					{
						toolBox = new ToolBoxVS2005(this.Dte, info.TabName);
						toolBoxes.Add(info.TabName, toolBox);
					}

					_frm.SetStatus("Removing " + info.Assembly + " from the " + _versionName + " toolbox...");
					Application.DoEvents();
					toolBox.purgeControls(info.Controls);
				}

				// Tabs are checked only after all products are purged; clearTab then deletes a tab
				// left with exactly one item.
				foreach (ToolBoxVS2005 t2 in toolBoxes.Values)
				{
					t2.clearTab();
				}
			}
			catch (Exception ex)
			{
				Log("RemoveFromToolBox(" + _versionName + ")", ex);
			}
			finally
			{
				foreach (ToolBoxVS2005 t in toolBoxes.Values)
				{
					CleanUp(t);
				}
			}

		}


		private static void CleanUp(ToolBoxVS2005 toolBox)
		{
			if (toolBox != null)
			{
				toolBox.cleanUp();	
			}
		}

		

		/// <summary>
		/// The filter is registered before any DTE call and revoked in finally, so it covers Init
		/// and the whole install or uninstall. If Init finds no registered ProgID nothing happens
		/// for this version; any command other than /install or /uninstall, compared
		/// case-insensitively, shows the usage box.
		/// </summary>
		public void Execute(string command)
		{
			Application.DoEvents();
			IMessageFilter dummy;
			CoRegisterMessageFilter(this, out dummy);
			try
			{
				if (Init())
				{
					if (string.Compare(command, "/install", true) == 0)
					{
						Install();
					}

					else if (string.Compare(command, "/uninstall", true) == 0)
					{
						Uninstall();
					}

					else
					{
						ShowUsage();
					}
				}
			}
			catch (Exception ex)
			{
				Log("INSTALL(" + _versionName + ")", ex);
			}
			finally
			{
				Revoke();
				// Forcing a collection and waiting for finalizers lets unreferenced COM wrappers
				// from this run be released before Main continues.
				System.GC.Collect();
				System.GC.WaitForPendingFinalizers();
			
			}
		}

		/// <summary>
		/// Returns false when the ProgID is not registered. Otherwise creates a new automation
		/// instance, adds a C# Windows application project from the stock template to its solution
		/// in a fresh temp folder, and stores the instance in Dte for the toolbox work and for
		/// VStudioRunning.
		/// </summary>
		public bool Init()
		{
			System.Type objType = System.Type.GetTypeFromProgID(progId);
			if (objType == null)
			{
				return false;
			}

			System.Object obj = System.Activator.CreateInstance(objType, true);

			EnvDTE.DTE dte = (EnvDTE.DTE) obj;

			string path = System.IO.Path.GetTempFileName();
			string name = System.IO.Path.GetFileNameWithoutExtension(path);
			// Only the name is needed: the empty file itself is removed.
			System.IO.File.Delete(path);
			
			// GetTempPath ends with a separator, so concatenation gives a subfolder of the temp
			// directory named after the temp file.
			string projLocation = System.IO.Path.GetTempPath() + name;
			Solution2 sln = (Solution2)dte.Solution;
			string templatePath = sln.GetProjectTemplate("WindowsApplication.zip", "CSharp");   
            sln.AddFromTemplate(templatePath, projLocation, "dummyproj", false);

            this.Dte = dte;
			return true;
		}

		public void Install()
		{
			try
			{
				// Retry re-checks for another instance; Cancel returns and leaves the toolbox
				// untouched.
				while (VStudioRunning())
				{
					if (MessageBox.Show("Toolbox Installer has detected that the MS Visual Studio .NET is running.  \n\nPlease close all running instances and click Retry.  \nClick Cancel if you do not want the control installed to the toolbox." , "Running Visual Studio.NET detected", MessageBoxButtons.RetryCancel) == DialogResult.Cancel)
					{
						return;
					}

					Application.DoEvents();
				}

				AddToToolBox();
			}
			catch (Exception ex)
			{
				Log("INSTALL(" + _versionName + ")", ex);
			}
		}

		public void Uninstall()
		{
			try
			{
				while (VStudioRunning())
				{
					if (MessageBox.Show("Toolbox Installer has detected that the MS Visual Studio .NET is running.  \n\nPlease close all running instances and click Retry.  \nClick Cancel if you do not want the control uninstalled to the toolbox." , "Running Visual Studio.NET detected", MessageBoxButtons.RetryCancel) == DialogResult.Cancel)
					{
						return;
					}

					Application.DoEvents();
				}

				RemoveFromToolBox();
				

			}
			catch (Exception ex)
			{
				Log("UNINSTALL(" + _versionName + ")", ex);
			}

		}

		/// <summary>
		/// An active object for this ProgID that is not the instance from Init counts as another
		/// running instance; GetActiveObject throws when none is registered, which is read as not
		/// running.
		/// </summary>
		private bool VStudioRunning()
		{
			bool running = false;
			try
			{
				Object obj = System.Runtime.InteropServices.Marshal.GetActiveObject(this.progId);
				if (obj != this.Dte)
				{
					running = true;
				}
			}
			catch (Exception)
			{
				
			}

			return running;
		}

		public static void ShowUsage()
		{
            MessageBox.Show("Syntax invalid!", "Toolbox Installer", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
		}

		private void Log(string sender, Exception error)
		{
			ToolBoxInstaller.Log(sender, error, config.TargetDir);
		}

		/// <summary>
		/// Appends the message and stack trace to ToolboxVS8.log in targetDir, opening and closing
		/// the file on each call.
		/// </summary>
		internal static void Log(string sender, Exception error, string targetDir)
		{
			using (System.IO.StreamWriter sw = new System.IO.StreamWriter(System.IO.Path.Combine(targetDir, "ToolboxVS8.log"), true))
			{
				sw.WriteLine(sender + " - " + error.Message);
				sw.WriteLine(sender + " - " + error.StackTrace);
			}
		}

		internal static void Log(string sender, string error, string targetDir)
		{
			using (System.IO.StreamWriter sw = new System.IO.StreamWriter(System.IO.Path.Combine(targetDir, "ToolboxVS8.log"), true))
			{
				sw.WriteLine(sender + " - " + error);
			}
		}

		[STAThread]
		public static void Main(string[] arguments)
		{
			// Expects the command, the target directory and the configuration file path, in that
			// order.
			if (arguments.Length != 3)
			{
				ShowUsage();
				return;
			}

			Progress frm = new Progress();
			frm.Show();
			

			string targetDir = arguments[1];
			string configFile = arguments[2];
			if (targetDir[targetDir.Length - 1] == '\\') targetDir = targetDir.Substring(0, targetDir.Length - 1);
			ProductConfiguration config = ProductConfiguration.FromFile(targetDir, configFile);
			if (config != null)
			{
				// Both versions run in sequence with the same command, form and configuration.
				new ToolBoxInstaller(frm, config, EnvVersion.VS2005).Execute(arguments[0]);
				new ToolBoxInstaller(frm, config, EnvVersion.VS2008).Execute(arguments[0]);
			}
			else
			{
				MessageBox.Show("ToolBox Configuration error", "Error");
			}

			frm.Close();
	
		}
		public int HandleInComingCall(
			Int32 dwCallType, 
			System.IntPtr hTaskCaller, 
			Int32 dwTickCount, 
			System.IntPtr lpInterfaceInfo)
		{
			return 0;
		}

		public int RetryRejectedCall(
			System.IntPtr hTaskCallee, 
			Int32 dwTickCount, 
			Int32 dwRejectType)
		{
			if (dwRejectType == 2)// SERVERCALL_RETRYLATER
			{
				// Retry the call after 200 milliseconds.
				return 200;
			}
			// Too busy! Cancel call.
			return -1;
		}

		public int MessagePending(
			System.IntPtr hTaskCallee, 
			Int32 dwTickCount, 
			Int32 dwPendingType)
		{
			//Return the PENDINGMSG_WAITDEFPROCESS enumeration value
			//to continue processing.
			return 2;
		}

		/// <summary>
		/// Registering null removes the filter that Execute installed.
		/// </summary>
		public static void Revoke()
		{
			IMessageFilter dummy;
			CoRegisterMessageFilter(null, out dummy);
		}


	} // End class ToolBoxInstaller
} // End of namespace
