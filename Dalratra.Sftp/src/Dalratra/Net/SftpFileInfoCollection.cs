using System;
using System.Collections;
using System.Collections.Generic;

using Dalratra.IO;

#pragma warning disable 1591
namespace Dalratra.Net
{
	/// <summary>
	/// Represents a collection of <see cref="SftpFileInfo"/> items.
	/// </summary>
	[Serializable]
	public sealed class SftpFileInfoCollection
		: System.Collections.Generic.ICollection<SftpFileInfo>,
		System.Runtime.Serialization.ISerializable,
		IFileInfoCollection
	{
		#region Fields

		/// <summary>
		/// One comparer shared by all collections; it is created lazily by the first name sort and
		/// holds no state.
		/// </summary>
		private static SftpFileInfoCollection.NameComparer nameComparer;

		/// <summary>List of FileInfo objects</summary>
		private readonly ArrayList	items;

		/// <summary>Hashtable of FileInfo objects keyed on filename</summary>
		private readonly Hashtable itemsByName;
		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="Dalratra.Net.SftpFileInfoCollection"/> class.
		/// </summary>
		public SftpFileInfoCollection()
		{
			this.itemsByName	= new Hashtable();
			this.items			= new ArrayList();
		}

		/// <summary>
		/// Takes the given list and table as they are, without copying; Clone passes in its own
		/// copies.
		/// </summary>
		private SftpFileInfoCollection(ArrayList list, Hashtable hash)
		{
			this.itemsByName	= new Hashtable();
			this.items			= new ArrayList();
			this.itemsByName	= hash;
			this.items			= list;
		}

		private SftpFileInfoCollection(
			System.Runtime.Serialization.SerializationInfo info,
			System.Runtime.Serialization.StreamingContext context)
		{
			this.itemsByName	= new Hashtable();
			this.items			= new ArrayList();

			if( info == null )
			{
				throw new ArgumentNullException( "info" );
			}

			this.itemsByName	= new Hashtable();
			// Only the list is serialized. The name table is rebuilt from it here, and a later
			// duplicate name keeps the first entry in the table.
			this.items			= (ArrayList)info.GetValue( "itemList", typeof( ArrayList ) );
			
			for(int i=0; i<this.items.Count; i++)
			{
				SftpFileInfo fileInfo = (SftpFileInfo)items[i];
				if(!itemsByName.Contains(fileInfo.Name))
				{
					itemsByName.Add(fileInfo.Name,fileInfo);
				}
			}
		}

		#endregion

		#region SftpFileInfoCollection Members	

		/// <summary>
		/// Adds a <see cref="Dalratra.Net.SftpFileInfo"/> to the collection.
		/// Throws if an item with the same name already exists in the collection.
		/// </summary>
		/// <param name="item">
		/// The <see cref="Dalratra.Net.SftpFileInfo"/> to the collection.
		/// </param>
		public void Add( SftpFileInfo item )
		{
			// The list itself is the lock object, the same one SyncRoot returns, so callers can
			// lock it too.
			lock(this.items)
			{
				if (item == null)
				{
					throw new ArgumentNullException("item");
				}

				// Checked by name, not by reference, so a different object with an existing name
				// is refused.
				if (this.itemsByName.Contains(item.Name))
				{
					throw new ArgumentException(
						String.Format(
						System.Globalization.CultureInfo.InvariantCulture,
						"The list already contains file '{0}'.", item.Name ) );
				}

				this.items.Add( item );
				this.itemsByName.Add( item.Name, item );

			}
		}

		/// <summary>
		/// Clears the <see cref="Dalratra.Net.SftpFileInfoCollection"/>. This method always succeeds.
		/// </summary>
		public void Clear()
		{
			this.items.Clear();
			this.itemsByName.Clear();
		}

		/// <summary>
		/// Returns a shallow copy of the <see cref="Dalratra.Net.SftpFileInfoCollection"/> object. The original
		/// items are copied to the new collection but the new collection is not bound to the
		/// original in any way.
		/// </summary>
		public SftpFileInfoCollection Clone()
		{
			// Copies both containers but not the entries, so both collections share the same
			// SftpFileInfo objects.
			return new SftpFileInfoCollection((ArrayList)this.items.Clone(), (Hashtable)this.itemsByName.Clone());
		}

		/// <summary>
		/// Returns a value indicating whether the collection includes the specified
		/// item. 
		/// </summary>
		/// <param name="item">
		/// The item to check for it's presence in the collection.
		/// </param>
		/// <returns>
		/// <c>true</c> if the specified item is found; otherwise, <c>false</c>.
		/// </returns>
		public bool Contains( SftpFileInfo item )
		{
			// Searches the list with Equals, which is linear in the count.
			return this.items.Contains( item );
		}

		/// <summary>
		/// Copies the collection to an array, starting from the index given. This method
		/// always succeeds.
		/// </summary>
		/// <param name="array">
		/// Receives the copied collection.
		/// </param>
		/// <param name="index">
		/// The starting index of the array.
		/// </param>
		public void CopyTo( Array array, int index )
		{
			this.items.CopyTo( array, index );
		}

		/// <summary>
		/// Copies the collection items to an array, starting from the index given. This method
		/// always succeeds.
		/// </summary>
		/// <param name="array">
		/// An array of <see cref="Dalratra.Net.SftpFileInfo"/> objects that receives the new
		/// items.
		/// </param>
		/// <param name="index">
		/// The starting index of the array.
		/// </param>
		public void CopyTo( SftpFileInfo[] array, int index )
		{
			this.items.CopyTo( array, index );
		}

		/// <summary>
		/// Returns an enumerator that can iterate through the collection. This method
		/// always succeeds.
		/// </summary>
		/// <returns>
		/// An <see cref="System.Collections.IEnumerator"/> for the collection.
		/// </returns>
		public IEnumerator GetEnumerator()
		{
			return this.items.GetEnumerator();
		}

		/// <summary>
		/// The interface version reports a missing or null item by returning false instead of
		/// throwing.
		/// </summary>
		bool ICollection<SftpFileInfo>.Remove(SftpFileInfo item)
		{
			lock(this.items)
			{
				if (item == null)
				{
					return false;
				}

				if (!this.items.Contains(item))
				{
					return false;
				}

				this.items.Remove(item);
				// Removal by name assumes the table entry for this name is this same item, which
				// Add ensures.
				this.itemsByName.Remove(item.Name);
				return true;
			}
		}

		IEnumerator<SftpFileInfo> IEnumerable<SftpFileInfo>.GetEnumerator()
		{
			// Wraps the non-generic enumerator, casting each element as it is read.
			return GetEnumerator().AsIEnumeratorOf<SftpFileInfo>();
		}
		
		/// <summary>
		/// Returns an enumerator that can iterate through the range of elements in the
		/// collection. This method always succeeds.
		/// </summary>
		/// <param name="index">
		/// The start index of the elements.
		/// </param>
		/// <param name="count">
		/// The number of elements to include.
		/// </param>
		/// <returns>
		/// Returns an enumerator that can iterate through the range of elements in
		/// the collection. 
		/// </returns>
		public IEnumerator GetEnumerator(int index, int count)
		{
			return this.items.GetEnumerator( index, count );
		}
		
		/// <summary>
		/// Filters a collection using search conditions. Return a new collection.
		/// </summary>
		/// <param name="searchConditions">
		/// Conditions of the search.
		/// </param>
		/// <returns>
		/// Returns a filtered collection.
		/// </returns>
		public SftpFileInfo[] Filter(SearchCondition searchConditions)
		{
			List<SftpFileInfo> matchlist = new List<SftpFileInfo>();

			foreach(SftpFileInfo item in this.items)
			{
				if (searchConditions == null || searchConditions.Matches(item))
				{
					matchlist.Add(item);
				}
			}

			return matchlist.ToArray();
		}

		#region ISerializable Members

		/// <summary>
		/// Gets serialization data for the collection.
		/// </summary>
		/// <param name="info">
		/// Serialization info.
		/// </param>
		/// <param name="context">
		/// Streaming context.
		/// </param>
		[System.Security.Permissions.SecurityPermissionAttribute( System.Security.Permissions.SecurityAction.Demand, SerializationFormatter=true )]
		public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			if( info == null )
			{
				throw new System.ArgumentNullException( "info" );
			}
			info.AddValue( "itemList", this.items );
		}
		#endregion

