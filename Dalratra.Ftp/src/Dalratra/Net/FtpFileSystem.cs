using System;
using System.IO;
using System.Text;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Threading;
using System.Net.Sockets;
using System.Resources;
using Dalratra.Security;
using Dalratra.Net;
using Dalratra.IO;
using Dalratra.Licensing.Ftp;

namespace Dalratra.Net
{
    /// <summary>
    /// Represents a FTP file system hosted by a remote server.
    /// </summary>
    public partial class FtpFileSystem : FileSystem, IRemoteFileSystem
    {
        // Private fields
        private int abortTimeout = 3000;
        private byte[] downloadBuffer = new byte[65536];
        private byte[] uploadBuffer = new byte[65536];
        internal ConnectRequest portRange = ConnectRequest.Default;
        private FtpTransferMode requestedTransferMode = FtpTransferMode.Stream;
        private ListingFacts requiredFeatures = ListingFacts.All;
        private Encoding textEncoding = Encoding.Default;
        private int keepAliveInterval = 600000;
        internal ListingOptions capabilities = new ListingOptions();
        private bool usePassive = true;
        private FtpProxy proxySettings = new FtpProxy();
        private bool preferSecureData = true;
        private readonly object syncLock = new object();
        private int operationTimeout = 60000;
        private int uploadBlockSize = 65536;
        private int bufferSize = 65536;
        private bool changeDirBeforeListing = true;

        #region Initialization

        /// <summary>
        /// Initializes a new instance of the FtpFileSystem class
        /// with the specified System.ComponentModel.IContainer.
        /// </summary>
        /// <param name="container">The System.ComponentModel.IContainer this component will be added to.</param>
        /// <remarks>
        /// Required for Windows.Forms Class Composition Designer support
        /// </remarks>
        public FtpFileSystem(System.ComponentModel.IContainer container)
        {
            // The container is checked before Initialize runs, so a null container causes no
            // license check and uses no instance id.
            if (container == null)
                throw new ArgumentNullException("container");

            Initialize();

            // The component is added to the container only after it has been fully initialized.
            container.Add(this);
        }

