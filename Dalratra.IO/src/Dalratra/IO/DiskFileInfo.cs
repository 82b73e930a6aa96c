/*
 * Wraps a disk entry as an IFileInfo by capturing its path, name, attributes and size once at
 * construction, while the three timestamps are read live from the underlying FileSystemInfo. The
 * constructors cover an existing FileSystemInfo, a path probed on disk, and a path with
 * caller-supplied attributes and size used when the entry is missing or the path holds invalid
 * characters. IsFile and IsDirectory come from the captured attributes, and Matches hands the
 * entry to a SearchCondition.
 */
using System;
using System.IO;

namespace Dalratra.IO
{
	public class DiskFileInfo : IFileInfo
	{
		private readonly FileSystemInfo _fsi;
		private readonly string _fullPath;
		private readonly string _name;
		/// <summary>
		/// -1 stays whenever no length is taken: for directories, missing files and the internal
		/// constructor.
		/// </summary>
		private readonly long _size = -1;
		private readonly FileAttributes _attrs;

		internal DiskFileInfo()
		{
		}


		public DiskFileInfo(FileSystemInfo f)
		{
			this._fsi = f;
			this._attrs = this._fsi.Attributes;
			FileInfo fi = this._fsi as FileInfo;
			if (fi != null)
				this._size = fi.Length;
			this._fullPath = this._fsi.FullName;
			this._name = this._fsi.Name;
		}

		public DiskFileInfo(string path)
		{
			// A directory path is wrapped as a DirectoryInfo; a missing entry keeps no attributes
			// and the size -1.
			this._fsi = Directory.Exists(path) ? (FileSystemInfo)new DirectoryInfo(path) : new FileInfo(path);
			if (this._fsi.Exists)
				this._attrs = this._fsi.Attributes;
			FileInfo fi = this._fsi as FileInfo;
			if (fi != null && fi.Exists)
				this._size = fi.Length;
			this._fullPath = this._fsi.FullName;
			this._name = this._fsi.Name;
		}

		public DiskFileInfo(string path, FileAttributes attrs, long size)
		{
			// Paths with invalid characters are not handed to FileInfo, so the name is split by
			// hand and the given attributes and size are kept; with no FileSystemInfo the
			// timestamp properties then throw.
			if (path.IndexOfAny(System.IO.Path.GetInvalidPathChars()) != -1)
			{
				this._fullPath = path;

				// Both separators are accepted, so "a\b/c" gives the name "c"; with no separator
				// the whole path is the name.
				int separatorIndex = path.LastIndexOfAny(new char[] { '\\', '/' });
				if (separatorIndex != -1)
				{
					this._name = path.Substring(separatorIndex + 1);
				}
				else
				{
					this._name = path;
				}

				this._fsi = null;
				this._attrs = attrs;
				this._size = size;
				return;
			}
			else
			{
				this._fsi = new FileInfo(path);
				// The supplied attributes and size apply only when nothing exists at the path; an
				// existing file overrides them.
				if (!this._fsi.Exists)
				{
					this._attrs = attrs;
					this._size = size;
				}
				else
				{
					this._attrs = this._fsi.Attributes;
					this._size = ((FileInfo)this._fsi).Length;
				}
			}

			this._fullPath = this._fsi.FullName;
			this._name = this._fsi.Name;
		}

		#region Public Properties

		public string Name
		{
			get { return this._name; }
		}

		public string FullName
		{
			get { return this._fullPath; }
		}

		public string LongName
		{
			get { return this._fullPath; }
		}

		public DateTime LastAccessTime
		{
			get
			{
				if (this._fsi == null)
					throw new FileOperationException(String.Format("This '{0}' property is not available for file '{1}' because it does not exist or inaccessible.", "LastAccessTime", this._fullPath), FileOperationExceptionStatus.InvalidOperation);

				return this._fsi.LastAccessTime;
			}
		}

		public DateTime LastWriteTime
		{
			get
			{
				if (this._fsi == null)
					throw new FileOperationException(String.Format("This '{0}' property is not available for file '{1}' because it does not exist or inaccessible.", "LastWriteTime", this._fullPath), FileOperationExceptionStatus.InvalidOperation);

				return this._fsi.LastWriteTime;
			}
		}

		public DateTime CreationTime
		{
			get
			{
				if (this._fsi == null)
					throw new FileOperationException(String.Format("This '{0}' property is not available for file '{1}' because it does not exist or inaccessible.", "CreationTime", this._fullPath), FileOperationExceptionStatus.InvalidOperation);
				return this._fsi.CreationTime;
			}
		}

		public long Length
		{
			get { return this._size; }
		}

		public bool IsFile
		{
			// With no attributes captured (a missing path), the Directory bit is clear, so the
			// entry reports as a file.
			get { return (this._attrs & FileAttributes.Directory) == 0; }
		}

		public bool IsDirectory
		{
			get { return (this._attrs & FileAttributes.Directory) == FileAttributes.Directory; }
		}

		bool IFileInfo.IsSymlink
		{
			get { return false; }
		}

		bool IFileInfo.IsArchiveItem
		{
			get { return false; }
		}

		public FileAttributes Attributes
		{
			get { return this._attrs; }
		}

		IFileSystem IFileInfo.FileSystem
		{
			get { return DiskFileSystem.Default; }
		}
		#endregion

		public bool Matches(SearchCondition conditions)
		{
			// A null condition accepts every entry.
			if (conditions != null)
				return conditions.Matches(this);

			return true;
		}
	}
}
