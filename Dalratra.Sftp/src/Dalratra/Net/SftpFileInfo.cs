using System;
using System.Text;
using System.Security.Permissions;

using Dalratra.IO;

#pragma warning disable 1591
namespace Dalratra.Net
{
	/// <summary>
	/// SftpFileInfo has methods for getting basic information for files or directories.
	/// The class implements <see cref="Dalratra.IO.IFileInfo"/>.
	/// </summary>
	[Serializable]
	public class SftpFileInfo : IFileInfo
	{
		#region Fields

		/// <summary>
		/// Mask that isolates the file-type bits of the POSIX mode; the other constants are the
		/// type values compared against it.
		/// </summary>
		const uint S_IFMT   = 0xF000;
		const uint S_IFSOCK = 0xC000;
		const uint S_IFLNK  = 0xA000;
		const uint S_IFREG  = 0x8000;
		const uint S_IFBLK  = 0x6000;
		const uint S_IFDIR  = 0x4000;
		const uint S_IFCHR  = 0x2000;

		/// <summary>
		/// Holds the size, owner, times and mode read from the server; most properties below just
		/// forward to it.
		/// </summary>
		readonly SftpFileAttributes attributes;
		readonly String  name;
		/// <summary>
		/// Only set when a protocol version below 4 supplied a server-made listing line; otherwise
		/// null and FormatLongName builds one.
		/// </summary>
		readonly String  longName;
		readonly String  fullName;
		/// <summary>
		/// Derived once from the mode at construction, so later reads are cheap; only Normal and,
		/// for directories, Directory are ever set.
		/// </summary>
		readonly System.IO.FileAttributes fileAttributes;
		readonly IFileSystem fileSystem;

		#endregion

		#region Constructors

		/// <summary>
		/// Reads one directory entry from the packet in wire order: the name, then the long name
		/// for versions below 4, then the attributes. Changing this order shifts every later field.
		/// </summary>
		internal SftpFileInfo(IFileSystem system, String path, PacketReader entry,
			int protocolVersion, bool applyWorkaround )
		{
			this.fileSystem = system;
			this.name = entry.ReadString();
			if(protocolVersion < 4)
			{
				// Protocol versions before 4 send a long name right after
				// the file name.
				this.longName	= applyWorkaround ?
					ReadMisencodedString( entry )			// Workaround for WS_FTP bug.
					: entry.ReadString();
			}
			// Must come after the name and long name, because the attributes follow them in the
			// packet.
			this.attributes	= new SftpFileAttributes( entry, protocolVersion );
			this.fileAttributes = System.IO.FileAttributes.Normal;
			// IsDirectory reads the attributes, so this check has to follow their assignment.
			if(this.IsDirectory)
			{
				this.fileAttributes |= System.IO.FileAttributes.Directory;
			}

			// Combine this to get fullname
			this.fullName = (path != null) ?
				FileSystemPath.Combine(path,this.name) :
				this.name;
		}

		/// <summary>
		/// Creates a new file object.
		/// </summary>
		/// <param name="fileSystem">
		/// The file system.
		/// </param>
		/// <param name="fullName">
		/// The full path.
		/// </param>
		/// <param name="filename">
		/// The file name.
		/// </param>
		/// <param name="attrs">
		/// The file attributes.
		/// </param>
		public SftpFileInfo(
			IFileSystem fileSystem, String fullName, String filename,
			SftpFileAttributes attrs )
		{
			// Takes ready-made values, so no long name is ever set and LongName always formats
			// one.
			this.fileSystem = fileSystem;
			this.fullName = fullName;
			this.name = filename;
			this.attributes	= attrs;
			this.fileAttributes = System.IO.FileAttributes.Normal;
			if(this.IsDirectory)
			{
				this.fileAttributes |= System.IO.FileAttributes.Directory;
			}
		}
		
		#endregion

		#region Methods
		
		/// <summary>
		/// Writes only the attributes, not the names, into the given packet.
		/// </summary>
		internal void WriteTo(PacketWriter entry )
		{
			this.attributes.WriteTo(entry);
		}

