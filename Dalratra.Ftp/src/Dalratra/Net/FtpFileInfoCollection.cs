/*
 * Holds FTP file entries in two parallel stores: an ordered ArrayList and a Hashtable keyed by
 * entry name for lookup by name. Adding through Add, AddUnlocked or the raw-listing constructor
 * keeps names unique. Every removal takes the entry out of both stores, so they stay in step.
 * Mutating methods lock on the list, which SyncRoot also returns, while Count, the indexers,
 * Contains and enumeration take no lock. Only the list is serialized, and the table is rebuilt
 * from it when the collection is deserialized.
 */
namespace Dalratra.Net
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Runtime.Serialization;
	using System.Security.Permissions;
	using Dalratra.IO;

	[Serializable]
	public class FtpFileInfoCollection : IFileInfoCollection, ICollection<FtpFileInfo>, ISerializable
	{
		#region Fields (3)

		/// <summary>
		/// Shared by every instance and created on first need by the Sort overloads.
		/// </summary>
		private static FileNameComparer comparer;

		/// <summary>
		/// Keeps insertion order, or the order left by the last sort, and serves as the lock object
		/// for mutations.
		/// </summary>
		private readonly ArrayList itemList;

		/// <summary>
		/// Maps each entry's Name to the entry, so lookups and removals by name avoid scanning the
		/// list.
		/// </summary>
		private readonly Hashtable itemTable;

		#endregion Fields

		#region Constructors (5)

		public FtpFileInfoCollection()
		{
			this.itemTable = new Hashtable();
			this.itemList = new ArrayList();
		}

		public FtpFileInfoCollection(string[] rawList)
			: this(rawList, FtpListingCommand.List)
		{ }

		public FtpFileInfoCollection(string[] rawList, FtpListingCommand listingType)
			: this()
		{
			if (rawList == null)
			{
				throw new ArgumentNullException("rawList");
			}

			// The parser is given this collection to add the entries it builds as lines are fed to
			// it.
			FtpFileInfoListingStream parser = new FtpFileInfoListingStream(this, listingType);

			for (int i = 0; i < rawList.Length; i++)
			{
				parser.AddEntry(rawList[i]);
			}
			// An empty line ends the listing, so an entry the parser still holds is added.
			parser.AddEntry(string.Empty);
		}

		/// <summary>
		/// Used by Clone: the stores passed in replace the empty ones created just above, so the
		/// new instance owns them.
		/// </summary>
		private FtpFileInfoCollection(ArrayList itemList, Hashtable itemTable)
		{
			this.itemTable = new Hashtable();
			this.itemList = new ArrayList();

			this.itemTable = itemTable;
			this.itemList = itemList;
		}

		/// <summary>
		/// Only the list is read back, and the table is rebuilt from it; if two entries share a
		/// name, the table keeps the first while the list keeps both.
		/// </summary>
		public FtpFileInfoCollection(SerializationInfo info, StreamingContext context)
		{
			if (info == null)
			{
				throw new ArgumentNullException("info");
			}

			this.itemTable = new Hashtable();
			this.itemList = new ArrayList();

			this.itemTable = new Hashtable();
			this.itemList = (ArrayList)info.GetValue("itemList", typeof(ArrayList));

			for (int i = 0; i < this.itemList.Count; i++)
			{
				FtpFileInfo item = (FtpFileInfo)this.itemList[i];

				if (this.itemTable.Contains(item.Name))
				{
					continue;
				}

				this.itemTable.Add(item.Name, item);
			}
		}

		#endregion Constructors

		#region Methods (20)

		/// <summary>
		/// The null and duplicate-name checks run under the same lock as the insert, so two threads
		/// cannot both add one name.
		/// </summary>
		public void Add(FtpFileInfo item)
		{
			lock (this.itemList)
			{
				if (item == null)
				{
					throw new ArgumentNullException("item");
				}

				if (this.itemTable.Contains(item.Name))
				{
					throw new ArgumentException(string.Format("The list already contains '{0}'.", item.Name));
				}

				this.itemList.Add(item);
				this.itemTable.Add(item.Name, item);
			}
		}

		/// <summary>
		/// Takes no lock and silently skips a duplicate name instead of throwing, so the caller is
		/// responsible for synchronization.
		/// </summary>
		internal void AddUnlocked(FtpFileInfo item)
		{
			if (!this.itemTable.Contains(item.Name))
			{
				this.itemList.Add(item);
				this.itemTable.Add(item.Name, item);
			}
		}

		/// <summary>
		/// ArrayList.Clone and Hashtable.Clone are shallow, so the copy shares the same FtpFileInfo
		/// objects with this collection.
		/// </summary>
		public FtpFileInfoCollection Clone()
		{
			return new FtpFileInfoCollection(
				(ArrayList)this.itemList.Clone(),
				(Hashtable)this.itemTable.Clone());
		}

		public void Clear()
		{
			lock (this.itemList)
			{
				this.itemList.Clear();
				this.itemTable.Clear();
			}
		}

		/// <summary>
		/// Tests by equality through the list, not by name through the table.
		/// </summary>
		public bool Contains(FtpFileInfo item)
		{
			return this.itemList.Contains(item);
		}

		public void CopyTo(FtpFileInfo[] array, int index)
		{
			this.itemList.CopyTo(array, index);
		}

		public void CopyTo(Array array, int index)
		{
			this.itemList.CopyTo(array, index);
		}

		public IEnumerator GetEnumerator()
		{
			return this.itemList.GetEnumerator();
		}

		public IEnumerator GetEnumerator(int index, int count)
		{
			return this.itemList.GetEnumerator(index, count);
		}

		/// <summary>
		/// A null condition matches everything; the result is a new array in list order.
		/// </summary>
		public FtpFileInfo[] Filter(SearchCondition searchConditions)
		{
			FtpFileInfo item;
			List<FtpFileInfo> matchItems = new List<FtpFileInfo>();

			foreach (object obj in this.itemList)
			{
				item = (FtpFileInfo)obj;

				if (searchConditions == null || searchConditions.Matches(item))
				{
					matchItems.Add(item);
				}
			}

			return matchItems.ToArray();
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			if (info == null)
			{
				throw new ArgumentNullException("info");
			}

			info.AddValue("itemList", this.itemList);
		}

		/// <summary>
		/// Only entries with IsFile set are counted: files of 100 and 250 bytes plus a directory
		/// give 350, and an empty collection gives 0.
		/// </summary>
		public long GetTotalSize()
		{
			lock (this.itemList)
			{
				long result = 0;
				FtpFileInfo item;

				for (int i = 0; i < this.itemList.Count; i++)
				{
					item = (FtpFileInfo)this.itemList[i];

					if (!item.IsFile)
					{
						continue;
					}

					result += item.Length;
				}

				return result;
			}
		}

		public void Remove(FtpFileInfo item)
		{
			lock (this.itemList)
			{
				if (item == null)
				{
					throw new ArgumentNullException("item");
				}

				// Membership is checked by equality in the list, and then the table entry is
				// dropped by the item's name.
				if (this.itemList.Contains(item) == false)
				{
					throw new ArgumentException("The list does not contain the item.");
				}

				this.itemList.Remove(item);
				this.itemTable.Remove(item.Name);
			}
		}

		public void Remove(int index)
		{
			lock (this.itemList)
			{
				if (index < 0 || index >= this.itemList.Count)
				{
					throw new ArgumentOutOfRangeException("index", index, "Argument is out of range of valid values.");
				}

				// Calls Remove(FtpFileInfo), which takes the same lock again; Monitor allows this
				// re-entry on the same thread.
				this.Remove((FtpFileInfo)this.itemList[index]);
			}
		}

		public void Remove(string name)
		{
			FtpFileInfo item;

			lock (this.itemList)
			{
				if (name == null)
				{
					throw new ArgumentNullException("name");
				}

				// The Hashtable indexer returns null for a missing key, which leads to the
				// exception below.
				item = (FtpFileInfo)this.itemTable[name];

				if (item == null)
				{
					throw new ArgumentException(string.Format("The list does not contain file '{0}'.", name));
				}

				this.itemList.Remove(item);
				this.itemTable.Remove(name);
			}
		}

		/// <summary>
		/// Explicit interface version: it reports failure as false instead of throwing.
		/// </summary>
		bool ICollection<FtpFileInfo>.Remove(FtpFileInfo item)
		{
			lock (this.itemList)
			{
				if (item == null)
				{
					return false;
				}

				if (!this.itemList.Contains(item))
				{
					return false;
				}

				this.itemList.Remove(item);
				this.itemTable.Remove(item.Name);

				return true;
			}
		}

		IEnumerator<FtpFileInfo> IEnumerable<FtpFileInfo>.GetEnumerator()
		{
			// Adapts the untyped list enumerator to the generic interface.
			return this.GetEnumerator().AsIEnumeratorOf<FtpFileInfo>();
		}

		public void Sort()
		{
			lock (this.itemList)
			{
				if (comparer == null)
				{
					comparer = new FileNameComparer();
				}

				this.itemList.Sort(comparer);
			}
		}

		/// <summary>
		/// A null comparer falls back to the shared name comparer.
		/// </summary>
		public void Sort(IComparer comparer)
		{
			if (comparer == null)
			{
				if (FtpFileInfoCollection.comparer == null)
				{
					FtpFileInfoCollection.comparer = new FileNameComparer();
				}

				comparer = FtpFileInfoCollection.comparer;
			}

			lock (this.itemList)
			{
				this.itemList.Sort(comparer);
			}
		}

		/// <summary>
		/// ArrayList.Sort throws if index and count do not describe a range within the list.
		/// </summary>
		public void Sort(int index, int count, IComparer comparer)
		{
			if (comparer == null)
			{
				if (FtpFileInfoCollection.comparer == null)
				{
					FtpFileInfoCollection.comparer = new FileNameComparer();
				}

				comparer = FtpFileInfoCollection.comparer;
			}

			lock (this.itemList)
			{
				this.itemList.Sort(index, count, comparer);
			}
		}

		#endregion Methods

		#region Properties (6)

		public int Count
		{
			get
			{
				return this.itemList.Count;
			}
		}

		public FtpFileInfo this[int i]
		{
			get
			{
				return (FtpFileInfo)this.itemList[i];
			}
		}

		public FtpFileInfo this[string name]
		{
			get
			{
				// Returns null for an unknown name instead of throwing.
				return (FtpFileInfo)this.itemTable[name];
			}
		}

		bool ICollection<FtpFileInfo>.IsReadOnly
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Reports false because read members take no lock; callers who need consistent reads lock
		/// SyncRoot.
		/// </summary>
		bool ICollection.IsSynchronized
		{
			get
			{
				return false;
			}
		}

		public virtual object SyncRoot
		{
			get
			{
				return this.itemList;
			}
		}

		#endregion Properties

		private class FileNameComparer : IComparer
		{
			#region IComparer Members

			public int Compare(object x, object y)
			{
				// string.Compare with two arguments is case-sensitive and uses the current
				// culture.
				return string.Compare(((FtpFileInfo)x).Name, ((FtpFileInfo)y).Name);
			}

			#endregion IComparer Members
		}
	}
}
