/*
 * Wraps another stream and can cap its read and write rates, passing every other member straight
 * through. With a limit set, Read and Write split each call into chunks sized from the rate.
 * Before each chunk, CalculateNextTicks sleeps until that direction's scheduled time. After it,
 * OnTransferDone moves the schedule forward by the time the chunk should take at the limit. Each
 * direction keeps its own fields, so reads and writes are throttled independently.
 */
using System;
using System.IO;
using System.Threading;

internal class ThrottledStream : Stream
{
    enum Direction { Read2 = 0, Write2 = 1 }

    readonly Stream baseStream;

    // speed limits in kilobytes per second
    int downloadSpeedLimit, uploadSpeedLimit;

    // chunk sizes in bytes
    int downloadInterval, uploadInterval;

    /// <summary>
    /// Chunk durations and next allowed start times, both in Environment.TickCount milliseconds
    /// multiplied by uint.MaxValue; a zero schedule means that direction is unthrottled.
    /// </summary>
    long downloadLastInterval; long uploadLastInterval;
    long downloadLastIntervalTicks; long uploadLastIntervalTicks;

    // set once the base stream reported its end
    bool endOfStream;

    public ThrottledStream(Stream baseStream)
    {
        this.baseStream = baseStream;
    }

    public override void Close()
    {
        // Closing the wrapper also closes the wrapped stream.
        base.Close();

        baseStream.Close();
    }

    public override void Flush()
    {
        baseStream.Flush();
    }

    /// <summary>
    /// Starts at muitiplicator and doubles until reaching a quarter of the rate or max. For
    /// example, 100 KB/s is 102400 bytes/s, a quarter is 25600, so 512 doubles to 32768, which is
    /// below 65536 and is returned.
    /// </summary>
    static int CalcSize(long bytesPerSec, int muitiplicator, int max)
    {
        if (bytesPerSec > int.MaxValue)
            return max;

        bytesPerSec /= 4;
        int size = muitiplicator;
        while (size < max && size < bytesPerSec)
            size *= 2;

        if (size < max)
            return size;
        return max;
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
        // Once the base stream has returned 0, every later read returns 0 without calling it.
        if (endOfStream)
            return 0;

        if (count == 0)
            return 0;

        if (downloadSpeedLimit == 0)
        {
            int readAll = baseStream.Read(buffer, offset, count);
            if (readAll == 0)
                endOfStream = true;
            return readAll;
        }

        int bytesRead = 0;
        // Keeps reading until the request is filled or the stream ends, so a throttled read does
        // not return a short count merely because the base stream did.
        while (count > 0)
        {
            long ticks = CalculateNextTicks(Direction.Read2);
            int toRead = Math.Min(count, downloadInterval);

            int read = baseStream.Read(buffer, offset, toRead);
            offset += read;
            count -= read;
            bytesRead += read;

            // On end of stream, returns what was gathered so far, and this empty read does not
            // advance the schedule.
            if (read == 0)
            {
                endOfStream = true;
                return bytesRead;
            }

            OnTransferDone(Direction.Read2, ticks, read, downloadInterval);
        }

        return bytesRead;
    }

    public override long Seek(long offset, SeekOrigin origin)
    {
        return baseStream.Seek(offset, origin);
    }

    public override void SetLength(long value)
    {
        baseStream.SetLength(value);
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
        if (count == 0)
            return;

        if (uploadSpeedLimit == 0)
        {
            baseStream.Write(buffer, offset, count);
            return;
        }

        while (count > 0)
        {
            long ticks = CalculateNextTicks(Direction.Write2);
            int toWrite = Math.Min(count, uploadInterval);

            baseStream.Write(buffer, offset, toWrite);
            offset += toWrite;
            count -= toWrite;
            OnTransferDone(Direction.Write2, ticks, toWrite, uploadInterval);
        }
    }

