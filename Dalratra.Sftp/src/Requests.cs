/*
 * Builds SFTP request packets and parses the server's version reply. Each request class takes
 * everything it sends in its constructor and keeps it in readonly fields, so an instance always
 * writes the same bytes. WriteTo emits the packet type byte, then the request id, then the
 * request's own fields in a fixed order through the ResponsePacket.Write helpers, while ToString
 * gives a one-line description for logging. VersionResponse works the other way: it reads a
 * received buffer through PacketReader, rejects any packet whose type is not SSH_FXP_VERSION, and
 * then collects the version and any extension pairs.
 */
using System;
using System.Text;
using Dalratra.Net;
using System.Globalization;

internal class RemoveRequest : ResponsePacket
{
	readonly string m_Destination;
	readonly string m_Path;
	readonly uint m_ID;

	public RemoveRequest(uint id,
		string path, string dest)
	{
		this.m_ID = id;
		this.m_Destination = dest;
		this.m_Path = path;
	}

	public override string ToString()
	{
		return string.Format(
			CultureInfo.InvariantCulture,
			"SSH_FXP_REMOVE, Old:'{0}', New:'{1}', Id{2}",
			this.m_Path,
			this.m_Destination,
			this.m_ID);
	}

	public override void WriteTo(PacketWriter data)
	{
		// After the type byte the order is fixed: request id, then m_Path, then m_Destination, so
		// swapping the last two writes would swap the two paths on the wire.
		ResponsePacket.Write(data, (byte)SftpPacketType.SSH_FXP_RENAME);
		ResponsePacket.Write(data, this.m_ID);
		ResponsePacket.Write(data, this.m_Path);
		ResponsePacket.Write(data, this.m_Destination);
	}
}

internal class RmDirRequest : ResponsePacket
{
	readonly string m_Path;
	readonly uint m_ID;

	public RmDirRequest(uint id, string path)
	{
		this.m_ID = id;
		this.m_Path = path;
	}

	public override string ToString()
	{
		return string.Format(
			CultureInfo.InvariantCulture,
			"SSH_FXP_RMDIR, Path:'{0}', Id:{1}",
			this.m_Path,
			this.m_ID);
	}

	public override void WriteTo(PacketWriter data)
	{
		ResponsePacket.Write(data, (byte)SftpPacketType.SSH_FXP_RMDIR);
		ResponsePacket.Write(data, this.m_ID);
		ResponsePacket.Write(data, this.m_Path);
	}
}

internal class SetStatRequest : ResponsePacket
{
	readonly SftpFileAttributes m_Attributes;
	readonly string m_Path;
	readonly uint m_ID;
	readonly int m_Version;

	public SetStatRequest(uint id,
		string path, SftpFileAttributes attr, int version)
	{
		this.m_Version = version;
		this.m_ID = id;
		this.m_Path = path;
		this.m_Attributes = attr;
	}

	public override string ToString()
	{
		return string.Format(
			CultureInfo.InvariantCulture,
			"SSH_FXP_SETSTAT, Path:'{0}', Id:{1}",
			this.m_Path,
			this.m_ID);
	}

	public override void WriteTo(PacketWriter data)
	{
		ResponsePacket.Write(data, (byte)SftpPacketType.SSH_FXP_SETSTAT);
		ResponsePacket.Write(data, this.m_ID);
		ResponsePacket.Write(data, this.m_Path);
		// Attributes go last, and their encoding is left to Serialize, which receives the version
		// given to the constructor.
		this.m_Attributes.Serialize(data, this.m_Version);
	}
}

internal class StatRequest : ResponsePacket
{
	readonly bool m_FollowLinks;
	readonly string m_Path;
	readonly uint m_ID;

	public StatRequest(uint id,
		string path, bool followLinks, int version)
	{
		this.m_ID = id;
		this.m_Path = path;
		this.m_FollowLinks = followLinks;
	}

	public override string ToString()
	{
		if (this.m_FollowLinks)
		{
			return string.Format(
				CultureInfo.InvariantCulture,
				"SSH_FXP_STAT, Path:'{0}', Id:{1}",
				this.m_Path,
				this.m_ID);
		}
		else
		{
			return string.Format(
				CultureInfo.InvariantCulture,
				"SSH_FXP_LSTAT, Path:'{0}', Id:{1}",
				this.m_Path,
				this.m_ID);
		}
	}

