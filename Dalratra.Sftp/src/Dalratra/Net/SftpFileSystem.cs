/*
 * Gives an SFTP client object bulk file upload and download, plus Begin/End asynchronous wrappers
 * around them. Every synchronous UploadFiles and DownloadFiles overload ends up in TransferFiles.
 * For uploads this instance is the destination, and for downloads it is the source. When a local
 * path is given instead of a FileSystem, DiskFileSystem.Default fills that role. Each Begin
 * overload packs its arguments into an object array, tags it with an SftpMethods value and hands
 * it to BeginInvokeOperation; the shorter overloads route completion to OnUploadFilesCompleted or
 * OnDownloadFilesCompleted, which raise the public completion events. Every constructor runs
 * Initialize before the instance is used.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using Dalratra.IO;

namespace Dalratra.Net
{
	#region SftpFileSystem class

	/// <summary>
	/// SftpFileSystem provides secure file system access over an SSH channel.
	/// </summary>
	[ToolboxItem(true)]
	[Description("SftpFileSystem provides secure file system access over an SSH channel.")]
	public partial class SftpFileSystem : FileSystem, IRemoteFileSystem
	{
		#region API methods implementations

		#region Upload files.
		/// <summary>
		/// The void overloads pass zero threads and a false waitForThreads to TransferFiles and
		/// discard whatever it returns. Callers that need the per-transfer source/destination pairs
		/// must use an overload that takes threads.
		/// </summary>
		public void UploadFiles(FileSystem sourceFileSystem, string sourceDirectoryPath, IFileInfo[] sourceFilesToTransfer, string remoteDirectoryPath, TransferOptions options)
		{
			TransferFiles(sourceFileSystem, sourceDirectoryPath, sourceFilesToTransfer, this, remoteDirectoryPath, options, 0, false);
		}

		public void UploadFiles(FileSystem sourceFileSystem, string sourceDirectoryPath, string[] sourceFilesToTransfer, string remoteDirectoryPath, TransferOptions options)
		{
			TransferFiles(sourceFileSystem, sourceDirectoryPath, sourceFilesToTransfer, this, remoteDirectoryPath, options, 0, false);
		}

		/// <summary>
		/// Passes threads and waitForThreads through unchanged and returns TransferFiles' array of
		/// SourceDestinationFileSystemsPair as is, without copying or filtering it.
		/// </summary>
		public SourceDestinationFileSystemsPair[] UploadFiles(FileSystem sourceFileSystem, string sourceDirectoryPath, IFileInfo[] sourceFilesToTransfer, string remoteDirectoryPath, TransferOptions options, int threads, bool waitForThreads)
		{
			return TransferFiles(sourceFileSystem, sourceDirectoryPath, sourceFilesToTransfer, this, remoteDirectoryPath, options, threads, waitForThreads);
		}

		public SourceDestinationFileSystemsPair[] UploadFiles(FileSystem sourceFileSystem, string sourceDirectoryPath, string[] sourceFilesToTransfer, string remoteDirectoryPath, TransferOptions options, int threads, bool waitForThreads)
		{
			return TransferFiles(sourceFileSystem, sourceDirectoryPath, sourceFilesToTransfer, this, remoteDirectoryPath, options, threads, waitForThreads);
		}

		/// <summary>
		/// Overloads taking a plain local directory path supply DiskFileSystem.Default as the
		/// source, so the path is resolved against the local disk.
		/// </summary>
		public void UploadFiles(string localDirectoryPath, IFileInfo[] localFilesToTransfer, string remoteDirectoryPath, TransferOptions options)
		{
			TransferFiles(DiskFileSystem.Default, localDirectoryPath, localFilesToTransfer, this, remoteDirectoryPath, options, 0, false);
		}

		public void UploadFiles(string localDirectoryPath, string[] localFilesToTransfer, string remoteDirectoryPath, TransferOptions options)
		{
			TransferFiles(DiskFileSystem.Default, localDirectoryPath, localFilesToTransfer, this, remoteDirectoryPath, options, 0, false);
		}

		public SourceDestinationFileSystemsPair[] UploadFiles(string localDirectoryPath, IFileInfo[] localFilesToTransfer, string remoteDirectoryPath, TransferOptions options, int threads, bool waitForThreads)
		{
			return TransferFiles(DiskFileSystem.Default, localDirectoryPath, localFilesToTransfer, this, remoteDirectoryPath, options, threads, waitForThreads);
		}

		public SourceDestinationFileSystemsPair[] UploadFiles(string localDirectoryPath, string[] localFilesToTransfer, string remoteDirectoryPath, TransferOptions options, int threads, bool waitForThreads)
		{
			return TransferFiles(DiskFileSystem.Default, localDirectoryPath, localFilesToTransfer, this, remoteDirectoryPath, options, threads, waitForThreads);
		}

		/// <summary>
		/// The cast on null is required because TransferFiles has both IFileInfo[] and string[]
		/// overloads, and a bare null would be an ambiguous call. With no explicit file list,
		/// choosing which files to send is left to TransferFiles and the options.
		/// </summary>
		public void UploadFiles(string localDirectoryPath, string remoteDirectoryPath, TransferOptions options)
		{
			TransferFiles(DiskFileSystem.Default, localDirectoryPath, (IFileInfo[])null, this, remoteDirectoryPath, options, 0, false);
		}

		public SourceDestinationFileSystemsPair[] UploadFiles(string localDirectoryPath, string remoteDirectoryPath, TransferOptions options, int threads, bool waitForThreads)
		{
			return TransferFiles(DiskFileSystem.Default, localDirectoryPath, (IFileInfo[])null, this, remoteDirectoryPath, options, threads, waitForThreads);
		}

		public void UploadFiles(string localDirectoryPath, string remoteDirectoryPath, string searchPattern)
		{
			// Builds options from the pattern string, with FileExistsResolveAction.OverwriteAll,
			// so existing files at the destination are overwritten without asking.
			TransferOptions transferOptions = new TransferOptions(searchPattern, FileExistsResolveAction.OverwriteAll, false);
			TransferFiles(DiskFileSystem.Default, localDirectoryPath, (IFileInfo[])null, this, remoteDirectoryPath, transferOptions, 0, false);
		}

		public void UploadFiles(string localDirectoryPath, string remoteDirectoryPath)
		{
			// The SearchCondition cast picks that constructor overload over the string one. The
			// options have no filter condition and still overwrite existing files.
			TransferOptions transferOptions = new TransferOptions((SearchCondition)null, FileExistsResolveAction.OverwriteAll, false);
			TransferFiles(DiskFileSystem.Default, localDirectoryPath, (IFileInfo[])null, this, remoteDirectoryPath, transferOptions, 0, false);
		}

		/// <summary>
		/// Uses the same built-in defaults as the two-path overload, but exposes threads and
		/// waitForThreads and returns the transfer pairs.
		/// </summary>
		public SourceDestinationFileSystemsPair[] UploadFiles(string localDirectoryPath, string remoteDirectoryPath, int threads, bool waitForThreads)
		{
			TransferOptions transferOptions = new TransferOptions((SearchCondition)null, FileExistsResolveAction.OverwriteAll, false);
			return TransferFiles(DiskFileSystem.Default, localDirectoryPath, (IFileInfo[])null, this, remoteDirectoryPath, transferOptions, threads, waitForThreads);
		}

		[Description("Occurs after a BeginUploadFiles call has been completed.")]
		public event EventHandler<AsyncMethodCompletedEventArgs> UploadFilesCompleted
		{
			// A synchronized instance accessor locks this object. Combining delegates is a
			// read-modify-write of the field, so without the lock two threads subscribing at once
			// could drop one handler.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				uploadFilesCompletedHandler += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				uploadFilesCompletedHandler -= value;
			}
		}

		protected virtual void OnUploadFilesCompleted(IAsyncResult asyncResult)
		{
			// The handler field is read once into a local, so a subscriber removed on another
			// thread cannot leave it null between the check and the call.
			EventHandler<AsyncMethodCompletedEventArgs> handler = uploadFilesCompletedHandler;
			if (handler != null)
			{
				// With no SynchronizingObject, the handler runs on whichever thread completed the
				// operation. Otherwise the handler and its (sender, args) array go through
				// SynchronizingObject.BeginInvoke. BeginInvoke is used instead of Invoke so the
				// completing thread does not wait for the handler to finish.
				if (SynchronizingObject == null)
					handler.Invoke(this, new AsyncMethodCompletedEventArgs(asyncResult));
				else
					SynchronizingObject.BeginInvoke(handler, new object[] { this, new AsyncMethodCompletedEventArgs(asyncResult) });
			}
		}
		#endregion

		#region Download files

		/// <summary>
		/// Mirrors the upload overloads: this instance is the source, and the caller's FileSystem
		/// receives the files.
		/// </summary>
		public void DownloadFiles(string remoteDirectoryPath, IFileInfo[] remoteFilesToTransfer, FileSystem destinationFileSystem, string destinationDirectoryPath, TransferOptions options)
		{
			TransferFiles(this, remoteDirectoryPath, remoteFilesToTransfer, destinationFileSystem, destinationDirectoryPath, options, 0, false);
		}

		public void DownloadFiles(string remoteDirectoryPath, string[] remoteFilesToTransfer, FileSystem destinationFileSystem, string destinationDirectoryPath, TransferOptions options)
		{
			TransferFiles(this, remoteDirectoryPath, remoteFilesToTransfer, destinationFileSystem, destinationDirectoryPath, options, 0, false);
		}

		public SourceDestinationFileSystemsPair[] DownloadFiles(string remoteDirectoryPath, IFileInfo[] remoteFilesToTransfer, FileSystem destinationFileSystem, string destinationDirectoryPath, TransferOptions options, int threads, bool waitForThreads)
		{
			return TransferFiles(this, remoteDirectoryPath, remoteFilesToTransfer, destinationFileSystem, destinationDirectoryPath, options, threads, waitForThreads);
		}

		public SourceDestinationFileSystemsPair[] DownloadFiles(string remoteDirectoryPath, string[] remoteFilesToTransfer, FileSystem destinationFileSystem, string destinationDirectoryPath, TransferOptions options, int threads, bool waitForThreads)
		{
			return TransferFiles(this, remoteDirectoryPath, remoteFilesToTransfer, destinationFileSystem, destinationDirectoryPath, options, threads, waitForThreads);
		}

		/// <summary>
		/// Overloads with a local directory path write to DiskFileSystem.Default.
		/// </summary>
		public void DownloadFiles(string remoteDirectoryPath, IFileInfo[] remoteFilesToTransfer, string localDirectoryPath, TransferOptions options)
		{
			TransferFiles(this, remoteDirectoryPath, remoteFilesToTransfer, DiskFileSystem.Default, localDirectoryPath, options, 0, false);
		}

		public void DownloadFiles(string remoteDirectoryPath, string[] remoteFilesToTransfer, string localDirectoryPath, TransferOptions options)
		{
			TransferFiles(this, remoteDirectoryPath, remoteFilesToTransfer, DiskFileSystem.Default, localDirectoryPath, options, 0, false);
		}

		/// <summary>
		/// Supplies the default options (no condition, OverwriteAll) and returns the pairs produced
		/// by the threaded transfer.
		/// </summary>
		public SourceDestinationFileSystemsPair[] DownloadFiles(string remoteDirectoryPath, string localDirectoryPath, int threads, bool waitForThreads)
		{
			TransferOptions transferOptions = new TransferOptions((SearchCondition)null, FileExistsResolveAction.OverwriteAll, false);
			return TransferFiles(this, remoteDirectoryPath, (IFileInfo[])null, DiskFileSystem.Default, localDirectoryPath, transferOptions, threads, waitForThreads);
		}

		public SourceDestinationFileSystemsPair[] DownloadFiles(string remoteDirectoryPath, IFileInfo[] remoteFilesToTransfer, string localDirectoryPath, TransferOptions options, int threads, bool waitForThreads)
		{
			return TransferFiles(this, remoteDirectoryPath, remoteFilesToTransfer, DiskFileSystem.Default, localDirectoryPath, options, threads, waitForThreads);
		}

		public SourceDestinationFileSystemsPair[] DownloadFiles(string remoteDirectoryPath, string[] remoteFilesToTransfer, string localDirectoryPath, TransferOptions options, int threads, bool waitForThreads)
		{
			return TransferFiles(this, remoteDirectoryPath, remoteFilesToTransfer, DiskFileSystem.Default, localDirectoryPath, options, threads, waitForThreads);
		}

		/// <summary>
		/// Uses the caller's options, but the null file list leaves selection to TransferFiles.
		/// </summary>
		public void DownloadFiles(string remoteDirectoryPath, string localDirectoryPath, TransferOptions options)
		{
			TransferFiles(this, remoteDirectoryPath, (IFileInfo[])null, DiskFileSystem.Default, localDirectoryPath, options, 0, false);
		}

		public void DownloadFiles(string remoteDirectoryPath, string localDirectoryPath, string searchPattern)
		{
			// The pattern becomes the options' filter, and existing local files are overwritten.
			TransferOptions transferOptions = new TransferOptions(searchPattern, FileExistsResolveAction.OverwriteAll, false);

			TransferFiles(this, remoteDirectoryPath, (IFileInfo[])null, DiskFileSystem.Default, localDirectoryPath, transferOptions, 0, false);
		}

		public void DownloadFiles(string remoteDirectoryPath, string localDirectoryPath)
		{
			// The same defaults as the threaded two-path overload, run without extra threads.
			TransferOptions transferOptions = new TransferOptions((SearchCondition)null, FileExistsResolveAction.OverwriteAll, false);

			TransferFiles(this, remoteDirectoryPath, (IFileInfo[])null, DiskFileSystem.Default, localDirectoryPath, transferOptions, 0, false);
		}

		public SourceDestinationFileSystemsPair[] DownloadFiles(string remoteDirectoryPath, string localDirectoryPath, TransferOptions options, int threads, bool waitForThreads)
		{
			return TransferFiles(this, remoteDirectoryPath, (IFileInfo[])null, DiskFileSystem.Default, localDirectoryPath, options, threads, waitForThreads);
		}

		[Description("Occurs after a BeginDownloadFiles call has been completed.")]
		public event EventHandler<AsyncMethodCompletedEventArgs> DownloadFilesCompleted
		{
			// This lock works as on UploadFilesCompleted, guarding downloadFilesCompletedHandler
			// against lost concurrent updates.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				downloadFilesCompletedHandler += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				downloadFilesCompletedHandler -= value;
			}
		}

		protected virtual void OnDownloadFilesCompleted(IAsyncResult asyncResult)
		{
			// The handler field is read once into a local, so a subscriber removed on another
			// thread cannot leave it null between the check and the call.
			EventHandler<AsyncMethodCompletedEventArgs> handler = downloadFilesCompletedHandler;
			if (handler != null)
			{
				// Dispatch follows the same rule as the upload event: the handler runs directly
				// when SynchronizingObject is null, and is posted through it otherwise.
				if (SynchronizingObject == null)
					handler.Invoke(this, new AsyncMethodCompletedEventArgs(asyncResult));
				else
					SynchronizingObject.BeginInvoke(handler, new object[] { this, new AsyncMethodCompletedEventArgs(asyncResult) });
			}
		}
		#endregion

		/// <summary>
		/// Starts as Encoding.Default, whose value depends on the runtime and the machine instead
		/// of being fixed.
		/// </summary>
		private Encoding encoding = Encoding.Default;
		#endregion

		#region SftpFileSystem class implementation.

		#region Private fields
		/// <summary>
		/// Readonly, so the object's identity cannot change while code holds a lock on it.
		/// </summary>
		private readonly object syncRoot = new object();

		private const string TypeName = "SftpFileSystem";
		/// <summary>
		/// The standard SSH port. As a public const its value is copied into callers when they
		/// compile, so changing it here has no effect on callers until they are rebuilt.
		/// </summary>
		public const int DefaultPort = 22;
		/// <summary>
		/// Initial timeout value for each new instance.
		/// </summary>
		private int timeout = 60000;
		private readonly ArrayList operations = new ArrayList();
		/// <summary>
		/// Uploads and downloads start with the same block count and block size. They are kept in
		/// separate fields so each direction can be tuned independently.
		/// </summary>
		private int uploadBlocks = 4;
		private int uploadBlockSize = 28672;
		private int downloadBlocks = 4;
		private int downloadBlockSize = 28672;
		/// <summary>
		/// SFTP version 4 support and compression both start enabled for each new instance.
		/// </summary>
		private bool enableSftp4 = true;
		private bool enableCompression = true;

		#endregion

		#region Ctor/Dtor/InitializeCore

		/// <summary>
		/// The null check runs before Initialize, so a missing container fails without running the
		/// platform or license checks or using up an id. container.Add runs last, so the component
		/// is registered only if Initialize completed without throwing.
		/// </summary>
		public SftpFileSystem(System.ComponentModel.IContainer container)
		{
			if (container == null)
				throw new ArgumentNullException("container");
			Initialize();
			container.Add(this);
		}

		/// <summary>
		/// The steps run in order: the platform check, then license validation, then id assignment,
		/// then client setup. If any earlier step throws, no unique id is taken and
		/// InitializeClient never runs.
		/// </summary>
		private void Initialize()
		{
			if (Environment.OSVersion.Platform == PlatformID.WinCE)
				throw new NotSupportedException("This version of RennoTo does not support .NET Compact Framework. Please use the CF version.");
			Licensing.Sftp.DalratraLicenseManager.Validate();

			// Interlocked.Increment returns the new value atomically, so the first instance gets
			// 1, the second gets 2, and so on. Instances constructed at the same time on different
			// threads never receive the same id.
			UniqueId = Interlocked.Increment(ref instanceCount);

			InitializeClient();
		}

		/// <summary>
		/// Runs the same initialization but does not register with any container.
		/// </summary>
		public SftpFileSystem()
		{
			Initialize();
		}
		#endregion
		#region API methods Implementation

		#region Upload Files
		/// <summary>
		/// The order of the array items must match what the operation behind
		/// SftpMethods.UploadFilesOptions reads: local path, remote directory, options.
		/// </summary>
		public IAsyncResult BeginUploadFiles(string localPath, string remoteDirectoryPath, TransferOptions transferOptions, AsyncCallback callback, object state)
		{
			return BeginInvokeOperation(callback, state, SftpMethods.UploadFilesOptions, new object[] { localPath, remoteDirectoryPath, transferOptions });
		}

		/// <summary>
		/// Overloads without a callback put OnUploadFilesCompleted in its place, so
		/// UploadFilesCompleted is raised from here only through these shorter overloads.
		/// </summary>
		public IAsyncResult BeginUploadFiles(string localPath, string remoteDirectoryPath, TransferOptions transferOptions, object state)
		{
			return BeginUploadFiles(localPath, remoteDirectoryPath, transferOptions, new AsyncCallback(OnUploadFilesCompleted), state);
		}

		public IAsyncResult BeginUploadFiles(string localPath, string remoteDirectoryPath, TransferOptions transferOptions)
		{
			return BeginUploadFiles(localPath, remoteDirectoryPath, transferOptions, new AsyncCallback(OnUploadFilesCompleted), null);
		}

		/// <summary>
		/// An explicit name list is tagged UploadFileNamesOptions and carries four items, with the
		/// file array second.
		/// </summary>
		public IAsyncResult BeginUploadFiles(string localDirectoryPath, string[] localFiles, string remoteDirectoryPath, TransferOptions transferOptions, AsyncCallback callback, object state)
		{
			return BeginInvokeOperation(callback, state, SftpMethods.UploadFileNamesOptions, new object[] { localDirectoryPath, localFiles, remoteDirectoryPath, transferOptions });
		}

		public IAsyncResult BeginUploadFiles(string localDirectoryPath, string[] localFiles, string remoteDirectoryPath, TransferOptions transferOptions, object state)
		{
			return BeginUploadFiles(localDirectoryPath, localFiles, remoteDirectoryPath, transferOptions, new AsyncCallback(OnUploadFilesCompleted), state);
		}

		public IAsyncResult BeginUploadFiles(string localDirectoryPath, string[] localFiles, string remoteDirectoryPath, TransferOptions transferOptions)
		{
			return BeginUploadFiles(localDirectoryPath, localFiles, remoteDirectoryPath, transferOptions, new AsyncCallback(OnUploadFilesCompleted), null);
		}

		/// <summary>
		/// An IFileInfo list uses the UploadFileInfoOptions tag, but the array layout is the same
		/// as for the name list.
		/// </summary>
		public IAsyncResult BeginUploadFiles(string localDirectoryPath, IFileInfo[] localFiles, string remoteDirectoryPath, TransferOptions transferOptions, AsyncCallback callback, object state)
		{
			return BeginInvokeOperation(callback, state, SftpMethods.UploadFileInfoOptions, new object[] { localDirectoryPath, localFiles, remoteDirectoryPath, transferOptions });
		}

		public IAsyncResult BeginUploadFiles(string localDirectoryPath, IFileInfo[] localFiles, string remoteDirectoryPath, TransferOptions transferOptions, object state)
		{
			return BeginUploadFiles(localDirectoryPath, localFiles, remoteDirectoryPath, transferOptions, new AsyncCallback(OnUploadFilesCompleted), state);
		}

		public IAsyncResult BeginUploadFiles(string localDirectoryPath, IFileInfo[] localFiles, string remoteDirectoryPath, TransferOptions transferOptions)
		{
			return BeginUploadFiles(localDirectoryPath, localFiles, remoteDirectoryPath, transferOptions, new AsyncCallback(OnUploadFilesCompleted), null);
		}

		/// <summary>
		/// The pattern string travels as the third item, and UploadFilesSimple tells the operation
		/// to read it.
		/// </summary>
		public IAsyncResult BeginUploadFiles(string localDirectoryPath, string remoteDirectoryPath, string searchPattern, AsyncCallback callback, object state)
		{
			return BeginInvokeOperation(callback, state, SftpMethods.UploadFilesSimple, new object[] { localDirectoryPath, remoteDirectoryPath, searchPattern });
		}

		public IAsyncResult BeginUploadFiles(string localDirectoryPath, string remoteDirectoryPath, string searchPattern, object state)
		{
			return BeginUploadFiles(localDirectoryPath, remoteDirectoryPath, searchPattern, new AsyncCallback(OnUploadFilesCompleted), state);
		}

		public IAsyncResult BeginUploadFiles(string localDirectoryPath, string remoteDirectoryPath, string searchPattern)
		{
			return BeginUploadFiles(localDirectoryPath, remoteDirectoryPath, searchPattern, new AsyncCallback(OnUploadFilesCompleted), null);
		}

		/// <summary>
		/// Hands the result to EndInvokeOperation with the UploadFilesOptions tag.
		/// </summary>
		public void EndUploadFiles(IAsyncResult asyncResult)
		{
			EndInvokeOperation(asyncResult, SftpMethods.UploadFilesOptions);
		}
		#endregion
		#region Download Files

		/// <summary>
		/// The argument layouts and tags mirror the Begin upload overloads, with remote and local
		/// roles swapped.
		/// </summary>
		public IAsyncResult BeginDownloadFiles(string remotePath, string localDirectoryPath, TransferOptions transferOptions, AsyncCallback callback, object state)
		{
			return BeginInvokeOperation(callback, state, SftpMethods.DownloadFilesOptions, new object[] { remotePath, localDirectoryPath, transferOptions });
		}

		public IAsyncResult BeginDownloadFiles(string remotePath, string localDirectoryPath, TransferOptions transferOptions, object state)
		{
			// With no caller callback, OnDownloadFilesCompleted is used, so DownloadFilesCompleted
			// fires.
			return BeginDownloadFiles(remotePath, localDirectoryPath, transferOptions, new AsyncCallback(OnDownloadFilesCompleted), state);
		}

		public IAsyncResult BeginDownloadFiles(string remotePath, string localDirectoryPath, TransferOptions transferOptions)
		{
			return BeginDownloadFiles(remotePath, localDirectoryPath, transferOptions, new AsyncCallback(OnDownloadFilesCompleted), null);
		}

		/// <summary>
		/// Remote names go second in the array, under the DownloadFileNamesOptions tag.
		/// </summary>
		public IAsyncResult BeginDownloadFiles(string remoteDirectoryPath, string[] remoteFiles, string localDirectoryPath, TransferOptions transferOptions, AsyncCallback callback, object state)
		{
			return BeginInvokeOperation(callback, state, SftpMethods.DownloadFileNamesOptions, new object[] { remoteDirectoryPath, remoteFiles, localDirectoryPath, transferOptions });
		}

		public IAsyncResult BeginDownloadFiles(string remoteDirectoryPath, string[] remoteFiles, string localDirectoryPath, TransferOptions transferOptions, object state)
		{
			return BeginDownloadFiles(remoteDirectoryPath, remoteFiles, localDirectoryPath, transferOptions, new AsyncCallback(OnDownloadFilesCompleted), state);
		}

		public IAsyncResult BeginDownloadFiles(string remoteDirectoryPath, string[] remoteFiles, string localDirectoryPath, TransferOptions transferOptions)
		{
			return BeginDownloadFiles(remoteDirectoryPath, remoteFiles, localDirectoryPath, transferOptions, new AsyncCallback(OnDownloadFilesCompleted), null);
		}

		/// <summary>
		/// The IFileInfo list uses the DownloadFileInfoOptions tag.
		/// </summary>
		public IAsyncResult BeginDownloadFiles(string remoteDirectoryPath, IFileInfo[] remoteFiles, string localDirectoryPath, TransferOptions transferOptions, AsyncCallback callback, object state)
		{
			return BeginInvokeOperation(callback, state, SftpMethods.DownloadFileInfoOptions, new object[] { remoteDirectoryPath, remoteFiles, localDirectoryPath, transferOptions });
		}

		public IAsyncResult BeginDownloadFiles(string remoteDirectoryPath, IFileInfo[] remoteFiles, string localDirectoryPath, TransferOptions transferOptions, object state)
		{
			return BeginDownloadFiles(remoteDirectoryPath, remoteFiles, localDirectoryPath, transferOptions, new AsyncCallback(OnDownloadFilesCompleted), state);
		}

		public IAsyncResult BeginDownloadFiles(string remoteDirectoryPath, IFileInfo[] remoteFiles, string localDirectoryPath, TransferOptions transferOptions)
		{
			return BeginDownloadFiles(remoteDirectoryPath, remoteFiles, localDirectoryPath, transferOptions, new AsyncCallback(OnDownloadFilesCompleted), null);
		}

		/// <summary>
		/// The search pattern is carried under the DownloadFilesSimple tag.
		/// </summary>
		public IAsyncResult BeginDownloadFiles(string remoteDirectoryPath, string localDirectoryPath, string searchPattern, AsyncCallback callback, object state)
		{
			return BeginInvokeOperation(callback, state, SftpMethods.DownloadFilesSimple, new object[] { remoteDirectoryPath, localDirectoryPath, searchPattern });
		}

		public IAsyncResult BeginDownloadFiles(string remoteDirectoryPath, string localDirectoryPath, string searchPattern, object state)
		{
			return BeginDownloadFiles(remoteDirectoryPath, localDirectoryPath, searchPattern, new AsyncCallback(OnDownloadFilesCompleted), state);
		}

		public IAsyncResult BeginDownloadFiles(string remoteDirectoryPath, string localDirectoryPath, string searchPattern)
		{
			return BeginDownloadFiles(remoteDirectoryPath, localDirectoryPath, searchPattern, new AsyncCallback(OnDownloadFilesCompleted), null);
		}

		/// <summary>
		/// Hands the result to EndInvokeOperation with the DownloadFilesOptions tag.
		/// </summary>
		public void EndDownloadFiles(IAsyncResult asyncResult)
		{
			EndInvokeOperation(asyncResult, SftpMethods.DownloadFilesOptions);
		}
		#endregion

		/// <summary>
		/// Forwards to the one-argument Cancel overload with null.
		/// </summary>
		public override void Cancel()
		{
			Cancel(null);
		}
		#endregion
		#endregion

		#region Fields

		/// <summary>
		/// Delegate fields behind this component's protocol events: banner, host key check, command
		/// response, listing, state change and password change.
		/// </summary>
		private BannerEventHandler banner;
		private HostKeyVerifyingEventHandler hostKeyVerifying;
		private CommandResponseEventHandler commandResponse;
		private SftpListingEventHandler listing;
		private RemoteFileSystemStateChangedEventHandler fileSystemStateChangedHandler;
		private PasswordChangeRequestEventHandler passwordChangeRequest;

		#endregion

		#region Private/Internal Fields

		#region Client state
		/// <summary>
		/// Static, so one counter is shared by every instance in the process. Initialize is the
		/// only shown code that changes it, and it does so through Interlocked.
		/// </summary>
		private static int instanceCount;
		private bool isConnected;
		private bool isConnecting;
		private string currentDirectory;
		private ProxySettings proxySettings;
		private SftpSession sftpSession;
		private SftpServerVendor serverSoftware;
		private RemoteServerOs serverOs;
		private SftpClientSession clientSession;
		private RemoteFileSystemState state;
		private object[] connectionParameters;
		private object[] authenticationParameters;
		private object stateValue;
		private string server;
		private int port;
		private string userName;
		#endregion

		#region Client pluggable behaviour
		private SftpTransferMode transferMode;
		#endregion

		#region Async Events
		/// <summary>
		/// One completion delegate per asynchronous operation.
		/// </summary>
		private EventHandler<AsyncMethodCompletedEventArgs> connectCompleted;
		private EventHandler<AsyncMethodCompletedEventArgs> disconnectCompleted;
		private EventHandler<AsyncMethodCompletedEventArgs> downloadFileCompleted;
		private EventHandler<AsyncMethodCompletedEventArgs> authenticateCompleted;
		private EventHandler<AsyncMethodCompletedEventArgs> uploadFileCompleted;
		private EventHandler<AsyncMethodCompletedEventArgs> getSymlinkPathCompleted;
		private EventHandler<AsyncMethodCompletedEventArgs> getServerTimeDifferenceCompleted;
		private EventHandler<AsyncMethodCompletedEventArgs> setFileAttributesCompleted;
		/// <summary>
		/// These two fields back UploadFilesCompleted and DownloadFilesCompleted. They are written
		/// under the synchronized accessors and copied to a local before being invoked.
		/// </summary>
		private EventHandler<AsyncMethodCompletedEventArgs> uploadFilesCompletedHandler;
		private EventHandler<AsyncMethodCompletedEventArgs> downloadFilesCompletedHandler;
		private EventHandler<AsyncMethodCompletedEventArgs> resumeUploadFileCompleted;
		private EventHandler<AsyncMethodCompletedEventArgs> resumeDownloadFileCompleted;
		private EventHandler<AsyncMethodCompletedEventArgs> directoryActionCompleted;
		#endregion

		#endregion
	}
	#endregion
}
