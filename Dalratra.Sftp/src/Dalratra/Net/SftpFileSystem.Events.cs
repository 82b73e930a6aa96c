/*
 * Exposes the asynchronous upload, symlink-path, server-time-difference and set-attributes
 * operations, the public events, and the path and stream overrides SftpFileSystem supplies to
 * FileSystem. Each Begin overload checks its arguments, packs them into an object array and passes
 * them with an SftpMethods code to BeginInvokeOperation. The matching End method hands the
 * IAsyncResult back to EndInvokeOperation and casts what it returns. Overloads that take no
 * callback supply the class's own OnXxxCompleted method, which raises the matching event, through
 * SynchronizingObject when one is set. The path helpers forward to FileSystemPath, and the
 * transfer overrides forward to UploadFileInternal and DownloadFileInternal.
 */
using System;
using Dalratra.IO;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.IO;
using System.Text;

namespace Dalratra.Net
{
	public partial class SftpFileSystem: FileSystem, IRemoteFileSystem
	{
		/// <summary>
		/// Forwards to the five-argument overload with OnAuthenticateCompleted as the callback and
		/// null as the state.
		/// </summary>
		public IAsyncResult BeginAuthenticate(string userName, string password, string domain)
		{
			return
				BeginAuthenticate(userName, password, domain, OnAuthenticateCompleted, null);
		}
		
		/// <summary>
		/// The value EndInvokeOperation returns is discarded, so this only completes the call
		/// identified by AuthenticateFull.
		/// </summary>
		public void EndAuthenticate(IAsyncResult asyncResult)
		{
			EndInvokeOperation(asyncResult, SftpMethods.AuthenticateFull);
		}

		/// <summary>
		/// The accessors only combine handlers into the uploadFileCompleted field, which
		/// OnUploadFileCompleted reads when an upload started without a caller callback finishes.
		/// </summary>
		[Description("Occurs after a BeginUploadFile call has been completed.")]
		public event EventHandler<AsyncMethodCompletedEventArgs> UploadFileCompleted
		{
			add
			{
				uploadFileCompleted += value;
			}
			remove
			{
				uploadFileCompleted -= value;
			}
		}

		/// <summary>
		/// Used as the AsyncCallback by the upload overloads that take no callback. With no
		/// subscribers it returns at once and builds no event args.
		/// </summary>
		protected virtual void OnUploadFileCompleted(IAsyncResult asyncResult)
		{
			if (uploadFileCompleted == null)
			{
				return;
			}

			// When a SynchronizingObject is set, the handler is passed to its BeginInvoke with
			// sender and args packed in a two-element array, instead of being called on the
			// completing thread.
			if (SynchronizingObject != null)
			{
				SynchronizingObject.BeginInvoke(
					uploadFileCompleted,
					new object[2] { this, new AsyncMethodCompletedEventArgs(asyncResult) });
			}
			else
			{
				uploadFileCompleted(this, new AsyncMethodCompletedEventArgs(asyncResult));
			}
		}

		/// <summary>
		/// The stream must be non-null and the remote path valid before anything is queued, so bad
		/// arguments throw on the caller's thread.
		/// </summary>
		public IAsyncResult BeginUploadFile(Stream sourceStream, string remotePath, AsyncCallback callback, object state)
		{
			if (sourceStream == null)
			{
				throw new ArgumentNullException("sourceStream", "Stream cannot be null.");
			}

			FileSystemPath.ValidateRemotePath(remotePath, "remotePath");
			// Array order is: open flags, state, remote path, source file system, source path,
			// source stream, remote offset, source offset, length. Truncate, offsets 0 and length
			// -1 are the values this whole-stream overload uses.
			return BeginInvokeOperation(callback, state, SftpMethods.UploadFileInternalWithStream, new object[9] { SftpOpenFlags.Truncate, state, remotePath, null, null, sourceStream, 0, 0, -1 });
		}

		/// <summary>
		/// Routes completion to OnUploadFileCompleted so subscribers of UploadFileCompleted are
		/// notified.
		/// </summary>
		public IAsyncResult BeginUploadFile(Stream sourceStream, string remotePath, object state)
		{
			return
				BeginUploadFile(sourceStream, remotePath, OnUploadFileCompleted, state);
		}
		
		public IAsyncResult BeginUploadFile(Stream sourceStream, string remotePath)
		{
			return
				BeginUploadFile(sourceStream, remotePath, OnUploadFileCompleted, null);
		}
		
