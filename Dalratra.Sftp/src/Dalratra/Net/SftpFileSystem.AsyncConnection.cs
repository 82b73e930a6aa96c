using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using Dalratra.IO;


namespace Dalratra.Net
{
    /// <summary>
    /// This component provides secure file system access over an SSH channel.
    /// </summary>
    public partial class SftpFileSystem : FileSystem, IRemoteFileSystem
    {
        # region Configuration

        /// <summary>
        /// Determines absolute path of a symbolic link.
        /// </summary>
        /// <param name="remotePath">Path to the file.</param>
        /// <returns>The absolute path of the link's target.</returns>
        /// <exception cref="Dalratra.Net.SftpException">The method has failed.</exception>
        /// <exception cref="System.Net.Sockets.SocketException">The connection was closed or a socket error has occurred.</exception>
        /// <exception cref="System.ArgumentNullException"><paramref name="remotePath"/> parameter is a null reference.</exception>
        /// <exception cref="System.ArgumentException"><paramref name="remotePath"/> parameter is empty.</exception>
        public String GetSymlinkPath(String remotePath)
        {
            // Holds the resolved path so the return sits after the try block; any failure leaves
            // the method by an exception instead.
            String path;

            // Validation runs before the lock and before the connection check, so a null or empty
            // path throws an argument exception even when the component is not connected.
            FileSystemPath.ValidateRemotePath(remotePath, "remotePath");

            try
            {
                SftpSession session;

                lock (this.syncRoot)
                {
                    this.EnsureAuthenticated();

                    // Copy the session reference while holding the lock so the call below uses the
                    // same session even if another thread replaces or clears the field.
                    session = this.sftpSession;

                    remotePath = this.GetAbsolutePath(remotePath);
                }

                // The SFTP call runs outside the lock so a slow server reply does not block other
                // callers; only the authentication check, the session snapshot and path resolution
                // need the lock.
                remotePath = session.RealPath(remotePath);

                // A null result from RealPath is treated as "no such path" and reported with
                // status 2 rather than returned to the caller.
                if (remotePath == null)
                {
                    throw new SftpException((uint)SftpErrorCode.NoSuchFile, "No such directory.");
                }

                // Trailing slashes are removed so "/home/user/" and "/home/user" give the same
                // result, for example "/data//" becomes "/data".
                remotePath = remotePath.TrimEnd(new Char[] { '/' });

                // Trimming the root "/" leaves an empty string, so the root is put back here; the
                // method never returns an empty path.
                if (remotePath.Length == 0)
                {
                    remotePath = "/";
                }

                path = remotePath;
            }
            catch (SocketException e)
            {
                throw this.ProcessException(e);
            }
            catch (SshException e)
            {
                throw this.ProcessException(e);
            }
            catch (Exception e)
            {
                this.ProcessException(e);

                throw;
            }

            return path;
        }
        /// <summary>
        /// Modifies file attributes stored on the server.
        /// </summary>
        /// <remarks>
        /// <p>Attributes that can be changed are <see cref="SftpFileAttributes.LastAccessTime">last access time</see>,
        /// <see cref="SftpFileAttributes.LastWriteTime">last write time</see>, <see cref="SftpFileAttributes.ReadOnly">read-only</see> 
        /// and <see cref="SftpFileAttributes.Hidden">hidden</see> flags.
        /// </p>
        /// </remarks>
        /// <param name="remotePath">Path to the file.</param>
        /// <param name="fileAttributes">A collection of file atributes.</param>
        public void SetFileAttributes(String remotePath, SftpFileAttributes fileAttributes)
        {
            FileSystemPath.ValidateRemotePath(remotePath, "remotePath");

            try
            {
                SftpSession session;

                // The lock covers only the state check, the session snapshot and path resolution;
                // the attribute update itself runs outside it.
                lock (this.syncRoot)
                {
                    this.EnsureAuthenticated();

                    session = this.sftpSession;

                    remotePath = this.GetAbsolutePath(remotePath);
                }

                // Every attribute set in fileAttributes is sent as given; this method applies no
                // filtering of its own.
                session.SetAttributes(remotePath, fileAttributes);
            }
            catch (SocketException e)
            {
                throw this.ProcessException(e);
            }
            catch (SshException e)
            {
                throw this.ProcessException(e);
            }
            catch (Exception e)
            {
                this.ProcessException(e);

                throw;
            }
        }
        /// <summary>
        /// Sets file date/time stamps.
        /// </summary>
        /// <param name="remotePath">Path to the file.</param>
        /// <param name="newDateTime">File date/time stamps.</param>
        /// <remarks>
        /// <para>The method sets only Last Write Time file attribute on the server.
        /// Attribute Last Access Time is not modified by this method.</para>
        /// <para>The date/time time value is relative to the server's local time zone.</para>
        /// </remarks>
        /// <exception cref="Dalratra.Net.SftpException">The method has failed.</exception>
        /// <exception cref="System.Net.Sockets.SocketException">The connection was closed or a socket error has occurred.</exception>
        /// <exception cref="System.ArgumentNullException"><paramref name="remotePath"/> parameter was a null reference.</exception>
        /// <exception cref="System.ArgumentException"><paramref name="remotePath"/> parameter was an empty string.</exception>
        /// <exception cref="System.NotSupportedException">The requested operation is not supported.</exception>
        public override void SetLastWriteTime(String remotePath, DateTime newDateTime)
        {
            FileSystemPath.ValidateRemotePath(remotePath, "remotePath");

            // This vendor is rejected before any connection check, so the NotSupportedException is
            // thrown even when the component is not authenticated.
            if (this.serverSoftware == SftpServerVendor.GlobalScape)
            {
                throw new NotSupportedException("The requested operation is not supported.");
            }

            try
            {
                SftpSession session;

                lock (this.syncRoot)
                {
                    this.EnsureAuthenticated();

                    session = this.sftpSession;

                    remotePath = this.GetAbsolutePath(remotePath);
                }

                // A new attribute set has only the two times assigned, so the other attributes are
                // left unchanged on the server. Version 3 sends both times together, so the file's
                // current access time goes with the new write time.
                SftpFileAttributes attributes = new SftpFileAttributes();
                attributes.Accessed = session.GetFileInfo(remotePath, true, true, true, this.serverOs).LastAccessTime;
                attributes.LastWriteTime = newDateTime;

                session.SetAttributes(remotePath, attributes);
            }
            catch (SocketException e)
            {
                throw this.ProcessException(e);
            }
            catch (SshException e)
            {
                throw this.ProcessException(e);
            }
            catch (Exception e)
            {
                this.ProcessException(e);

                throw;
            }
        }

