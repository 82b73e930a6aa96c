using System;
using System.Globalization;
using System.IO;
using System.Text;
using Dalratra.Net;

/// <summary>
/// Reads the fields of one SFTP packet (draft-ietf-secsh-filexfer-02): the type byte is read at
/// construction, then big-endian integers and length-prefixed strings in wire order.
/// </summary>
internal class PacketReader
{
	readonly byte[] m_Buffer;
	readonly int m_End;
	readonly Encoding m_Encoding;
	readonly byte m_Type;
	int m_Position;

	public PacketReader(byte[] buffer, int index, int length, Encoding encoding)
	{
		this.m_Buffer = buffer;
		this.m_Position = index;
		this.m_End = index + length;
		this.m_Encoding = encoding;
		this.m_Type = ReadByte();
	}

	public byte Type
	{
		get { return this.m_Type; }
	}

	public int RemainingBytes
	{
		get { return this.m_End - this.m_Position; }
	}

	public byte[] GetBuffer()
	{
		return this.m_Buffer;
	}

	/// <summary>
	/// Absolute index into the buffer returned by GetBuffer.
	/// </summary>
	public int GetPosition()
	{
		return this.m_Position;
	}

	public int GetRemaining()
	{
		return this.RemainingBytes;
	}

	public byte ReadByte()
	{
		Ensure(1);
		return this.m_Buffer[this.m_Position++];
	}

	public uint ReadUInt32()
	{
		Ensure(4);
		uint value = SftpSession.ParseUInt32(this.m_Buffer, this.m_Position);
		this.m_Position += 4;
		return value;
	}

	public ulong ReadUInt64()
	{
		ulong high = ReadUInt32();
		return (high << 32) | ReadUInt32();
	}

	public byte[] ReadBytes(int count)
	{
		Ensure(count);
		byte[] data = new byte[count];
		Array.Copy(this.m_Buffer, this.m_Position, data, 0, count);
		this.m_Position += count;
		return data;
	}

	/// <summary>
	/// A length-prefixed byte string, such as a handle or file data.
	/// </summary>
	public byte[] ReadBinary()
	{
		uint length = ReadUInt32();
		if (length > int.MaxValue)
		{
			Ensure(-1);
		}
		return ReadBytes((int)length);
	}

	public string ReadString()
	{
		byte[] data = ReadBinary();
		return this.m_Encoding.GetString(data, 0, data.Length);
	}

	/// <summary>
	/// A field that runs past the end of the packet is a protocol error, not an index error.
	/// </summary>
	void Ensure(int count)
	{
		if (count < 0 || count > this.m_End - this.m_Position)
		{
			throw new SftpException("Truncated message was received.", SftpExceptionStatus.InvalidResponse);
		}
	}
}

/// <summary>
/// The buffer one packet is serialized into; the text encoding applies to string fields.
/// </summary>
internal class PacketWriter : MemoryStream
{
	Encoding m_Encoding;

	public PacketWriter(Encoding encoding)
	{
		this.m_Encoding = encoding;
	}

	public Encoding Encoding
	{
		get { return this.m_Encoding; }
	}

	public void SetEncoding(Encoding encoding)
	{
		this.m_Encoding = encoding;
	}
}

/// <summary>
/// Base of every SFTP packet: requests override WriteTo, replies parse themselves in their
/// constructors. The static writers emit the wire types in big-endian order.
/// </summary>
internal abstract class ResponsePacket
{
	public virtual void WriteTo(PacketWriter data)
	{
		throw new InvalidOperationException(GetType().Name + " is not sent to the server.");
	}

	public static void Write(PacketWriter data, byte value)
	{
		data.WriteByte(value);
	}

	public static void Write(PacketWriter data, uint value)
	{
		data.WriteByte((byte)(value >> 24));
		data.WriteByte((byte)(value >> 16));
		data.WriteByte((byte)(value >> 8));
		data.WriteByte((byte)value);
	}

	public static void Write(PacketWriter data, long value)
	{
		Write(data, (uint)((ulong)value >> 32));
		Write(data, (uint)value);
	}

	public static void Write(PacketWriter data, string value)
	{
		Write(data, data.Encoding.GetBytes(value), false);
	}

	/// <summary>
	/// Without raw the bytes go out as an SFTP string (uint32 length first); with raw only the
	/// bytes themselves are written.
	/// </summary>
	public static void Write(PacketWriter data, byte[] value, bool raw)
	{
		Write(data, value, 0, value.Length, raw);
	}

	public static void Write(PacketWriter data, byte[] value, int offset, int count, bool raw)
	{
		if (!raw)
		{
			Write(data, (uint)count);
		}
		data.Write(value, offset, count);
	}

	public static string ToHexString(byte[] data)
	{
		return BitConverter.ToString(data).Replace("-", "");
	}
}

/// <summary>
/// The opaque handle the server returned for an open file or directory.
/// </summary>
internal class SftpHandle
{
	readonly byte[] m_Handle;

	public SftpHandle(byte[] handle)
	{
		this.m_Handle = handle;
	}

	public byte[] GetValue()
	{
		return this.m_Handle;
	}
}

/// <summary>
/// A transfer in progress; Cancel(state) flags the ones whose Context is that state.
/// </summary>
internal class PendingOperation
{
	readonly object m_Context;
	volatile bool m_Canceled;

	public PendingOperation(object context)
	{
		this.m_Context = context;
	}

	public object Context
	{
		get { return this.m_Context; }
	}

	/// <summary>
	/// Set when the operation has been asked to stop.
	/// </summary>
	public bool Canceled
	{
		get { return this.m_Canceled; }
		set { this.m_Canceled = value; }
	}
}
