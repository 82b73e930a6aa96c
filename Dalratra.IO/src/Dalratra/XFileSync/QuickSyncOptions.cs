/*
 * Holds quick-sync settings as plain mutable properties with defaults: file name comparison,
 * syncing file times, recursion and a name condition matching every entry.
 */
using System.Collections.Generic;
using Dalratra.IO;

namespace Dalratra.XFileSync
{
	public class QuickSyncOptions
	{
		private IComparer<IFileInfo> comparer = FileSystem.FileNameComparer;
		private bool syncFileDateTime = true;
		/// <summary>
		/// Internal with no property, so only code in this assembly can change it.
		/// </summary>
		internal bool showStatistics = true;
		private bool recursive = true;
		/// <summary>
		/// Same "*.*" pattern that DiskFileSystem.ListDirectory(path) uses to list all entries.
		/// </summary>
		private SearchCondition searchConditions = new NameSearchCondition("*.*");

		public IComparer<IFileInfo> Comparer
		{
			get { return comparer; }
			set { comparer = value; }
		}

		public bool SyncFileDateTime
		{
			get { return syncFileDateTime; }
			set { syncFileDateTime = value; }
		}

		public bool Recursive
		{
			get { return recursive; }
			set { recursive = value; }
		}

		/// <summary>
		/// Gets or sets conditions to search files.
		/// </summary>
		public SearchCondition SearchConditions
		{
			get { return searchConditions; }
			set { searchConditions = value; }
		}
	}
}