        # endregion Configuration

        # region State Management

        /// <summary>
        /// Changes the state and raises StateChanged only when the state really changes; setting
        /// the same state again raises no event.
        /// </summary>
        private void SetState(RemoteFileSystemState newState)
        {
            if (this.state == newState)
            {
                return;
            }

            // The old state is captured before the field is overwritten so the event arguments can
            // report both values.
            RemoteFileSystemState oldState = this.state;
            this.state = newState;

            this.OnStateChanged(
                new RemoteFileSystemStateChangedEventArgs(oldState, newState));
        }

        /// <summary>
        /// Tears down the shell channel, the client session and the session channel, and moves to
        /// Disconnected unless the component is already Closed.
        /// </summary>
        private void CloseSession()
        {
            // Pending operations are cancelled first so nothing keeps using the channels while
            // they are being closed.
            base.Cancel();

            try
            {
                // For these vendors the shell channel is not closed explicitly; only the client
                // session is disconnected.
                switch (this.serverSoftware)
                {
                    case SftpServerVendor.WeOnlyDo1:
                    case SftpServerVendor.WeOnlyDo2:
                    case SftpServerVendor.ShellFtp:
                        {
                            break;
                        }

                    default:
                        {
                            // The field is copied to a local so the null check and the Close call
                            // act on the same object.
                            ShellChannel channel = this.shellChannel;

                            if (channel != null)
                            {
                                channel.Close();
                            }

                            break;
                        }
                }

                SftpClientSession session = this.clientSession;

                if (session != null)
                {
                    session.Disconnect();
                }
            }
            catch (Exception e)
            {
                this.TraceInternal(
                    TraceEventType.Error,
                    SftpLogCategory.General,
                    "Error while closing the SSH session: {0}",
                    new Object[] { e });
            }

            // The session channel is closed outside the try block, so this step runs even when
            // closing the shell channel or session has failed.
            SessionChannel sessionChannel = this.sessionChannel;

            if (sessionChannel != null)
            {
                sessionChannel.Close();
            }

            this.isConnected = false;

            // A Closed component keeps its Closed state and its resources are not released a
            // second time here.
            if (this.state != RemoteFileSystemState.Disconnected)
            {
                this.ReleaseResources();

                this.SetState(RemoteFileSystemState.Disconnected);
            }
        }
        /// <summary>
        /// Opens an SFTP subsystem channel, builds the SftpSession for it and works out the server
        /// OS, then resolves the home directory.
        /// </summary>
        private void InitializeSession()
        {
            RemoteServerOs detectedOs;

            this.shellChannel = this.clientSession.CreateChannel();
            // The subsystem is requested before the SftpSession is created, and the session then
            // runs over this channel.
            this.shellChannel.AddSubsystem("sftp");

            this.sftpSession = new SftpSession(this, this.encoding, this.serverSoftware);
            this.sftpSession.ReceivingTimeout = this.timeout;

            // The vendor picks a starting OS guess that UpdateConfiguration can revise after
            // talking to the server.
            switch (this.serverSoftware)
            {
                case SftpServerVendor.GlobalScape:
                case SftpServerVendor.WeOnlyDo1:
                case SftpServerVendor.WeOnlyDo2:
                case SftpServerVendor.BitVise:
                case SftpServerVendor.CoreFtp:
                    {
                        detectedOs = RemoteServerOs.Unix;

                        break;
                    }
                case SftpServerVendor.ShellFtp:
                case SftpServerVendor.WsFtp:
                    {
                        detectedOs = RemoteServerOs.Unknown;

                        break;
                    }
                default:
                    {
                        detectedOs = RemoteServerOs.Unknown;

                        break;
                    }
            }

            // The session may replace the vendor-based guess with what it learns from the server.
            detectedOs = this.sftpSession.Initialize(this.shellChannel, detectedOs);

            // An OS already set explicitly is kept; the detected value fills it in only while it
            // is still Unknown.
            if (this.serverOs == RemoteServerOs.Unknown)
            {
                this.serverOs = detectedOs;
            }

            // Runs last, after the session and the server OS are set up.
            this.ResolveHomeDirectory();
        }
        public override String ToString()
        {
            return String.Format(
                "{0}, Unique Id:{1}, Thread Id:{2}",
                "SftpFileSystem",
                base.UniqueId,
                base.ThreadId);
        }

        # endregion State Management

        /// <summary>
        /// Gets this component version.
        /// </summary>
        /// <returns>This component version.</returns>
        public static Version Version
        {
            // The value comes from the assembly that contains this class.
            get
            {
                return Assembly.GetExecutingAssembly().GetName().Version;
            }
        }

