/*
 * Uploads over an FTP data connection. Write splits data into chunks of at most 16384 bytes, and
 * in block mode prefixes each chunk with a three-byte header. SendData sends over the secure
 * channel, asynchronously or plainly, and counts bytes. Between chunks, CheckForResponse polls the
 * control connection. Close ends the transfer and reports it to CompleteDataTransfer; the
 * completed flag stops any later Close from reporting again.
 */
using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Threading;
using Dalratra.Net;

internal class FtpWriteStream : FtpDataStream
{
    /// <summary>
    /// Set once the transfer has been reported, by Close or by SendData on a reset or abort.
    /// </summary>
    private bool completed;

    /// <summary>
    /// Starts at 0, so the first check is skipped while TickCount is between 0 and 5000.
    /// </summary>
    private int lastResponseCheck;

    public FtpWriteStream(FtpFileSystem fileSystem, FtpDataStream source, string command, long offset, long length, string remotePath)
        : base(fileSystem, source, command, offset, length, remotePath)
    {
    }

    public override void Close()
    {
        if (completed)
        {
            return;
        }

        try
        {
            try
            {
                // In block mode, end of file is sent as one more block with descriptor 0x40 and a
                // zero length, not by closing the socket.
                if (this.transferMode == FtpTransferMode.Block)
                {
                    this.transferBuffer[0] = 0x40;
                    this.transferBuffer[1] = 0;
                    this.transferBuffer[2] = 0;
                    this.SendData(this.transferBuffer, 0, 3);
                    // Takes back the header bytes that SendData counted, so the reported total
                    // holds only file data.
                    this.transferredBytes -= 3;
                    connectStartTick = Environment.TickCount;

                    completed = true;
                    // The return still passes through the finally below, so the transfer is
                    // reported, but the data socket stays open and the closing trace is skipped.
                    return;
                }

                try
                {
                    if (secureChannel == null)
                    {
                        if (dataSecured)
                        {
                            Thread.Sleep(500);
                        }

                        if (dataSocket != null)
                        {
                            dataSocket.Shutdown(SocketShutdown.Send);
                        }
                    }
                }
                catch (Exception exception)
                {
                    fileSystem.TraceMessage(TraceEventType.Transfer, LogCategory.Info, "Error while closing data connection: {0}", new object[] { exception });
                }

                if (secureChannel != null)
                {
                    secureChannel.Close();
                    secureChannel = null;
                    dataSocket = null;
                }
                else if (dataSocket != null)
                {
                    dataSocket.Close();
                    dataSocket = null;
                }

                isClosed = true;
            }
            finally
            {
                // Runs even when closing fails. The total passed is the position reached in the
                // remote file: 1000 bytes sent after a start offset of 5000 report 6000.
                completed = true;
                fileSystem.CompleteDataTransfer(this, finalResponse, command, transferredBytes + startOffset, remotePath, false);
            }

            fileSystem.TraceMessage(TraceEventType.Verbose, LogCategory.Info, "Data connection closed.", new object[0]);
        }
        catch (Exception exception)
        {
            fileSystem.TraceMessage(TraceEventType.Error, LogCategory.Info, "Error while closing data connection: {0}", new object[] { exception.Message });
            throw;
        }
    }

    // Checks the control connection for a response at most every five seconds and throws if the server replied.
    private void CheckForResponse()
    {
        var timer = Environment.TickCount;
        // TickCount arithmetic wraps, so a negative difference forces a check instead of waiting.
        var timeDiff = timer - this.lastResponseCheck;

        if (timeDiff >= 0 && timeDiff <= 5000)
        {
            return;
        }

        this.lastResponseCheck = timer;
        var status = this.fileSystem.AwaitResponse(true);

        // A non-null status means the server replied mid-upload; the connection is closed and the
        // reply is raised.
        if (status != null)
        {
            this.CloseConnection();
            throw new FtpException(status);
        }
    }

