using System;
using System.IO;
using Dalratra.IO;

namespace Dalratra.Net
{
	/// <summary>
	/// An item of an FTP directory listing.
	/// </summary>
	[Serializable]
	public class FtpFileInfo : IFileInfo
	{
		[NonSerialized]
		private readonly FtpFileSystem fileSystem;
		private readonly FtpFileOs system;
		private string fullName;
		private string name;
		private readonly long length;
		private readonly FtpFileType type;
		private readonly DateTime lastWriteTime;
		private readonly string symlinkPath;
		private readonly string permissions;

		/// <summary>
		/// An item parsed from the listing line <paramref name="line"/>. A path of "!" means the
		/// full name is set later by the listing.
		/// </summary>
		internal FtpFileInfo(FtpFileSystem fs, string line, FtpFileOs os, string path, string name, long size, FtpFileType type, DateTime modified, string symlinkTarget, string group, string owner, string permissions)
		{
			this.fileSystem = fs;
			this.system = os;
			this.fullName = path;
			this.name = name;
			this.length = size;
			this.type = type;
			this.lastWriteTime = modified;
			this.symlinkPath = symlinkTarget;
			this.permissions = permissions;
		}

		/// <summary>
		/// An item found without a listing line.
		/// </summary>
		internal FtpFileInfo(FtpFileSystem fs, string path, string name, long length, FtpFileType type, DateTime lastWriteTime, string symlinkTarget, string group, string owner, string permissions)
			: this(fs, null, FtpFileOs.Unknown, path, name, length, type, lastWriteTime, symlinkTarget, group, owner, permissions)
		{
		}

		/// <summary>
		/// Parses one listing line, or the fact line of an MLST reply (command Mlsd). The name of an
		/// MLST item is a path: it becomes the full name and its last part the name. Null when the
		/// line is not an item.
		/// </summary>
		internal static FtpFileInfo Create(FtpFileSystem fs, string line, FtpListingCommand command)
		{
			FtpFileInfo info = FtpListingParser.ParseListing(fs, line, command);
			if (info == null)
				return null;

			info.fullName = info.name;
			string trimmed = info.name.TrimEnd('/');
			int index = trimmed.LastIndexOf('/');
			if (index >= 0)
				info.name = trimmed.Substring(index + 1);
			return info;
		}

		public string Name
		{
			get { return name; }
		}

		public string FullName
		{
			get { return fullName; }
			internal set { fullName = value; }
		}

		public string LongName
		{
			get { return fullName; }
		}

		/// <summary>
		/// FTP listings give one time only, so this is LastWriteTime.
		/// </summary>
		public DateTime CreationTime
		{
			get { return lastWriteTime; }
		}

		/// <summary>
		/// FTP listings give one time only, so this is LastWriteTime.
		/// </summary>
		public DateTime LastAccessTime
		{
			get { return lastWriteTime; }
		}

		public DateTime LastWriteTime
		{
			get { return lastWriteTime; }
		}

		public FileAttributes Attributes
		{
			get
			{
				if (type == FtpFileType.Directory)
					return FileAttributes.Directory;
				if (type == FtpFileType.Symlink)
					return FileAttributes.ReparsePoint;
				return FileAttributes.Normal;
			}
		}

		public long Length
		{
			get { return length; }
		}

		public bool IsFile
		{
			get { return type == FtpFileType.File; }
		}

		public bool IsDirectory
		{
			get { return type == FtpFileType.Directory; }
		}

		public bool IsSymlink
		{
			get { return type == FtpFileType.Symlink; }
		}

		public bool IsArchiveItem
		{
			get { return false; }
		}

		public IFileSystem FileSystem
		{
			get { return fileSystem; }
		}

		public FtpFileType FileType
		{
			get { return type; }
		}

		/// <summary>
		/// The listing format the item came from.
		/// </summary>
		public FtpFileOs System
		{
			get { return system; }
		}

		/// <summary>
		/// The target of a symbolic link; null for other items.
		/// </summary>
		public string SymlinkPath
		{
			get { return symlinkPath; }
		}

		/// <summary>
		/// The permissions as listed, such as "-rw-r--r--"; null when the listing has none.
		/// </summary>
		public string FilePermissions
		{
			get { return permissions; }
		}

		/// <summary>
		/// The rwx letters of FilePermissions as flags: "-rw-r--r--" gives OwnerRead, OwnerWrite,
		/// GroupRead and PublicRead. 's' and 't' count as execute.
		/// </summary>
		public FtpFilePermissions FilePermissionsEnum
		{
			get
			{
				int result = 0;
				if (permissions == null || permissions.Length < 10)
					return (FtpFilePermissions)0;

				// Each class is one hex digit: owner 0x400/0x200/0x100, group 0x40/0x20/0x10,
				// public 0x4/0x2/0x1.
				for (int i = 0; i < 9; i++)
				{
					char c = permissions[i + 1];
					bool set = c == 'r' || c == 'w' || c == 'x' || c == 's' || c == 't';
					if (set)
						result |= 1 << ((2 - i / 3) * 4 + (2 - i % 3));
				}
				return (FtpFilePermissions)result;
			}
		}

		public bool Matches(SearchCondition condition)
		{
			if (condition == null)
				return true;
			return condition.Matches(this);
		}

		public override string ToString()
		{
			return fullName;
		}
	}
}