	public override void WriteTo(PacketWriter data)
	{
		// followLinks only chooses the type byte, SSH_FXP_STAT when true and SSH_FXP_LSTAT when
		// false; the id and path that follow are identical for both.
		if (this.m_FollowLinks)
		{
			ResponsePacket.Write(data, (byte)SftpPacketType.SSH_FXP_STAT);
		}
		else
		{
			ResponsePacket.Write(data, (byte)SftpPacketType.SSH_FXP_LSTAT);
		}
		ResponsePacket.Write(data, this.m_ID);
		ResponsePacket.Write(data, this.m_Path);
	}
}

internal class VersionResponse : ResponsePacket
{
	readonly int m_Version;
	readonly System.Collections.Hashtable m_Extensions = new System.Collections.Hashtable();

	public VersionResponse(byte[] buff, int index, int length, Encoding encoding)
	{
		PacketReader data = new PacketReader(buff, index, length, encoding);
		// The type byte is checked before any field is read, so any other reply raises
		// InvalidOperationException instead of being parsed as a version.
		if (data.Type != (byte)SftpPacketType.SSH_FXP_VERSION)
		{
			throw new InvalidOperationException("Invalid message.");
		}
		this.m_Version = (int)data.ReadUInt32();
		// Extensions fill the rest of the packet as name/value string pairs, read until no bytes
		// remain; a reply with none leaves the table empty.
		while (data.RemainingBytes > 0)
		{
			String extName = data.ReadString();
			String extValue = data.ReadString();

			// Hashtable.Add throws ArgumentException if the same extension name arrives twice.
			this.m_Extensions.Add(extName, extValue);
		}
	}

	public string GetExtension(string extension)
	{
		// A name that was not received gives null, since the Hashtable indexer returns null for a
		// missing key.
		return this.m_Extensions[extension] as string;
	}

	public string[] ExtensionNames()
	{
		// The names come back in the hashtable's own order, not the order they arrived in.
		string[] keys = new string[this.m_Extensions.Keys.Count];
		this.m_Extensions.Keys.CopyTo(keys, 0);
		return keys;
	}

	public override string ToString()
	{
		return string.Format(
			CultureInfo.InvariantCulture,
			"SSH_FXP_VERSION, Version:{0}, {1} extension{2}",
			this.m_Version,
			this.m_Extensions.Count,
			this.m_Extensions.Count == 1 ? "" : "s");
	}

	public int Version
	{
		get { return this.m_Version; }
	}
}

internal class WriteRequest : ResponsePacket
{
	readonly byte[] m_Data;
	readonly int m_DataCount;
	readonly int m_DataOffset;
	readonly byte[] m_Handle;
	readonly long m_Offset;
	readonly uint m_ID;

	public WriteRequest(uint id,
		byte[] handle, long offset, byte[] data, int index, int length)
	{
		this.m_ID = id;
		this.m_Handle = handle;
		this.m_Offset = offset;
		// The caller's array is kept by reference, not copied, so changing it before WriteTo runs
		// changes what is sent.
		this.m_Data = data;
		this.m_DataOffset = index;
		this.m_DataCount = length;
	}

	public override string ToString()
	{
		return string.Format(
			CultureInfo.InvariantCulture,
			"SSH_FXP_WRITE, Handle:0x{0}, Offset:{1}, Count:{2} byte{3}, Id:{4}",
			ResponsePacket.ToHexString(this.m_Handle),
			this.m_Offset,
			this.m_DataCount,
			this.m_DataCount == 1 ? "" : "s",
			this.m_ID);
	}

	public override void WriteTo(PacketWriter data)
	{
		ResponsePacket.Write(data, (byte)SftpPacketType.SSH_FXP_WRITE);
		ResponsePacket.Write(data, this.m_ID);
		ResponsePacket.Write(data, this.m_Handle, false);
		ResponsePacket.Write(data, this.m_Offset);
		// Only the slice of m_Data starting at m_DataOffset for m_DataCount bytes is written;
		// m_Offset, written before it, is the position in the remote file.
		ResponsePacket.Write(data, this.m_Data, this.m_DataOffset, this.m_DataCount, false);
	}
}