    private void SendData(byte[] buffer, int offset, int count)
    {
        // dataSocket is null after an earlier close or socket error.
        if (this.dataSocket == null)
        {
            throw new ObjectDisposedException("FileTransferStream");
        }

        try
        {
            if (this.secureChannel != null)
            {
                this.secureChannel.Send(buffer, offset, count, SocketFlags.None);
                // Poll waits 1 microsecond; readable data on an upload connection is treated as an
                // error.
                if (this.dataSocket.Poll(1, SelectMode.SelectRead) && this.secureChannel.Available > 0)
                {
                    throw new FtpException("Incoming data detected during upload.", FtpExceptionStatus.SocketError);
                }
            }
            else if (this.fileSystem.capabilities.SendBlocksAsynchronously())
            {
                var result = this.dataSocket.BeginSend(buffer, offset, count, SocketFlags.None, null, null);
                this.WaitForCompletion(result, 0); // Wait for the transfer to complete.
                this.dataSocket.EndSend(result);
            }
            else
            {
                this.dataSocket.Send(buffer, offset, count, SocketFlags.None);
            }

            // Counts every byte sent, block headers included, and restarts the timeout after each
            // successful send.
            this.transferredBytes += count;
            this.fileSystem.RestartTimeout();
        }
        catch (SocketException exception)
        {
            // On a reset or abort the transfer is reported with the abort flag set and the method
            // returns normally; any later SendData then finds dataSocket null.
            if (exception.ErrorCode == 10054 || exception.ErrorCode == 10053)
            {
                // 10054: Connection reset by peer
                // 10053: Connection aborted by local system
                this.fileSystem.TraceMessage(TraceEventType.Verbose, LogCategory.Info, "Data connection closed with error: {0}", new object[] { exception });
                this.dataSocket.Close(); // Don't block, as the data connection is aborted.
                this.dataSocket = null;
                this.completed = true;

                this.fileSystem.CompleteDataTransfer(this, this.finalResponse, this.command, this.transferredBytes + this.startOffset, this.remotePath, true);

                return;
            }

            // Other socket errors close the socket and rethrow.
            this.dataSocket.Close();
            this.dataSocket = null;
            throw;
        }
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
        if (buffer == null)
        {
            throw new ArgumentNullException("buffer", "Buffer cannot be null.");
        }

        if (offset < 0)
        {
            throw new ArgumentOutOfRangeException("offset", offset, "Argument is out of range of valid values.");
        }

        if (count < 0)
        {
            throw new ArgumentOutOfRangeException("count", count, "Argument is out of range of valid values.");
        }

        // Written as a subtraction so that a large offset plus count cannot overflow.
        if (buffer.Length - offset < count)
        {
            throw new ArgumentException("Invalid offset.", "offset");
        }

        try
        {
            while (count > 0)
            {
                // For example, a count of 40000 is sent as 16384, 16384 and 7232 bytes.
                var length = Math.Min(count, 16384);

                if (this.transferMode == FtpTransferMode.Block)
                {
                    // Header: descriptor 0, then the length high byte first; 16384 gives 0x40,
                    // 0x00. transferBuffer must hold at least 16387 bytes.
                    this.transferBuffer[0] = 0;
                    this.transferBuffer[1] = (byte)(length >> 8 & 0xff);
                    this.transferBuffer[2] = (byte)(length & 0xff);

                    Array.Copy(buffer, offset, this.transferBuffer, 3, length);

                    this.SendData(this.transferBuffer, 0, length + 3);
                    // The 3 header bytes are not file data.
                    this.transferredBytes -= 3;
                }
                else
                {
                    this.SendData(buffer, offset, length);
                }

                count -= length;
                offset += length;

                // The control connection is polled after each chunk, subject to the five-second
                // limit.
                this.CheckForResponse();
            }
        }
        catch (Exception exception)
        {
            // Traced and rethrown unchanged.
            this.fileSystem.TraceMessage(TraceEventType.Error, LogCategory.Info, "Error while writing data: {0}", new object[] { exception.Message });
            throw;
        }
    }

    public override bool CanWrite
    {
        get
        {
            return true;
        }
    }
}