        /// <summary>
        /// Gets difference between the servers time and the client's time
        /// </summary>
        /// <returns>Difference between servers time and client's time</returns>
        ///<exception cref="Dalratra.Net.SftpException">thrown if the operation has failed.</exception> 
        /// <remarks><b>Note</b>: this method actually creates a temporary file on the server to get its time stamp and compares it to the client's time.</remarks>
        public TimeSpan GetServerTimeDifference()
        {
            // Must already be connected; the temp file is created only after this check passes.
            this.EnsureConnected();

            String fileName = Path.GetTempFileName();
            // The local temp file stays empty; the text below is only sent to the trace log and is
            // never written to the file.
            StreamWriter sw = new StreamWriter(fileName, true);

            this.TraceInternal(
                TraceEventType.Verbose,
                SftpLogCategory.General,
                "This is a temp file was uploaded by the RennoTo component\r\n" +
                "The file is used to compute the time difference between this server and a client PC " +
                "and should be deleted within seconds.\r\nThe user who uploaded it was {0} at {1} (client time).",
                new Object[] { this.userName, DateTime.Now.ToLongTimeString() });

            // The writer is closed before the upload so the local file is not held open while it
            // is read.
            sw.Close();

            try
            {
                // Only the file name is kept, so the upload goes to a path relative to the current
                // remote directory.
                String originalPath = Path.GetFileName(fileName);
                this.UploadFile(fileName, originalPath);
                try
                {
                    // The client time is read after the upload has finished, so the result also
                    // includes the time the upload took.
                    DateTime clientTime = DateTime.Now;
                    DateTime serverTime = this.GetLastWriteTime(originalPath);

                    // A positive span means the client clock is ahead; for example, a client at
                    // 10:00:05 and a server stamp of 10:00:00 gives 5 seconds.
                    return clientTime - serverTime;
                }
                finally
                {
                    this.DeleteFile(originalPath);
                }
            }
            // An SFTP error (a dropped connection, a denied or failed upload) passes on as it is;
            // anything else is reported as unsupported.
            catch (SftpException)
            {
                throw;
            }
            catch
            {
                throw new SftpException("Operation is not supported", SftpExceptionStatus.Unsupported);
            }
            finally
            {
                File.Delete(fileName);
            }
        }

        # region Connection

        /// <summary>
        /// Occurs after a <see
        /// cref="SftpFileSystem.BeginConnect(String, Int32, AsyncCallback, Object)">BeginConnect</see> 
        /// call has been completed.
        /// </summary>
        [Description("Occurs after a BeginConnect call has been completed.")]
        public event EventHandler<AsyncMethodCompletedEventArgs> ConnectCompleted
        {
            // The accessors are synchronized on the instance, so adding and removing handlers from
            // several threads do not lose one another.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.connectCompleted += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.connectCompleted -= value;
            }
        }
        /// <summary>
        /// Used internally to raise the <see cref="E:SftpFileSystem.ConnectCompleted">ConnectCompleted</see> event.
        /// </summary>
        /// <param name="asyncResult">Contains information about the completed asynchronous call.</param>
        protected virtual void OnConnectCompleted(IAsyncResult asyncResult)
        {
            // With no subscribers the completed call raises nothing.
            EventHandler<AsyncMethodCompletedEventArgs> handler = this.connectCompleted;
            if (handler != null)
            {
                // When a synchronizing object is set, the handler is queued to its thread with
                // BeginInvoke and this method does not wait for it to run.
                if (this.SynchronizingObject != null)
                {
                    this.SynchronizingObject.BeginInvoke(
                        handler,
                        new Object[] { this, new AsyncMethodCompletedEventArgs(asyncResult) });
                }
                else
                {
                    handler(this, new AsyncMethodCompletedEventArgs(asyncResult));
                }
            }
        }
        /// <summary>
        /// Begins an asynchronous connection attempt to a remote SFTP server using the <paramref name="serverName"/>, <paramref name="serverPort"/>, <see cref="AsyncCallback"/> and <see cref="State">state</see> objects.
        /// </summary>
        /// <param name="serverName">Name of the remote host.</param>
        /// <param name="serverPort">Port.</param>
        /// <param name="callback">The <see cref="AsyncCallback"/> object.</param>
        /// <param name="state">The <see cref="State"/> object.</param>
        /// <returns>IAsyncResult that references the asynchronous operation.</returns>
        public IAsyncResult BeginConnect(String serverName, Int32 serverPort, AsyncCallback callback, Object state)
        {
            if (serverName == null)
            {
                throw new ArgumentNullException("serverName", "Hostname cannot be null.");
            }
            // A host name made only of spaces is rejected as empty.
            if (serverName.Trim().Length == 0)
            {
                throw new ArgumentException("Hostname cannot be empty.", "serverName");
            }

            // Valid ports are 1 through 65535, the range of an unsigned 16-bit value.
            if (serverPort < 1)
            {
                throw new ArgumentOutOfRangeException("serverPort", serverPort, "Port is out of range of valid values.");
            }
            else if (serverPort > UInt16.MaxValue)
            {
                throw new ArgumentOutOfRangeException("serverPort", serverPort, "Port is out of range of valid values.");
            }

            // The argument array order, host then port, is what the Connect worker expects.
            return this.BeginInvokeOperation(
                callback,
                state,
                SftpMethods.Connect,
                new Object[] { serverName, serverPort });
        }
        /// <summary>
        /// Begins an asynchronous connection attempt to a remote SFTP server using the <paramref name="serverName"/>, <paramref name="serverPort"/> and <see cref="State">state</see> objects.
        /// </summary>
        /// <param name="serverName">Name of the remote host.</param>
        /// <param name="serverPort">Port.</param>
        /// <param name="state">The <see cref="State"/> object.</param>
        /// <returns>IAsyncResult that references the asynchronous operation.</returns>
        public IAsyncResult BeginConnect(String serverName, Int32 serverPort, Object state)
        {
            // The overloads without a callback route completion to OnConnectCompleted, which
            // raises the ConnectCompleted event.
            return this.BeginConnect(
                serverName,
                serverPort,
                new AsyncCallback(this.OnConnectCompleted),
                state);
        }
        /// <summary>
        /// Begins an asynchronous connection attempt to an SFTP server on a specified port.
        /// </summary>
        /// <param name="serverName">Name of the remote host.</param>
        /// <param name="serverPort">Port.</param>
        /// <returns>IAsyncResult that references the asynchronous operation.</returns>

