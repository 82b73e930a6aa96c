/*
 * Runs the control-channel side of an FTP session: it sends commands, reads numbered replies and
 * moves a connection-state machine through states such as Idle, Reading, Processing, Disconnected
 * and Disposed. ReadReply blocks until a reply arrives, and AwaitResponse checks for one without
 * blocking. Both turn 2xx, 4xx and 5xx replies into Idle, turn socket errors into FtpException and
 * close the connection when it is lost. The helpers for REST, MODE, TYPE, AUTH and PASV/EPSV send
 * a command and then read its reply through ReadReply, which accepts only the Reading, Aborting
 * and Authenticating states. CloseConnection tears down the channel and any active transfer and
 * resets the session state.
 */
using System;
using System.Text;
using System.IO;
using System.Threading;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using Dalratra.IO;

namespace Dalratra.Net
{
    /// <summary>
    /// Represents a client for transferring files using the FTP protocol.
    /// </summary>
    public partial class FtpFileSystem : FileSystem, IRemoteFileSystem
    {
        /// <summary>
        /// Blocks until the next reply and checks it against expectedCode, which is a reply class
        /// (the first digit, so 2 means 2xx); 0 accepts any class. A 1xx preliminary reply leaves
        /// the state unchanged so that the final reply can be read next. A 3xx reply sets
        /// Processing, which SetState accepts as a state to send the follow-up command from.
        /// </summary>
        internal FtpResponse ReadReply(int expectedCode)
        {
            if (this.connectionState != RemoteFileSystemState.Reading && this.connectionState != RemoteFileSystemState.Aborting && this.connectionState != RemoteFileSystemState.Authenticating)
            {
                if (this.connectionState == RemoteFileSystemState.Disposed)
                    throw new ObjectDisposedException("FtpFileSystem");
                throw new InvalidOperationException("Unexpected response from the server.");
            }
            FtpResponse response = null;
            try
            {
                // The wait is measured from now, and the loop polls ReadResponse with a 1 ms pause
                // until it returns a reply.
                this.RestartTimeout();
                while (true)
                {
                    response = controlChannel.ReadResponse();
                    if (response != null)
                        break;
                    this.WaitForOperationTimeout();
                    Thread.Sleep(1);
                }
                if (response.CodeClass != 1)
                {
                    if (response.CodeClass == 3)
                        this.SetState(RemoteFileSystemState.Processing);
                    else
                        this.SetState(RemoteFileSystemState.Idle);
                }
                // The state is updated before the class check, so a mismatch still leaves the
                // state correct: for expectedCode 2 and a 350 reply, the state becomes Processing
                // and then FtpException is thrown.
                if (response.CodeClass != expectedCode && expectedCode != 0)
                    throw new FtpException(response);
            }
            catch (FtpException ex)
            {
                // Only a lost connection closes the session; other protocol errors are rethrown
                // with the connection kept open.
                if (ex.Status == FtpExceptionStatus.ConnectionClosed)
                    this.CloseConnection();
                throw;
            }
            catch (SocketException ex)
            {
                // Socket failures close the connection and reach the caller as FtpException with
                // the SocketError status.
                this.CloseConnection();
                throw new FtpException(ex, FtpExceptionStatus.SocketError);
            }
            return response;
        }

        /// <summary>
        /// Sends the command text to the trace log and raises the command/response event with only
        /// the command set.
        /// </summary>
        void LogCommand(string command)
        {
            this.TraceMessage(TraceEventType.Information, LogCategory.Command, command, new object[0]);
            this.OnCommandResponse(new CommandResponseEventArgs(command, null));
        }

        /// <summary>
        /// Counterpart of LogCommand for server replies: the event carries the response and a null
        /// command.
        /// </summary>
        internal void LogResponse(string response)
        {
            this.TraceMessage(TraceEventType.Information, LogCategory.Response, response, new object[0]);
            this.OnCommandResponse(new CommandResponseEventArgs(null, response));
        }