    void SetLimitKbpsInternal(int limit, Direction direction)
    {
        if (limit < 0)
            throw new ArgumentOutOfRangeException("value", limit, "Argument is out of range of valid values.");

        // int.MaxValue is treated like 0: no limit, schedule cleared, chunk size reset to 65536.
        if (limit == 0 || limit == int.MaxValue)
        {
            if (direction == Direction.Read2)
            {
                downloadSpeedLimit = 0;
                downloadLastIntervalTicks = 0;
                downloadLastInterval = 0;
                downloadInterval = 65536;
            }
            else
            {
                uploadSpeedLimit = 0;
                uploadLastIntervalTicks = 0;
                uploadLastInterval = 0;
                uploadInterval = 65536;
            }
            return;
        }

        long bytesPerSec = (long)limit * 1024;
        if (direction == Direction.Read2)
        {
            downloadSpeedLimit = limit;
            downloadInterval = CalcSize(bytesPerSec, 512, 65536);
            // Time one full chunk takes at the limit: at 100 KB/s a 32768-byte chunk is 1000 ×
            // 32768 / 102400 = 320 ms, kept in scaled units.
            downloadLastInterval = 1000 * downloadInterval * uint.MaxValue / bytesPerSec;
            // The schedule starts at the current time, so the first chunk does not wait.
            downloadLastIntervalTicks = Environment.TickCount * uint.MaxValue;
        }
        else
        {
            uploadSpeedLimit = limit;
            uploadInterval = CalcSize(bytesPerSec, 512, 65536);
            uploadLastInterval = 1000 * uploadInterval * uint.MaxValue / bytesPerSec;
            uploadLastIntervalTicks = Environment.TickCount * uint.MaxValue;
        }
    }

    long CalculateNextTicks(Direction direction)
    {
        long currentIntervalTicks;
        if (direction == Direction.Read2)
            currentIntervalTicks = downloadLastIntervalTicks;
        else
            currentIntervalTicks = uploadLastIntervalTicks;

        // Zero means no limit for this direction, so the method returns without sleeping.
        if (currentIntervalTicks == 0)
            return 0;

        for (; ; )
        {
            long now = Environment.TickCount * uint.MaxValue;

            long delta = currentIntervalTicks - now;

            if (delta <= 0)
                return now;

            // Divides by uint.MaxValue to get milliseconds and sleeps one less than the remaining
            // time, then loops to check again. This ends the wait near the scheduled time rather
            // than past it.
            Thread.Sleep(Math.Max((int)(delta / uint.MaxValue) - 1, 0));
        }
    }

    void OnTransferDone(Direction direction, long startTicks, int bytesTransferred, int interval)
    {
        long intervalTicks;
        long intervalLength;
        if (direction == Direction.Read2)
        {
            intervalTicks = downloadLastIntervalTicks;
            intervalLength = downloadLastInterval;
        }
        else
        {
            intervalTicks = uploadLastIntervalTicks;
            intervalLength = uploadLastInterval;
        }

        if (intervalLength == 0)
            return;

        // Scales the chunk duration to the bytes actually moved: 8192 of a 32768-byte, 320 ms
        // chunk counts as 80 ms.
        intervalLength = intervalLength * bytesTransferred / interval;
        intervalTicks += intervalLength;

        // If the advanced deadline lies more than 500 scaled units past this chunk's start, it is
        // rebased to the start plus this chunk's duration.
        if (intervalTicks - startTicks > 500)
            intervalTicks = startTicks + intervalLength;

        if (direction == Direction.Read2)
            downloadLastIntervalTicks = intervalTicks;
        else
            uploadLastIntervalTicks = intervalTicks;
    }

    public override bool CanRead
    {
        get { return baseStream.CanRead; }
    }

    public override bool CanSeek
    {
        get { return baseStream.CanSeek; }
    }

    public override bool CanWrite
    {
        get { return baseStream.CanWrite; }
    }

    public override long Length
    {
        get { return baseStream.Length; }
    }

    /// <summary>
    /// The limit is in kilobytes of 1024 bytes per second; 0 or int.MaxValue removes it, and a
    /// negative value throws ArgumentOutOfRangeException.
    /// </summary>
    public void SetReadLimit(int value)
    {
        SetLimitKbpsInternal(value, Direction.Read2);
    }

    public void SetWriteLimit(int value)
    {
        SetLimitKbpsInternal(value, Direction.Write2);
    }

    public override long Position
    {
        get
        {
            return baseStream.Position;
        }
        set
        {
            baseStream.Position = value;
        }
    }
}