        public IAsyncResult BeginConnect(String serverName, Int32 serverPort)
        {
            return this.BeginConnect(
                serverName,
                serverPort,
                new AsyncCallback(this.OnConnectCompleted),
                null);
        }
        /// <summary>
        /// Begins an asynchronous connection attempt to an SFTP server using a specified host name and the default port.
        /// </summary>
        /// <param name="serverName">Name of the remote host.</param>
        /// <param name="state">The <see cref="State"/> object.</param>
        /// <returns>IAsyncResult that references the asynchronous operation.</returns>
        public IAsyncResult BeginConnect(String serverName, Object state)
        {
            return this.BeginConnect(
                serverName,
                DefaultPort,
                new AsyncCallback(this.OnConnectCompleted),
                state);
        }
        /// <summary>
        /// Begins an asynchronous connection attempt to an SFTP server using a specified host name and the default port.
        /// </summary>
        /// <param name="serverName">Name of the remote host.</param>
        /// <returns>IAsyncResult that references the asynchronous operation.</returns>
        public IAsyncResult BeginConnect(String serverName)
        {
            return this.BeginConnect(
                serverName,
                DefaultPort,
                new AsyncCallback(this.OnConnectCompleted),
                null);
        }
        /// <summary>
        /// Ends a pending asynchronous connection attempt to an SFTP server.
        /// </summary>
        /// <param name="asyncResult">IAsyncResult that references the asynchronous operation.</param>
        public void EndConnect(IAsyncResult asyncResult)
        {
            // EndAsync is given the method kind so the result is matched with a Connect operation.
            this.EndInvokeOperation(asyncResult, SftpMethods.Connect);
        }

        # endregion Connection

        # region Disconnection