        /// <summary>
        /// After a cancel has been requested, waitStart is no longer refreshed, so the timeout
        /// keeps running from the earlier start; the current start is returned in either case.
        /// </summary>
        internal int RestartTimeout()
        {
            if (!this.cancelRequested)
                this.waitStart = Environment.TickCount;
            return this.waitStart;
        }
        /// <summary>
        /// APPE appends to the end of the file, so no REST is sent for it. Negative positions are
        /// treated as 0.
        /// </summary>
        void SetRestOffset(string command, long position)
        {
            if (command.StartsWith("APPE"))
                return;

            if (position < 0)
                position = 0L;
            
            // REST is sent for any nonzero position, and for 0 only when an earlier nonzero offset
            // must be cleared. For example, restOffset 500 and position 0 sends "REST 0", while
            // restOffset 0 and position 0 sends nothing. A 3xx reply is required.
            if (this.restOffset != position || position != 0L)
            {
                this.SendCommandLine("REST " + position);
                this.ReadReply(3);
                this.restOffset = position;
            }
        }
        /// <summary>
        /// Non-blocking check for a reply. It returns null when no data is waiting. With poll true,
        /// HasDataAvailable gets 0 instead of 1.
        /// </summary>
        internal FtpResponse AwaitResponse(bool poll)
        {
            switch (this.connectionState)
            {
                case RemoteFileSystemState.Idle:
                case RemoteFileSystemState.Reading:
                    break;
                case RemoteFileSystemState.Disposed:
                    throw new ObjectDisposedException("FtpFileSystem");
                default:
                    throw new InvalidOperationException("No response from the server is expected.");
            }
            // When keep-alive is on, a NOOP is sent once the interval has passed, and pendingNoOps
            // counts the replies it will produce.
            if (this.capabilities.IsKeepAliveEnabled())
            {
                int now = Environment.TickCount;
                int elapsed = now - this.lastKeepAliveTick;
                if (elapsed > this.keepAliveInterval)
                {
                    this.LogCommand("NOOP");
                    this.controlChannel.SendNoOp();
                    this.lastKeepAliveTick = now;
                    this.pendingNoOps++;
                }
            }
            if (!this.controlChannel.HasDataAvailable(poll ? 0 : 1))
                return null;
            FtpResponse response = null;
            try
            {
                response = controlChannel.ReadResponse();
            }
            catch (FtpException ex)
            {
                if (ex.Status == FtpExceptionStatus.ConnectionClosed)
                    CloseConnection();
                throw;
            }
            catch (SocketException ex)
            {
                this.CloseConnection();
                throw new FtpException(ex, FtpExceptionStatus.SocketError);
            }
            if (response != null && this.capabilities.IsKeepAliveEnabled())
            {
                // While NOOPs are pending, a reply that looks like a NOOP answer is swallowed.
                // That means any 211–213 reply, a 200 with one of the listed texts, or a 451
                // "Another command is currently pending". For example, a 200 "Command okay" with
                // one NOOP pending lowers the count to 0 and returns null.
                bool noOpReply = (response.Code >= 211 && response.Code <= 213)
                    || (response.Code == 200 && (response.InfoText.StartsWith("NOOP")
                        || response.InfoText.StartsWith("No-operation ")
                        || response.InfoText.StartsWith("No operation ")
                        || response.InfoText.StartsWith("Command okay")))
                    || (response.Code == 451 && response.InfoText.StartsWith("Another command is currently pending"));
                if (noOpReply && this.pendingNoOps > 0)
                {
                    this.pendingNoOps--;
                    response = null;
                }
            }
            if (response == null)
                return null;
            // 1xx and 3xx replies leave the state unchanged, because more replies or commands
            // follow.
            if (response.CodeClass == 2 || response.CodeClass == 4 || response.CodeClass == 5)
                this.SetState(RemoteFileSystemState.Idle);
            return response;
        }
        /// <summary>
        /// Enforces the state rules. Setting the current state again does nothing and raises no
        /// event. From Disconnected, only Connecting or Disposed is allowed. Any change from
        /// Disposed throws. Connecting is refused once connected. Sending is allowed only from Idle
        /// or Processing.
        /// </summary>
        void SetState(RemoteFileSystemState state)
        {
            if (connectionState == state)
                return;
            var oldState = connectionState;
            if (oldState == RemoteFileSystemState.Disconnected)
            {
                if (state != RemoteFileSystemState.Connecting && state != RemoteFileSystemState.Disposed)
                    throw new InvalidOperationException("Not connected to the server.");
            }
            else
            {
                if (oldState == RemoteFileSystemState.Disposed)
                    throw new ObjectDisposedException("FtpFileSystem");
                switch (state)
                {
                    case RemoteFileSystemState.Connecting:
                        throw new InvalidOperationException("The connection is already established.");
                    case RemoteFileSystemState.Sending:
                        if (oldState != RemoteFileSystemState.Idle && oldState != RemoteFileSystemState.Processing)
                            throw new InvalidOperationException("Response for the last command has not been received. This command cannot be sent.");
                        break;
                }
            }
            this.connectionState = state;
            // The event is raised after the field is updated, so handlers see the new state.
            this.OnStateChanged(new RemoteFileSystemStateChangedEventArgs(oldState, state));
        }