		/// <summary>
		/// Builds a Unix-style listing line. Permissions are fixed per type rather than taken from
		/// the mode, and owner and group are padded to eight columns so the fields line up.
		/// </summary>
		internal String FormatLongName(DateTime baseTime)
		{
			// A long name sent by the server always wins over the built one.
			if (this.longName != null)
			{
				return this.longName;
			}

			StringBuilder sb;
			SftpFileType fileType;

			sb = new StringBuilder();

			fileType = this.FileType;

			// d--------- xxx xxx        0 Apr 07  2002 .
			// dr-x------   3 root     root          512 Apr 15 09:07 ..
			// lrwxrwxrwx   1 root     root           10 Mar 24  1999 awstats.conf -> awstats.pl
			// ---------    1 root     root         6324 Apr 15 11:42 bottom.asp
			// -rwx---r--   1 root     root         4300 Jul 17 19:42 testfile
			// drwx------   2 root     root          512 May  8 10:03 www

			if (fileType == SftpFileType.Directory )
			{
				sb.Append( "drwx------   2 " );
			}
			else if(fileType == SftpFileType.Symlink)
			{
				sb.Append("lrwx------   1 ");
			}
			else if(fileType == SftpFileType.File)
			{
				sb.Append("-rw-------   1 ");
			}
			else if(fileType == SftpFileType.BlockDevice)
			{
				sb.Append("b---------   1 ");
			}
			else
			{
				sb.Append("----------   1 ");
			}

			// A missing owner or group is written as a placeholder of the same eight-column width,
			// keeping later columns aligned.
			if (this.UserName != null)
			{
				sb.Append( this.UserName.PadRight( 8 ) );
			}
			else
			{
				sb.Append( "no-user " );
			}

			sb.Append( ' ' );

			if (this.GroupName != null)
			{
				sb.Append(this.GroupName.PadRight(8));
			}
			else
			{
				sb.Append("no-group");
			}

			sb.Append( ' ' );

			// The size is right-aligned in nine columns with the invariant culture, so no group
			// separators appear. For example, 4300 becomes five spaces followed by "4300".
			sb.Append( this.Length.ToString( System.Globalization.CultureInfo.InvariantCulture ).PadLeft( 9 ) );
			sb.Append( ' ' );

			DateTime lastWriteTime = this.LastWriteTime;

			// Like ls, an entry from another year shows the year instead of the time. With a base
			// in 2024, a 2023 file prints "Mar 24  2023", while a 2024 file prints "Mar 24 10:15".
			if (baseTime.Year != lastWriteTime.Year)
			{
				sb.AppendFormat( System.Globalization.CultureInfo.InvariantCulture, "{0:MMM dd  yyyy} ", lastWriteTime );
			}
			else
			{
				// An entry dated more than a day after the base time in the same year also shows
				// the year, so future times are not shown as if recent.
				if (lastWriteTime > baseTime.AddDays(1))
				{
					sb.AppendFormat( System.Globalization.CultureInfo.InvariantCulture, "{0:MMM dd  yyyy} ", lastWriteTime );
				}
				else
				{
					sb.AppendFormat( System.Globalization.CultureInfo.InvariantCulture, "{0:MMM dd HH:mm} ", lastWriteTime );
				}
			}

			sb.Append(this.name);

			return sb.ToString();
		}