        // Constructs the file system
        private void Initialize()
        {
            // Check for license compability
            if (Environment.OSVersion.Platform == PlatformID.WinCE)
            {
                // The Compact Framework is rejected before license validation and before an
                // instance id is taken.
                throw new NotSupportedException("This version of BelroRo does not support .NET Compact Framework. Please use " +
                    "the CF version instead.");
            }

            // Check for expired evaluation licenses
            restOffset = 0;

            // Runs on every construction; an exception thrown here stops construction before the
            // instance is counted.
            DalratraLicenseManager.Validate();

            // Every constructed instance increments the shared counter atomically, even when the
            // constructor is later abandoned; the result serves as this instance's id.
            instanceId = Interlocked.Increment(ref activeInstances);
            ResetState();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FtpFileSystem"/> class.
        /// </summary>
        public FtpFileSystem()
        {
            Initialize();
        }

        /// <summary>
        /// Cancels an outstanding asynchronous operation.
        /// </summary>
        public override void Cancel()
        {
            // Cancellation state is read and written under syncLock so Cancel and IsCanceling see
            // a consistent cancelRequested value.
            lock (syncLock)
            {
                base.Cancel();

                // The flag is set only once; repeated calls while a cancel is pending leave it
                // unchanged.
                if (isLocked && !cancelRequested)
                {
                    RestartTimeout();
                    cancelRequested = true;
                }
            }
        }

        /// <summary>
        /// Returns a value indacting if the file system is in the middle of canceling.
        /// </summary>
        /// <returns>true if the file system is in the middle of canceling; otherwise false.</returns>
        public override bool IsCanceling()
        {
            bool cancel;

            lock (syncLock)
            {
                // Reports canceling if either the base class or this class has a cancel in
                // progress.
                if (!base.IsCanceling())
                    return cancelRequested;
                else
                    cancel = true;
            }

            return cancel;
        }

        #endregion

        /// <summary>
        /// Ends an asynchronous download of multiple files.
        /// </summary>
        /// <param name="asyncResult">The result of the asynchronous operation.</param>
        public void EndDownloadFiles(IAsyncResult asyncResult)
        {
            // The method key must match the one used to begin the operation, or the async result
            // is not matched.
            EndInvokeOperation(asyncResult, FtpMethodCache.DownloadFilesWithOptions);
        }

        /// <summary>
        /// Opens the specified file for writing, appending the stream to the end of the file.
        /// </summary>
        /// <param name="data">The stream wihich data will be writen to the end of destinationFile.</param>
        /// <param name="remotePath">Path of the destination file.</param>
        /// <returns>The number of bytes transfered during the operation.</returns>
        public long AppendFile(Stream data, string remotePath)
        {
            // A length of -1 appends everything from the stream's current position to its end.
            return StoreRemoteFile("APPE", remotePath,
                null, null, data, 0, 0, -1).Length;
        }

        /// <summary>
        /// Opens the specified file for writing, appending the stream to the end of the file.
        /// </summary>
        /// <param name="localPath">The file path which data will be copied from.</param>
        /// <param name="remotePath">Path of the destination file.</param>
        /// <returns>The number of bytes transfered during the operation.</returns>
        public long AppendFile(string localPath, string remotePath)
        {
            // Uploads from the local file using APPE; a length of -1 means the whole file.
            return UploadLocalFile("APPE", remotePath, localPath, 0, 0, -1, false).Length;
        }

        /// <summary>
        /// Opens the specified file for writing, appending the stream to the end of the file.
        /// </summary>
        /// <param name="data">The stream wihich data will be writen to the end of destinationFile.</param>
        /// <param name="remotePath">Path of the destination file.</param>
        /// <param name="length">Number of bytes to append.</param>
        /// <returns>The number of bytes transfered during the operation.</returns>
        public long AppendFile(Stream data, string remotePath, long length)
        {
            // Appends at most length bytes, read from the stream's current position.
            return StoreRemoteFile("APPE", remotePath,
                null, null, data, 0, 0, length).Length;
        }

        /// <summary>
        /// Opens the specified file for writing, appending the stream to the end of the file.
        /// </summary>
        /// <param name="localPath">Path of the file which data will be copied from.</param>
        /// <param name="remotePath">Path of the destination file.</param>
        /// <param name="localOffset">The offset in source stream to begin coping.</param>
        /// <param name="length">The number of bytes to copy.</param>
        /// <returns>The number of bytes transfered during the operation.</returns>
        public long AppendFile(string localPath, string remotePath,
                               long localOffset, long length)
        {
            // Reading starts localOffset bytes into the local file; length limits the number of
            // bytes appended.
            return UploadLocalFile("APPE", remotePath, localPath, 0, localOffset, length, false).Length;
        }

        /// <summary>
        /// Opens the specified file for writing, appending the stream to the end of the file.
        /// </summary>
        /// <param name="data">The stream to be read from.</param>
        /// <param name="remotePath">Path of the file to write to.</param>
        /// <param name="localOffset">The offset in source stream to begin coping.</param>
        /// <param name="length">The number of bytes to copy.</param>
        /// <returns>The number of bytes transfered during the operation.</returns>
        public long AppendFile(Stream data, string remotePath,
                               long localOffset, long length)
        {
            // The stream must be seekable: its position is moved to localOffset for the upload and
            // put back afterwards.
            if (data == null)
                throw new ArgumentNullException("data");

            long oldPosition = data.Position;

            data.Seek(localOffset, SeekOrigin.Begin);

            long len = StoreRemoteFile("APPE", remotePath,
                null, null, data, 0, localOffset, length).Length;

            // Restores the caller's stream position; if the upload throws, this line is skipped
            // and the position is left where the transfer stopped.
            data.Seek(oldPosition, SeekOrigin.Begin);

            return len;
        }

        /// <summary>
        /// Unlike SetCurrentDirectory this does not throw on a rejected directory; it returns true
        /// only for a 2xx reply.
        /// </summary>
        internal bool TryChangeDirectory(string newDirectory)
        {
            SendCommandLine("CWD " + newDirectory);

            return ReadReply(0).CodeClass == 2;
        }

        /// <summary>
        /// Sets the current working directory on the remote server.
        /// </summary>
        /// <param name="remotePath">The directory to make current on the remote server.</param>
        /// <exception cref="System.InvalidOperationException">
        /// The specified directory does not exist on the remote server.
        /// </exception>
        public override void SetCurrentDirectory(string remotePath)
        {
            // The next listing asks the server with PWD unless the server accepts an absolute path.
            workingDirectory = null;

            if (remotePath == null)
                throw new ArgumentNullException("remotePath", "Path cannot be null.");

            // An empty path sends a bare CWD with no argument.
            if (remotePath.Length == 0)
            {
                ExecuteCommand("CWD");
                return;
            }

            // Paths with invalid characters are rejected before anything is sent to the server.
            if (remotePath.IndexOfAny(FileSystemPath.InvalidChars) >= 0)
                throw new ArgumentException("Illegal characters in path.", "remotePath");

            // If the remote path is current path, don't do anything.
            if (remotePath == ".")
                return;

            // ".." is mapped to CDUP instead of "CWD ..".
            if (remotePath == "..")
            {
                ExecuteCommand("CDUP");
                return;
            }

            ExecuteCommand("CWD " + remotePath);
            workingDirectory = FileSystemPath.IsPathRooted(remotePath) ? remotePath : null;
        }

        /// <summary>
        /// Returns the command channel to plain text while data transfers stay protected.
        /// </summary>
        /// <exception cref="System.InvalidOperationException">
        /// The connection is not secured with TLS/SSL.
        /// </exception>
        public void ClearCommandChannel()
        {
            // Leaving the command channel in clear text: the TLS session's flags are changed for
            // the shutdown and restored in the finally block unless CCC succeeds, so a failed
            // attempt leaves the session as it was.
            bool skipCloseNotify = false;
            ChannelSession session = null;
            ChannelFlags savedFlags = 0;

            Lock();
            try
            {
                try
                {
                    EnsureConnected();
                    session = controlChannel.Session;

                    if (session == null)
                        throw new InvalidOperationException("TLS/SSL not present.");

                    savedFlags = session.GetCertificate().GetFlags();
                    // Data channel protection is negotiated before CCC, while the command channel
                    // is still encrypted, so that file transfers stay protected afterwards.
                    NegotiateDataSecurity(preferSecureData);

                    ClientCertificate settings = session.GetCertificate();
                    settings.SetFlags(settings.GetFlags() | ChannelFlags.ClearingChannel);

                    // Some servers close the connection without the TLS close-notify exchange; the
                    // listed server types are treated the same way even when the capabilities do
                    // not report it.
                    skipCloseNotify = capabilities.RequiresUnsecureShutdown();
                    if (!skipCloseNotify)
                    {
                        if (serverType == ServerType.GlobalScape ||
                            serverType == ServerType.ConnectEnterpriseUnix ||
                            serverType == ServerType.WsFtp ||
                            serverType == ServerType.Tumbleweed)
                            skipCloseNotify = true;
                    }

                    if (skipCloseNotify)
                    {
                        settings = session.GetCertificate();
                        settings.SetFlags(settings.GetFlags() | ChannelFlags.SkipCloseNotify);
                    }

                    // CCC must get a 2xx reply before the control socket is switched to plain
                    // text; any other reply throws and the socket stays encrypted.
                    SendCommandLine("CCC");
                    ReadReply(2);
                    controlChannel.UnsecureConnection();
                    // Clearing session here marks success; the finally block then keeps the
                    // changed flags instead of restoring savedFlags on a channel that is no longer
                    // encrypted.
                    session = null;
                    connectionSecured = false;
                }
                catch (Exception ex)
                {
                    ProcessException(ex);
                    throw;
                }
            }
            finally
            {
                if (session != null)
                    session.GetCertificate().SetFlags(savedFlags);

                // Releases what Lock acquired, on both the success and the failure path.
                Unlock();
            }
        }

        /// <summary>
        /// Connects to the specified server using the default port.
        /// </summary>
        /// <param name="serverName">Name or address of the server.</param>
        public void Connect(string serverName)
        {
            // These overloads pass no TLS settings, so no certificate events are raised for
            // the connection.
            ConnectCore(serverName, DefaultPort, null, SecurityMode.None);
        }

        /// <summary>
        /// Connects to the specified server and port.
        /// </summary>
        /// <param name="serverName">Name or address of the server.</param>
        /// <param name="serverPort">Port of the server.</param>
        public void Connect(string serverName, int serverPort)
        {
            ConnectCore(serverName, serverPort, null, SecurityMode.None);
        }

        /// <summary>
        /// Connects to the specified server and port using the requested security mode.
        /// </summary>
        /// <param name="serverName">Name or address of the server.</param>
        /// <param name="serverPort">Port of the server.</param>
        /// <param name="security">The security mode to use.</param>
        public void Connect(string serverName, int serverPort, SecurityMode security)
        {
            // New TLS settings are built for every connection, with the certificate events
            // of this instance wired to it and the server name set for validation.
            ClientCertificate settings = new ClientCertificate();
            settings.SetRequestSink(new CertificateRequestProxy(this, new CertificateRequiredEventHandler(OnCertificateRequired)));
            settings.SetListener(new CertificateReceivedProxy(this, new CertificateReceivedEventHandler(OnCertificateReceived)));
            settings.SetServerName(serverName);

            // The arguments are kept in the same order that Connect(object[]) accepts: server,
            // port, security mode.
            connectionParameters = new object[] { serverName, serverPort, security };

            ConnectCore(serverName, serverPort, settings, security);
        }

        /// <summary>
        /// Connects to a server described by a list of parameters.
        /// </summary>
        /// <param name="parameters">Server address, port number and optionally the security mode.</param>
        public void Connect(object[] parameters)
        {
            if (parameters == null)
                throw new ArgumentNullException("parameters");

            // Exactly two or three items are accepted: server address, port, and an optional
            // security mode.
            if (parameters.Length < 2 || parameters.Length > 3)
                throw new ArgumentException("First item must be server address, the second item must be port number and the third parameter can optionally be the security mode.", "parameters");

            string serverName;
            int serverPort;
            SecurityMode security;

            // Items of the wrong type cause an InvalidCastException, which is rethrown as an
            // ArgumentException with the expected layout.
            try
            {
                serverName = (string)parameters[0];
                serverPort = (int)parameters[1];
                // When the third item is missing, the connection is made without security.
                security = parameters.Length > 2 ? (SecurityMode)parameters[2] : SecurityMode.None;
            }
            catch
            {
                throw new ArgumentException("First item must be server address, the second item must be port number and the third parameter can optionally be the security mode.", "parameters");
            }

            Connect(serverName, serverPort, security);
        }
    }
}
