using System;
using System.IO;

/// <summary>
/// A forward-only stream over an open remote file handle: reads and writes go to the server at
/// the stream's position; closing the stream closes the handle.
/// </summary>
internal class SftpFileStream : Stream
{
	// Keeps each request and reply well below the session's 1 MiB frame limit.
	const int MaxBlock = 32768;

	readonly SftpSession m_Session;
	readonly bool m_Writing;
	SftpHandle m_Handle;
	long m_Position;

	public SftpFileStream(SftpSession session, SftpHandle handle, bool writing)
	{
		this.m_Session = session;
		this.m_Handle = handle;
		this.m_Writing = writing;
	}

	public override bool CanRead { get { return this.m_Handle != null && !this.m_Writing; } }
	public override bool CanWrite { get { return this.m_Handle != null && this.m_Writing; } }
	public override bool CanSeek { get { return false; } }
	public override long Length { get { throw new NotSupportedException(); } }

	public override long Position
	{
		get { return this.m_Position; }
		set { throw new NotSupportedException(); }
	}

	public override int Read(byte[] buffer, int offset, int count)
	{
		if (!CanRead)
			throw new NotSupportedException("The stream does not support reading.");
		byte[] data = this.m_Session.Read(this.m_Handle, this.m_Position, Math.Min(count, MaxBlock));
		Array.Copy(data, 0, buffer, offset, data.Length);
		this.m_Position += data.Length;
		return data.Length;
	}

	public override void Write(byte[] buffer, int offset, int count)
	{
		if (!CanWrite)
			throw new NotSupportedException("The stream does not support writing.");
		while (count > 0)
		{
			int block = Math.Min(count, MaxBlock);
			this.m_Session.Write(this.m_Handle, this.m_Position, buffer, offset, block);
			this.m_Position += block;
			offset += block;
			count -= block;
		}
	}

	public override void Flush()
	{
	}

	public override long Seek(long offset, SeekOrigin origin)
	{
		throw new NotSupportedException();
	}

	public override void SetLength(long value)
	{
		throw new NotSupportedException();
	}

	protected override void Dispose(bool disposing)
	{
		SftpHandle handle = this.m_Handle;
		this.m_Handle = null;
		if (handle != null && disposing)
		{
			this.m_Session.Close(handle, false);
		}
		base.Dispose(disposing);
	}
}