		/// <summary>
		/// Reads a string whose length prefix counts characters, not bytes. The first byte of each
		/// UTF-8 sequence gives its length, so the loop walks the raw buffer to find the real byte
		/// count before consuming it. For example, "aé" arrives with a count of 2 but takes 3
		/// bytes.
		/// </summary>
		private static String ReadMisencodedString( PacketReader reader )
		{
			// The server sends the number of characters instead of the number
			// of bytes as the string length, so the UTF-8 sequences are walked
			// to find out how many bytes the string really takes.

			uint charCount = reader.ReadUInt32();
			byte[] buffer = reader.GetBuffer();
			int position = reader.GetPosition();
			int available = reader.GetRemaining();

			// Caps the count so a corrupt prefix cannot start a very long walk.
			if( charCount > ushort.MaxValue )
			{
				throw new InvalidOperationException("Data too long.");
			}

			// Each character takes at least one byte, so fewer bytes than characters can never be
			// valid.
			if( available < charCount )
			{
				throw new InvalidOperationException("Not enough data.");
			}

			for(int count = 0; count < charCount; count++)
			{
				byte firstByte = buffer[position];
				int charLength;

				if(firstByte < 0x80)
				{
					charLength = 1;
				}
				else if(firstByte < 0xc2)
				{
					// Bytes in this range cannot start a sequence; a length of 0 makes the check
					// below throw.
					charLength = 0;
				}
				else if(firstByte < 0xe0)
				{
					charLength = 2;
				}
				else if(firstByte < 0xf0)
				{
					charLength = 3;
				}
				else if(firstByte < 0xf5)
				{
					charLength = 4;
				}
				else
				{
					charLength = 0;
				}

				// Stops before a sequence would run past the end of the packet data.
				if(charLength == 0 || available < charLength)
				{
					throw new InvalidOperationException("Unable to apply workaround for WS_FTP SFTPv3 bug.");
				}

				position += charLength;
				available -= charLength;
			}

			// Only the local position moved during the walk; this reads exactly the counted bytes
			// from the reader and advances it past the string.
			byte[] data = reader.ReadBytes(position - reader.GetPosition());
			return System.Text.Encoding.UTF8.GetString(data, 0, data.Length);
		}

		/// <summary>
		/// Returns a <see cref="System.String"/> that represents the current <see cref="Dalratra.Net.SftpFileInfo"/>.
		/// </summary>
		/// <returns>
		/// The string representation of the file information.
		/// </returns>
		public override String ToString()
		{
			return name;
		}

		#endregion

		#region IFileInfo Members

		/// <summary>
		/// Gets the date and time the current file or directory was last accessed.
		/// </summary>
		public DateTime LastAccessTime
		{
			get
			{
				return this.attributes.Accessed;
			}
		}

		/// <summary>
		/// No creation time is available from these attributes, so the explicit interface member
		/// always throws.
		/// </summary>
		DateTime IFileInfo.CreationTime
		{
			get
			{
				throw new FileOperationException("The operation is not supported.", FileOperationExceptionStatus.NotSupported);
			}
		}
		
		/// <summary>
		/// Assessor for Group Name
		/// </summary>
		public String GroupName
		{
			get
			{
				return attributes.GroupName;
			}
		}

