using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using Dalratra.IO;

namespace Dalratra.Net
{
	public partial class FtpFileSystem : FileSystem, IRemoteFileSystem
	{
		public override long TransferDataFromFileToStream(string sourceFilePath, long sourceFileSize, long sourceOffset, IFileSystem destinationFileSystem, string destinationFilePath, Stream destinationStream, long length)
		{
			return TransferFile("RETR " + sourceFilePath, sourceFilePath, sourceFileSize, (FileSystem)destinationFileSystem, destinationFilePath, destinationStream, sourceOffset);
		}

		public override long TransferDataFromFileToStream(string sourceFilePath, long sourceFileSize, IFileSystem destinationFileSystem, string destinationFilePath, Stream destinationStream)
		{
			return TransferFile("RETR " + sourceFilePath, sourceFilePath, sourceFileSize, (FileSystem)destinationFileSystem, destinationFilePath, destinationStream, 0L);
		}

		public override Stream GetStreamForWriting(string filePath)
		{
			return GetUploadStream(filePath);
		}

		public override Stream GetStreamForReading(string filePath)
		{
			return GetDownloadStream(filePath);
		}

		[Browsable(false)]
		[DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
		public override FileSystemFeatures FileSystemFeatures
		{
			get
			{
				return FileSystemFeatures.All;
			}
		}

		/// <summary>
		/// Indicates whether to force the UploadFiles, DownloadFiles and DeleteDirectory methods to change directory before
		/// listing a directory.
		/// </summary>
		[Category("Behavior")]
		[Description("Indicates whether to force the UploadFiles, DownloadFiles and DeleteDirectory methods to change directory before listing a directory.")]
		[DefaultValue(true)]
		public override bool ChangeDirectoryBeforeListing
		{
			get
			{
				return changeDirBeforeListing;
			}
			set
			{
				changeDirBeforeListing = value;
			}
		}

		/// <summary>
		/// Indicates whether to force the UploadFiles, DownloadFiles and DeleteDirectory methods to change directory before
		/// transferring files.
		/// </summary>
		[Category("Behavior")]
		[Description("Indicates whether to force the UploadFiles, DownloadFiles and DeleteDirectory methods to change directory before transferring files.")]
		[DefaultValue(false)]
		public override bool ChangeDirectoryBeforeFileOperation
		{
			get
			{
				return fileOpChangesDirectory;
			}
			set
			{
				fileOpChangesDirectory = value;
			}
		}

		public override IFileSystem Clone()
		{
			// The clone copies settings and login details but not the connection, so it starts out
			// unconnected.
			FtpFileSystem ftpFileSystem = new FtpFileSystem();
			base.CopyMembersToOtherSystem(ftpFileSystem);
			ftpFileSystem.authParameters = this.authParameters;
			ftpFileSystem.lastUserName = this.lastUserName;
			ftpFileSystem.hostName = this.hostName;
			ftpFileSystem.remotePort = this.remotePort;
			ftpFileSystem.connectionParameters = this.connectionParameters;
			ftpFileSystem.bufferSize = this.bufferSize;
			ftpFileSystem.textEncoding = this.textEncoding;
			ftpFileSystem.serverType = this.serverType;
			ftpFileSystem.operationTimeout = this.operationTimeout;
			// The response handler is shared by reference, so both instances report responses to
			// the same handler.
			ftpFileSystem.commandResponseHandler = this.commandResponseHandler;
			return ftpFileSystem;
		}

		/// <summary>
		/// Specifies the local port range to use for data connections.
		/// </summary>
		public void SetLocalPortRange(int min, int max)
		{
			this.Lock();
			// Passing -1 for both bounds clears the range; any other pair, including one -1,
			// builds a new ConnectRequest.
			if (min == -1 && max == -1)
			{
				this.portRange = ConnectRequest.Empty;
			}
			else
			{
				this.portRange = new ConnectRequest(min, max);
			}
			this.Unlock();
		}

		/// <summary>
		/// Specifies current encoding scheme to use to encode file and directory names containing non-ascii characters.
		/// </summary>
		[DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public System.Text.Encoding Encoding
		{
			get
			{
				return this.textEncoding;
			}
			set
			{
				// A null encoding is rejected, so name encoding always has a valid Encoding to
				// use.
				if (value == null)
				{
					throw new ArgumentNullException("value");
				}
				else
				{
					this.textEncoding = value;
					return;
				}
			}
		}

		/// <summary>
		/// Indicates whether the connection is secured.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
		public bool IsConnectionSecured
		{
			get
			{
				bool secured;
				// The lock keeps the control channel check and the read together, so a disconnect
				// on another thread cannot slip between them.
				lock (this.syncLock)
				{
					if (this.controlChannel == null)
					{
						throw new InvalidOperationException("Not connected to the server.");
					}
					else
					{
						secured = this.connectionSecured;
					}
				}
				return secured;
			}
		}

		/// <summary>
		/// Indicates whether to enable UTF-8 name encoding if server supports.
		/// </summary>
		[Category("Behavior")]
		[Description("Indicates whether to enable UTF-8 name encoding if server supports.")]
		[DefaultValue(true)]
		public bool UseUtf8
		{
			get
			{
				// UTF-8 support is kept as the Media flag in requiredFeatures; setting and
				// clearing touch only that bit.
				return ((this.requiredFeatures & ListingFacts.Media) == 0 ? false : true);
			}
			set
			{
				if (value)
				{
					this.requiredFeatures = this.requiredFeatures | ListingFacts.Media;
				}
				else
				{
					this.requiredFeatures = this.requiredFeatures & ~ListingFacts.Media;
				}
			}
		}

		/// <summary>
		/// Indicates whether to enable the MLST extension for machine-processable directory and file listings.
		/// </summary>
		[Category("Behavior")]
		[Description("Indicates whether to enable MLST extension - server supports directory and file listings for machine processing. By default, this property is false.")]
		[DefaultValue(false)]
		public bool UseMlst
		{
			get
			{
				// MLST support is kept as the FileType flag in requiredFeatures; the other flags
				// are left unchanged.
				return ((this.requiredFeatures & ListingFacts.FileType) == 0 ? false : true);
			}
			set
			{
				if (value)
				{
					this.requiredFeatures = this.requiredFeatures | ListingFacts.FileType;
				}
				else
				{
					this.requiredFeatures = this.requiredFeatures & ~ListingFacts.FileType;
				}
			}
		}

		/// <summary>
		/// Indicates whether to send Telnet interrupt signal to an FTP server before the QUIT command.
		/// </summary>
		[Category("Data Transfer")]
		[Description("Indicates whether to send Telnet interrupt signal to an FTP server before the QUIT command.")]
		[DefaultValue(true)]
		public bool SendTelnetInterruptSignal
		{
			get
			{
				// The capability stores the negated setting, so true here means the no-interrupt
				// flag is clear.
				return !this.capabilities.NoTelnetInterrupt();
			}
			set
			{
				this.capabilities.SetNoTelnetInterrupt(!value);
			}
		}

		/// <summary>
		/// Indicates whether to send the ABOR command when aborting download.
		/// </summary>
		[Category("Data Transfer")]
		[Description("Indicates whether to send the ABOR command when aborting download.")]
		[DefaultValue(true)]
		public bool SendAbortCommand
		{
			get
			{
				// The capability stores the negated setting, so true here means the no-abort flag
				// is clear.
				return !this.capabilities.NoAbort();
			}
			set
			{
				this.capabilities.SetNoAbort(!value);
			}
		}

		/// <summary>
		/// Indicates whether to send NOOP command during file transfers.
		/// </summary>
		[DefaultValue(false)]
		[Description("Indicates whether to send NOOP command during file transfers.")]
		public bool KeepAliveDuringTransfer
		{
			get
			{
				return this.capabilities.KeepAlive();
			}
			set
			{
				this.capabilities.SetKeepAlive(value);
			}
		}

		/// <summary>
		/// Specifies the length of interval between NOOP commands sent during transfer.
		/// </summary>
		[Category("Behavior")]
		[Description("Specifies the length of interval between NOOP commands sent during transfer.")]
		[DefaultValue(600)]
		public int KeepAliveInterval
		{
			get
			{
				return this.keepAliveInterval / 1000;
			}
			set
			{
				// The upper bound keeps value * 1000 within int range; anything above 2147483
				// seconds would overflow the millisecond field.
				if (value > 0x7fffffff / 1000)
				{
					throw new ArgumentOutOfRangeException("value", value, "Argument is out of range of valid values.");
				}
				else
				{
					// Intervals below 30 seconds are raised to 30 rather than rejected, so the
					// getter can return a larger value than was set.
					if (value < 30)
					{
						value = 30;
					}
					// Stored in milliseconds; the getter divides by 1000, so 600 becomes 600000
					// and reads back as 600.
					this.keepAliveInterval = value * 1000;
					return;
				}
			}
		}

		/// <summary>
		/// Gets the local end point.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
		public EndPoint LocalEndPoint
		{
			get
			{
				EndPoint localEndPoint;
				// Throws when there is no control channel, so this is only valid while connected.
				lock (this.syncLock)
				{
					if (this.controlChannel == null)
					{
						throw new InvalidOperationException("Not connected to the server.");
					}
					else
					{
						localEndPoint = this.controlChannel.LocalEndPoint;
					}
				}
				return localEndPoint;
			}
		}

		/// <summary>
		/// Specifies the maximum allowed download speed, in kilobytes. For unlimited speed, set this to zero.
		/// </summary>
		[DefaultValue(0)]
		[Category("Data Transfer")]
		[Description("Specifies the maximum allowed download speed, in kilobytes. For unlimited speed, set this to zero.")]
		public int MaxDownloadSpeed
		{
			get
			{
				return this.maxDownloadSpeedKb;
			}
			set
			{
				// Zero means unlimited, so only negative values are rejected.
				if (value < 0)
				{
					throw new ArgumentOutOfRangeException("value", value, "Argument is out of range of valid values.");
				}
				// The limit is updated under syncLock so a running throttled stream picks up the
				// new value at once; with no stream active only the field is stored.
				lock (this.syncLock)
				{
					this.maxDownloadSpeedKb = value;
					ThrottledStream throttle = this.throttledStream;
					if (throttle != null)
					{
						throttle.SetReadLimit(this.maxDownloadSpeedKb);
					}
				}
			}
		}

		/// <summary>
		/// Specifies the maximum allowed upload speed, in kilobytes. For unlimited speed, set this to zero.
		/// </summary>
		[Category("Data Transfer")]
		[Description("Specifies the maximum allowed upload speed, in kilobytes. For unlimited speed, set this to zero.")]
		[DefaultValue(0)]
		public int MaxUploadSpeed
		{
			get
			{
				return this.maxUploadSpeedKb;
			}
			set
			{
				// Zero means unlimited; negative values are rejected before the lock is taken.
				if (value < 0)
				{
					throw new ArgumentOutOfRangeException("value", value, "Argument is out of range of valid values.");
				}
				lock (this.syncLock)
				{
					this.maxUploadSpeedKb = value;
					ThrottledStream throttle = this.throttledStream;
					if (throttle != null)
					{
						throttle.SetWriteLimit(this.maxUploadSpeedKb);
					}
				}
			}
		}

		/// <summary>
		/// Specifies the value which specifies the way data transfers are made.
		/// </summary>
		[Category("Data Transfer")]
		[Description("Specifies the value which specifies the way data transfers are made.")]
		[DefaultValue(true)]
		[DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Content)]
		public bool Passive
		{
			get
			{
				return this.usePassive;
			}
			set
			{
				if (this.usePassive != value)
				{
					this.usePassive = value;
				}
			}
		}

		/// <summary>
		/// Specifies the proxy to use.
		/// </summary>
		[DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public FtpProxy Proxy
		{
			get
			{
				FtpProxy firewallProxy;
				// While socketFactory is set the getter returns null instead of the stored
				// proxy settings.
				if (this.socketFactory != null)
				{
					firewallProxy = null;
				}
				else
				{
					firewallProxy = this.proxySettings;
				}
				return firewallProxy;
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("value", "Cannot set null proxy.");
				}
				else
				{
					// Assigning a proxy clears socketFactory, so the getter returns this proxy
					// again afterwards.
					this.Lock();
					this.proxySettings = value;
					this.socketFactory = null;
					this.Unlock();
					return;
				}
			}
		}

		/// <summary>
		/// Gets the remote end point.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
		public EndPoint RemoteEndPoint
		{
			get
			{
				EndPoint remoteEndPoint;
				// Throws when there is no control channel, so this is only valid while connected.
				lock (this.syncLock)
				{
					if (this.controlChannel == null)
					{
						throw new InvalidOperationException("Not connected to the server.");
					}
					else
					{
						remoteEndPoint = this.controlChannel.RemoteEndPoint;
					}
				}
				return remoteEndPoint;
			}
		}

		/// <summary>
		/// Indicates whether data transfers are secure.
		/// </summary>
		[DefaultValue(true)]
		[Category("Data Transfer")]
		[Description("Indicates whether data transfers are secure.")]
		public bool SecureDataTransfers
		{
			get
			{
				return this.preferSecureData;
			}
			set
			{
				this.preferSecureData = value;
			}
		}

		/// <summary>
		/// Gets the type of the FTP server.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
		public ServerType ServerType
		{
			get
			{
				return this.serverType;
			}
		}

		[DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public RemoteFileSystemState State
		{
			get
			{
				return this.connectionState;
			}
			internal set
			{
				this.connectionState = value;
			}
		}

		/// <summary>
		/// Specifies the length of time before the operation times out.
		/// </summary>
		[Category("Behavior")]
		[Description("Specifies the length of time before the operation times out.")]
		[DefaultValue(60000)]
		public int Timeout
		{
			get
			{
				return this.operationTimeout;
			}
			set
			{
				// -1 is the only negative value accepted; anything lower is rejected instead of
				// being treated as infinite.
				if (value < -1)
				{
					throw new ArgumentOutOfRangeException("value", value, "Timeout is out of range of valid values.");
				}
				else
				{
					// Zero and other values below 1 mean no timeout and are stored as -1; positive
					// values below 1000 are raised to one second, so 250 becomes 1000.
					if (value < 1)
					{
						value = -1;
					}
					else if (value < 1000)
					{
						value = 1000;
					}
					// The timeout is changed while the lock from Lock is held, so it
					// never changes in the middle of a running operation step; Unlock must follow
					// every Lock.
					this.Lock();
					this.operationTimeout = value;
					this.Unlock();
					return;
				}
			}
		}

		/// <summary>
		/// Specifies the data transfer mode.
		/// </summary>
		[Category("Data Transfer")]
		[Description("Specifies the data transfer mode.")]
		[DefaultValue(FtpTransferMode.Stream)]
		public FtpTransferMode TransferMode
		{
			get
			{
				return this.requestedTransferMode;
			}
			set
			{
				// Only the three listed modes are accepted; any other enum value, including a cast
				// integer, throws before the lock is taken.
				switch (value)
				{
					case FtpTransferMode.Stream:
					case FtpTransferMode.ZlibCompressed:
					case FtpTransferMode.Block:
						break;
					default:
						throw new ArgumentOutOfRangeException("value", value, "Argument is out of range of valid values.");
				}
				this.Lock();
				this.requestedTransferMode = value;
				this.Unlock();
			}
		}

		/// <summary>
		/// Specifies the data transfer type.
		/// </summary>
		[Category("Data Transfer")]
		[Description("Specifies the data transfer type.")]
		[DefaultValue(FtpTransferType.Binary)]
		public FtpTransferType TransferType
		{
			get
			{
				return this.transferType;
			}
			set
			{
				// Only Ascii and Binary are accepted; other enum values throw before the lock is
				// taken.
				switch (value)
				{
					case FtpTransferType.Ascii:
					case FtpTransferType.Binary:
						break;
					default:
						throw new ArgumentOutOfRangeException("value", value, "Argument is out of range of valid values.");
				}
				this.Lock();
				this.transferType = value;
				this.Unlock();
			}
		}

		/// <summary>
		/// Specifies the size of the upload buffer. Allowed values are 2048 to 65536.
		/// </summary>
		[DefaultValue(65536)]
		[Category("Data Transfer")]
		[Description("Specifies the size of the upload buffer. Allowed values are 2048 to 65536.")]
		public int UploadBlockSize
		{
			get
			{
				return this.uploadBlockSize;
			}
			set
			{
				// The range check runs before the lock is taken, so an invalid size throws without
				// touching the current buffer.
				if (value > 65536 || value < 2048)
				{
					throw new ArgumentOutOfRangeException("value", value, "Argument is out of range of valid values.");
				}
				this.Lock();
				this.uploadBlockSize = value;
				// The buffer is reallocated to the new size under the lock so its length always
				// matches the stored block size.
				this.uploadBuffer = new byte[value];
				this.Unlock();
			}
		}

		/// <summary>
		/// Specifies the size of the download buffer. Allowed values are 2048 to 65536.
		/// </summary>
		[Category("Data Transfer")]
		[Description("Specifies the size of the download buffer. Allowed values are 2048 to 65536.")]
		[DefaultValue(65536)]
		public int DownloadBlockSize
		{
			get
			{
				return this.bufferSize;
			}
			set
			{
				if (value > 65536 || value < 2048)
				{
					throw new ArgumentOutOfRangeException("value", value, "Argument is out of range of valid values.");
				}
				this.Lock();
				this.bufferSize = value;
				// Same rule as the upload buffer: size and buffer are replaced together under the
				// lock.
				this.downloadBuffer = new byte[value];
				this.Unlock();
			}
		}

		/// <summary>
		/// Gets whether the FTP client is still processing an asynchronous request.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
		public bool IsBusy
		{
			get
			{
				// A locked instance is always reported as busy, so callers never start new work
				// on it.
				if (!this.isLocked)
				{
					// Ready, Disconnected and Disposed are idle states; every other state means an
					// operation is in progress.
					return !(this.connectionState == RemoteFileSystemState.Idle || this.connectionState == RemoteFileSystemState.Disconnected || this.connectionState == RemoteFileSystemState.Disposed);
				}

				return true;
			}
		}

		/// <summary>
		/// Gets whether the FTP control connection is established or not.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
		public bool IsConnected
		{
			get
			{
				// Connecting counts as not connected, so this turns true only after the connection
				// step finishes.
				return !(this.connectionState == RemoteFileSystemState.Disposed || this.connectionState == RemoteFileSystemState.Connecting || this.connectionState == RemoteFileSystemState.Disconnected);
			}
		}

		/// <summary>
		/// Gets the host-name or IP address of the FTP server.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
		public string Server
		{
			get
			{
				return this.hostName;
			}
		}

		/// <summary>
		/// Gets the port number of the FTP server.
		/// </summary>
		[DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public int Port
		{
			get
			{
				return this.remotePort;
			}
		}

		/// <summary>
		/// This file system always reports a non-Windows server, and assignments are ignored.
		/// </summary>
		RemoteServerOs IRemoteFileSystem.ServerOs
		{
			get
			{
				return RemoteServerOs.Unix;
			}
			set { }
		}

		/// <summary>
		/// Gets the user name that will be used to log into the FTP server.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Hidden)]
		public string UserName
		{
			get
			{
				return this.lastUserName;
			}
		}

		/// <summary>
		/// Resumes partially uploaded file transfer from a stream.
		/// </summary>
		public long ResumeUploadFile(Stream sourceStream, string remotePath)
		{
			long sourceFileOffset;
			bool alreadyUploaded;
			long sourceStreamSize;
			if (sourceStream == null)
			{
				throw new ArgumentNullException("sourceStream");
			}
			sourceFileOffset = 0;
			try
			{
				sourceFileOffset = this.GetFileLength(remotePath);
				alreadyUploaded = true;
			}
			catch (FtpException exception)
			{
				// Only a 550 reply is read as "remote file does not exist yet"; any other FTP
				// failure, or one with no reply attached, is rethrown so a real error is never
				// taken for an empty target.
				if (exception.Response == null || exception.Response.Code != 550)
				{
					throw;
				}
				alreadyUploaded = false;
			}
			// The length is read after the size query, so the stream must support Length; a
			// non-seekable stream fails here rather than during the transfer.
			sourceStreamSize = sourceStream.Length;
			if (alreadyUploaded)
			{
				// Equal sizes mean the upload already finished, so 0 is returned and no data
				// connection is opened.
				if (sourceStreamSize == sourceFileOffset)
				{
					return 0;
				}
				// A remote file longer than the source cannot be resumed from this stream; -1
				// reports that case without changing the remote file.
				if (sourceStreamSize < sourceFileOffset)
				{
					return -1;
				}
			}
			// When the remote file is missing, the offset stays 0 and the whole stream is sent
			// through AppendFile, so a resume with nothing on the server becomes a full upload.
			return this.AppendFile(sourceStream, remotePath, sourceFileOffset, -1);
		}

		/// <summary>
		/// Resumes partially uploaded file transfer from a local file.
		/// </summary>
		public long ResumeUploadFile(string localPath, string remotePath)
		{
			bool alreadyUploaded;
			long sourceFileOffset;
			long sourceFileSize;
			sourceFileOffset = 0;
			try
			{
				sourceFileOffset = this.GetFileLength(remotePath);
				alreadyUploaded = true;
			}
			catch (FtpException exception)
			{
				// Same rule as the stream overload: only a 550 reply means the file is absent, and
				// every other failure propagates.
				if (exception.Response == null || exception.Response.Code != 550)
				{
					throw;
				}
				alreadyUploaded = false;
			}
			// FileInfo.Length throws if the local file does not exist, so this overload needs an
			// existing local file even when nothing has been uploaded yet.
			sourceFileSize = new FileInfo(localPath).Length;
			if (alreadyUploaded)
			{
				if (sourceFileSize == sourceFileOffset)
				{
					return 0;
				}
				// Example: remote holds 5000 bytes and the local file has 4000, so -1 is returned
				// and nothing is sent.
				if (sourceFileOffset > sourceFileSize)
				{
					return -1;
				}
			}
			return this.AppendFile(localPath, remotePath, sourceFileOffset, -1);
		}

		/// <summary>
		/// Resumes from partially downloaded file.
		/// </summary>
		public long ResumeDownloadFile(string remotePath, string localPath)
		{
			long remoteSize;
			return this.ResumeDownloadFile(remotePath, localPath, out remoteSize);
		}

		/// <summary>
		/// Resumes from partially downloaded file.
		/// </summary>
		public long ResumeDownloadFile(string remotePath, string localPath, out long remoteSize)
		{
			long currentlyDownloaded;
			// The remote size is fetched first, so a missing remote file fails here before the
			// local file is touched.
			remoteSize = this.GetFileLength(remotePath);
			FileInfo fileInfo = new FileInfo(localPath);
			if (!fileInfo.Exists)
			{
				currentlyDownloaded = 0;
			}
			else
			{
				currentlyDownloaded = fileInfo.Length;
				// Example: a 4096-byte local file against a 4096-byte remote file returns 0 with
				// no transfer; a 5000-byte local file returns -1.
				if (currentlyDownloaded == remoteSize)
				{
					return 0;
				}
				if (currentlyDownloaded > remoteSize)
				{
					return -1;
				}
			}
			// The local length is passed both as the remote restart offset and as the local write
			// position, so the download continues appending where the partial file ends.
			return this.DownloadFile(remotePath, localPath, currentlyDownloaded, currentlyDownloaded);
		}

		/// <summary>
		/// Occurs after a BeginResumeUploadFile call has been completed.
		/// </summary>
		[Description("Occurs after a BeginResumeUploadFile call has been completed.")]
		public event EventHandler<AsyncMethodCompletedEventArgs> ResumeUploadFileCompleted
		{
			// Synchronized accessors lock on the instance, so adding and removing handlers from
			// several threads cannot lose a subscription.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.resumeUploadFileCompletedHandler += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.resumeUploadFileCompletedHandler -= value;
			}
		}

		protected virtual void OnResumeUploadFileCompleted(IAsyncResult asyncResult)
		{
			// Nothing is raised when no handler is attached.
			EventHandler<AsyncMethodCompletedEventArgs> eventHandler = this.resumeUploadFileCompletedHandler;
			if (eventHandler == null)
			{
				return;
			}
			// Without a SynchronizingObject the handler runs on the thread that finished the
			// operation.
			if (this.SynchronizingObject == null)
			{
				eventHandler.Invoke(this, new AsyncMethodCompletedEventArgs(asyncResult));
				return;
			}
			ISynchronizeInvoke synchronizingObject = this.SynchronizingObject;
			object[] objArray = new object[2] { this, new AsyncMethodCompletedEventArgs(asyncResult) };
			// With a SynchronizingObject the handler is queued through BeginInvoke, so completion
			// does not wait for the UI thread to run it.
			synchronizingObject.BeginInvoke(eventHandler, objArray);
		}

		public IAsyncResult BeginResumeUploadFile(Stream sourceStream, string remotePath, AsyncCallback callback, object state)
		{
			if (sourceStream == null)
			{
				throw new ArgumentNullException("sourceStream", "Stream cannot be null.");
			}
			else
			{
				// The path is checked before the operation is queued, so a bad path throws on the
				// calling thread instead of inside the async callback.
				FileSystemPath.ValidateRemotePath(remotePath, "remotePath");
				return this.BeginInvokeOperation(callback, state, FtpMethodCache.ResumeUploadFromStream, new object[2] { sourceStream, remotePath });
			}
		}

		public IAsyncResult BeginResumeUploadFile(Stream sourceStream, string remotePath, object state)
		{
			return this.BeginResumeUploadFile(sourceStream, remotePath, new AsyncCallback(this.OnResumeUploadFileCompleted), state);
		}

		public IAsyncResult BeginResumeUploadFile(Stream sourceStream, string remotePath)
		{
			return this.BeginResumeUploadFile(sourceStream, remotePath, new AsyncCallback(this.OnResumeUploadFileCompleted), null);
		}

		public IAsyncResult BeginResumeUploadFile(string localPath, string remotePath, AsyncCallback callback, object state)
		{
			object[] objArray;
			// Both paths are checked synchronously; a bad argument never reaches the background
			// operation.
			FileSystemPath.ValidateRemotePath(remotePath, "remotePath");
			FileSystemPath.ValidateLocalPath(localPath, "localPath");
			objArray = new object[2];
			objArray[0] = localPath;
			objArray[1] = remotePath;
			return this.BeginInvokeOperation(callback, state, FtpMethodCache.ResumeUploadFromPath, objArray);
		}

		public IAsyncResult BeginResumeUploadFile(string localPath, string remotePath, object state)
		{
			return this.BeginResumeUploadFile(localPath, remotePath, new AsyncCallback(this.OnResumeUploadFileCompleted), state);
		}

		public IAsyncResult BeginResumeUploadFile(string localPath, string remotePath)
		{
			return this.BeginResumeUploadFile(localPath, remotePath, new AsyncCallback(this.OnResumeUploadFileCompleted), null);
		}
	}
}