		/// <summary>
		/// Returns the combined size of all files in this collection.
		/// </summary>
		/// <returns>
		/// The total file size of all items.
		/// </returns>
		public long CalculateTotalSize()
		{
			SftpFileInfo info;
			lock(this.items)
			{
				long fTotalSize = 0;
				
				for(int i=0;i<this.items.Count;i++)
				{
					info = (SftpFileInfo)this.items[i];

					if (info.IsFile)
					{
						// Only regular files, including entries with no type bits, add to the
						// total; directories, links and devices are skipped.
						fTotalSize += info.Length;
					}
				}

				return fTotalSize;
			}
		}

		/// <summary>
		/// Removes the specified <see cref="SftpFileInfo"/> from the collection.
		/// </summary>
		/// <param name="item">
		/// Item to remove.
		/// </param>
		public void Remove( SftpFileInfo item )
		{
			lock(this.items)
			{
				if (item == null)
				{
					throw new ArgumentNullException("item");
				}

				if (!this.items.Contains(item))
				{
					throw new ArgumentException("SftpFileInfoCollection does not contain the item.");
				}

				this.items.Remove(item);
				this.itemsByName.Remove (item.Name);
			}
		}

		/// <summary>
		/// Removes a collection item by index.
		/// </summary>
		/// <param name="index">
		/// The index item to remove.
		/// </param>
		public void Remove(int index )
		{
			lock(this.items)
			{		
				if (index < 0 || index >= this.items.Count)
				{
					throw new System.ArgumentOutOfRangeException("index",index,"Argument is out of range of valid values.");
				}

				// Calls the item overload, which takes the same lock again; the lock is reentrant,
				// so this does not deadlock.
				this.Remove((SftpFileInfo)this.items[ index ]);
			}
		}