		/// <summary>
		/// Both paths are checked before the operation is queued. The local file is not opened
		/// here.
		/// </summary>
		public IAsyncResult BeginUploadFile(string localPath, string remotePath, AsyncCallback callback, object state)
		{
			FileSystemPath.ValidateLocalPath(localPath, "localPath");
			FileSystemPath.ValidateRemotePath(remotePath, "remotePath");
			// Shorter seven-slot layout: flags, state, remote path, local path, remote offset,
			// local offset, length. This whole-file form passes Truncate, 0, 0, -1.
			return BeginInvokeOperation(callback, state, SftpMethods.UploadFileInternalPlain, new object[7] { SftpOpenFlags.Truncate, state, remotePath, localPath, 0, 0, -1 });
		}

		public IAsyncResult BeginUploadFile(string localPath, string remotePath, object state)
		{
			return
				BeginUploadFile(localPath, remotePath, OnUploadFileCompleted, state);
		}
		
		public IAsyncResult BeginUploadFile(string localPath, string remotePath)
		{
			return
				BeginUploadFile(localPath, remotePath, OnUploadFileCompleted, null);
		}
		
		/// <summary>
		/// Partial upload: the remote file is written from remoteOffset without the Truncate flag,
		/// with SftpOpenFlags.None in the first slot.
		/// </summary>
		public IAsyncResult BeginUploadFile(Stream sourceStream, string remotePath, long remoteOffset, long length, AsyncCallback callback, object state)
		{
			if (sourceStream == null)
			{
				throw new ArgumentNullException("sourceStream", "Stream cannot be null.");
			}

			FileSystemPath.ValidateRemotePath(remotePath, "remotePath");

			if (remoteOffset < 0)
			{
				throw new ArgumentOutOfRangeException("remoteOffset", remoteOffset, "Argument is out of range of valid values.");
			}
			
			// -1 is the only negative length accepted. It is also the value the whole-stream
			// overloads pass. Any value below it throws.
			if (length < -1)
			{
				throw new ArgumentOutOfRangeException("length", length, "Argument is out of range of valid values.");
			}

			// The source offset slot is fixed at 0L, so reading starts at the stream's current
			// handling rather than at a caller-chosen offset.
			return BeginInvokeOperation(callback, state, SftpMethods.UploadFileInternalWithStream, new object[9] { SftpOpenFlags.None, state, remotePath, null, null, sourceStream, remoteOffset, 0L, length });
		}

		public IAsyncResult BeginUploadFile(Stream sourceStream, string remotePath, long remoteOffset, long length, object state)
		{
			return
				BeginUploadFile(sourceStream, remotePath, remoteOffset, length, OnUploadFileCompleted, state);
		}
		
		public IAsyncResult BeginUploadFile(Stream sourceStream, string remotePath, long remoteOffset, long length)
		{
			return
				BeginUploadFile(sourceStream, remotePath, remoteOffset, length, OnUploadFileCompleted, null);
		}
		
		/// <summary>
		/// Local and remote offsets are checked separately. Either one negative throws before any
		/// work is queued.
		/// </summary>
		public IAsyncResult BeginUploadFile(string localPath, string remotePath, long localOffset, long remoteOffset, long length, AsyncCallback callback, object state)
		{
			FileSystemPath.ValidateLocalPath(localPath, "localPath");
			FileSystemPath.ValidateRemotePath(remotePath, "remotePath");

			if (localOffset < 0)
			{
				throw new ArgumentOutOfRangeException("localOffset", localOffset, "Argument is out of range of valid values.");
			}

			if (remoteOffset < 0)
			{
				throw new ArgumentOutOfRangeException("remoteOffset", remoteOffset, "Argument is out of range of valid values.");
			}

			if (length < -1)
			{
				throw new ArgumentOutOfRangeException("length", length, "Argument is out of range of valid values.");
			}
			
			// Remote offset comes before local offset, matching UploadFileInternal's
			// destination-then-source order. For example, localOffset 100, remoteOffset 0, length
			// 50 gives {None, state, remotePath, localPath, 0, 100, 50}.
			return BeginInvokeOperation(callback, state, SftpMethods.UploadFileInternalPlain, new object[7] { SftpOpenFlags.None, state, remotePath, localPath, remoteOffset, localOffset, length });
		}

		public IAsyncResult BeginUploadFile(string localPath, string remotePath, long localOffset, long remoteOffset, long length, object state)
		{
			return
				BeginUploadFile(localPath, remotePath, localOffset, remoteOffset, length, OnUploadFileCompleted, state);
		}
		
