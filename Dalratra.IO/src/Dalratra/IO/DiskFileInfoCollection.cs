/*
 * Keeps DiskFileInfo entries in an untyped ArrayList and exposes them through both the non-generic
 * collection members and ICollection<DiskFileInfo>. Add and the Remove overloads lock on the list,
 * the same object returned by SyncRoot; Clear, Contains, indexing and enumeration do not take that
 * lock. Null entries are refused on Add.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Dalratra.IO
{
	public class DiskFileInfoCollection : IFileInfoCollection, ICollection<DiskFileInfo>
	{
		private readonly ArrayList _items;

		public DiskFileInfoCollection()
		{
			this._items = new ArrayList();
		}

		public void Add(DiskFileInfo item)
		{
			lock (this._items)
			{
				if (item == null)
					throw new ArgumentNullException("item");

				this._items.Add(item);
			}
		}

		public void Clear()
		{
			this._items.Clear();
		}

		public bool Contains(DiskFileInfo item)
		{
			return this._items.Contains(item);
		}

		public void CopyTo(Array array, int index)
		{
			this._items.CopyTo(array, index);
		}

		public void CopyTo(DiskFileInfo[] array, int index)
		{
			this._items.CopyTo(array, index);
		}

		public IEnumerator GetEnumerator()
		{
			return this._items.GetEnumerator();
		}

		/// <summary>
		/// Explicit interface version: reports a null or absent item with false instead of
		/// throwing, unlike the public Remove.
		/// </summary>
		bool ICollection<DiskFileInfo>.Remove(DiskFileInfo item)
		{
			lock (this._items)
			{
				if (item == null)
					return false;

				if (!this._items.Contains(item))
					return false;

				this._items.Remove(item);
				return true;
			}
		}

		IEnumerator<DiskFileInfo> IEnumerable<DiskFileInfo>.GetEnumerator()
		{
			// The typed enumerator is built on the same ArrayList enumerator the untyped
			// GetEnumerator returns.
			return GetEnumerator().AsIEnumeratorOf<DiskFileInfo>();
		}

		public IEnumerator GetEnumerator(int index, int count)
		{
			// Enumerates count items starting at index; ArrayList rejects a range that runs past
			// the end.
			return this._items.GetEnumerator(index, count);
		}

		[SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			if (info == null)
				throw new ArgumentNullException("info");
			// Stores the whole backing list under the key "itemList".
			info.AddValue("itemList", this._items);
		}

		public void Remove(DiskFileInfo item)
		{
			lock (this._items)
			{
				if (item == null)
					throw new ArgumentNullException("item");

				if (!this._items.Contains(item))
					throw new ArgumentException("DiskFileInfoCollection does not contain the item.");

				// ArrayList.Remove drops only the first item equal to the argument.
				this._items.Remove(item);
			}
		}

		public void Remove(int index)
		{
			lock (this._items)
			{
				if ((index < 0) || (index >= this._items.Count))
					throw new ArgumentOutOfRangeException("index", index, "Argument is out of range of valid values.");

				// Re-enters the same lock through Remove(DiskFileInfo), which the monitor allows;
				// if the entry also sits at an earlier index, that earlier copy is the one
				// removed.
				this.Remove((DiskFileInfo)this._items[index]);
			}
		}

		public int Count
		{
			get { return this._items.Count; }
		}

		public bool IsSynchronized
		{
			get { return false; }
		}

		public DiskFileInfo this[int index]
		{
			get { return ((DiskFileInfo)this._items[index]); }
		}

		public object SyncRoot
		{
			get { return this._items; }
		}

		bool ICollection<DiskFileInfo>.IsReadOnly
		{
			get { return false; }
		}
	}
}
