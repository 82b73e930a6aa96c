using Dalratra.IO;
using Dalratra.Net;
using System;
using System.Diagnostics;
using System.Net.Sockets;

internal class FtpDownloadStream : FtpDataStream {
    private bool endOfData;
    private bool closed;
    private int lastResponseCheckTick;
    private int blockRemaining;
    /// <summary>
    /// Initializes a new instance of the FtpDownloadStream class for receiving a file.
    /// </summary>
    public FtpDownloadStream(FtpFileSystem fileSystem, FtpDataStream op, string command, long offset, long length)
        : base(fileSystem, op, command, offset, length, null) {
    }

    /// <summary>
    /// Closes the data connection so that FTP command channel is available for another command.
    /// </summary>
    public override void Close() {
        if (this.closed) {
            return;
        }
        try {
            // A preliminary 1xx reply with data still pending means the server is still sending,
            // so the transfer has to be aborted instead of completed normally.
            if (!this.endOfData && finalResponse != null && finalResponse.CodeClass == 1) {
                fileSystem.AbortTransfer(this, this.transferredBytes);
                transferMode = FtpTransferMode.Stream;
                if (this.dataSocket != null) {
                    fileSystem.TraceMessage(TraceEventType.Verbose, LogCategory.Info, "Closing download stream...");
                    this.dataSocket.Close();
                    this.dataSocket = null;
                    // The ABOR reply is read here only while it is still pending. The state is set to
                    // Unconnected around the read and restored to Connected once the reply
                    // arrives.
                    if (fileSystem.AbortReplyPending == 1) {
                        fileSystem.TraceMessage(TraceEventType.Verbose, LogCategory.Info, "Waiting for ABOR successful response.");
                        fileSystem.State = RemoteFileSystemState.Reading;
                        fileSystem.ReadReply(2);
                        fileSystem.State = RemoteFileSystemState.Idle;
                    }
                }
                this.closed = true;
                return;
            }
            try {
                // In block mode the end-of-file marker shows the server finished, so the data
                // connection may stay open and nothing else is done. An unfinished block transfer
                // falls back to stream mode so the connection gets shut down.
                if (transferMode == FtpTransferMode.Block) {
                    if (this.endOfData) {
                        this.closed = true;
                        return;
                    }
                    transferMode = FtpTransferMode.Stream;
                }
                try {
                    // Socket shutdown is used only without a secure channel, which has its own
                    // close call below. A failure here is only traced, so the close still goes
                    // ahead.
                    if (this.secureChannel == null && this.dataSocket != null) {
                        this.dataSocket.Shutdown(SocketShutdown.Both);
                    }
                }
                catch (Exception e) {
                    fileSystem.TraceMessage(TraceEventType.Transfer, LogCategory.Info, "Failed to close the data connection: {0}", e);
                }
                if (this.secureChannel != null) {
                    this.secureChannel.Close();
                    this.secureChannel = null;
                    this.dataSocket = null;
                    this.isClosed = true;
                }
                else if (this.dataSocket != null) {
                    this.dataSocket.Close();
                    this.dataSocket = null;
                    this.isClosed = true;
                }
            }
            finally {
                this.closed = true;
                fileSystem.CompleteDataTransfer(this, finalResponse, this.command, 0L, this.remotePath, false);
            }
            fileSystem.TraceMessage(TraceEventType.Verbose, LogCategory.Info, "Data connection closed.");
        }
        catch (Exception e) {
            fileSystem.TraceMessage(TraceEventType.Error, LogCategory.Info, "Failed to close the data connection: {0}", e.Message);
            throw;
        }
    }

    private void CheckTransferResponse() {
        FtpResponse response;
        response = fileSystem.AwaitResponse(true);
        if (response == null) {
            return;
        }
        // A response that arrives after the transfer has already left the preliminary 1xx state is
        // not expected here, so it is treated as a failure.
        if (finalResponse.CodeClass != 1) {
            finalResponse = response;
            CloseConnection();
            throw new FtpException(finalResponse);
        }
        finalResponse = response;
        // A 1xx or 2xx reply lets reading continue; any other class closes the connection and
        // raises an error.
        if (finalResponse.CodeClass == 1 || finalResponse.CodeClass == 2) {
            return;
        }
        CloseConnection();
        throw new FtpException(finalResponse);
    }