		public IAsyncResult BeginUploadFile(string localPath, string remotePath, long localOffset, long remoteOffset, long length)
		{
			return
				BeginUploadFile(localPath, remotePath, localOffset, remoteOffset, length, OnUploadFileCompleted, null);
		}

		/// <summary>
		/// The result is unboxed as a long, so the completed operation's result object must be a
		/// boxed Int64 or the cast throws.
		/// </summary>
		public long EndUploadFile(IAsyncResult asyncResult)
		{
			return (long)EndInvokeOperation(asyncResult, SftpMethods.UploadFileInternalWithStream);
		}

		/// <summary>
		/// Backs getSymlinkPathCompleted, raised by OnGetSymlinkPathCompleted for calls started
		/// without a caller callback.
		/// </summary>
		[Description("Occurs after a BeginGetSymlinkPath call has been completed.")]
		public event EventHandler<AsyncMethodCompletedEventArgs> GetSymlinkPathCompleted
		{
			add
			{
				getSymlinkPathCompleted += value;
			}
			remove
			{
				getSymlinkPathCompleted -= value;
			}
		}

		/// <summary>
		/// Same pattern as OnUploadFileCompleted: return when there are no handlers, otherwise
		/// marshal through SynchronizingObject if set or call directly.
		/// </summary>
		protected virtual void OnGetSymlinkPathCompleted(IAsyncResult asyncResult)
		{
			if (getSymlinkPathCompleted == null)
			{
				return;
			}

			if (SynchronizingObject != null)
			{
				SynchronizingObject.BeginInvoke(
					getSymlinkPathCompleted,
					new object[2] { this, new AsyncMethodCompletedEventArgs(asyncResult) });
			}
			else
			{
				getSymlinkPathCompleted(this, new AsyncMethodCompletedEventArgs(asyncResult));
			}
		}

		/// <summary>
		/// The operation receives a one-element array holding only the validated path.
		/// </summary>
		public IAsyncResult BeginGetSymlinkPath(string remotePath, AsyncCallback callback, object state)
		{
			FileSystemPath.ValidateRemotePath(remotePath, "remotePath");
			return BeginInvokeOperation(callback, state, SftpMethods.GetSymlinkPath, new object[1] { remotePath });
		}

		public IAsyncResult BeginGetSymlinkPath(string remotePath, object state)
		{
			return
				BeginGetSymlinkPath(remotePath, OnGetSymlinkPathCompleted, state);
		}
		
		public IAsyncResult BeginGetSymlinkPath(string remotePath)
		{
			return
				BeginGetSymlinkPath(remotePath, OnGetSymlinkPathCompleted, null);
		}

		/// <summary>
		/// The result is cast to string. A null result passes the cast unchanged.
		/// </summary>
		public string EndGetSymlinkPath(IAsyncResult asyncResult)
		{
			return (string)EndInvokeOperation(asyncResult, SftpMethods.GetSymlinkPath);
		}

		[Description("Occurs after a BeginGetServerTimeDifference call has been completed.")]
		public event EventHandler<AsyncMethodCompletedEventArgs> GetServerTimeDifferenceCompleted
		{
			add
			{
				getServerTimeDifferenceCompleted += value;
			}
			remove
			{
				getServerTimeDifferenceCompleted -= value;
			}
		}

		protected virtual void OnGetServerTimeDifferenceCompleted(IAsyncResult asyncResult)
		{
			if (getServerTimeDifferenceCompleted == null)
			{
				return;
			}

			if (SynchronizingObject != null)
			{
				SynchronizingObject.BeginInvoke(
					getServerTimeDifferenceCompleted,
					new object[2] { this, new AsyncMethodCompletedEventArgs(asyncResult) });
			}
			else
			{
				getServerTimeDifferenceCompleted(this, new AsyncMethodCompletedEventArgs(asyncResult));
			}
		}

		/// <summary>
		/// There are no arguments to validate, so an empty array is passed.
		/// </summary>
		public IAsyncResult BeginGetServerTimeDifference(AsyncCallback callback, object state)
		{
			return
				BeginInvokeOperation(callback, state, SftpMethods.GetServerTimeDifference, new object[0]);
		}

		public IAsyncResult BeginGetServerTimeDifference(object state)
		{
			return
				BeginGetServerTimeDifference(OnGetServerTimeDifferenceCompleted, state);
		}
		
		public IAsyncResult BeginGetServerTimeDifference()
		{
			return
				BeginGetServerTimeDifference(OnGetServerTimeDifferenceCompleted, null);
		}

