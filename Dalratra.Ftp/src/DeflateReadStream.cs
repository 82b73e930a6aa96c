using System;
using System.IO;
using System.IO.Compression;

/// <summary>
/// A read-only stream that returns the compressed form of the data read from a source stream.
/// </summary>
internal class DeflateReadStream : System.IO.Stream
{
    private readonly System.IO.MemoryStream output;
    private readonly HeaderedDeflateStream deflater;
    private bool finished;
    private readonly long limit;
    /// <summary>
    /// The source is read only through Read and is closed by Close.
    /// </summary>
    private readonly System.IO.Stream source;
    private long bytesConsumed;

    /// <summary>
    /// The source is read in blocks of at most this many bytes.
    /// </summary>
    private readonly byte[] chunk = new byte[4096];

    /// <summary>
    /// Returns the number of bytes that have been read so far from the source stream.
    /// </summary>
    /// <returns>The number of bytes that have been read so far.</returns>
    [System.Runtime.CompilerServices.SpecialName]
    public long BytesConsumed()
    {
        return bytesConsumed;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DeflateReadStream"/> class.
    /// </summary>
    ///
    /// <param name="source">The source <see cref="Stream"/>.</param>
    /// <param name="limit">The maximum number of bytes to read from the source, or a negative value for no limit.</param>
    /// 
    public DeflateReadStream(System.IO.Stream source, long limit)
    {
        this.source = source;
        this.limit = limit;

        output = new System.IO.MemoryStream();
        // The deflater places the zlib header in the output before any compressed data, so it
        // is the first bytes returned by Read. The last argument leaves output open when the
        // deflater is closed, so the final compressed bytes can still be read from output
        // afterwards.
        deflater = new HeaderedDeflateStream(output, System.IO.Compression.CompressionMode.Compress, true);
    }

    /// <summary>
    /// Closes the source stream and completes the compressed output.
    /// </summary>
    public override void Close()
    {
        // The source is closed on every call, even when compression has already finished.
        source.Close();

        if (finished)
        {
            return;
        }

        finished = true;

        FinishCompression();
    }

    private void FinishCompression()
    {
        // Closing the deflater writes its remaining compressed bytes and the zlib trailer into
        // output.
        deflater.Close();
    }

    /// <summary>
    /// Does nothing.
    /// </summary>
    public override void Flush()
    {
    }

    /// <summary>
    /// Reads compressed bytes, reading and compressing more data from the source stream as needed.
    /// </summary>
    /// <param name="buffer">The array that receives the compressed bytes.</param>
    /// <param name="offset">The zero-based byte offset in <i>buffer</i> at which to begin storing bytes.</param>
    /// <param name="count">The maximum number of bytes to read.</param>
    public override int Read(byte[] buffer, int offset, int count)
    {
        // Keep compressing until output holds at least count bytes or the source is used up. The
        // deflater may buffer its input, so output can grow by less than what was written to it.
        while (!finished && output.Length < count)
        {
            int num = chunk.Length;

            if (limit >= 0)
            {
                // With a limit, the block is capped by the bytes still allowed. For example, a
                // limit of 10000 with 8192 bytes consumed gives min(1808, 4096) = 1808.
                num = (int)System.Math.Min(limit - bytesConsumed, (long)num);
            }

            // When the limit is reached, the block size is 0 and the source is not read. This is
            // treated the same as end of stream.
            if (num != 0)
            {
                num = source.Read(chunk, 0, num);
            }

            if (num == 0)
            {
                finished = true;

                FinishCompression();
                break;
            }

            bytesConsumed += num;

            deflater.Write(chunk, 0, num);
        }

        // Return no more than is buffered. After finishing, this can be less than count, and 0
        // signals the end.
        count = System.Math.Min(count, (int)output.Length);

        if (count > 0)
        {
            byte[] data = output.GetBuffer();

            System.Array.Copy(data, 0, buffer, offset, count);

            // Shift the unread bytes to the front of the buffer. For example, with 6000 bytes
            // buffered and count 4096, the last 1904 bytes move to offset 0 and the length becomes
            // 1904.
            System.Array.Copy(data, count, data, 0, (int)output.Length - count);

            output.SetLength(output.Length - count);
        }

        return count;
    }

    /// <summary>
    /// This method is not supported.
    /// </summary>
    /// <param name="offset">A byte offset relative to the origin parameter.</param>
    /// <param name="origin">A value of type <see cref="System.IO.SeekOrigin"/> indicating the point in the stream at which to start the seek.</param>
    public override long Seek(long offset, System.IO.SeekOrigin origin)
    {
        throw new System.NotSupportedException();
    }

    /// <summary>
    /// This method is not supported.
    /// </summary>
    /// <param name="value">A long value specifying the length.</param>
    public override void SetLength(long value)
    {
        throw new System.NotSupportedException();
    }

    /// <summary>
    /// This method is not supported.
    /// </summary>
    /// <param name="buffer">Not applicable.</param>
    /// <param name="offset">Not applicable.</param>
    /// <param name="count">Not applicable.</param>
    public override void Write(byte[] buffer, int offset, int count)
    {
        throw new System.NotSupportedException();
    }

    /// <summary>
    /// Specifies whether the <see cref="Stream"/> supports reading.
    /// </summary>
    public override bool CanRead
    {
        get { return true; }
    }

    /// <summary>
    /// Specifies whether the <see cref="Stream"/> supports seeking.
    /// </summary>
    public override bool CanSeek
    {
        get { return false; }
    }

    /// <summary>
    /// Specifies whether the <see cref="Stream"/> supports writing.
    /// </summary>
    public override bool CanWrite
    {
        get { return false; }
    }

    /// <summary>
    /// This property is not supported.
    /// </summary>
    public override long Length
    {
        get { throw new NotSupportedException(); }
    }

    /// <summary>
    /// This property is not supported.
    /// </summary>
    public override long Position
    {
        get { throw new NotSupportedException(); }
        set { throw new NotSupportedException(); }
    }
}
