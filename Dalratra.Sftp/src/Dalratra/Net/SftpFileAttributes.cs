using System;

namespace Dalratra.Net
{
	/// <summary>
	/// The attributes of a remote file (size, owner, permissions, times) as the SFTP ATTRS
	/// structure carries them. Only the values that were received or set are sent back.
	/// </summary>
	[Serializable]
	public class SftpFileAttributes
	{
		static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		SftpAttributeFlags flags;
		byte type = 5;
		long size;
		int userId;
		int groupId;
		string userName;
		string groupName;
		uint permissions;
		long accessTime;
		long modifyTime;

		/// <summary>
		/// Creates an empty set; only the values assigned afterwards are sent.
		/// </summary>
		public SftpFileAttributes()
		{
		}

		/// <summary>
		/// Creates a set that carries only POSIX permissions, e.g. 0x1ED for 0755. File-type bits
		/// (0x4000 directory) may be included.
		/// </summary>
		public SftpFileAttributes(uint permissions)
		{
			this.permissions = permissions;
			this.flags = SftpAttributeFlags.SSH_FILEXFER_ATTR_PERMISSIONS;
		}

		/// <summary>
		/// Reads the ATTRS structure in the layout of the given protocol version: version 3 has
		/// numeric owners and 32-bit times, version 4 a type byte, owner names and 64-bit times.
		/// </summary>
		internal SftpFileAttributes(PacketReader reader, int protocolVersion)
		{
			this.flags = (SftpAttributeFlags)reader.ReadUInt32();
			if (protocolVersion >= 4)
			{
				this.type = reader.ReadByte();
			}
			if (Has(SftpAttributeFlags.SSH_FILEXFER_ATTR_SIZE))
			{
				this.size = (long)reader.ReadUInt64();
			}
			if (protocolVersion < 4)
			{
				if (Has(SftpAttributeFlags.SSH_FILEXFER_ATTR_UIDGID))
				{
					this.userId = (int)reader.ReadUInt32();
					this.groupId = (int)reader.ReadUInt32();
				}
				if (Has(SftpAttributeFlags.SSH_FILEXFER_ATTR_PERMISSIONS))
				{
					this.permissions = reader.ReadUInt32();
				}
				if (Has(SftpAttributeFlags.SSH_FILEXFER_ATTR_ACMODTIME))
				{
					this.accessTime = reader.ReadUInt32();
					this.modifyTime = reader.ReadUInt32();
					// Version 3 has one flag for both times; keep them apart as version 4 does.
					this.flags |= SftpAttributeFlags.SSH_FILEXFER_ATTR_MODIFYTIME;
				}
			}
			else
			{
				bool subSeconds = Has(SftpAttributeFlags.SSH_FILEXFER_ATTR_SUBSECOND_TIMES);
				if (Has(SftpAttributeFlags.SSH_FILEXFER_ATTR_OWNERGROUP))
				{
					this.userName = reader.ReadString();
					this.groupName = reader.ReadString();
				}
				if (Has(SftpAttributeFlags.SSH_FILEXFER_ATTR_PERMISSIONS))
				{
					this.permissions = reader.ReadUInt32();
				}
				this.accessTime = ReadTime(reader, SftpAttributeFlags.SSH_FILEXFER_ATTR_ACCESSTIME, subSeconds);
				ReadTime(reader, SftpAttributeFlags.SSH_FILEXFER_ATTR_CREATETIME, subSeconds);
				this.modifyTime = ReadTime(reader, SftpAttributeFlags.SSH_FILEXFER_ATTR_MODIFYTIME, subSeconds);
				if (Has(SftpAttributeFlags.SSH_FILEXFER_ATTR_ACL))
				{
					reader.ReadBinary();
				}
				// The type byte replaces the file-type bits of the mode in version 4.
				if ((this.permissions & 0xF000) == 0)
				{
					switch (this.type)
					{
						case 1: this.permissions |= 0x8000; break;
						case 2: this.permissions |= 0x4000; break;
						case 3: this.permissions |= 0xA000; break;
					}
				}
			}
			if (Has(SftpAttributeFlags.SSH_FILEXFER_ATTR_EXTENDED))
			{
				uint count = reader.ReadUInt32();
				for (uint i = 0; i < count; i++)
				{
					reader.ReadBinary();
					reader.ReadBinary();
				}
			}
		}

		long ReadTime(PacketReader reader, SftpAttributeFlags flag, bool subSeconds)
		{
			if (!Has(flag))
			{
				return 0;
			}
			long seconds = (long)reader.ReadUInt64();
			if (subSeconds)
			{
				reader.ReadUInt32();
			}
			return seconds;
		}

		bool Has(SftpAttributeFlags flag)
		{
			return (this.flags & flag) == flag;
		}