		/// <summary>
		/// Unboxes the result as TimeSpan. A null or differently typed result makes this cast
		/// throw.
		/// </summary>
		public TimeSpan EndGetServerTimeDifference(IAsyncResult asyncResult)
		{
			return (TimeSpan)EndInvokeOperation(asyncResult, SftpMethods.GetServerTimeDifference);
		}

		[Description("Occurs after a BeginSetFileAttributes call has been completed.")]
		public event EventHandler<AsyncMethodCompletedEventArgs> SetFileAttributesCompleted
		{
			add
			{
				setFileAttributesCompleted += value;
			}
			remove
			{
				setFileAttributesCompleted -= value;
			}
		}

		protected virtual void OnSetFileAttributesCompleted(IAsyncResult asyncResult)
		{
			if (setFileAttributesCompleted == null)
			{
				return;
			}

			if (SynchronizingObject != null)
			{
				SynchronizingObject.BeginInvoke(
					setFileAttributesCompleted,
					new object[2] { this, new AsyncMethodCompletedEventArgs(asyncResult) });
			}
			else
			{
				setFileAttributesCompleted(this, new AsyncMethodCompletedEventArgs(asyncResult));
			}
		}

		/// <summary>
		/// Both the path and the attributes object are checked here, so a null attributes object
		/// never reaches the queued operation.
		/// </summary>
		public IAsyncResult BeginSetFileAttributes(string remotePath, SftpFileAttributes fileAttributes, AsyncCallback callback, object state)
		{
			FileSystemPath.ValidateRemotePath(remotePath, "remotePath");
			if (fileAttributes == null)
			{
				throw new ArgumentNullException("fileAttributes");
			}
			
			return BeginInvokeOperation(callback, state, SftpMethods.SetFileAttributes, new object[2] { remotePath, fileAttributes });
		}

		public IAsyncResult BeginSetFileAttributes(string remotePath, SftpFileAttributes fileAttributes, object state)
		{
			return
				BeginSetFileAttributes(remotePath, fileAttributes, OnSetFileAttributesCompleted, state);
		}
		
		public IAsyncResult BeginSetFileAttributes(string remotePath, SftpFileAttributes fileAttributes)
		{
			return
				BeginSetFileAttributes(remotePath, fileAttributes, OnSetFileAttributesCompleted, null);
		}

		/// <summary>
		/// The operation's return value is discarded.
		/// </summary>
		public void EndSetFileAttributes(IAsyncResult asyncResult)
		{
			EndInvokeOperation(asyncResult, SftpMethods.SetFileAttributes);
		}

	    [Description("Occurs when a banner message is received from the server.")]
		public event BannerEventHandler Banner
		{
			add
			{
				banner += value;
			}
			remove
			{
				banner -= value;
			}
		}

		/// <summary>
		/// The sender argument is ignored. Handlers always see this instance as sender.
		/// </summary>
		protected virtual void OnBanner(object sender, BannerEventArgs e)
		{
			if (banner != null)
			{
				banner(this, e);
			}
		}

	    [Description("Occurs when a fingerprint is received from the server and needs to be validated.")]
		public event HostKeyVerifyingEventHandler HostKeyVerifying
		{
			add
			{
				hostKeyVerifying += value;
			}
			remove
			{
				hostKeyVerifying -= value;
			}
		}

		/// <summary>
		/// Handlers run synchronously before this method returns, so anything they set on e is
		/// visible to the caller afterward.
		/// </summary>
		protected virtual void OnHostKeyVerifying(object sender, HostKeyVerifyingEventArgs e)
		{
			if (hostKeyVerifying != null)
			{
				hostKeyVerifying(this, e);
			}
		}

	    [Description("Occurs when a command has been sent to or a response has been received from the server.")]
		public event CommandResponseEventHandler CommandResponse
		{
			add
			{
				commandResponse += value;
			}
			remove
			{
				commandResponse -= value;
			}
		}

		/// <summary>
		/// Raised on the calling thread. Unlike the completion events, SynchronizingObject is not
		/// used.
		/// </summary>
		protected virtual void OnCommandResponse(CommandResponseEventArgs e)
		{
			if (commandResponse != null)
			{
				commandResponse(this, e);
			}
		}

	    [Description("Occurs when a file and directory listing item is received by ListDirectory, GetRawList or GetNameList methods.")]
		public event SftpListingEventHandler Listing
		{
			add
			{
				listing += value;
			}
			remove
			{
				listing -= value;
			}
		}

