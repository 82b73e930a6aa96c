// Stand-in for the Visual Studio IDE (not Microsoft's code): Mono has no COM, so ToolBoxInstaller's
// install and uninstall run on this plain in-memory object handed to its Dte field. Only what the
// installer and ToolBoxVS2005 call works; every other member throws NotImplementedException.
using System;
using EnvDTE;
using EnvDTE80;

namespace IdeStandIn
{
	/// <summary>
	/// The IDE: its windows (only the toolbox) and an empty solution.
	/// </summary>
	public class StandInDte : DTE
	{
		readonly StandInWindows windows;
		readonly StandInSolution solution = new StandInSolution();

		public StandInDte()
		{
			windows = new StandInWindows(new StandInToolBox());
		}

		/// <summary>The toolbox, as the window of kind vsWindowKindToolbox shows it.</summary>
		public StandInToolBox ToolBox => windows.ToolBoxWindow.ToolBox;

		public Windows Windows => windows;
		public Solution Solution => solution;

		void DTE.Quit() => throw new NotImplementedException();
		object DTE.GetObject(string Name) => throw new NotImplementedException();
		Window DTE.OpenFile(string ViewKind, string FileName) => throw new NotImplementedException();
		void DTE.ExecuteCommand(string CommandName, string CommandArgs) => throw new NotImplementedException();
		wizardResult DTE.LaunchWizard(string VSZFile, ref object[] ContextParams) => throw new NotImplementedException();
		string DTE.SatelliteDllPath(string Path, string Name) => throw new NotImplementedException();
		string DTE.Name { get => throw new NotImplementedException(); }
		string DTE.FileName { get => throw new NotImplementedException(); }
		string DTE.Version { get => throw new NotImplementedException(); }
		object DTE.CommandBars { get => throw new NotImplementedException(); }
		Events DTE.Events { get => throw new NotImplementedException(); }
		AddIns DTE.AddIns { get => throw new NotImplementedException(); }
		Window DTE.MainWindow { get => throw new NotImplementedException(); }
		Window DTE.ActiveWindow { get => throw new NotImplementedException(); }
		vsDisplay DTE.DisplayMode { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		Commands DTE.Commands { get => throw new NotImplementedException(); }
		Properties DTE.get_Properties(string Category, string Page) => throw new NotImplementedException();
		SelectedItems DTE.SelectedItems { get => throw new NotImplementedException(); }
		string DTE.CommandLineArguments { get => throw new NotImplementedException(); }
		bool DTE.get_IsOpenFile(string ViewKind, string FileName) => throw new NotImplementedException();
		DTE DTE.DTE { get => throw new NotImplementedException(); }
		int DTE.LocaleID { get => throw new NotImplementedException(); }
		WindowConfigurations DTE.WindowConfigurations { get => throw new NotImplementedException(); }
		Documents DTE.Documents { get => throw new NotImplementedException(); }
		Document DTE.ActiveDocument { get => throw new NotImplementedException(); }
		Globals DTE.Globals { get => throw new NotImplementedException(); }
		StatusBar DTE.StatusBar { get => throw new NotImplementedException(); }
		string DTE.FullName { get => throw new NotImplementedException(); }
		bool DTE.UserControl { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		ObjectExtenders DTE.ObjectExtenders { get => throw new NotImplementedException(); }
		Find DTE.Find { get => throw new NotImplementedException(); }
		vsIDEMode DTE.Mode { get => throw new NotImplementedException(); }
		ItemOperations DTE.ItemOperations { get => throw new NotImplementedException(); }
		UndoContext DTE.UndoContext { get => throw new NotImplementedException(); }
		Macros DTE.Macros { get => throw new NotImplementedException(); }
		object DTE.ActiveSolutionProjects { get => throw new NotImplementedException(); }
		DTE DTE.MacrosIDE { get => throw new NotImplementedException(); }
		string DTE.RegistryRoot { get => throw new NotImplementedException(); }
		DTE DTE.Application { get => throw new NotImplementedException(); }
		ContextAttributes DTE.ContextAttributes { get => throw new NotImplementedException(); }
		SourceControl DTE.SourceControl { get => throw new NotImplementedException(); }
		bool DTE.SuppressUI { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		Debugger DTE.Debugger { get => throw new NotImplementedException(); }
		string DTE.Edition { get => throw new NotImplementedException(); }
	}

	/// <summary>
	/// The IDE's windows; only the toolbox window is there.
	/// </summary>
	public class StandInWindows : Windows
	{
		internal readonly StandInWindow ToolBoxWindow;

		internal StandInWindows(StandInToolBox toolBox)
		{
			ToolBoxWindow = new StandInWindow(toolBox);
		}

		/// <summary>
		/// Finds a window by its kind GUID; only the toolbox's is known.
		/// </summary>
		public Window Item(object index)
		{
			if (string.Compare(index as string, Constants.vsWindowKindToolbox, true) == 0)
			{
				return ToolBoxWindow;
			}
			throw new ArgumentException("No window of kind " + index + ".");
		}

		public System.Collections.IEnumerator GetEnumerator() => throw new NotImplementedException();
		Window Windows.CreateToolWindow(AddIn AddInInst, string ProgID, string Caption, string GuidPosition, ref object DocObj) => throw new NotImplementedException();
		Window Windows.CreateLinkedWindowFrame(Window Window1, Window Window2, vsLinkedWindowType Link) => throw new NotImplementedException();
		int Windows.Count { get => throw new NotImplementedException(); }
		DTE Windows.DTE { get => throw new NotImplementedException(); }
		DTE Windows.Parent { get => throw new NotImplementedException(); }
	}

	/// <summary>
	/// The toolbox window; its Object is the ToolBox.
	/// </summary>
	public class StandInWindow : Window
	{
		internal readonly StandInToolBox ToolBox;

		internal StandInWindow(StandInToolBox toolBox)
		{
			ToolBox = toolBox;
		}

		public object Object => ToolBox;

		void Window.SetFocus() => throw new NotImplementedException();
		void Window.SetKind(vsWindowType eKind) => throw new NotImplementedException();
		void Window.Detach() => throw new NotImplementedException();
		void Window.Attach(System.IntPtr lWindowHandle) => throw new NotImplementedException();
		void Window.Activate() => throw new NotImplementedException();
		void Window.Close(vsSaveChanges SaveChanges) => throw new NotImplementedException();
		void Window.SetSelectionContainer(ref object[] Objects) => throw new NotImplementedException();
		void Window.SetTabPicture(object Picture) => throw new NotImplementedException();
		Windows Window.Collection { get => throw new NotImplementedException(); }
		bool Window.Visible { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		int Window.Left { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		int Window.Top { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		int Window.Width { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		int Window.Height { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		vsWindowState Window.WindowState { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		vsWindowType Window.Type { get => throw new NotImplementedException(); }
		LinkedWindows Window.LinkedWindows { get => throw new NotImplementedException(); }
		Window Window.LinkedWindowFrame { get => throw new NotImplementedException(); }
		System.IntPtr Window.HWnd { get => throw new NotImplementedException(); }
		string Window.Kind { get => throw new NotImplementedException(); }
		string Window.ObjectKind { get => throw new NotImplementedException(); }
		object Window.get_DocumentData(string bstrWhichData) => throw new NotImplementedException();
		ProjectItem Window.ProjectItem { get => throw new NotImplementedException(); }
		Project Window.Project { get => throw new NotImplementedException(); }
		DTE Window.DTE { get => throw new NotImplementedException(); }
		Document Window.Document { get => throw new NotImplementedException(); }
		object Window.Selection { get => throw new NotImplementedException(); }
		bool Window.Linkable { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		string Window.Caption { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		bool Window.IsFloating { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		bool Window.AutoHides { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		ContextAttributes Window.ContextAttributes { get => throw new NotImplementedException(); }
	}

	/// <summary>
	/// The solution: ToolBoxVS2005.addControl closes it after each add.
	/// </summary>
	public class StandInSolution : Solution, Solution2
	{
		/// <summary>No project is opened in the stand-in (Init is never run on it), so nothing is closed.</summary>
		public void Close(bool SaveFirst = false)
		{
		}

		public Project Item(object index) => throw new NotImplementedException();
		public System.Collections.IEnumerator GetEnumerator() => throw new NotImplementedException();
		public void SaveAs(string FileName) => throw new NotImplementedException();
		public Project AddFromTemplate(string FileName, string Destination, string ProjectName, bool Exclusive) => throw new NotImplementedException();
		public Project AddFromFile(string FileName, bool Exclusive) => throw new NotImplementedException();
		public void Open(string FileName) => throw new NotImplementedException();
		public void Remove(Project proj) => throw new NotImplementedException();
		public string get_TemplatePath(string projectType) => throw new NotImplementedException();
		public object get_Extender(string extenderName) => throw new NotImplementedException();
		public void Create(string Destination, string Name) => throw new NotImplementedException();
		public ProjectItem FindProjectItem(string FileName) => throw new NotImplementedException();
		public string ProjectItemsTemplatePath(string ProjectKind) => throw new NotImplementedException();
		public Project AddSolutionFolder(string Name) => throw new NotImplementedException();
		public string GetProjectTemplate(string TemplateName, string Language) => throw new NotImplementedException();
		public string GetProjectItemTemplate(string TemplateName, string Language) => throw new NotImplementedException();
		public DTE DTE { get => throw new NotImplementedException(); }
		public DTE Parent { get => throw new NotImplementedException(); }
		public int Count { get => throw new NotImplementedException(); }
		public string FileName { get => throw new NotImplementedException(); }
		public Properties Properties { get => throw new NotImplementedException(); }
		public bool IsDirty { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public string FullName { get => throw new NotImplementedException(); }
		public bool Saved { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
		public Globals Globals { get => throw new NotImplementedException(); }
		public AddIns AddIns { get => throw new NotImplementedException(); }
		public object ExtenderNames { get => throw new NotImplementedException(); }
		public string ExtenderCATID { get => throw new NotImplementedException(); }
		public bool IsOpen { get => throw new NotImplementedException(); }
		public SolutionBuild SolutionBuild { get => throw new NotImplementedException(); }
		public Projects Projects { get => throw new NotImplementedException(); }
	}
}