        /// <summary>
        /// Occurs after a <see 
        /// cref="SftpFileSystem.BeginDisconnect(AsyncCallback, Object)">BeginDisconnect</see> 
        /// call has been completed.
        /// </summary>
        [Description("Occurs after a BeginDisconnect call has been completed.")]
        public event EventHandler<AsyncMethodCompletedEventArgs> DisconnectCompleted
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.disconnectCompleted += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.disconnectCompleted -= value;
            }
        }
        /// <summary>
        /// Used internally to raise the <see cref="E:SftpFileSystem.DisconnectCompleted">DisconnectCompleted</see> event.
        /// </summary>
        /// <param name="asyncResult">Contains information about the completed asynchronous call.</param>
        protected virtual void OnDisconnectCompleted(IAsyncResult asyncResult)
        {
            EventHandler<AsyncMethodCompletedEventArgs> handler = this.disconnectCompleted;
            if (handler != null)
            {
                if (this.SynchronizingObject != null)
                {
                    this.SynchronizingObject.BeginInvoke(
                        handler,
                        new Object[] { this, new AsyncMethodCompletedEventArgs(asyncResult) });
                }
                else
                {
                    handler(this, new AsyncMethodCompletedEventArgs(asyncResult));
                }
            }
        }
        /// <summary>
        /// Begins an asynchronous request to disconnect from a remote SFTP server.
        /// </summary>
        /// <param name="callback">An <see cref="AsyncCallback"/> object that is invoked when the operation has completed. </param>
        /// <param name="state">The <see cref="State"/> object.</param>
        /// <returns>IAsyncResult that references the asynchronous operation.</returns>
        public IAsyncResult BeginDisconnect(AsyncCallback callback, Object state)
        {
            // Disconnect takes no arguments, so an empty array is passed.
            return this.BeginInvokeOperation(callback, state, SftpMethods.Disconnect, new Object[0]);
        }
        /// <summary>
        /// Begins an asynchronous request to disconnect from a remote SFTP server.
        /// </summary>
        /// <param name="state">The <see cref="State"/> object.</param>
        /// <returns>IAsyncResult that references the asynchronous operation.</returns>
        public IAsyncResult BeginDisconnect(Object state)
        {
            return this.BeginDisconnect(
                new AsyncCallback(this.OnDisconnectCompleted),
                state);
        }
        /// <summary>
        /// Begins an asynchronous request to disconnect from a remote SFTP server.
        /// </summary>
        /// <returns>IAsyncResult that references the asynchronous operation.</returns>
        public IAsyncResult BeginDisconnect()
        {
            return this.BeginDisconnect(
                new AsyncCallback(this.OnDisconnectCompleted),
                null);
        }

        /// <summary>
        /// Ends a pending asynchronous request to disconnect from a remote SFTP server.
        /// </summary>
        /// <param name="asyncResult">An IAsyncResult that stores state information and any user defined data for this asynchronous operation.</param>
        public void EndDisconnect(
            IAsyncResult asyncResult)
        {
            this.EndInvokeOperation(asyncResult, SftpMethods.Disconnect);
        }

        # endregion Disconnection

        # region DownloadFile

        /// <summary>
        /// Occurs after a <see cref="SftpFileSystem.BeginDownloadFile(String, Stream, AsyncCallback, Object)">BeginDownloadFile</see> call has been completed.
        /// </summary>
        [Description("Occurs after a BeginDownloadFile call has been completed.")]
        public event EventHandler<AsyncMethodCompletedEventArgs> DownloadFileCompleted
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.downloadFileCompleted += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.downloadFileCompleted -= value;
            }
        }
        /// <summary>
        /// Used internally to raise the <see cref="E:SftpFileSystem.DownloadFileCompleted">DownloadFileCompleted</see> event.
        /// </summary>
        /// <param name="asyncResult">Contains information about the completed asynchronous call.</param>
        protected virtual void OnDownloadFileCompleted(IAsyncResult asyncResult)
        {
            EventHandler<AsyncMethodCompletedEventArgs> handler = this.downloadFileCompleted;
            if (handler != null)
            {
                if (this.SynchronizingObject != null)
                {
                    this.SynchronizingObject.BeginInvoke(
                        handler,
                        new Object[] { this, new AsyncMethodCompletedEventArgs(asyncResult) });
                }
                else
                {
                    handler(this, new AsyncMethodCompletedEventArgs(asyncResult));
                }
            }
        }
        /// <summary>
        /// Begins an asynchronous request to download a file from a remote SFTP server.
        /// </summary>
        /// <param name="remotePath">Path to the remote file.</param>
        /// <param name="outputStream">Output stream.</param>
        /// <param name="callback">An<see cref="AsyncCallback"/> object that is invoked when the operation has completed. </param>
        /// <param name="state">The <see cref="State"/> object.</param>
        /// <returns>IAsyncResult that references the asynchronous operation.</returns>
        public IAsyncResult BeginDownloadFile(String remotePath, Stream outputStream, AsyncCallback callback, Object state)
        {
            FileSystemPath.ValidateRemotePath(remotePath, "remotePath");

            if (outputStream == null)
            {
                throw new ArgumentNullException("outputStream", "Stream cannot be null.");
            }

            // The arguments are positional for the stream worker: an offset of 0 and a length of
            // -1 request the whole file from the start.
            return this.BeginInvokeOperation(
                callback,
                state,
                SftpMethods.DownloadFileInternalWithStream,
                new Object[] { state, remotePath, -1, null, null, outputStream, 0, -1 });
        }
        /// <summary>
        /// Begins an asynchronous request to download a file from a remote SFTP server.
        /// </summary>
        /// <param name="remotePath">Path to the remote file.</param>
        /// <param name="outputStream">Output stream.</param>
        /// <param name="state">The <see cref="State"/> object.</param>
        /// <returns>IAsyncResult that references the asynchronous operation.</returns>
        public IAsyncResult BeginDownloadFile(String remotePath, Stream outputStream, Object state)
        {
            return this.BeginDownloadFile(
                remotePath,
                outputStream,
                new AsyncCallback(this.OnDownloadFileCompleted),
                state);
        }
        /// <summary>
        /// Begins an asynchronous request to download a file from a remote SFTP server.
        /// </summary>
        /// <param name="remotePath">Path to the remote file.</param>
        /// <param name="outputStream">Output stream.</param>
        /// <returns>IAsyncResult that references the asynchronous operation.</returns>
        public IAsyncResult BeginDownloadFile(String remotePath, Stream outputStream)
        {
            return this.BeginDownloadFile(
                remotePath,
                outputStream,
                new AsyncCallback(this.OnDownloadFileCompleted),
                null);
        }

        /// <summary>
        /// Begins an asynchronous request to download a file from a remote SFTP server.
        /// </summary>
        /// <param name="remotePath">Path to the remote file.</param>
        /// <param name="localPath">Path to the local file.</param>
        /// <param name="callback">An<see cref="AsyncCallback"/> object that is invoked when the operation has completed. </param>
        /// <param name="state">The <see cref="State"/> object.</param>
        /// <returns>IAsyncResult that references the asynchronous operation.</returns>
        public IAsyncResult BeginDownloadFile(String remotePath, String localPath, AsyncCallback callback, Object state)
        {
            FileSystemPath.ValidateRemotePath(remotePath, "remotePath");
            // Both paths are validated before the operation is queued, so bad arguments throw in
            // the caller's thread.
            FileSystemPath.ValidateLocalPath(localPath, "localPath");

            // FileMode.Create truncates an existing local file, and offsets 0, 0 with length -1
            // download the whole file.
            return this.BeginInvokeOperation(
                callback,
                state,
                SftpMethods.DownloadFileInternalPlain,
                new Object[] { System.IO.FileMode.Create, state, remotePath, -1, localPath, 0, 0, -1 });
        }
        /// <summary>
        /// Begins an asynchronous request to download a file from a remote SFTP server.
        /// </summary>
        /// <param name="remotePath">Path to the remote file.</param>
        /// <param name="localPath">Path to the local file.</param>
        /// <param name="state">The <see cref="State"/> object.</param>
        /// <returns>IAsyncResult that references the asynchronous operation.</returns>
        public IAsyncResult BeginDownloadFile(String remotePath, String localPath, Object state)
        {

            return this.BeginDownloadFile(
                remotePath,
                localPath,
                new AsyncCallback(this.OnDownloadFileCompleted),
                state);
        }
        /// <summary>
        /// Begins an asynchronous request to download a file from a remote SFTP server.
        /// </summary>
        /// <param name="remotePath">Path to the remote file.</param>
        /// <param name="localPath">Path to the local file.</param>
        /// <returns>IAsyncResult that references the asynchronous operation.</returns>
        public IAsyncResult BeginDownloadFile(String remotePath, String localPath)
        {
            return this.BeginDownloadFile(
                remotePath,
                localPath,
                new AsyncCallback(this.OnDownloadFileCompleted),
                null);
        }

        /// <summary>
        /// Begins an asynchronous request to download a file from a remote SFTP server.
        /// </summary>
        /// <param name="remotePath">Path to the remote file.</param>
        /// <param name="outputStream">Output stream.</param>
        /// <param name="remoteOffset">Position the remote file pointer will be set to.</param>
        /// <param name="length">The number of bytes to be written to the output stream.</param>
        /// <param name="callback">An<see cref="AsyncCallback"/> object that is invoked when the operation has completed. </param>
        /// <param name="state">The <see cref="State"/> object.</param>
        /// <returns>IAsyncResult that references the asynchronous operation.</returns>
        public IAsyncResult BeginDownloadFile(String remotePath, Stream outputStream, Int64 remoteOffset, Int64 length, AsyncCallback callback, Object state)
        {
            FileSystemPath.ValidateRemotePath(remotePath, "remotePath");

            if (outputStream == null)
            {
                throw new ArgumentNullException("outputStream", "Stream cannot be null.");
            }

            // A negative length is not rejected here; -1 is the same value the whole-file
            // overloads pass.
            if (remoteOffset < 0)
            {
                throw new ArgumentOutOfRangeException("remoteOffset", remoteOffset, "Argument is out of range of valid values.");
            }

            return this.BeginInvokeOperation(
                callback,
                state,
                SftpMethods.DownloadFileInternalWithStream,
                new Object[] { state, remotePath, -1, null, null, outputStream, remoteOffset, length });
        }
        /// <summary>
        /// Begins an asynchronous request to download a file from a remote SFTP server.
        /// </summary>
        /// <param name="remotePath">Path to the remote file.</param>
        /// <param name="outputStream">Output stream.</param>
        /// <param name="remoteOffset">Position the remote file pointer will be set to.</param>
        /// <param name="length">The number of bytes to be written to the output stream.</param>
        /// <param name="state">The <see cref="State"/> object.</param>
        /// <returns>IAsyncResult that references the asynchronous operation.</returns>
        public IAsyncResult BeginDownloadFile(String remotePath, Stream outputStream, Int64 remoteOffset, Int64 length, Object state)
        {
            return this.BeginDownloadFile(
                remotePath,
                outputStream,
                remoteOffset,
                length,
                new AsyncCallback(this.OnDownloadFileCompleted),
                state);
        }
        /// <summary>
        /// Begins an asynchronous request to download a file from a remote SFTP server.
        /// </summary>
        /// <param name="remotePath">Path to the remote file.</param>
        /// <param name="outputStream">Output stream.</param>
        /// <param name="remoteOffset">Position the remote file pointer will be set to.</param>
        /// <param name="length">The number of bytes to be written to the output stream.</param>
        /// <returns>IAsyncResult that references the asynchronous operation.</returns>
        public IAsyncResult BeginDownloadFile(String remotePath, Stream outputStream, Int64 remoteOffset, Int64 length)
        {
            return this.BeginDownloadFile(
                remotePath,
                outputStream,
                remoteOffset,
                length,
                new AsyncCallback(this.OnDownloadFileCompleted),
                null);
        }

        /// <summary>
        /// Begins an asynchronous request to download a file from a remote SFTP server.
        /// </summary>
        /// <param name="remotePath">Path to the remote file.</param>
        /// <param name="localPath">Path to the local file.</param>
        /// <param name="remoteOffset">Position the remote file pointer will be set to.</param>
        /// <param name="localOffset">Position the local file pointer will be set to.</param>
        /// <param name="length">The number of bytes to be written to the local file.</param>
        /// <param name="callback">An<see cref="AsyncCallback"/> object that is invoked when the operation has completed. </param>
        /// <param name="state">The <see cref="State"/> object.</param>
        /// <returns>IAsyncResult that references the asynchronous operation.</returns>
        public IAsyncResult BeginDownloadFile(String remotePath, String localPath, Int64 remoteOffset, Int64 localOffset, Int64 length, AsyncCallback callback, Object state)
        {
            FileSystemPath.ValidateRemotePath(remotePath, "remotePath");
            FileSystemPath.ValidateLocalPath(localPath, "localPath");

            if (remoteOffset < 0)
            {
                throw new ArgumentOutOfRangeException("remoteOffset", remoteOffset, "Argument is out of range of valid values.");
            }

            if (localOffset < 0)
            {
                throw new ArgumentOutOfRangeException("localOffset", localOffset, "Argument is out of range of valid values.");
            }

            // OpenOrCreate keeps an existing local file so the data can be written at localOffset
            // without truncating what is already there.
            return this.BeginInvokeOperation(
                callback,
                state,
                SftpMethods.DownloadFileInternalPlain,
                new Object[] { System.IO.FileMode.OpenOrCreate, state, remotePath, -1, localPath, remoteOffset, localOffset, length });
        }
        /// <summary>
        /// Begins an asynchronous request to download a file from a remote SFTP server.
        /// </summary>
        /// <param name="remotePath">Path to the remote file.</param>
        /// <param name="localPath">Path to the local file.</param>
        /// <param name="remoteOffset">Position the remote file pointer will be set to.</param>
        /// <param name="localOffset">Position the local file pointer will be set to.</param>
        /// <param name="length">The number of bytes to be written to the local file.</param>
        /// <param name="state">The <see cref="State"/> object.</param>
        /// <returns>IAsyncResult that references the asynchronous operation.</returns>
        public IAsyncResult BeginDownloadFile(String remotePath, String localPath, Int64 remoteOffset, Int64 localOffset, Int64 length, Object state)
        {
            return this.BeginDownloadFile(
                remotePath,
                localPath,
                remoteOffset,
                localOffset,
                length,
                new AsyncCallback(this.OnDownloadFileCompleted),
                state);
        }
        /// <summary>
        /// Begins an asynchronous request to download a file from a remote SFTP server.
        /// </summary>
        /// <param name="remotePath">Path to the remote file.</param>
        /// <param name="localPath">Path to the local file.</param>
        /// <param name="remoteOffset">Position the remote file pointer will be set to.</param>
        /// <param name="localOffset">Position the local file pointer will be set to.</param>
        /// <param name="length">The number of bytes to be written to the local file.</param>
        /// <returns>IAsyncResult that references the asynchronous operation.</returns>
        public IAsyncResult BeginDownloadFile(String remotePath, String localPath, Int64 remoteOffset, Int64 localOffset, Int64 length)
        {
            return this.BeginDownloadFile(
                remotePath,
                localPath,
                remoteOffset,
                localOffset,
                length,
                new AsyncCallback(this.OnDownloadFileCompleted),
                null);
        }

        /// <summary>
        /// Ends a pending asynchronous request to downloada file from a remote SFTP server.
        /// </summary>
        /// <param name="asyncResult">IAsyncResult that references the asynchronous operation.</param>
        public Int64 EndDownloadFile(IAsyncResult asyncResult)
        {
            // The result is read as the stream download kind and cast to Int64, the value the
            // download worker returns.
            return (Int64)this.EndInvokeOperation(asyncResult, SftpMethods.DownloadFileInternalWithStream);
        }

        # endregion DownloadFile

        # region AuthenticatePrimiary

        /// <summary>
        /// Occurs after a <see cref="SftpFileSystem.BeginAuthenticate(String, String, AsyncCallback, Object)">BeginAuthenticate</see> call has been completed.
        /// </summary>
        [Description("Occurs after a BeginAuthenticate call has been completed.")]
        public event EventHandler<AsyncMethodCompletedEventArgs> AuthenticateCompleted
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.authenticateCompleted += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.authenticateCompleted -= value;
            }
        }
        /// <summary>
        /// Used internally to raise the <see cref="E:SftpFileSystem.AuthenticateCompleted">AuthenticateCompleted</see> event.
        /// </summary>
        /// <param name="asyncResult">Contains information about the completed asynchronous call.</param>
        protected virtual void OnAuthenticateCompleted(IAsyncResult asyncResult)
        {
            EventHandler<AsyncMethodCompletedEventArgs> handler = this.authenticateCompleted;
            if (handler != null)
            {
                if (this.SynchronizingObject != null)
                {
                    this.SynchronizingObject.BeginInvoke(
                        handler,
                        new Object[] { this, new AsyncMethodCompletedEventArgs(asyncResult) });
                }
                else
                {
                    handler(this, new AsyncMethodCompletedEventArgs(asyncResult));
                }
            }
        }
        /// <summary>
        /// Begins an asynchronous request to authenticate to a remote SFTP server using <paramref name="userName"/>, <paramref name="password"/>, <paramref name="privateKey"/>, <paramref name="privateKeyPasspharse"/>, <see cref="AsyncCallback"/> and <see cref="State"/> objects.
        /// </summary>
        /// <param name="userName">A String containing the user name for authentication.</param>
        /// <param name="password">A String containing the password for authentication.</param>
        /// <param name="privateKey">The private component of the user's public key.</param>
        /// <param name="privateKeyPasspharse">Specifies the passphrase for the private key.</param>
        /// <param name="callback">An<see cref="AsyncCallback"/> object that is invoked when the operation has completed. </param>
        /// <param name="state">The <see cref="State"/> object.</param>
        /// <returns>IAsyncResult that references the asynchronous operation.</returns>
        public IAsyncResult BeginAuthenticate(String userName, String password, String privateKey, String privateKeyPasspharse, 
            AsyncCallback callback, Object state)
        {
            if (userName == null)
            {
                throw new ArgumentNullException("userName");
            }
            if (userName.Length == 0)
            {
                throw new ArgumentException("String cannot have zero length.", "userName");
            }
            // At least one credential is required; a password or a private key on its own is
            // enough.
            if (password == null && privateKey == null)
            {
                throw new ArgumentException("Either private key or password must be specified.");
            }
            return this.BeginInvokeOperation(
                callback,
                state,
                SftpMethods.AuthenticateFull,
                new Object[] { userName, password, privateKey, privateKeyPasspharse });
        }
        /// <summary>
        /// Begins an asynchronous request to authenticate to a remote SFTP server using <paramref name="userName"/>, <paramref name="password"/>, <paramref name="privateKey"/>, <paramref name="privateKeyPasspharse"/> and <see cref="State"/> objects.
        /// </summary>
        /// <param name="userName">A String containing the user name for authentication.</param>
        /// <param name="password">A String containing the password for authentication.</param>
        /// <param name="privateKey">The private component of the user's public key.</param>
        /// <param name="privateKeyPasspharse">Specifies the passphrase for the private key.</param>
        /// <param name="state">The <see cref="State"/> object.</param>
        /// <returns>IAsyncResult that references the asynchronous operation.</returns>
        public IAsyncResult BeginAuthenticate(String userName, String password, String privateKey, String privateKeyPasspharse, 
            Object state)
        {
            return this.BeginAuthenticate(
                userName,
                password,
                privateKey,
                privateKeyPasspharse,
                new AsyncCallback(this.OnAuthenticateCompleted),
                state);
        }
        /// <summary>
        /// Begins an asynchronous request to authenticate to a remote SFTP server using <paramref name="userName"/>, <paramref name="password"/>, <paramref name="privateKey"/> and <paramref name="privateKeyPasspharse"/> objects.
        /// </summary>
        /// <param name="userName">A String containing the user name for authentication.</param>
        /// <param name="password">A String containing the password for authentication.</param>
        /// <param name="privateKey">The private component of the user's public key.</param>
        /// <param name="privateKeyPasspharse">Specifies the passphrase for the private key.</param>
        /// <returns>IAsyncResult that references the asynchronous operation.</returns>
        public IAsyncResult BeginAuthenticate(String userName, String password, String privateKey, String privateKeyPasspharse)
        {
            return this.BeginAuthenticate(userName, password, privateKey, privateKeyPasspharse, new AsyncCallback(this.OnAuthenticateCompleted), null);
        }
        /// <summary>
        /// Begins an asynchronous request to authenticate to a remote SFTP server using <paramref name="userName"/>, <paramref name="password"/>, <see cref="AsyncCallback"/> and <see cref="State"/> objects.
        /// </summary>
        /// <param name="userName">A String containing the user name for authentication.</param>
        /// <param name="password">A String containing the password for authentication.</param>
        /// <param name="callback">An<see cref="AsyncCallback"/> object that is invoked when the operation has completed. </param>
        /// <param name="state">The <see cref="State"/> object.</param>
        /// <returns>IAsyncResult that references the asynchronous operation.</returns>
        public IAsyncResult BeginAuthenticate(String userName, String password, AsyncCallback callback, Object state)
        {
            if (userName == null)
            {
                throw new ArgumentNullException("userName");
            }
            if (userName.Length == 0)
            {
                throw new ArgumentException("String cannot have zero length.", "userName");
            }
            // This overload needs a password, and the key and passphrase are passed as null.
            if (password == null)
            {
                throw new ArgumentNullException("password");
            }

            return this.BeginInvokeOperation(
                callback,
                state,
                SftpMethods.AuthenticateFull,
                new Object[] { userName, password, null, null });
        }
        /// <summary>
        /// Begins an asynchronous request to authenticate to a remote SFTP server using <paramref name="userName"/>, <paramref name="password"/> and <see cref="State"/> objects.
        /// </summary>
        /// <param name="userName">A String containing the user name for authentication.</param>
        /// <param name="password">A String containing the password for authentication.</param>
        /// <param name="state">The <see cref="State"/> object.</param>
        /// <returns>IAsyncResult that references the asynchronous operation.</returns>
        public IAsyncResult BeginAuthenticate(String userName, String password, Object state)
        {
            return this.BeginAuthenticate(
                userName,
                password,
                new AsyncCallback(this.OnAuthenticateCompleted),
                state);
        }
        /// <summary>
        /// Begins an asynchronous request to authenticate to a remote SFTP server.
        /// </summary>
        /// <param name="userName">A String containing the user name for authentication.</param>
        /// <param name="password">A String containing the password for authentication.</param>
        /// <returns>IAsyncResult that references the asynchronous operation.</returns>
        public IAsyncResult BeginAuthenticate(String userName, String password)
        {
            return this.BeginAuthenticate(userName, password, new AsyncCallback(this.OnAuthenticateCompleted), null);
        }
        #endregion AuthenticatePrimiary
        #region AuthenticateSecondary
        /// <summary>
        /// Begins an asynchronous request to authenticate to a remote SFTP server using <paramref name="userName"/>, <paramref name="password"/>, <paramref name="domain"/>, <see cref="AsyncCallback"/> and <see cref="State"/> objects.
        /// </summary>
        /// <param name="userName">A String containing the user name for authentication.</param>
        /// <param name="password">A String containing the password for authentication.</param>
        /// <param name="domain">A String containing the domain name for authentication. </param>
        /// <param name="callback">An<see cref="AsyncCallback"/> object that is invoked when the operation has completed. </param>
        /// <param name="state">The <see cref="State"/> object.</param>
        /// <returns>IAsyncResult that references the asynchronous operation.</returns>
        /// <remarks>
        /// <para>Pass <paramref name="domain"/> when authenticating a user from another domain than the default one.</para>
        /// </remarks>
        public IAsyncResult BeginAuthenticate(String userName, String password, String domain, AsyncCallback callback, Object state)
        {
            // This overload checks none of its arguments before queuing the operation, unlike the
            // other authenticate overloads.
            return this.BeginInvokeOperation(
                callback,
                state,
                SftpMethods.AuthenticateBasic,
                new Object[] { userName, password, domain });
        }
        /// <summary>
        /// Begins an asynchronous request to authenticate to a remote SFTP server using <paramref name="userName"/>, <paramref name="password"/>, <paramref name="domain"/> and <see cref="State"/> objects.
        /// </summary>
        /// <param name="userName">A String containing the user name for authentication.</param>
        /// <param name="password">A String containing the password for authentication.</param>
        /// <param name="domain">A String containing the domain name for authentication. </param>
        /// <param name="state">The <see cref="State"/> object.</param>
        /// <returns>IAsyncResult that references the asynchronous operation.</returns>
        /// <remarks>
        /// <para>Pass <paramref name="domain"/> when authenticating a user from another domain than the default one.</para>
        /// </remarks>
        public IAsyncResult BeginAuthenticate(String userName, String password, String domain, Object state)
        {
            return this.BeginAuthenticate(
                userName,
                password,
                domain,
                new AsyncCallback(this.OnAuthenticateCompleted),
                state);
        }


        #endregion
    }
}
