/*
 * Wraps an FTP data stream so that an FtpException from Read, Write or Close reaches the caller as
 * the result of ToWebException, while every other member forwards unchanged. Close is the only
 * member that touches the file system, and it disconnects only after the inner stream has been
 * closed.
 */
using System.IO;
using Dalratra.Net;

/// <summary>
/// Passes every call to the inner stream, turns FtpException through ToWebException on read, write and close,
/// and owns the file system connection.
/// </summary>
internal class FtpStreamWrapper : Stream
{
    /// <summary>
    /// Disconnected by Close once the inner stream has been closed.
    /// </summary>
    private readonly FtpFileSystem fileSystem;
    private readonly Stream innerStream;

    public FtpStreamWrapper(Stream stream, FtpFileSystem ftpFileSystem)
    {
        this.innerStream = stream;
        this.fileSystem = ftpFileSystem;
    }

    public override void Close()
    {
        // The finally block runs Disconnect even when closing the inner stream throws, so the
        // converted exception propagates only after disconnecting; if Disconnect itself throws,
        // its exception replaces that one.
        try
        {
            this.innerStream.Close();
        }
        catch (FtpException exception)
        {
            throw exception.ToWebException();
        }
        finally
        {
            this.fileSystem.Disconnect();
        }
    }

    /// <summary>
    /// Flush, Seek and SetLength forward without a catch, so an FtpException from them reaches the
    /// caller unconverted.
    /// </summary>
    public override void Flush()
    {
        this.innerStream.Flush();
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
        int bytesRead;

        try
        {
            // The count, including 0 at end of stream, comes straight from the inner stream.
            bytesRead = this.innerStream.Read(buffer, offset, count);
        }
        catch (FtpException exception)
        {
            throw exception.ToWebException();
        }

        return bytesRead;
    }

    public override long Seek(long offset, SeekOrigin origin)
    {
        return this.innerStream.Seek(offset, origin);
    }

    public override void SetLength(long value)
    {
        this.innerStream.SetLength(value);
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
        try
        {
            this.innerStream.Write(buffer, offset, count);
        }
        catch (FtpException exception)
        {
            throw exception.ToWebException();
        }
    }

    /// <summary>
    /// The capability and position members report the inner stream's values.
    /// </summary>
    public override bool CanRead
    {
        get
        {
            return this.innerStream.CanRead;
        }
    }

    public override bool CanSeek
    {
        get
        {
            return this.innerStream.CanSeek;
        }
    }

    public override bool CanWrite
    {
        get
        {
            return this.innerStream.CanWrite;
        }
    }

    public override long Length
    {
        get
        {
            return this.innerStream.Length;
        }
    }

    public override long Position
    {
        get
        {
            return this.innerStream.Position;
        }
        set
        {
            this.innerStream.Position = value;
        }
    }
}