		/// <summary>
		/// Assessor for group Id
		/// </summary>
		public int GroupId
		{
			get
			{
				return attributes.GroupId;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the object is a directory or file
		/// </summary>
		public bool IsDirectory
		{
			get
			{
				uint type = this.attributes.RawPermissions & S_IFMT;

				return (type == S_IFDIR);
			}
		}
		
		/// <summary>
		/// Gets a value indicating whether we have a file
		/// </summary>
		public bool IsFile
		{
			get
			{
				uint type = this.attributes.RawPermissions & S_IFMT;

				// A type of 0 (no type bits sent) is treated as a regular file here and in
				// FileType, so such entries count toward sizes and listings as files.
				return (type == S_IFREG) || (type == 0);
			}
		}

		/// <summary>
		/// Gets a value indicating whether the object represent a symbolic link.
		/// </summary>
		public bool IsSymlink
		{
			get
			{
				uint type = this.attributes.RawPermissions & S_IFMT;

				return (type == S_IFLNK);
			}
		}

		bool IFileInfo.IsArchiveItem
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Gets the date and time the current file or directory was last written to.
		/// </summary>
		public DateTime LastWriteTime
		{
			get
			{
				return this.attributes.LastWriteTime;
			}
		}

		/// <summary>
		/// Gets the name of the current file.
		/// </summary>
		public String Name
		{
			get
			{
				return this.name;
			}
		}

		/// <summary>
		/// Gets the full path of the directory or file.
		/// </summary>
		public String FullName
		{
			get
			{
				return fullName;
			}
		}

		/// <summary>
		/// Gets information about the file system to which the file belongs.
		/// </summary>
		public IFileSystem FileSystem
		{
			get
			{
				return fileSystem;
			}
		}
 
		/// <summary>
		/// Gets the file attributes.
		/// </summary>
		public System.IO.FileAttributes Attributes
		{
			get
			{
				return this.fileAttributes;
			}
		}
		
		/// <summary>
		/// Returns the long file name for this file.
		/// </summary>
		public String LongName
		{
			get
			{
				if(this.longName != null)
				{
					return this.longName;
				}
				else
				{
					// Each read builds a fresh line against the current time, so the time and year
					// choice can change between calls.
					return this.FormatLongName(DateTime.Now);
				}
			}
		}

		/// <summary>
		/// Gets the POSIX file permissions.
		/// </summary>
		public SftpFilePermissions FilePermissions
		{
			get
			{
				return this.attributes.FilePermissions;
			}
		}

		/// <summary>
		/// Gets the length of the file.
		/// </summary>
		public long Length
		{
			get
			{
				return this.attributes.Size;
			}
		}

		/// <summary>
		/// Gets type type of file.
		/// </summary>
		public SftpFileType FileType
		{
			get
			{
				uint type = this.attributes.RawPermissions & S_IFMT;

				if (type == S_IFREG || type == 0 )
				{
					return SftpFileType.File;
				}
				else if (type == S_IFDIR )
				{
					return SftpFileType.Directory;
				}
				else if (type == S_IFLNK )
				{
					return SftpFileType.Symlink;
				}
				else if (type == S_IFBLK )
				{
					return SftpFileType.BlockDevice;
				}
				else if (type == S_IFCHR )
				{
					return SftpFileType.CharacterDevice;
				}
				else if (type == S_IFSOCK )
				{
					return SftpFileType.Socket;
				}
				else
				{
					return SftpFileType.Unknown;
				}
			}
		}

		/// <summary>
		/// Gets the name of the user.
		/// </summary>
		public String UserName
		{
			get
			{
				return this.attributes.UserName;
			} 
		}

		/// <summary>
		/// Gets the user id
		/// </summary>
		public int UserId
		{
			get
			{
				return this.attributes.UserId;
			} 
		}


		/// <summary>
		/// Determines if file name matches pattern, supporting wildcards
		/// * (matches an zero or more characters)
		/// ? (exactly one character)
		/// </summary>
		/// <param name="pattern">
		/// The pattern to match.
		/// </param>
		/// <returns>
		/// Returns <c>true</c> if the name mtaches the pattern, or <c>false</c> otherwise.
		/// </returns>
		public bool Matches(String pattern)
		{
			return Matches(pattern,false);
		}

		/// <summary>
		/// Determines if file name matches pattern, supporting wildcards
		/// * (matches an zero or more characters)
		/// ? (exactly one character)
		/// </summary>
		/// <param name="pattern">
		/// The search pattern.
		/// </param>
		/// <param name="ignoreCase">
		/// A value indicating whether to ignore case-sensitivity in matching.
		/// </param>
		/// <returns>
		/// Returns <c>true</c> if the name matches the pattern, or
		/// <c>false</c> otherwise.
		/// </returns>
		public bool Matches(String pattern, bool ignoreCase)
		{
			return FileSystemPath.MaskToRegex( pattern, !ignoreCase ).IsMatch( this.Name );
		}

		/// <summary>
		/// Determines whether this file system item matches the specified search
		/// conditions.
		/// </summary>
		/// <param name="conditions">
		/// The search conditions.
		/// </param>
		/// <returns>
		/// Returns <c>true</c> if <see cref="Dalratra.IO.IFileInfo.Name"/> matches
		/// the pattern, or <c>false</c> otherwise.
		/// </returns>
		public bool Matches(SearchCondition conditions)
		{
			// A null condition set matches every entry.
			return (conditions == null) || conditions.Matches( this );
		}

		#endregion
	}
}
