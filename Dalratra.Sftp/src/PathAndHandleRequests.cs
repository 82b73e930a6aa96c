using System;
using System.Globalization;
using Dalratra.Net;

/// <summary>
/// SSH_FXP_INIT: the highest protocol version the client speaks; it carries no request id.
/// </summary>
internal class InitRequest : ResponsePacket
{
	readonly int m_Version;

	public InitRequest(int maxSupportedVersion)
	{
		this.m_Version = maxSupportedVersion;
	}

	public override string ToString()
	{
		return string.Format(CultureInfo.InvariantCulture, "SSH_FXP_INIT, Version:{0}", this.m_Version);
	}

	public override void WriteTo(PacketWriter data)
	{
		ResponsePacket.Write(data, (byte)SftpPacketType.SSH_FXP_INIT);
		ResponsePacket.Write(data, (uint)this.m_Version);
	}
}

/// <summary>
/// Requests made of a type, an id and one path: OPENDIR, READLINK, REALPATH and REMOVE.
/// </summary>
internal class PathRequest : ResponsePacket
{
	readonly SftpPacketType m_Type;
	readonly uint m_ID;
	readonly string m_Path;

	protected PathRequest(SftpPacketType type, uint id, string path)
	{
		this.m_Type = type;
		this.m_ID = id;
		this.m_Path = path;
	}

	public override string ToString()
	{
		return string.Format(CultureInfo.InvariantCulture, "{0}, Path:'{1}', Id:{2}", this.m_Type, this.m_Path, this.m_ID);
	}

	public override void WriteTo(PacketWriter data)
	{
		ResponsePacket.Write(data, (byte)this.m_Type);
		ResponsePacket.Write(data, this.m_ID);
		ResponsePacket.Write(data, this.m_Path);
	}
}

internal class OpenDirectoryRequest : PathRequest
{
	public OpenDirectoryRequest(uint id, string path) : base(SftpPacketType.SSH_FXP_OPENDIR, id, path) { }
}

internal class ReadLinkRequest : PathRequest
{
	public ReadLinkRequest(uint id, string path) : base(SftpPacketType.SSH_FXP_READLINK, id, path) { }
}

internal class RealPathRequest : PathRequest
{
	public RealPathRequest(uint id, string path) : base(SftpPacketType.SSH_FXP_REALPATH, id, path) { }
}

/// <summary>
/// SSH_FXP_REMOVE: deletes one file.
/// </summary>
internal class RemoveFileRequest : PathRequest
{
	public RemoveFileRequest(uint id, string path) : base(SftpPacketType.SSH_FXP_REMOVE, id, path) { }
}

/// <summary>
/// Requests made of a type, an id and one handle: CLOSE and READDIR.
/// </summary>
internal class HandleRequest : ResponsePacket
{
	readonly SftpPacketType m_Type;
	readonly uint m_ID;
	readonly byte[] m_Handle;

	protected HandleRequest(SftpPacketType type, uint id, byte[] handle)
	{
		this.m_Type = type;
		this.m_ID = id;
		this.m_Handle = handle;
	}

	public override string ToString()
	{
		return string.Format(CultureInfo.InvariantCulture, "{0}, Handle:0x{1}, Id:{2}",
			this.m_Type, ResponsePacket.ToHexString(this.m_Handle), this.m_ID);
	}

	public override void WriteTo(PacketWriter data)
	{
		ResponsePacket.Write(data, (byte)this.m_Type);
		ResponsePacket.Write(data, this.m_ID);
		ResponsePacket.Write(data, this.m_Handle, false);
	}
}

internal class CloseRequest : HandleRequest
{
	public CloseRequest(uint id, byte[] handle) : base(SftpPacketType.SSH_FXP_CLOSE, id, handle) { }
}

internal class ReadDirectoryRequest : HandleRequest
{
	public ReadDirectoryRequest(uint id, byte[] handle) : base(SftpPacketType.SSH_FXP_READDIR, id, handle) { }
}

/// <summary>
/// SSH_FXP_FSTAT: from version 4 the request also names the attributes wanted.
/// </summary>
internal class FStatRequest : HandleRequest
{
	readonly int m_Version;

	public FStatRequest(uint id, byte[] handle, int version) : base(SftpPacketType.SSH_FXP_FSTAT, id, handle)
	{
		this.m_Version = version;
	}

	public override void WriteTo(PacketWriter data)
	{
		base.WriteTo(data);
		if (this.m_Version >= 4)
		{
			ResponsePacket.Write(data, (uint)SftpAttributeFlags.Supported4);
		}
	}
}

/// <summary>
/// SSH_FXP_READ: handle, 64-bit offset and the number of bytes wanted.
/// </summary>
internal class ReadRequest : HandleRequest
{
	readonly long m_Offset;
	readonly int m_Length;

	public ReadRequest(uint id, byte[] handle, long offset, int length) : base(SftpPacketType.SSH_FXP_READ, id, handle)
	{
		this.m_Offset = offset;
		this.m_Length = length;
	}

	public override string ToString()
	{
		return string.Format(CultureInfo.InvariantCulture, "{0}, Offset:{1}, Count:{2}", base.ToString(), this.m_Offset, this.m_Length);
	}

	public override void WriteTo(PacketWriter data)
	{
		base.WriteTo(data);
		ResponsePacket.Write(data, this.m_Offset);
		ResponsePacket.Write(data, (uint)this.m_Length);
	}
}

/// <summary>
/// SSH_FXP_OPEN: path, open flags and the attributes for a newly created file (none set).
/// </summary>
internal class OpenRequest : PathRequest
{
	readonly SftpOpenFlags m_Flags;
	readonly int m_Version;

	public OpenRequest(uint id, string path, SftpOpenFlags flags, int version) : base(SftpPacketType.SSH_FXP_OPEN, id, path)
	{
		this.m_Flags = flags;
		this.m_Version = version;
	}

	public override string ToString()
	{
		return string.Format(CultureInfo.InvariantCulture, "{0}, Flags:{1}", base.ToString(), this.m_Flags);
	}

	public override void WriteTo(PacketWriter data)
	{
		base.WriteTo(data);
		ResponsePacket.Write(data, (uint)this.m_Flags);
		new SftpFileAttributes().Serialize(data, this.m_Version);
	}
}

/// <summary>
/// SSH_FXP_MKDIR: path and the attributes of the new directory (none set).
/// </summary>
internal class MakeDirectoryRequest : PathRequest
{
	readonly int m_Version;

	public MakeDirectoryRequest(uint id, string path, int version) : base(SftpPacketType.SSH_FXP_MKDIR, id, path)
	{
		this.m_Version = version;
	}

	public override void WriteTo(PacketWriter data)
	{
		base.WriteTo(data);
		new SftpFileAttributes().Serialize(data, this.m_Version);
	}
}