        /// <summary>
        /// Works on a clone or a new instance of the settings, so setting the server name below
        /// changes only that copy. Only the Read and Write bits of mode are kept.
        /// </summary>
        void NegotiateSecurity(ClientCertificate settings, AccessFlags mode)
        {
            FtpResponse response = null;
            if (settings == null)
                settings = new ClientCertificate();
            else
                settings = settings.Clone();
            mode &= AccessFlags.ReadWrite;

            while (true)
            {
                // AUTH TLS is sent unless mode is exactly Write. With ReadWrite, a failed AUTH TLS
                // is retried once as AUTH SSL. Any other failure throws. For example, ReadWrite
                // with a 500 reply switches mode to Write and sends AUTH SSL, and a second failure
                // throws because mode is no longer ReadWrite.
                if (mode != AccessFlags.Write)
                    this.SendCommandLine("AUTH TLS");
                else
                    this.SendCommandLine("AUTH SSL");
                response = this.ReadReply(0);

                if (response.CodeClass == 2)
                    break;
                if (response.CodeClass == 3)
                {
                    // ReadReply set Processing for the 3xx reply; the state is returned to Idle
                    // here.
                    this.SetState(RemoteFileSystemState.Idle);
                    break;
                }
                if (mode != AccessFlags.ReadWrite)
                    throw new FtpException(response);
                mode = AccessFlags.Write;
            }

            // Records which AUTH variant succeeded: Write for AUTH SSL, Read for AUTH TLS.
            this.connectionMode = mode == AccessFlags.Write ? AccessFlags.Write : AccessFlags.Read;

            // The control host name is used as the TLS server name unless the settings already
            // names one.
            if (string.IsNullOrEmpty(settings.GetServerName()))
                settings.SetServerName(this.hostName);

            controlChannel.EnableTls(settings);

            tlsSettings = settings;
            // After securing the control channel, data protection is not yet negotiated.
            dataProtection = DataChannelMode.Passive;
            connectionSecured = true;
        }
        /// <summary>
        /// A secure abort is used only when clear aborts are not forced, a proxy is configured and
        /// the server is neither FileZilla nor GlobalScape. ABOR is logged after the control
        /// channel has sent it.
        /// </summary>
        private void AbortTransfer()
        {
            var secureAbort = true;
            if (this.capabilities.UseClearAbort())
                secureAbort = false;
            else if (proxySettings.ProxyType == FtpProxyType.None)
                secureAbort = false;
            else if (this.serverType == ServerType.FileZilla || this.serverType == ServerType.GlobalScape)
                secureAbort = false;
            controlChannel.AbortTransfer(secureAbort);
            LogCommand("ABOR");
        }
        void SetTransferMode(FtpTransferMode mode)
        {
            // Zlib mode falls back to Stream unless the Mode flag is set in both serverFeatures
            // and requiredFeatures. Block mode is kept only for MsFtp7.
            if (mode == FtpTransferMode.ZlibCompressed && (this.serverFeatures & this.requiredFeatures & ListingFacts.Mode) == 0)
                mode = FtpTransferMode.Stream;
            if (mode == FtpTransferMode.Block && this.serverType != ServerType.MsFtp7)
                mode = FtpTransferMode.Stream;
            if (this.transferMode == mode)
                return;
            char value;
            switch (mode)
            {
                case FtpTransferMode.Stream:
                    value = 'S';
                    break;
                case FtpTransferMode.ZlibCompressed:
                    value = 'Z';
                    break;
                case FtpTransferMode.Block:
                    value = 'B';
                    break;
                default:
                    throw new ArgumentOutOfRangeException("transferMode", mode, "Argument is out of range of valid values.");
            }
            SendCommandLine("MODE " + value);
            // A non-2xx reply does not throw. It leaves transferMode unchanged, so the next call
            // sends MODE again.
            if (this.ReadReply(0).CodeClass != 2)
                return;
            this.transferMode = mode;
        }
        /// <summary>
        /// Updates transferState under syncLock and optionally raises a progress event. Nothing
        /// happens when the state is unchanged. For downloads, this instance and path come first;
        /// for uploads they follow the local pair, and the two byte counts also swap places.
        /// </summary>
        void RaiseProgress(bool download, bool fireTransferStateEvent, TransferState newState, string path, Stream stream, FileSystem ls, string rbase, long bytesTransferred, long bytesTotal, long startPosition, Stream baseStream)
        {
            if (this.transferState == newState)
                return;
            Monitor.Enter(this.syncLock);
            try
            {
                this.transferState = newState;
            }
            finally
            {
                Monitor.Exit(syncLock);
            }
            if (!fireTransferStateEvent)
                return;
            FileSystemProgressEventArgs arg;
            if (download)
                arg = new FileSystemProgressEventArgs(null, newState, 0L, 0, this, path, ls, rbase, stream, bytesTransferred, bytesTotal, startPosition, baseStream);
            else
                arg = new FileSystemProgressEventArgs(null, newState, 0L, 0, ls, rbase, this, path, stream, bytesTotal, bytesTransferred, startPosition, baseStream);
            this.OnProgress(arg);
        }
        /// <summary>
        /// Maps Ascii to "TYPE A" and Binary to "TYPE I". A non-2xx reply throws from ReadReply
        /// before currentTransferType is updated.
        /// </summary>
        void SetTransferType(FtpTransferType transferType)
        {
            char value;
            switch (transferType)
            {
                case FtpTransferType.Ascii:
                    value = 'A';
                    break;
                case FtpTransferType.Binary:
                    value = 'I';
                    break;
                default:
                    throw new ArgumentOutOfRangeException("transferType", transferType, "Argument is out of range of valid values.");
            }
            SendCommandLine("TYPE " + value);
            this.ReadReply(2);
            this.currentTransferType = (int)transferType;
        }
        /// <summary>
        /// Disposes the control channel and closes any active data transfer. It then resets
        /// transferState to None without raising an event.
        /// </summary>
        void CloseConnection()
        {
            FtpControlChannel conn = controlChannel;
            if (conn != null)
                conn.Dispose();
            FtpDataStream transfer = currentTransfer;
            if (transfer != null)
                transfer.CloseConnection();
            RaiseProgress(false, false, TransferState.None, null, null, null, null, 0L, 0L, 0L, null);
            // A disposed instance is not moved to Disconnected, because SetState would throw
            // ObjectDisposedException.
            if (connectionState != RemoteFileSystemState.Disposed)
            {
                SetState(RemoteFileSystemState.Disconnected);
                ResetState();
            }
        }

