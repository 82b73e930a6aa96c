using System;
using System.Globalization;
using System.Text;
using Dalratra.Net;

/// <summary>
/// SSH_FXP_STATUS: request id, status code, then (from version 3) a message and a language tag.
/// </summary>
internal class StatusReply : ResponsePacket
{
	readonly uint m_ID;
	readonly uint m_Status;
	readonly string m_Message;

	public StatusReply(byte[] buffer, int offset, int length, Encoding encoding)
	{
		PacketReader data = new PacketReader(buffer, offset, length, encoding);
		this.m_ID = data.ReadUInt32();
		this.m_Status = data.ReadUInt32();
		// Servers speaking versions 1 and 2 end the packet after the code.
		if (data.RemainingBytes > 0)
		{
			this.m_Message = data.ReadString();
		}
	}

	public uint Status
	{
		get { return this.m_Status; }
	}

	public string Message
	{
		get { return this.m_Message; }
	}

	public override string ToString()
	{
		return string.Format(CultureInfo.InvariantCulture,
			"SSH_FXP_STATUS, Code:{0}, Message:'{1}', Id:{2}", this.m_Status, this.m_Message, this.m_ID);
	}
}

/// <summary>
/// SSH_FXP_HANDLE: request id and the handle string.
/// </summary>
internal class HandleReply : ResponsePacket
{
	readonly uint m_ID;
	readonly byte[] m_Handle;

	public HandleReply(byte[] buffer, int offset, int length, Encoding encoding)
	{
		PacketReader data = new PacketReader(buffer, offset, length, encoding);
		this.m_ID = data.ReadUInt32();
		this.m_Handle = data.ReadBinary();
	}

	public byte[] Handle
	{
		get { return this.m_Handle; }
	}

	public override string ToString()
	{
		return string.Format(CultureInfo.InvariantCulture,
			"SSH_FXP_HANDLE, Handle:0x{0}, Id:{1}", ResponsePacket.ToHexString(this.m_Handle), this.m_ID);
	}
}

/// <summary>
/// SSH_FXP_DATA: request id and the bytes read.
/// </summary>
internal class DataReply : ResponsePacket
{
	readonly uint m_ID;
	readonly byte[] m_Data;

	public DataReply(byte[] buffer, int offset, int length, Encoding encoding)
	{
		PacketReader data = new PacketReader(buffer, offset, length, encoding);
		this.m_ID = data.ReadUInt32();
		this.m_Data = data.ReadBinary();
	}

	public byte[] Data
	{
		get { return this.m_Data; }
	}

	public override string ToString()
	{
		return string.Format(CultureInfo.InvariantCulture,
			"SSH_FXP_DATA, Count:{0} byte{1}, Id:{2}", this.m_Data.Length, this.m_Data.Length == 1 ? "" : "s", this.m_ID);
	}
}

/// <summary>
/// SSH_FXP_NAME: request id, a count, then that many entries (name, long name below version 4,
/// attributes). Entries get full paths under the directory they were listed from.
/// </summary>
internal class NameReply : ResponsePacket
{
	readonly uint m_ID;
	readonly SftpFileInfo[] m_Names;

	public NameReply(SftpFileSystem fileSystem, string fileName, byte[] buffer, int offset, int length,
		Encoding encoding, int version, bool ignoreFileNameEncoding)
	{
		PacketReader data = new PacketReader(buffer, offset, length, encoding);
		this.m_ID = data.ReadUInt32();
		uint count = data.ReadUInt32();
		// Each entry takes at least a few bytes, so a count beyond the packet size is corrupt.
		if (count > data.RemainingBytes)
		{
			throw new SftpException("Message with invalid name count was received.", SftpExceptionStatus.InvalidResponse);
		}
		this.m_Names = new SftpFileInfo[count];
		for (int i = 0; i < this.m_Names.Length; i++)
		{
			this.m_Names[i] = new SftpFileInfo(fileSystem, fileName, data, version, ignoreFileNameEncoding);
		}
	}

	public SftpFileInfo[] Names
	{
		get { return this.m_Names; }
	}

	public override string ToString()
	{
		return string.Format(CultureInfo.InvariantCulture,
			"SSH_FXP_NAME, Count:{0}, Id:{1}", this.m_Names.Length, this.m_ID);
	}
}

/// <summary>
/// SSH_FXP_ATTRS: request id and the attributes, encoded for the negotiated version.
/// </summary>
internal class AttributesReply : ResponsePacket
{
	readonly uint m_ID;
	readonly SftpFileAttributes m_Attributes;

	public AttributesReply(byte[] buffer, int offset, int length, Encoding encoding, int version)
	{
		PacketReader data = new PacketReader(buffer, offset, length, encoding);
		this.m_ID = data.ReadUInt32();
		this.m_Attributes = new SftpFileAttributes(data, version);
	}

	public SftpFileAttributes Attributes
	{
		get { return this.m_Attributes; }
	}

	public override string ToString()
	{
		return string.Format(CultureInfo.InvariantCulture, "SSH_FXP_ATTRS, Id:{0}", this.m_ID);
	}
}