		/// <summary>
		/// Raised directly for each listing item, with no marshalling.
		/// </summary>
		protected virtual void OnListing(SftpListingEventArgs e)
		{
			if (listing != null)
			{
				listing(this, e);
			}
		}

	    [Description("Occurs when the state of the SftpFileSystem object is changed.")]
		public event RemoteFileSystemStateChangedEventHandler StateChanged
		{
			add
			{
				fileSystemStateChangedHandler += value;
			}
			remove
			{
				fileSystemStateChangedHandler -= value;
			}
		}

		/// <summary>
		/// Raised directly on the thread that changes state.
		/// </summary>
		protected virtual void OnStateChanged(RemoteFileSystemStateChangedEventArgs e)
		{
			if (fileSystemStateChangedHandler != null)
			{
				fileSystemStateChangedHandler(this, e);
			}
		}

	    [Description("Occurs when user's password need to be changed.")]
		public event PasswordChangeRequestEventHandler PasswordChangeRequest
		{
			add
			{
				passwordChangeRequest += value;
			}
			remove
			{
				passwordChangeRequest -= value;
			}
		}

		/// <summary>
		/// The sender parameter is ignored in favour of this.
		/// </summary>
		protected virtual void OnPasswordChangeRequest(object sender, PasswordChangeRequestEventArgs e)
		{
			if (passwordChangeRequest != null)
			{
				passwordChangeRequest(this, e);
			}
		}

		/// <summary>
		/// Returns the stored array itself rather than a copy, so changing its elements changes
		/// this instance and any clone sharing it.
		/// </summary>
		public object[] GetConnectionParameters()
		{
			return connectionParameters;
		}

