using System.IO;
using System.IO.Compression;
using Dalratra.Net;

internal class HeaderedDeflateStream : DeflateStream
{
    private readonly Stream baseStream;
    private readonly bool leaveBaseOpen;
    /// <summary>
    /// The two sums of the Adler-32 checksum of the data written, for the zlib trailer.
    /// </summary>
    private uint adlerA = 1;
    private uint adlerB;

    // The base stream is left open by DeflateStream so that Dispose can still write the trailer
    // after the deflate data; Dispose closes it unless leaveOpen is set.
    public HeaderedDeflateStream(Stream stream, CompressionMode mode, bool leaveOpen)
        : base(stream, mode, true)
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
        this.leaveBaseOpen = leaveOpen;
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
        base.Write(buffer, offset, count);
        for (int i = offset; i < offset + count; i++)
        {
            adlerA = (adlerA + buffer[i]) % 65521;
            adlerB = (adlerB + adlerA) % 65521;
        }
    }

    /// <summary>
    /// Ends the deflate data, then, when compressing, writes the zlib trailer: the Adler-32 of
    /// the data written, most significant byte first.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        bool compressing = disposing && CanWrite;
        base.Dispose(disposing);
        if (compressing)
        {
            baseStream.Write(new byte[] { (byte)(adlerB >> 8), (byte)adlerB, (byte)(adlerA >> 8), (byte)adlerA }, 0, 4);
        }
        if (disposing && !leaveBaseOpen)
        {
            baseStream.Close();
        }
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