        /// <summary>
        /// Requests a passive data endpoint. EPSV is used when the control connection is not IPv4
        /// (for example IPv6). Otherwise PASV is used, including when the remote endpoint is not an
        /// IPEndPoint.
        /// </summary>
        EndPoint GetPassiveEndPoint()
        {
            string cmd = "PASV";
            var serverEp = this.controlChannel.RemoteEndPoint as IPEndPoint;
            if (serverEp != null && serverEp.Address.AddressFamily != AddressFamily.InterNetwork)
            {
                cmd = "EPSV";
            }
            this.SendCommandLine(cmd);
            FtpResponse response = this.ReadReply(2);

            // EdiPubnet can send a second reply. It is read and discarded, and the first reply is
            // still the one parsed.
            if (this.serverType == ServerType.EdiPubnet && this.controlChannel.HasDataAvailable(500000))
            {
                // ReadReply only accepts the Reading state, and the previous read already
                // moved the state away from it.
                this.connectionState = RemoteFileSystemState.Reading;
                this.ReadReply(2);
            }

            IPEndPoint endpoint = FtpResponseParser.ParsePassiveEndPoint(serverEp, cmd, response.RawResponse);

            // Non-IPv4 connections, an unknown control endpoint and proxied connections use the
            // parsed endpoint as it is.
            if (serverEp == null || serverEp.AddressFamily != AddressFamily.InterNetwork || connectionProxy.ProxyType != FtpProxyType.None)
                return endpoint;

            bool useControlIP = this.capabilities.AlwaysUseControlAddress();
            if (!useControlIP && !this.capabilities.TrustPassiveAddress())
            {
                if (IsPrivateAddress(serverEp.Address))
                    useControlIP = false;
                else
                    useControlIP = IsPrivateAddress(endpoint.Address);
            }
            if (!useControlIP)
                return endpoint;
            // Only the address is replaced; the port still comes from the server's reply.
            return new IPEndPoint(serverEp.Address, endpoint.Port);
        }
    }
}
