/*
 * Wraps one named tab of the DTE toolbox: the constructor finds the tab by a case-insensitive name
 * match or creates it, and the methods add an assembly's components to it or delete items by name.
 * ToolBoxInstaller creates one per tab and calls purgeControls, then addControl or clearTab.
 */
using System;
using EnvDTE;
using EnvDTE80;

namespace Dalratra
{
	class ToolBoxVS2005
	{
		EnvDTE.DTE dte;
		EnvDTE.ToolBoxTab targetTab;
		string sytalixTabName;
		ToolBox toolBox;

		/// <summary>
		/// Deletes the tab only when it holds exactly one item.
		/// </summary>
		public void clearTab()
		{
			if (targetTab.ToolBoxItems.Count == 1)
			{
				targetTab.Delete();
			}
		}


		/// <summary>
		/// A null or empty tab name falls back to "DalratraComponents".
		/// </summary>
		public ToolBoxVS2005(DTE dte, string tabName)
		{
			this.dte = dte;
            if (tabName != null && tabName.Length > 0)
            {
                this.sytalixTabName = tabName;
            }
            else
            {
                this.sytalixTabName = "DalratraComponents";
            }

			toolBox = (EnvDTE.ToolBox)dte.Windows.Item(EnvDTE.Constants.vsWindowKindToolbox).Object;
			targetTab = this.getTargetTab();
		}

		public void cleanUp()
		{
			if (dte != null)
		    {
		    }
		    
		}

		public void addControl(string name, string location)
		{
			targetTab.Activate();
			targetTab.ToolBoxItems.Add(name,
				System.IO.Path.GetFullPath(location),
				vsToolBoxItemFormat.vsToolBoxItemFormatDotNETComponent);
			// Closing without saving discards the solution holding the project Init created.
			dte.Solution.Close(false);
		}

		public void purgeControls(string[] controlNames)
		{
			for (int i = 0; i < controlNames.Length; i++)
			{
				string controlName = controlNames[i];
				purgeControl(controlName);
			}
		}

		public void purgeControl(string controlName)
		{
			targetTab.Activate();
			targetTab.ToolBoxItems.Item(1).Select();
			// Walks from the last index down so a deletion does not shift items not yet visited;
			// with 3 items, deleting item 3 leaves items 1 and 2 in place.
			for (int cntr = targetTab.ToolBoxItems.Count; cntr >= 1; --cntr)
			{
				ToolBoxItem child = targetTab.ToolBoxItems.Item(cntr);

				if (string.Compare(child.Name, controlName, true) == 0)
				{
					child.Select();
					child.Delete();
				}
			}
		}


		private ToolBoxTab findTargetTab()
		{
			foreach (EnvDTE.ToolBoxTab tab in toolBox.ToolBoxTabs)
			{
				if (string.Compare(tab.Name, this.sytalixTabName, true) == 0)
				{
					return tab;
				}
			}
			return null;
		}

		private ToolBoxTab getTargetTab()
		{
			EnvDTE.ToolBoxTab target = this.findTargetTab();
			if (null == target)
			{
				target = toolBox.ToolBoxTabs.Add(sytalixTabName);
			}
			return target;
		}

	} // End class ToolBoxVS2005
}  // end namespace