		/// <summary>
		/// Also returns the shared stored array, which Clone copies by reference.
		/// </summary>
		public object[] GetAuthenticationParameters()
		{
			return authenticationParameters;
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override char[] DirectorySeparators
		{
			get
			{
				return FileSystemPath.PathSeparators;
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override char[] InvalidPathChars
		{
			get
			{
				return FileSystemPath.RemoteInvalidChars;
			}
		}

		/// <summary>
		/// Delegates fully to FileSystemPath.NormalizePath, so results match the other
		/// FileSystemPath-based helpers here.
		/// </summary>
		public override string NormalizePath(string path)
		{
			return FileSystemPath.NormalizePath(path);
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override CanGetStreamResult CanGetStreamForWriting
		{
			get
			{
				return CanGetStreamResult.Yes;
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override CanGetStreamResult CanGetStreamForReading
		{
			get
			{
				return CanGetStreamResult.Yes;
			}
		}

		/// <summary>
		/// Builds an info object from local attributes alone. The size argument is unused, and only
		/// the Directory flag is looked at.
		/// </summary>
		public override IFileInfo CreateFileInfo(string path, FileAttributes attrs, long size)
		{
			uint permissions;
			if ((attrs & FileAttributes.Directory) != 0)
			{
				// Value put into the permissions for a directory. A non-directory gets 0, so no
				// other permission bits are set.
				permissions = 0x4000;
			}
			else
			{
				permissions = 0;
			}

			SftpFileAttributes fileAttrs = new SftpFileAttributes(permissions);
			// The name is taken from the path through GetFileName, so it follows FileSystemPath's
			// remote rules.
			return new SftpFileInfo(this, path, GetFileName(path), fileAttrs);
		}

		protected override void ValidatePath(string path, string paramName)
		{
			FileSystemPath.ValidateRemotePath(path, paramName);
		}

		protected override void ValidatePathCanBeEmpty(string path, string paramName)
		{
			FileSystemPath.ValidateRemotePathCanBeEmpty(path, paramName);
		}

		public override string CombinePath(string path1, string path2)
		{
			return FileSystemPath.Combine(path1, path2);
		}

		public override string GetDirectoryName(string path)
		{
			return FileSystemPath.GetRemoteDirectoryName(path);
		}

		public override string GetFileName(string path)
		{
			return FileSystemPath.GetRemoteFileName(path);
		}

		public override bool IsPathRooted(string path)
		{
			return FileSystemPath.IsPathRooted(path);
		}

		/// <summary>
		/// The source file system is cast to FileSystem, so an IFileSystem that isn't a FileSystem
		/// causes an InvalidCastException.
		/// </summary>
		public override long TransferDataFromStreamToFile(IFileSystem sourceFileSystem, string sourceFilePath, Stream source, long sourceOffset, string destinationFilePath, long destinationOffset, long length)
		{
			// Passes no Truncate flag and a null second argument, keeping destination offset
			// before source offset as UploadFileInternal expects.
			return UploadFileInternal(SftpOpenFlags.None, null, destinationFilePath, (FileSystem)sourceFileSystem, sourceFilePath, source, destinationOffset, sourceOffset, length);
		}

		public override long TransferDataFromStreamToFile(IFileSystem sourceFileSystem, string sourceFilePath, Stream source, string destinationFilePath)
		{
			// Whole-stream form: Truncate with offsets 0 and length -1, the same values as the
			// plain BeginUploadFile overloads.
			return UploadFileInternal(SftpOpenFlags.Truncate, null, destinationFilePath, (FileSystem)sourceFileSystem, sourceFilePath, source, 0, 0, -1);
		}

		public override long TransferDataFromFileToStream(string sourceFilePath, long sourceFileSize, long sourceOffset, IFileSystem destinationFileSystem, string destinationFilePath, Stream destinationStream, long length)
		{
			// Source offset and length are passed in that order after the destination stream. The
			// source size is forwarded as given.
			return DownloadFileInternal(null, sourceFilePath, sourceFileSize, (FileSystem)destinationFileSystem, destinationFilePath, destinationStream, sourceOffset, length);
		}

		public override long TransferDataFromFileToStream(string sourceFilePath, long sourceFileSize, IFileSystem destinationFileSystem, string destinationFilePath, Stream destinationStream)
		{
			// Reads from offset 0 with length -1, the same whole-file values used for uploads.
			return DownloadFileInternal(null, sourceFilePath, sourceFileSize, (FileSystem)destinationFileSystem, destinationFilePath, destinationStream, 0, -1);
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
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override FileSystemFeatures FileSystemFeatures
		{
			get
			{
				// Reports every feature flag, so callers of the base class never see any
				// capability switched off.
				return FileSystemFeatures.All;
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override bool ChangeDirectoryBeforeListing
		{
			get
			{
				// Always false. Setting it throws NotSupported instead of being stored.
				return false;
			}
			set
			{
				throw new FileOperationException("The operation is not supported.", FileOperationExceptionStatus.NotSupported);
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override bool ChangeDirectoryBeforeFileOperation
		{
			get
			{
				return false;
			}
			set
			{
				throw new FileOperationException("The operation is not supported.", FileOperationExceptionStatus.NotSupported);
			}
		}

		/// <summary>
		/// Creates a disconnected instance that shares configuration. The open session field is not
		/// copied.
		/// </summary>
		public override IFileSystem Clone()
		{
			SftpFileSystem clone = new SftpFileSystem();
			// Base-class members are copied first, then the SFTP-specific fields below.
			this.CopyMembersToOtherSystem(clone);

			// Arrays, encoding and proxy settings are assigned by reference, so the clone and the
			// original share those objects.
			clone.authenticationParameters = authenticationParameters;
			clone.userName = userName;
			clone.server = server;
			clone.port = port;
			clone.connectionParameters = connectionParameters;
			clone.downloadBlockSize = downloadBlockSize;
			clone.downloadBlocks = downloadBlocks;
			clone.enableSftp4 = enableSftp4;
			clone.encoding = encoding;
			clone.proxySettings = proxySettings;
			clone.serverOs = serverOs;
			clone.timeout = timeout;
			clone.transferMode = transferMode;
			clone.uploadBlockSize = uploadBlockSize;
			clone.uploadBlocks = uploadBlocks;
			// Only these three handler fields are copied. Because delegates are immutable, later
			// subscriptions on either instance don't reach the other. Banner, listing, state and
			// completion handlers are not carried over.
			clone.commandResponse = commandResponse;
			clone.hostKeyVerifying = hostKeyVerifying;
			clone.passwordChangeRequest = passwordChangeRequest;

			return clone;
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public object StateObject
		{
			get
			{
			    return stateValue;
			}
			set
			{
			    stateValue = value;
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Encoding Encoding
		{
			get
			{
			    return encoding;
			}
			set
			{
			    // Null is rejected. Assigning the same encoding object again returns early,
			    // without touching the session.
			    if (value == null)
			    {
			        throw new ArgumentNullException("value");
			    }
			    if (encoding == value)
			    {
			        return;
			    }
			    encoding = value;
			    // Reading the session field once into a local means a concurrent change to the
			    // field between the null check and the assignment can't cause a null dereference.
			    SftpSession session = sftpSession;
			    if (session != null)
			    {
			        session.Encoding = value;
			    }
			}
		}
	}
}
