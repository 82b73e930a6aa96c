// Stand-in for the Visual Studio IDE's toolbox (not Microsoft's code): tabs and items kept in
// memory. As in the IDE, a new tab holds its Pointer item first, and adding a .NET component
// assembly adds one item per toolbox component the assembly exports. Members the installer never
// calls throw NotImplementedException.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using EnvDTE;

namespace IdeStandIn
{
	/// <summary>
	/// The toolbox, holding the IDE's General tab to begin with.
	/// </summary>
	public class StandInToolBox : ToolBox
	{
		readonly StandInToolBoxTabs tabs = new StandInToolBoxTabs();

		public StandInToolBox()
		{
			tabs.Add("General");
		}

		public ToolBoxTabs ToolBoxTabs => tabs;

		DTE ToolBox.DTE { get => throw new NotImplementedException(); }
		Window ToolBox.Parent { get => throw new NotImplementedException(); }
		ToolBoxTab ToolBox.ActiveTab { get => throw new NotImplementedException(); }
	}

	/// <summary>
	/// The toolbox's tabs, in the order they were added.
	/// </summary>
	public class StandInToolBoxTabs : ToolBoxTabs
	{
		internal readonly List<StandInToolBoxTab> Tabs = new List<StandInToolBoxTab>();

		public IEnumerator GetEnumerator()
		{
			return Tabs.ToArray().GetEnumerator();
		}

		/// <summary>
		/// Appends a tab holding only the Pointer item.
		/// </summary>
		public ToolBoxTab Add(string Name)
		{
			StandInToolBoxTab tab = new StandInToolBoxTab(this, Name);
			Tabs.Add(tab);
			return tab;
		}

		ToolBoxTab ToolBoxTabs.Item(object index) => throw new NotImplementedException();
		DTE ToolBoxTabs.DTE { get => throw new NotImplementedException(); }
		ToolBox ToolBoxTabs.Parent { get => throw new NotImplementedException(); }
		int ToolBoxTabs.Count { get => throw new NotImplementedException(); }
	}

	/// <summary>
	/// One tab and its items.
	/// </summary>
	public class StandInToolBoxTab : ToolBoxTab
	{
		readonly StandInToolBoxTabs collection;
		readonly StandInToolBoxItems items;

		internal StandInToolBoxTab(StandInToolBoxTabs collection, string name)
		{
			this.collection = collection;
			Name = name;
			items = new StandInToolBoxItems();
			items.Items.Add(new StandInToolBoxItem(items, "Pointer"));
		}

		public string Name { get; }
		public ToolBoxItems ToolBoxItems => items;

		/// <summary>Showing the tab changes nothing in memory.</summary>
		public void Activate()
		{
		}

		public void Delete()
		{
			collection.Tabs.Remove(this);
		}

		string ToolBoxTab.Name { get => Name; set => throw new NotImplementedException(); }
		ToolBoxTabs ToolBoxTab.Collection { get => throw new NotImplementedException(); }
		DTE ToolBoxTab.DTE { get => throw new NotImplementedException(); }
		bool ToolBoxTab.ListView { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
	}

	/// <summary>
	/// The items of one tab, numbered from 1 as in the IDE.
	/// </summary>
	public class StandInToolBoxItems : ToolBoxItems
	{
		internal readonly List<StandInToolBoxItem> Items = new List<StandInToolBoxItem>();

		public int Count => Items.Count;

		public ToolBoxItem Item(object index)
		{
			return Items[(int)index - 1];
		}

		/// <summary>
		/// Data is the path of an assembly: one item, named after the type, is added for each public
		/// component class with a parameterless constructor not marked [ToolboxItem(false)]. Returns
		/// the first item added.
		/// </summary>
		public ToolBoxItem Add(string Name, object Data, vsToolBoxItemFormat Format = vsToolBoxItemFormat.vsToolBoxItemFormatText)
		{
			if (Format != vsToolBoxItemFormat.vsToolBoxItemFormatDotNETComponent)
			{
				throw new NotImplementedException();
			}
			StandInToolBoxItem first = null;
			foreach (Type type in Assembly.LoadFrom((string)Data).GetExportedTypes())
			{
				if (typeof(IComponent).IsAssignableFrom(type) && !type.IsAbstract && !type.ContainsGenericParameters
					&& type.GetConstructor(Type.EmptyTypes) != null
					&& !ToolboxItemAttribute.None.Equals(TypeDescriptor.GetAttributes(type)[typeof(ToolboxItemAttribute)]))
				{
					StandInToolBoxItem item = new StandInToolBoxItem(this, type.Name);
					Items.Add(item);
					first = first ?? item;
				}
			}
			return first;
		}

		public IEnumerator GetEnumerator() => throw new NotImplementedException();
		ToolBoxTab ToolBoxItems.Parent { get => throw new NotImplementedException(); }
		DTE ToolBoxItems.DTE { get => throw new NotImplementedException(); }
		ToolBoxItem ToolBoxItems.SelectedItem { get => throw new NotImplementedException(); }
	}

	/// <summary>
	/// One toolbox item.
	/// </summary>
	public class StandInToolBoxItem : ToolBoxItem
	{
		readonly StandInToolBoxItems collection;

		internal StandInToolBoxItem(StandInToolBoxItems collection, string name)
		{
			this.collection = collection;
			Name = name;
		}

		public string Name { get; }

		/// <summary>Selecting the item changes nothing in memory.</summary>
		public void Select()
		{
		}

		public void Delete()
		{
			collection.Items.Remove(this);
		}

		string ToolBoxItem.Name { get => Name; set => throw new NotImplementedException(); }
		ToolBoxItems ToolBoxItem.Collection { get => throw new NotImplementedException(); }
		DTE ToolBoxItem.DTE { get => throw new NotImplementedException(); }
	}
}
