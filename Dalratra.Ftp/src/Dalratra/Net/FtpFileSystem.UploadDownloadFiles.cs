namespace Dalratra.Net {
    using System;
    using System.Security.Cryptography.X509Certificates;
    using System.Security.Authentication;
    using System.Security;
	using System.Net.Sockets;
	using System.IO;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using Dalratra.Net;
    using Dalratra.IO;
    using Dalratra.Security;

  [ToolboxItem(true), Description("FtpFileSystem allows you to transfer files and directories directly from your application using FTP/SSL.")]
	public partial class FtpFileSystem : Dalratra.IO.FileSystem, IRemoteFileSystem {
        /// <summary>
        /// 64 * 1024 gives a receive buffer of 65536 bytes.
        /// </summary>
        private const int receiveBufferSize = 64 * 1024;
        /// <summary>
        /// The send buffer is the same 65536 bytes as the receive buffer.
        /// </summary>
        private const int sendBufferSize = 64 * 1024;
        private const FtpTransferMode defaultTransferMode = FtpTransferMode.Stream;		
		/// <summary>
		/// 21 is the standard FTP control port, used when no port is supplied.
		/// </summary>
		public const int DefaultPort = 21;
        private EventHandler<AsyncMethodCompletedEventArgs> uploadFilesCompletedHandler;
        private EventHandler<AsyncMethodCompletedEventArgs> downloadFilesCompletedHandler;
        private bool cancelRequested;				
        internal FtpProxy connectionProxy;
        private FtpTransferMode transferMode;
        private int currentTransferType;
        private string passwordSuffix;
        private string userNameSuffix;
        private ControlConnection activeOperation;
        private CommandProbeState dataChannelType;
        private DataChannelMode pretSupport;
        private CommandProbeState dataStream;
        private DataChannelMode commandSupport;
        private bool isConnected;
        private FtpControlChannel controlChannel;
        private FtpDataStream currentTransfer;
        private ThrottledStream throttledStream;
        private FtpTransferType transferType;
        private string featureList;
        private FtpCommand socketFactory;
        private bool featuresDetected;
        private int instanceId;
        internal bool LockHeldByCaller;
        private long restOffset;
        private bool isLocked;
        private int maxDownloadSpeedKb;
        private int maxUploadSpeedKb;
        /// <summary>
        /// This field is static, so it is shared by every FtpFileSystem in the process rather than
        /// kept per instance.
        /// </summary>
        private static int activeInstances;
        private int pendingNoOps;
        private int lastKeepAliveTick;
        private ClientCertificate tlsSettings;
        private bool connectionSecured;
        private DataChannelMode dataProtection;
        private SecurityMode securityMode;
        private string hostName;
        private ServerType serverType;
        internal int ServerVersion;
        private string lastDataSecurityInfo;
        private RemoteFileSystemState connectionState;
        private ListingFacts serverFeatures;
        private int waitStart;
        private TransferState transferState;
        private AccessFlags connectionMode;
        private bool sendingKeepAlive;
        private bool utf8Enabled;
        private string workingDirectory;
        internal int AbortReplyPending;
        private EventHandler<AsyncMethodCompletedEventArgs> keepAliveCompletedHandler;
        private EventHandler<AsyncMethodCompletedEventArgs> authenticateCompletedHandler;
        private EventHandler<AsyncMethodCompletedEventArgs> uploadFileCompletedHandler;
        private EventHandler<AsyncMethodCompletedEventArgs> uploadUniqueFileCompletedHandler;
        private EventHandler<AsyncMethodCompletedEventArgs> readResponseCompletedHandler;
        private EventHandler<AsyncMethodCompletedEventArgs> sendCommandCompletedHandler;
        private EventHandler<AsyncMethodCompletedEventArgs> clearCommandChannelCompletedHandler;
        private EventHandler<AsyncMethodCompletedEventArgs> connectCompletedHandler;
        private EventHandler<AsyncMethodCompletedEventArgs> disconnectCompletedHandler;
        private EventHandler<AsyncMethodCompletedEventArgs> getCurrentDirectoryCompletedHandler;
        private EventHandler<AsyncMethodCompletedEventArgs> downloadFileCompletedHandler;
        private EventHandler<AsyncMethodCompletedEventArgs> appendFileCompletedHandler;
        private EventHandler<AsyncMethodCompletedEventArgs> permissionsCompletedHandler;
        private EventHandler<AsyncMethodCompletedEventArgs> commandCompletedHandler;
        private EventHandler<AsyncMethodCompletedEventArgs> rawCommandCompletedHandler;
        private CommandResponseEventHandler commandResponseHandler;
        private FtpListingEventHandler listingHandler;
        private RemoteFileSystemStateChangedEventHandler stateChangedHandler;
        private CertificateReceivedEventHandler certificateReceivedHandler;
        private CertificateRequiredEventHandler certificateRequiredHandler;
        private object[] connectionParameters;
        private object[] authParameters;
        private bool fileOpChangesDirectory;
        private int remotePort;
        private string lastUserName;
        private EventHandler<AsyncMethodCompletedEventArgs> resumeUploadFileCompletedHandler;
        private EventHandler<AsyncMethodCompletedEventArgs> sessionCompletedHandler;
        
        public void DownloadFiles(string remoteDirectoryPath, IFileInfo[] remoteFilesToTransfer, FileSystem destinationFileSystem, string destinationDirectoryPath, Dalratra.IO.TransferOptions options) {
            // Passing 0 threads and waitForThreads false to TransferFiles is how the overloads
            // that return nothing ask for the plain transfer. Overloads that take a thread count
            // return the SourceDestinationFileSystemsPair[] from TransferFiles instead.
            FileSystem.TransferFiles(this, remoteDirectoryPath, remoteFilesToTransfer, destinationFileSystem, destinationDirectoryPath, options, 0, false);
        }
               
        public void DownloadFiles(string remoteDirectoryPath, string[] remoteFilesToTransfer, FileSystem destinationFileSystem, string destinationDirectoryPath, Dalratra.IO.TransferOptions options) {
            
            FileSystem.TransferFiles(this, remoteDirectoryPath, remoteFilesToTransfer, destinationFileSystem, destinationDirectoryPath, options, 0, false);
        }
                      
        /// <summary>
        /// threads and waitForThreads are handed to TransferFiles unchanged. Whether the call
        /// blocks depends on waitForThreads as TransferFiles treats it.
        /// </summary>
        public SourceDestinationFileSystemsPair[] DownloadFiles(string remoteDirectoryPath, IFileInfo[] remoteFilesToTransfer, FileSystem destinationFileSystem, string destinationDirectoryPath, Dalratra.IO.TransferOptions options, int threads, bool waitForThreads) {
            return FileSystem.TransferFiles(this, remoteDirectoryPath, remoteFilesToTransfer, destinationFileSystem, destinationDirectoryPath, options, threads, waitForThreads);
        }
                
        public SourceDestinationFileSystemsPair[] DownloadFiles(string remoteDirectoryPath, string[] remoteFilesToTransfer, FileSystem destinationFileSystem, string destinationDirectoryPath, Dalratra.IO.TransferOptions options, int threads, bool waitForThreads) {
            return FileSystem.TransferFiles(this, remoteDirectoryPath, remoteFilesToTransfer, destinationFileSystem, destinationDirectoryPath, options, threads, waitForThreads);
        }

        public void DownloadFiles(string remoteDirectoryPath, IFileInfo[] remoteFilesToTransfer, string localDirectoryPath, Dalratra.IO.TransferOptions options) {        
            // DiskFileSystem.Default stands in for the destination, so this overload always writes
            // to the local disk.
            FileSystem.TransferFiles(this, remoteDirectoryPath, remoteFilesToTransfer, DiskFileSystem.Default, localDirectoryPath, options, 0, false);
        }
        
        public void DownloadFiles(string remoteDirectoryPath, string[] remoteFilesToTransfer, string localDirectoryPath, Dalratra.IO.TransferOptions options) {
            FileSystem.TransferFiles(this, remoteDirectoryPath, remoteFilesToTransfer, DiskFileSystem.Default, localDirectoryPath, options, 0, false);
        }
                     
        public SourceDestinationFileSystemsPair[] DownloadFiles(string remoteDirectoryPath, string localDirectoryPath, int threads, bool waitForThreads) {
            // The defaults are no search condition, overwrite existing files and false for the
            // third option. Existing local files with the same name are replaced.
            Dalratra.IO.TransferOptions options = new Dalratra.IO.TransferOptions((SearchCondition)null, FileExistsResolveAction.OverwriteAll, false);
            // A null file list means the transfer is not restricted to named files. The whole
            // remote directory is taken, subject to the options.
            return DownloadFiles(remoteDirectoryPath, (IFileInfo[])null, localDirectoryPath, options, threads, waitForThreads);            
        }
        
        public SourceDestinationFileSystemsPair[] DownloadFiles(string remoteDirectoryPath, IFileInfo[] remoteFilesToTransfer, string localDirectoryPath, Dalratra.IO.TransferOptions options, int threads, bool waitForThreads) {
            return FileSystem.TransferFiles(this, remoteDirectoryPath, remoteFilesToTransfer, DiskFileSystem.Default, localDirectoryPath, options, threads, waitForThreads);
        }  
                               
        public SourceDestinationFileSystemsPair[] DownloadFiles(string remoteDirectoryPath, string[] remoteFilesToTransfer, string localDirectoryPath, Dalratra.IO.TransferOptions options, int threads, bool waitForThreads) {
            return FileSystem.TransferFiles(this, remoteDirectoryPath, remoteFilesToTransfer, DiskFileSystem.Default, localDirectoryPath, options, threads, waitForThreads);
        }
        
        public void DownloadFiles(string remoteDirectoryPath, string localDirectoryPath, Dalratra.IO.TransferOptions options) {
            // The file list is null, so the selection comes from options alone.
            FileSystem.TransferFiles(this, remoteDirectoryPath, (IFileInfo[])null, DiskFileSystem.Default, localDirectoryPath, options, 0, false);
		}
        
        /// <summary>
        /// Downloads files matching a search pattern from the remote server to the local server.
        /// </summary>
        /// <param name="remoteDirectoryPath">Remote directory. Existing files from this directory will be downloaded.</param>
        /// <param name="searchPattern">Search pattern.</param>
        /// <param name="localDirectoryPath">Destination directory.</param>        
        public void DownloadFiles(string remoteDirectoryPath, string localDirectoryPath, string searchPattern) {
            // The pattern goes straight into TransferOptions and existing local files are
            // overwritten. There is no overload here that takes a pattern but keeps existing
            // files.
            Dalratra.IO.TransferOptions options = new Dalratra.IO.TransferOptions(searchPattern, FileExistsResolveAction.OverwriteAll, false);
            FileSystem.TransferFiles(this, remoteDirectoryPath, (IFileInfo[])null, DiskFileSystem.Default, localDirectoryPath, options, 0, false);
		}
        
        /// <summary>
        /// Downloads all files from the remote server to the local server.
        /// </summary>
        /// <param name="remoteDirectoryPath">Remote directory. Existing files from this directory will be downloaded.</param>
        /// <param name="localDirectoryPath">Destination directory.</param>        
        public void DownloadFiles(string remoteDirectoryPath, string localDirectoryPath) {
            // With no condition and Overwrite, every file in the remote directory is fetched and
            // local copies are replaced.
            Dalratra.IO.TransferOptions options = new Dalratra.IO.TransferOptions((SearchCondition)null, FileExistsResolveAction.OverwriteAll, false);
            FileSystem.TransferFiles(this, remoteDirectoryPath, (IFileInfo[])null, DiskFileSystem.Default, localDirectoryPath, options, 0, false);
		}
               
        public SourceDestinationFileSystemsPair[] DownloadFiles(string remoteDirectoryPath, string localDirectoryPath, Dalratra.IO.TransferOptions options, int threads, bool waitForThreads) {
            return FileSystem.TransferFiles(this, remoteDirectoryPath, (IFileInfo[])null, DiskFileSystem.Default, localDirectoryPath, options, threads, waitForThreads);
        }   

        public void UploadFiles(FileSystem sourceFileSystem, string sourceDirectoryPath, IFileInfo[] sourceFilesToTransfer, string remoteDirectoryPath, Dalratra.IO.TransferOptions options) {
            // For uploads the roles swap: the caller's file system is the source and this instance
            // is the destination of TransferFiles.
            FileSystem.TransferFiles(sourceFileSystem, sourceDirectoryPath, sourceFilesToTransfer, this, remoteDirectoryPath, options, 0, false);
        }
        
        /// <summary>
        /// Uploads files to the remote server.
        /// </summary>        
        public void UploadFiles(FileSystem sourceFileSystem, string sourceDirectoryPath, string[] sourceFilesToTransfer, string remoteDirectoryPath, Dalratra.IO.TransferOptions options) {
            
            FileSystem.TransferFiles(sourceFileSystem, sourceDirectoryPath, sourceFilesToTransfer, this, remoteDirectoryPath, options, 0, false);
        }

        /// <summary>
        /// Uploads files to the remote server.
        /// </summary>
        /// <param name="remoteDirectoryPath">Remote path where the file will be copied to.</param>        
        public SourceDestinationFileSystemsPair[] UploadFiles(FileSystem sourceFileSystem, string sourceDirectoryPath, IFileInfo[] sourceFilesToTransfer, string remoteDirectoryPath, Dalratra.IO.TransferOptions options, int threads, bool waitForThreads) {
            return FileSystem.TransferFiles(sourceFileSystem, sourceDirectoryPath, sourceFilesToTransfer, this, remoteDirectoryPath, options, threads, waitForThreads);
        }
        
        /// <summary>
        /// Uploads files to the remote server.
        /// </summary>
        /// <param name="remoteDirectoryPath">Remote path where the file will be copied to.</param>        
        public SourceDestinationFileSystemsPair[] UploadFiles(FileSystem sourceFileSystem, string sourceDirectoryPath, string[] sourceFilesToTransfer, string remoteDirectoryPath, Dalratra.IO.TransferOptions options, int threads, bool waitForThreads) {
            return FileSystem.TransferFiles(sourceFileSystem, sourceDirectoryPath, sourceFilesToTransfer, this, remoteDirectoryPath, options, threads, waitForThreads);
        }
        
        /// <summary>
        /// Upload files to the remote server.
        /// </summary>
        /// <param name="localDirectoryPath">Local directory. Existing files will be uploaded from this directory.</param>
        /// <param name="localFilesToTransfer">Files that are to be uploaded to the server.</param>        
        /// <param name="remoteDirectoryPath">Remote path where the file will be copied to.</param>
        public void UploadFiles(string localDirectoryPath, IFileInfo[] localFilesToTransfer, string remoteDirectoryPath, Dalratra.IO.TransferOptions options) {            
            // The source is fixed to DiskFileSystem.Default, so these overloads read only from the
            // local disk.
            FileSystem.TransferFiles(DiskFileSystem.Default, localDirectoryPath, localFilesToTransfer, this, remoteDirectoryPath, options, 0, false);
        }
        
        /// <summary>
        /// Upload files to the remote server.
        /// </summary>
        /// <param name="localDirectoryPath">Local directory. Existing files will be uploaded from this directory.</param>
        /// <param name="localFilesToTransfer">Files that are to be uploaded to the server.</param>        
        /// <param name="remoteDirectoryPath">Remote path where the file will be copied to.</param>
        public void UploadFiles(string localDirectoryPath, string[] localFilesToTransfer, string remoteDirectoryPath, Dalratra.IO.TransferOptions options) {
            
            FileSystem.TransferFiles(DiskFileSystem.Default, localDirectoryPath, localFilesToTransfer, this, remoteDirectoryPath, options, 0, false);
        }              

        /// <summary>
        /// Uploads files to the remote server.
        /// </summary>
        /// <param name="localDirectoryPath">Local directory. Existing files will be uploaded from this directory.</param>
        /// <param name="localFilesToTransfer">Files that are to be uploaded to the server.</param>        
        /// <param name="remoteDirectoryPath">Remote path where the file will be copied to.</param>        
        public SourceDestinationFileSystemsPair[] UploadFiles(string localDirectoryPath, IFileInfo[] localFilesToTransfer, string remoteDirectoryPath, Dalratra.IO.TransferOptions options, int threads, bool waitForThreads) {
            return FileSystem.TransferFiles(DiskFileSystem.Default, localDirectoryPath, localFilesToTransfer, this, remoteDirectoryPath, options, threads, waitForThreads);
        }           
        
        /// <summary>
        /// Uploads files to the remote server.
        /// </summary>
        /// <param name="localDirectoryPath">Local directory. Existing files will be uploaded from this directory.</param>
        /// <param name="localFilesToTransfer">Files that are to be uploaded to the server.</param>        
        /// <param name="remoteDirectoryPath">Remote path where the file will be copied to.</param>        
        public SourceDestinationFileSystemsPair[] UploadFiles(string localDirectoryPath, string[] localFilesToTransfer, string remoteDirectoryPath, Dalratra.IO.TransferOptions options, int threads, bool waitForThreads) {
            return FileSystem.TransferFiles(DiskFileSystem.Default, localDirectoryPath, localFilesToTransfer, this, remoteDirectoryPath, options, threads, waitForThreads);
        }        
        
        /// <summary>
        /// Uploads files that match the specified criterion.
        /// </summary>
        /// <param name="localDirectoryPath">Local directory. Existing files will be uploaded from this directory.</param>
        /// <param name="remoteDirectoryPath">Remote path where the file will be copied to.</param>        
        public void UploadFiles(string localDirectoryPath, string remoteDirectoryPath, Dalratra.IO.TransferOptions options) {
            FileSystem.TransferFiles(DiskFileSystem.Default, localDirectoryPath, (IFileInfo[])null, this, remoteDirectoryPath, options, 0, false);
        }   
        
        /// <summary>
        /// Uploads files that match the specified criterion.
        /// </summary>
        /// <param name="localDirectoryPath">Local directory. Existing files will be uploaded from this directory.</param>
        /// <param name="remoteDirectoryPath">Remote path where the file will be copied to.</param>        
        public SourceDestinationFileSystemsPair[] UploadFiles(string localDirectoryPath, string remoteDirectoryPath, Dalratra.IO.TransferOptions options, int threads, bool waitForThreads) {
            return FileSystem.TransferFiles(DiskFileSystem.Default, localDirectoryPath, (IFileInfo[])null, this, remoteDirectoryPath, options, threads, waitForThreads);
        }   
        
        /// <summary>
        /// Uploads files to the remote server.
        /// </summary>
        /// <param name="localDirectoryPath">Local directory. Existing files will be uploaded from this directory.</param>
        /// <param name="remoteDirectoryPath">Remote path where the file will be copied to.</param>        
        public void UploadFiles(string localDirectoryPath, string remoteDirectoryPath, string searchPattern) {
            // Matching files replace remote files of the same name, because the action is fixed to
            // Overwrite.
            Dalratra.IO.TransferOptions options = new Dalratra.IO.TransferOptions(searchPattern, FileExistsResolveAction.OverwriteAll, false);
            FileSystem.TransferFiles(DiskFileSystem.Default, localDirectoryPath, (IFileInfo[])null, this, remoteDirectoryPath, options, 0, false);
        }   
                
        /// <summary>
        /// Uploads files to the remote server.
        /// </summary>
        /// <param name="localDirectoryPath">Local directory. Existing files will be uploaded from this directory.</param>
        /// <param name="remoteDirectoryPath">Remote path where the file will be copied to.</param>        
        public void UploadFiles(string localDirectoryPath, string remoteDirectoryPath) {
            // There is no search condition, so every file in the local directory is uploaded,
            // overwriting remote copies.
            Dalratra.IO.TransferOptions options = new Dalratra.IO.TransferOptions((SearchCondition)null, FileExistsResolveAction.OverwriteAll, false);
            FileSystem.TransferFiles(DiskFileSystem.Default, localDirectoryPath, (IFileInfo[])null, this, remoteDirectoryPath, options, 0, false);
        }      
        
        /// <summary>
        /// Uploads files to the remote server.
        /// </summary>
        /// <param name="localDirectoryPath">Local directory. Existing files will be uploaded from this directory.</param>
        /// <param name="remoteDirectoryPath">Remote path where the file will be copied to.</param>        
        public SourceDestinationFileSystemsPair[] UploadFiles(string localDirectoryPath, string remoteDirectoryPath, int threads, bool waitForThreads) {
            Dalratra.IO.TransferOptions options = new Dalratra.IO.TransferOptions((SearchCondition)null, FileExistsResolveAction.OverwriteAll, false);
            // The call is routed through the IFileInfo[] overload with a null list. A null list
            // means the whole directory, not an empty selection.
            return UploadFiles(localDirectoryPath, (IFileInfo[])null, remoteDirectoryPath, options, threads, waitForThreads);  
        }
        
        [Description("Occurs after a BeginUploadFiles call has been completed.")]
        public event EventHandler<AsyncMethodCompletedEventArgs> UploadFilesCompleted {
            // MethodImplOptions.Synchronized locks on this instance, so adding and removing
            // handlers from several threads cannot lose a subscription. Raising the event takes no
            // such lock.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                uploadFilesCompletedHandler += value;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                uploadFilesCompletedHandler -= value;
            }
        }

        protected virtual void OnUploadFilesCompleted(IAsyncResult asyncResult) {
            // Returning early when nobody subscribed avoids building event args and, when a
            // SynchronizingObject is set, a needless cross-thread post.
            EventHandler<AsyncMethodCompletedEventArgs> handler = this.uploadFilesCompletedHandler;
            if (handler == null) {
                return;
            }

            // With a SynchronizingObject set, the handler is queued with BeginInvoke onto that
            // object's thread, typically the UI thread, and this method returns without waiting.
            // Handlers can therefore run after the transfer thread has moved on, and an exception
            // they throw does not reach this thread.
            if (this.SynchronizingObject != null) {
                this.SynchronizingObject.BeginInvoke(handler, new object[] {this, new AsyncMethodCompletedEventArgs(asyncResult)});
                return;
            }

            // With no SynchronizingObject the handlers run on whichever thread completed the
            // operation, which for Begin calls is not the caller's thread.
            handler(this, new AsyncMethodCompletedEventArgs(asyncResult));
        }

        [Description("Occurs after a BeginDownloadFiles call has been completed.")]
        public event EventHandler<AsyncMethodCompletedEventArgs> DownloadFilesCompleted {
            // Subscription changes are serialised on this instance, as for UploadFilesCompleted.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                downloadFilesCompletedHandler += value;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                downloadFilesCompletedHandler -= value;
            }
        }

        protected virtual void OnDownloadFilesCompleted(IAsyncResult asyncResult) {
            EventHandler<AsyncMethodCompletedEventArgs> handler = this.downloadFilesCompletedHandler;
            if (handler == null) {
                return;
            }

            // Same marshalling rule as for uploads: handlers are posted, not run inline, when a
            // SynchronizingObject exists.
            if (this.SynchronizingObject != null) {
                this.SynchronizingObject.BeginInvoke(handler, new object[] { this, new AsyncMethodCompletedEventArgs(asyncResult)});
                return;
            }

            handler(this, new AsyncMethodCompletedEventArgs(asyncResult));
        }


        /// <summary>
        /// Upload files to the remote server asynchronously.
        /// </summary>
        /// <param name="localPath">Local directory. Existing files will be uploaded from this directory.</param>
        /// <param name="remoteDirectoryPath">Remote path where the file will be copied to.</param>        
        /// <param name="callback">An optional asynchronous callback,to be called when the upload is complete.</param>        
        /// <param name="state">A user-defined state object that is passed to the callback procedure. Retrieve this object from within the callback procedure using the System.IAsyncResult.AsyncState property.</param>        
        public IAsyncResult BeginUploadFiles(string localPath, string remoteDirectoryPath, Dalratra.IO.TransferOptions transferOptions, AsyncCallback callback, object state) {
            // The argument array is matched by position to the method that
            // FtpMethodCache.UploadFilesWithOptions names, so its order (local path, remote
            // directory, options) has to match that method's parameter list. Reordering either
            // side breaks the background call without a compile error.
            return BeginInvokeOperation(callback, state, FtpMethodCache.UploadFilesWithOptions, new object[] { localPath, remoteDirectoryPath, transferOptions });
        }
        
        /// <summary>
        /// Upload files to the remote server asynchronously.
        /// </summary>
        /// <param name="localPath">Local directory. Existing files will be uploaded from this directory.</param>
        /// <param name="remoteDirectoryPath">Remote path where the file will be copied to.</param>        
        public IAsyncResult BeginUploadFiles(string localPath, string remoteDirectoryPath, Dalratra.IO.TransferOptions transferOptions, object state) {
            // Passing OnUploadFilesCompleted as the callback is what raises the
            // UploadFilesCompleted event. Overloads that take a caller callback do not raise the
            // event unless the caller's callback does so.
            return BeginUploadFiles(localPath, remoteDirectoryPath, transferOptions, new AsyncCallback(OnUploadFilesCompleted), state);
        }
        
        /// <summary>
        /// Upload files to the remote server asynchronously.
        /// </summary>
        /// <param name="localPath">Local directory. Existing files will be uploaded from this directory.</param>
        /// <param name="remoteDirectoryPath">Remote path where the file will be copied to.</param>                
        public IAsyncResult BeginUploadFiles(string localPath, string remoteDirectoryPath, Dalratra.IO.TransferOptions transferOptions) {
            // Same as the state overload with a null state, so the event handlers see a null
            // AsyncState.
            return BeginUploadFiles(localPath, remoteDirectoryPath, transferOptions, new AsyncCallback(OnUploadFilesCompleted), null);
        }
        
        /// <summary>
        /// Upload files to the remote server asynchronously.
        /// </summary>
        /// <param name="localDirectoryPath">Local directory. Existing files will be uploaded from this directory.</param>
        /// <param name="localFiles">Files that are to be uploaded to the server.</param>        
        /// <param name="remoteDirectoryPath">Remote path where the file will be copied to.</param>        
        /// <param name="callback">An optional asynchronous callback,to be called when the upload is complete.</param>        
        /// <param name="state">A user-defined state object that is passed to the callback procedure. Retrieve this object from within the callback procedure using the System.IAsyncResult.AsyncState property.</param>                
        public IAsyncResult BeginUploadFiles(string localDirectoryPath, string[] localFiles, string remoteDirectoryPath, Dalratra.IO.TransferOptions transferOptions, AsyncCallback callback, object state) {
            // The array order is local directory, file names, remote directory, options. It must
            // match the method behind FtpMethodCache.UploadFilesFromArray.
            return BeginInvokeOperation(callback, state, FtpMethodCache.UploadFilesFromArray, new object[] { localDirectoryPath, localFiles, remoteDirectoryPath, transferOptions });
        }
        
        /// <summary>
        /// Upload files to the remote server asynchronously.
        /// </summary>
        /// <param name="localDirectoryPath">Local directory. Existing files will be uploaded from this directory.</param>
        /// <param name="localFiles">Files that are to be uploaded to the server.</param>        
        /// <param name="remoteDirectoryPath">Remote path where the file will be copied to.</param>        
        public IAsyncResult BeginUploadFiles(string localDirectoryPath, string[] localFiles, string remoteDirectoryPath, Dalratra.IO.TransferOptions transferOptions, object state) {
            return BeginUploadFiles(localDirectoryPath, localFiles, remoteDirectoryPath, transferOptions, new AsyncCallback(OnUploadFilesCompleted), state);
        }
        
        /// <summary>
        /// Upload files to the remote server asynchronously.
        /// </summary>
        /// <param name="localDirectoryPath">Local directory. Existing files will be uploaded from this directory.</param>
        /// <param name="localFiles">Files that are to be uploaded to the server.</param>        
        /// <param name="remoteDirectoryPath">Remote path where the file will be copied to.</param>
        public IAsyncResult BeginUploadFiles(string localDirectoryPath, string[] localFiles, string remoteDirectoryPath, Dalratra.IO.TransferOptions transferOptions) {
            return BeginUploadFiles(localDirectoryPath, localFiles, remoteDirectoryPath, transferOptions, new AsyncCallback(OnUploadFilesCompleted), null);
        }
        
        /// <summary>
        /// Upload files to the remote server asynchronously.
        /// </summary>
        /// <param name="localDirectoryPath">Local directory. Existing files will be uploaded from this directory.</param>
        /// <param name="localFiles">Files that are to be uploaded to the server.</param>        
        /// <param name="remoteDirectoryPath">Remote path where the file will be copied to.</param>        
        /// <param name="callback">An optional asynchronous callback,to be called when the upload is complete.</param>        
        /// <param name="state">A user-defined state object that is passed to the callback procedure. Retrieve this object from within the callback procedure using the System.IAsyncResult.AsyncState property.</param>               
        public IAsyncResult BeginUploadFiles(string localDirectoryPath, IFileInfo[] localFiles, string remoteDirectoryPath, Dalratra.IO.TransferOptions transferOptions, AsyncCallback callback, object state) {
            // This is the IFileInfo[] variant. It uses its own cache key so the matching overload
            // is chosen rather than the string[] one.
            return BeginInvokeOperation(callback, state, FtpMethodCache.UploadFilesFromFileInfos, new object[] { localDirectoryPath, localFiles, remoteDirectoryPath, transferOptions });
        }
        
        /// <summary>
        /// Upload files to the remote server asynchronously.
        /// </summary>
        /// <param name="localDirectoryPath">Local directory. Existing files will be uploaded from this directory.</param>
        /// <param name="localFiles">Files that are to be uploaded to the server.</param>        
        /// <param name="remoteDirectoryPath">Remote path where the file will be copied to.</param>        
        public IAsyncResult BeginUploadFiles(string localDirectoryPath, IFileInfo[] localFiles, string remoteDirectoryPath, Dalratra.IO.TransferOptions transferOptions, object state) {
            return BeginUploadFiles(localDirectoryPath, localFiles, remoteDirectoryPath, transferOptions, new AsyncCallback(OnUploadFilesCompleted), state);
        }
        
        /// <summary>
        /// Upload files to the remote server asynchronously.
        /// </summary>
        /// <param name="localDirectoryPath">Local directory. Existing files will be uploaded from this directory.</param>
        /// <param name="localFiles">Files that are to be uploaded to the server.</param>        
        /// <param name="remoteDirectoryPath">Remote path where the file will be copied to.</param>
        public IAsyncResult BeginUploadFiles(string localDirectoryPath, IFileInfo[] localFiles, string remoteDirectoryPath, Dalratra.IO.TransferOptions transferOptions) {
            return BeginUploadFiles(localDirectoryPath, localFiles, remoteDirectoryPath, transferOptions, new AsyncCallback(OnUploadFilesCompleted), null);
        }

        /// <summary>
        /// Upload files to the remote server asynchronously.
        /// </summary>
        /// <param name="localDirectoryPath">Local directory files and directories. Existing files will be uploaded from this directory.</param>
        /// <param name="remoteDirectoryPath">Remote path where the file will be copied to.</param>
        /// <param name="searchPattern">Search pattern.</param> 
        /// <param name="callback">An optional asynchronous callback,to be called when the upload is complete.</param>
        /// <param name="state">A user-defined state object that is passed to the callback procedure. Retrieve this object from within the callback procedure using the System.IAsyncResult.AsyncState property.</param>                       
        public IAsyncResult BeginUploadFiles(string localDirectoryPath, string remoteDirectoryPath, string searchPattern, AsyncCallback callback, object state) {            
            // Only three arguments are passed here. The search pattern is a plain string that the
            // invoked method has to turn into transfer options itself.
            return BeginInvokeOperation(callback, state, FtpMethodCache.UploadFilesToDirectory, new object[] { localDirectoryPath, remoteDirectoryPath, searchPattern });
        }
        
        /// <summary>
        /// Upload files to the remote server asynchronously.
        /// </summary>
        /// <param name="localDirectoryPath">Local directory files and directories. Existing files will be uploaded from this directory.</param>
        /// <param name="remoteDirectoryPath">Remote path where the file will be copied to.</param>
        /// <param name="searchPattern">Search pattern.</param> 
        /// <param name="state">A user-defined state object that is passed to the callback procedure. Retrieve this object from within the callback procedure using the System.IAsyncResult.AsyncState property.</param>                       
        public IAsyncResult BeginUploadFiles(string localDirectoryPath, string remoteDirectoryPath, string searchPattern, object state) {
            return BeginUploadFiles(localDirectoryPath, remoteDirectoryPath, searchPattern, new AsyncCallback(OnUploadFilesCompleted), state);
        }
        
        /// <summary>
        /// Upload files to the remote server asynchronously.
        /// </summary>
        /// <param name="localDirectoryPath">Local directory files and directories. Existing files will be uploaded from this directory.</param>
        /// <param name="remoteDirectoryPath">Remote path where the file will be copied to.</param>
        /// <param name="searchPattern">Search pattern.</param>              
        public IAsyncResult BeginUploadFiles(string localDirectoryPath, string remoteDirectoryPath, string searchPattern) {
            return BeginUploadFiles(localDirectoryPath, remoteDirectoryPath, searchPattern, new AsyncCallback(OnUploadFilesCompleted), null);
        }
        
        /// <summary>
        /// Ends a call to BeginUploadFiles().
        /// </summary>
		public void EndUploadFiles(IAsyncResult asyncResult) {
            // Every BeginUploadFiles overload has to be ended here. This passes
            // FtpMethodCache.UploadFilesWithOptions whatever overload started the operation, so
            // keep that in mind when changing how EndInvokeOperation uses the key.
            this.EndInvokeOperation(asyncResult, FtpMethodCache.UploadFilesWithOptions);
        }         

        /// <summary>
        /// Download a file or directory from the ftp server asynchronously.
        /// </summary>
        /// <param name="remotePath">The remote file or directory to download.</param>        
        /// <param name="localDirectoryPath">Local directory.</param>
        /// <param name="callback">An optional asynchronous callback,to be called when the download is complete.</param>
        /// <param name="state">A user-defined state object that is passed to the callback procedure. Retrieve this object from within the callback procedure using the System.IAsyncResult.AsyncState property.</param>                
        public IAsyncResult BeginDownloadFiles(string remotePath, string localDirectoryPath, Dalratra.IO.TransferOptions transferOptions, AsyncCallback callback, object state) {
            // The argument order is remote path, local directory, options, matching
            // FtpMethodCache.DownloadFilesWithOptions.
            return BeginInvokeOperation(callback, state, FtpMethodCache.DownloadFilesWithOptions, new object[] { remotePath, localDirectoryPath, transferOptions });
        }

        /// <summary>
        /// Download a file or directory from the ftp server asynchronously.
        /// </summary>
        /// <param name="remotePath">The remote file or directory to download.</param>        
        /// <param name="localDirectoryPath">Local directory.</param>
        public IAsyncResult BeginDownloadFiles(string remotePath, string localDirectoryPath, Dalratra.IO.TransferOptions transferOptions, object state) {
            // Routes completion through OnDownloadFilesCompleted so that subscribers to
            // DownloadFilesCompleted are notified. The caller's state travels in the IAsyncResult.
            return BeginDownloadFiles(remotePath, localDirectoryPath, transferOptions, new AsyncCallback(OnDownloadFilesCompleted), state);
        }
        
        /// <summary>
        /// Download a file or directory from the ftp server asynchronously.
        /// </summary>
        /// <param name="remotePath">The remote file or directory to download.</param>        
        /// <param name="localDirectoryPath">Local directory.</param>
        public IAsyncResult BeginDownloadFiles(string remotePath, string localDirectoryPath, Dalratra.IO.TransferOptions transferOptions) {
            return BeginDownloadFiles(remotePath, localDirectoryPath, transferOptions, new AsyncCallback(OnDownloadFilesCompleted), null);
        }
        
        /// <summary>
        /// Download a files from the ftp server asynchronously.
        /// </summary>
        /// <param name="remoteDirectoryPath">The remote directory.</param>        
        /// <param name="localDirectoryPath">Local directory.</param>
        /// <param name="callback">An optional asynchronous callback,to be called when the download is complete.</param>
        /// <param name="state">A user-defined state object that is passed to the callback procedure. Retrieve this object from within the callback procedure using the System.IAsyncResult.AsyncState property.</param>                        
        public IAsyncResult BeginDownloadFiles(string remoteDirectoryPath, string[] remoteFiles, string localDirectoryPath, Dalratra.IO.TransferOptions transferOptions, AsyncCallback callback, object state) {
            // The array order is remote directory, file names, local directory, options, matching
            // FtpMethodCache.DownloadFilesFromArray.
            return BeginInvokeOperation(callback, state, FtpMethodCache.DownloadFilesFromArray, new object[] { remoteDirectoryPath, remoteFiles, localDirectoryPath, transferOptions });
        }
        
        /// <summary>
        /// Download a files from the ftp server asynchronously.
        /// </summary>
        /// <param name="remoteDirectoryPath">The remote directory.</param>        
        /// <param name="localDirectoryPath">Local directory.</param>
        public IAsyncResult BeginDownloadFiles(string remoteDirectoryPath, string[] remoteFiles, string localDirectoryPath, Dalratra.IO.TransferOptions transferOptions, object state) {
            return BeginDownloadFiles(remoteDirectoryPath, remoteFiles, localDirectoryPath, transferOptions, new AsyncCallback(OnDownloadFilesCompleted), state);
        }
        
        /// <summary>
        /// Download a files from the ftp server asynchronously.
        /// </summary>
        /// <param name="remoteDirectoryPath">The remote directory.</param>        
        /// <param name="localDirectoryPath">Local directory.</param>
        public IAsyncResult BeginDownloadFiles(string remoteDirectoryPath, string[] remoteFiles, string localDirectoryPath, Dalratra.IO.TransferOptions transferOptions) {
            return BeginDownloadFiles(remoteDirectoryPath, remoteFiles, localDirectoryPath, transferOptions, new AsyncCallback(OnDownloadFilesCompleted), null);
        }
        
        /// <summary>
        /// Download a files from the ftp server asynchronously.
        /// </summary>
        /// <param name="remoteDirectoryPath">The remote directory.</param>        
        /// <param name="localDirectoryPath">Local directory.</param>
        /// <param name="callback">An optional asynchronous callback,to be called when the download is complete.</param>
        /// <param name="state">A user-defined state object that is passed to the callback procedure. Retrieve this object from within the callback procedure using the System.IAsyncResult.AsyncState property.</param>           
        public IAsyncResult BeginDownloadFiles(string remoteDirectoryPath, IFileInfo[] remoteFiles, string localDirectoryPath, Dalratra.IO.TransferOptions transferOptions, AsyncCallback callback, object state) {
            // This is the IFileInfo[] variant of the previous call, keyed separately so overload
            // resolution picks the right target.
            return BeginInvokeOperation(callback, state, FtpMethodCache.DownloadFilesFromFileInfos, new object[] { remoteDirectoryPath, remoteFiles, localDirectoryPath, transferOptions });
        }
        
        /// <summary>
        /// Download a files from the ftp server asynchronously.
        /// </summary>
        /// <param name="remoteDirectoryPath">The remote directory.</param>        
        /// <param name="localDirectoryPath">Local directory.</param>
        public IAsyncResult BeginDownloadFiles(string remoteDirectoryPath, IFileInfo[] remoteFiles, string localDirectoryPath, Dalratra.IO.TransferOptions transferOptions, object state) {
            return BeginDownloadFiles(remoteDirectoryPath, remoteFiles, localDirectoryPath, transferOptions, new AsyncCallback(OnDownloadFilesCompleted), state);
        }
        
        /// <summary>
        /// Download a files from the ftp server asynchronously.
        /// </summary>
        /// <param name="remoteDirectoryPath">The remote directory.</param>        
        /// <param name="localDirectoryPath">Local directory.</param>
        public IAsyncResult BeginDownloadFiles(string remoteDirectoryPath, IFileInfo[] remoteFiles, string localDirectoryPath, Dalratra.IO.TransferOptions transferOptions) {
            return BeginDownloadFiles(remoteDirectoryPath, remoteFiles, localDirectoryPath, transferOptions, new AsyncCallback(OnDownloadFilesCompleted), null);
        }

        /// <summary>
        /// Download files from the remote server asynchronously.
        /// </summary>
        /// <param name="remoteDirectoryPath">The remote directory.</param>        
        /// <param name="localDirectoryPath">Local directory.</param>
        /// <param name="searchPattern">Search pattern.</param>                
        /// <param name="callback">An optional asynchronous callback,to be called when the download is complete.</param>
        /// <param name="state">A user-defined state object that is passed to the callback procedure. Retrieve this object from within the callback procedure using the System.IAsyncResult.AsyncState property.</param>                        
        public IAsyncResult BeginDownloadFiles(string remoteDirectoryPath, string localDirectoryPath, string searchPattern, AsyncCallback callback, object state) {
            // The argument order is remote directory, local directory, pattern. It must match
            // FtpMethodCache.DownloadFilesToDirectory.
            return BeginInvokeOperation(callback, state, FtpMethodCache.DownloadFilesToDirectory, new object[] { remoteDirectoryPath, localDirectoryPath, searchPattern });
        }
        
        /// <summary>
        /// Download files from the remote server asynchronously.
        /// </summary>
        /// <param name="remoteDirectoryPath">The remote directory.</param>        
        /// <param name="localDirectoryPath">Local directory.</param>
        /// <param name="searchPattern">Search pattern.</param>                
        public IAsyncResult BeginDownloadFiles(string remoteDirectoryPath, string localDirectoryPath, string searchPattern, object state) {
            return BeginDownloadFiles(remoteDirectoryPath, localDirectoryPath, searchPattern, new AsyncCallback(OnDownloadFilesCompleted), state);
        }
                
        /// <summary>
        /// Download files from the remote server asynchronously.
        /// </summary>
        /// <param name="remoteDirectoryPath">The remote directory.</param>        
        /// <param name="localDirectoryPath">Local directory.</param>
        /// <param name="searchPattern">Search pattern.</param>                                
        public IAsyncResult BeginDownloadFiles(string remoteDirectoryPath, string localDirectoryPath, string searchPattern) {
            return BeginDownloadFiles(remoteDirectoryPath, localDirectoryPath, searchPattern, new AsyncCallback(OnDownloadFilesCompleted), null);
        }
    }
}
