using System.IO;
using System.IO.Compression;
using Dalratra.Net;

internal class HeaderedDeflateStream : DeflateStream
{
    private readonly Stream baseStream;

    public HeaderedDeflateStream(Stream stream, CompressionMode mode, bool leaveOpen)
        : base(stream, mode, leaveOpen)
    {
        // A two-byte header is written before compressed data or skipped before extraction;
        // DeflateStream itself neither writes nor expects it.
        if (mode == CompressionMode.Compress)
        {
            stream.WriteByte(0x58);
            stream.WriteByte(0x85);
        }
        else
        {
            stream.ReadByte();
            stream.ReadByte();
        }

        this.baseStream = stream;
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
        int bytesRead;

        try
        {
            bytesRead = base.Read(buffer, offset, count);
        }
        catch (InvalidDataException exception)
        {
            throw new FtpException("Error while extracting the compressed data stream.", exception, FtpExceptionStatus.InvalidResponse);
        }

        // At the end of the deflate data, up to two reads of 16 bytes drain the trailing bytes
        // from the base stream; a zero-count read skips this.
        if (bytesRead == 0 && count > 0)
        {
            byte[] trailer = new byte[16];

            if (this.baseStream.Read(trailer, 0, 16) > 0)
            {
                this.baseStream.Read(trailer, 0, 16);
            }
        }

        return bytesRead;
    }
}