		/// <summary>
		/// Removes a collection item by name.
		/// </summary>
		/// <param name="name">
		/// The name.
		/// </param>
		public void Remove(string name)
		{
			lock(this.items)
			{
				if (name == null)
				{
					throw new ArgumentNullException("name");
				}

				// The table returns null for an unknown name, which is reported as an argument
				// error.
				SftpFileInfo item = (SftpFileInfo)this.itemsByName[name];

				if (item == null)
				{
					throw new ArgumentException(
						String.Format(
						System.Globalization.CultureInfo.InvariantCulture,
						"The list does not contain file '{0}'.", name ) );
				}

				this.items.Remove(item);
				this.itemsByName.Remove (name);
			}
		}

		/// <summary>
		/// Compares two sftp file items by their names.
		/// </summary>
		private class NameComparer : IComparer
		{
			/// <summary>
			/// Compares two file names.
			/// </summary>
			/// <param name="x">
			/// The first sftp file item.
			/// </param>
			/// <param name="y">
			/// The second sftp file item.
			/// </param>
			/// <returns>
			/// Returns a natural value of -1, 0 or 1, indicating less, equal
			/// or greater.
			/// </returns>
			public int Compare(object x, object y)
			{
				// Uses the current culture's case-sensitive comparison, so the order can differ
				// between locales.
				return string.Compare(((SftpFileInfo)x).Name,((SftpFileInfo)y).Name);
			}
		}

		/// <summary>
		/// Sorts the collection by file name.
		/// </summary>
		public void Sort()
		{
			lock(this.items)
			{
				if(nameComparer == null)
				{
					nameComparer = new SftpFileInfoCollection.NameComparer();
				}
				// Only the list order changes; the name table needs no update because its keys do
				// not depend on position.
				this.items.Sort(nameComparer);
			}
		}

		/// <summary>
		/// Sorts the collection using a custom comparer.
		/// </summary>
		/// <param name="comparer">
		/// The comparer.
		/// </param>
		public void Sort(IComparer comparer)
		{
			// A null comparer falls back to sorting by name.
			if(comparer == null)
			{
				if(nameComparer == null)
				{
					nameComparer = new SftpFileInfoCollection.NameComparer();
				}
				comparer = nameComparer;
			}

			lock(this.items)
			{
				this.items.Sort(comparer);
			}
		}

		/// <summary>
		/// Sorts the collection using a custom comparer.
		/// </summary>
		/// <param name="index">
		/// The base index.
		/// </param>
		/// <param name="count">
		/// The count.
		/// </param>
		/// <param name="comparer">
		/// Comparer for sorting.
		/// </param>
		public void Sort(int index, int count, IComparer comparer)
		{
			if(comparer == null)
			{
				if(nameComparer == null)
				{
					nameComparer = new SftpFileInfoCollection.NameComparer();
				}
				comparer = nameComparer;
			}

			lock(this.items)
			{
				// Sorts only the range given by index and count; entries outside it keep their
				// places.
				this.items.Sort(index, count, comparer);
			}
		}

		/// <summary>
		/// The count attribute of the collection
		/// </summary>
		public int Count
		{
			get
			{
				return this.items.Count;
			}
		}
		
		/// <summary>
		/// This strongly typed collection does not require synchronisation during access
		/// </summary>
		public bool IsSynchronized
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Indexed access based on filename.
		/// </summary>
		public SftpFileInfo this[string name]
		{
			get
			{		
				// Returns null, rather than throwing, when no entry has this name.
				return (SftpFileInfo)this.itemsByName[name];
			}
		}

		/// <summary>
		/// Indexed access based on number position.
		/// </summary>
		public SftpFileInfo this[int index]
		{
			get
			{
				return (SftpFileInfo)this.items[index];
			}
		}

		/// <summary>
		/// Rather than implement a custom Sync mechanism this collection
		/// uses the underlying collections SyncRoot
		/// </summary>
		public Object SyncRoot
		{
			get
			{
				return this.items;
			}
		}
		
		bool ICollection<SftpFileInfo>.IsReadOnly
		{
			get
			{
				return false;
			}
		}

		#endregion
	}
}