		/// <summary>
		/// Writes the values that are set, in the layout of the negotiated version. Version 3
		/// can only send both times together; when only the write time is set it is used for the
		/// access time as well.
		/// </summary>
		internal void Serialize(PacketWriter writer, int version)
		{
			bool hasSize = Has(SftpAttributeFlags.SSH_FILEXFER_ATTR_SIZE);
			bool hasPermissions = Has(SftpAttributeFlags.SSH_FILEXFER_ATTR_PERMISSIONS);
			bool hasAccess = Has(SftpAttributeFlags.SSH_FILEXFER_ATTR_ACCESSTIME);
			bool hasModify = Has(SftpAttributeFlags.SSH_FILEXFER_ATTR_MODIFYTIME);
			uint outFlags = 0;
			if (hasSize) outFlags |= (uint)SftpAttributeFlags.SSH_FILEXFER_ATTR_SIZE;
			if (hasPermissions) outFlags |= (uint)SftpAttributeFlags.SSH_FILEXFER_ATTR_PERMISSIONS;
			if (version < 4)
			{
				if (hasAccess || hasModify) outFlags |= (uint)SftpAttributeFlags.SSH_FILEXFER_ATTR_ACMODTIME;
				ResponsePacket.Write(writer, outFlags);
				if (hasSize) ResponsePacket.Write(writer, this.size);
				if (hasPermissions) ResponsePacket.Write(writer, this.permissions);
				if (hasAccess || hasModify)
				{
					ResponsePacket.Write(writer, (uint)(hasAccess ? this.accessTime : this.modifyTime));
					ResponsePacket.Write(writer, (uint)(hasModify ? this.modifyTime : this.accessTime));
				}
			}
			else
			{
				if (hasAccess) outFlags |= (uint)SftpAttributeFlags.SSH_FILEXFER_ATTR_ACCESSTIME;
				if (hasModify) outFlags |= (uint)SftpAttributeFlags.SSH_FILEXFER_ATTR_MODIFYTIME;
				ResponsePacket.Write(writer, outFlags);
				ResponsePacket.Write(writer, this.type);
				if (hasSize) ResponsePacket.Write(writer, this.size);
				if (hasPermissions) ResponsePacket.Write(writer, this.permissions);
				if (hasAccess) ResponsePacket.Write(writer, this.accessTime);
				if (hasModify) ResponsePacket.Write(writer, this.modifyTime);
			}
		}

		/// <summary>
		/// Writes the attributes in the version 3 layout.
		/// </summary>
		internal void WriteTo(PacketWriter writer)
		{
			Serialize(writer, 3);
		}

		static DateTime ToDateTime(long seconds)
		{
			return Epoch.AddSeconds(seconds).ToLocalTime();
		}

		static long ToSeconds(DateTime value)
		{
			return (long)Math.Floor((value.ToUniversalTime() - Epoch).TotalSeconds);
		}

		/// <summary>
		/// Gets the last access time (local time), or DateTime.MinValue when the server sent none.
		/// </summary>
		public DateTime Accessed
		{
			get { return Has(SftpAttributeFlags.SSH_FILEXFER_ATTR_ACCESSTIME) ? ToDateTime(this.accessTime) : DateTime.MinValue; }
			internal set
			{
				this.accessTime = ToSeconds(value);
				this.flags |= SftpAttributeFlags.SSH_FILEXFER_ATTR_ACCESSTIME;
			}
		}

		/// <summary>
		/// Gets or sets the last write time (local time), or DateTime.MinValue when unknown.
		/// </summary>
		public DateTime LastWriteTime
		{
			get { return Has(SftpAttributeFlags.SSH_FILEXFER_ATTR_MODIFYTIME) ? ToDateTime(this.modifyTime) : DateTime.MinValue; }
			set
			{
				this.modifyTime = ToSeconds(value);
				this.flags |= SftpAttributeFlags.SSH_FILEXFER_ATTR_MODIFYTIME;
			}
		}

		/// <summary>
		/// Gets the size in bytes.
		/// </summary>
		public long Size
		{
			get { return this.size; }
		}

		/// <summary>
		/// Gets the numeric owner (version 3 servers).
		/// </summary>
		public int UserId
		{
			get { return this.userId; }
		}

		/// <summary>
		/// Gets the numeric group (version 3 servers).
		/// </summary>
		public int GroupId
		{
			get { return this.groupId; }
		}

		/// <summary>
		/// Gets the owner name (version 4 servers), or null.
		/// </summary>
		public string UserName
		{
			get { return this.userName; }
		}

		/// <summary>
		/// Gets the group name (version 4 servers), or null.
		/// </summary>
		public string GroupName
		{
			get { return this.groupName; }
		}

		/// <summary>
		/// Gets the whole POSIX mode, file-type bits included.
		/// </summary>
		public uint RawPermissions
		{
			get { return this.permissions; }
		}

		/// <summary>
		/// Gets the permission bits of the mode (0 to 07777).
		/// </summary>
		public SftpFilePermissions FilePermissions
		{
			get { return (SftpFilePermissions)(this.permissions & 0xFFF); }
		}
	}
}