    /// <summary>
    /// Reads a sequence of bytes from the current stream and advances the position 
    /// within the stream by the number of bytes read.
    /// </summary>
    /// <param name="buffer">An array of bytes.</param>
    /// <param name="offset">The zero-based byte offset in buffer at which to begin storing the data read 
    /// from the current stream.</param>
    /// <param name="count">The maximum number of bytes to be read from the current stream.</param>
    /// <returns>The total number of bytes read into the buffer. This can be less than the number of bytes 
    /// requested if that many bytes are not currently available, or zero (0) if the end of the 
    /// stream has been reached.</returns>
    public override int Read(byte[] buffer, int offset, int count) {
        if (buffer == null) {
            throw new ArgumentNullException("buffer", "Buffer cannot be null.");
        }
        if (offset < 0) {
            throw new ArgumentOutOfRangeException("offset", offset, "Argument is out of range of valid values.");
        }
        if (count < 0) {
            throw new ArgumentOutOfRangeException("count", count, "Argument is out of range of valid values.");
        }
        if (buffer.Length - offset < count) {
            throw new ArgumentException("Invalid offset.");
        }
        if (count == 0) {
            return 0;
        }
        try {
            return this.ReadData(buffer, offset, count);
        }
        catch (Exception e) {
            fileSystem.TraceMessage(TraceEventType.Error, LogCategory.Info, "Failed to read data: {0}", e.Message);
            throw;
        }
    }

    internal int ReadData(byte[] buffer, int offset, int count) {
        try {
            // A null socket means the stream has already been closed.
            if (dataSocket == null) {
                throw new ObjectDisposedException("FileTransferStream");
            }
            if (this.endOfData) {
                return 0;
            }
            DataSocket socket = dataSocket;
            if (secureChannel != null) {
                socket = secureChannel;
            }
            int now = fileSystem.RestartTimeout();
            int elapsed = now - lastResponseCheckTick;
            // Control responses are polled at most about every 5000 ms. A negative difference
            // occurs when the tick counter wraps around, and it forces a check so polling does not
            // stall.
            if (elapsed < 0 || elapsed > 5000) {
                lastResponseCheckTick = now;
                CheckTransferResponse();
            }
            // Waits in one-second slices for data to arrive, checking the control connection and
            // the operation timeout between slices so that a server error or a stall ends the
            // wait.
            while (!socket.Poll(1000000, SelectMode.SelectRead)) {
                CheckTransferResponse();
                fileSystem.WaitForOperationTimeout();
            }
            if (transferMode == FtpTransferMode.Block) {
                if (blockRemaining == 0) {
                    byte[] header = new byte[3];
                    int remaining = header.Length;
                    while (remaining > 0) {
                        int received;
                        if (secureChannel == null) {
                            received = dataSocket.Receive(header, header.Length - remaining, remaining, SocketFlags.None);
                        } else {
                            received = secureChannel.Receive(header, header.Length - remaining, remaining, SocketFlags.None);
                        }
                        // A zero-byte receive in the middle of a header means the data connection
                        // ended before the header was complete.
                        if (received == 0) {
                            throw new FtpException("Unsupported block descriptor.", FtpExceptionStatus.InvalidResponse);
                        }
                        remaining -= received;
                    }
                    // Block-mode header is three bytes: a descriptor byte, then a big-endian
                    // 16-bit byte count. For example, bytes 0x00 0x01 0x2C give a block of 1*256 +
                    // 44 = 300 data bytes.
                    int descriptor = header[0];
                    blockRemaining = header[1] * 256 + header[2];
                    // Descriptor 64 marks end of file; the count in that header is not read as
                    // data and the stream reports zero from then on.
                    if (descriptor == 64) {
                        this.endOfData = true;
                        this.connectStartTick = Environment.TickCount;
                        return 0;
                    }
                    // Only plain data blocks (descriptor 0) and the end-of-file marker are
                    // accepted; any other descriptor stops the read with an error.
                    if (descriptor != 0) {
                        throw new FtpException("Unsupported block descriptor.", FtpExceptionStatus.InvalidResponse);
                    }
                }
                // A read never crosses a block boundary, so the next call starts exactly at the
                // next three-byte header.
                count = Math.Min(blockRemaining, count);
            }
            if (secureChannel == null) {
                count = dataSocket.Receive(buffer, offset, count, SocketFlags.None);
            } else {
                count = secureChannel.Receive(buffer, offset, count, SocketFlags.None);
            }
            if (count == 0) {
                fileSystem.TraceMessage(TraceEventType.Verbose, LogCategory.Info, "Data transfer completed.");
            }
            if (transferMode == FtpTransferMode.Block) {
                blockRemaining = blockRemaining - count;
            }
            transferredBytes = transferredBytes + count;
            if (count == 0) {
                this.endOfData = true;
            }
            return count;
        }
        catch {
            // On any failure the data socket is closed before the exception propagates, so a
            // broken transfer does not leave the connection open.
            if (dataSocket != null) {
                dataSocket.Close();
            }
            throw;
        }
    }

    /// <summary>
    /// Gets a value indicating whether the stream supports reading.
    /// </summary>
    public override bool CanRead {
        get {
            return true;
        }
    }
}
