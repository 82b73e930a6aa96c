using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Dalratra.IO;

namespace Dalratra.Net
{
	/// <summary>
	/// Provides secure file transfer features over SFTP protocol.
	/// </summary>
	public partial class SftpFileSystem : FileSystem, IRemoteFileSystem
	{
		#region Properties

		/// <summary>Gets the local network endpoint.</summary>
		[Browsable( false )]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public EndPoint LocalEndPoint
		{
			get
			{
				// The lock keeps the session from being cleared between the null check and the
				// endpoint read.
				lock ( syncRoot )
				{
					if ( clientSession == null )
						throw new InvalidOperationException( "Not connected to the server." );

					return clientSession.Socket.LocalEndPoint;
				}
			}
		}
		
		/// <summary>Gets or sets the information of the web proxy.</summary>
		[Browsable( false )]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public WebProxyEx Proxy
		{
			get
			{
				lock ( syncRoot )
				{
					// The proxy object is created on first read, so this getter never returns null
					// while the stored value is itself a WebProxyEx.
					if ( proxySettings == null )
						proxySettings = new WebProxyEx();

					// The field also accepts any ProxySettings through the ProxySettings property. The
					// "as" cast yields null when the stored object is not a WebProxyEx.
					return proxySettings as WebProxyEx;
				}
			}
			set
			{
				// Null is rejected here; the lazy default only applies before any value has been
				// assigned.
				if ( value == null )
					throw new ArgumentNullException( "value" );

				lock ( syncRoot )
				{
					proxySettings = value;
				}
			}
		}

		/// <summary>Gets the remote network endpoint.</summary>
		[Browsable( false )]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public EndPoint RemoteEndPoint
		{
			get
			{
				lock ( syncRoot )
				{
					if ( clientSession == null )
						throw new InvalidOperationException( "Not connected to the server." );

					return clientSession.Socket.RemoteEndPoint;
				}
			}
		}

		/// <summary>Gets or sets the server type.</summary>
		[DefaultValue( RemoteServerOs.Unix )]
		[Description( "Specifies the server type." )]
		[Category( "Behavior" )]
		public RemoteServerOs ServerOs
		{
			get { return serverOs; }
			set
			{
				// Only the three listed server types are accepted; any other enum value, including
				// an undefined cast integer, throws.
				if ( value != RemoteServerOs.Unix && value != RemoteServerOs.Windows && value != RemoteServerOs.OS2 )
					throw new ArgumentOutOfRangeException( "value", value, "Argument is out of range of valid values." );

				serverOs = value;
			}
		}
		
		/// <summary>Gets the state of current client.</summary>
		[Browsable( false )]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public RemoteFileSystemState State { get { return state; } }

		/// <summary>Indicates whether the client is busy transferring data.</summary>
		[Browsable( false )]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public bool IsBusy
		{
			get
			{
				// Idle, Closed and Standby are the only states that count as not busy; every other
				// state means an operation is in progress.
				return state != RemoteFileSystemState.Idle &&
					state != RemoteFileSystemState.Disconnected &&
					state != RemoteFileSystemState.Idle;
			}
		}

		/// <summary>Indicates whether the client is connected to the server.</summary>
		[Browsable( false )]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public bool IsConnected { get { return isConnected; } }

		/// <summary>Gets or sets the length of time before the operation times out.</summary>
		[DefaultValue( 60000 )]
		[Description( "Specifies the length of time before the operation times out." )]
		[Category( "Behavior" )]
		public int Timeout
		{
			// Int32.MaxValue is the stored form of "no timeout", so it is reported back as -1 to
			// match what the setter accepts.
			get { return timeout == Int32.MaxValue ? -1 : timeout; }
			set
			{
				if ( value < -1 )
					throw new ArgumentOutOfRangeException( "value", value, "Timeout is out of range of valid values." );
				else if ( value < 1000 &&  value >= 1)
					value = 1000;
				else if ( value < 1 )
					value = Int32.MaxValue;

				// The new value is stored and copied to every live helper under one lock, so none
				// of them keeps an older timeout than the others.
				lock ( syncRoot )
				{
					this.timeout = value;

					if ( clientSession != null )
						clientSession.Timeout = value;
					if ( sftpSession != null )
						sftpSession.ReceivingTimeout = value;
					if ( sessionChannel != null )
						sessionChannel.Timeout = value;
				}
			}
		}
		
		/// <summary>Gets or sets the transfer mode.</summary>
		[DefaultValue( SftpTransferMode.Binary )]
		[Category( "Transfer" )]
		[Description( "Specifies the data transfer mode." )]
		public SftpTransferMode TransferMode
		{
			get { return transferMode; }
			set
			{
				// Only Ascii and Binary are accepted; other cast values throw.
				if ( value != SftpTransferMode.Ascii &&
					value != SftpTransferMode.Binary )
					throw new ArgumentOutOfRangeException( "value", value, "Argument is out of range of valid values." );

				transferMode = value;
			}
		}
		
		/// <summary>Gets the host name of remote server.</summary>
		[Browsable( false )]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public string Server { get { return server; } }

		/// <summary>Gets the port number of remote server.</summary>
		[Browsable( false )]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public int Port { get { return port; } }
		
		/// <summary>Gets the current user.</summary>
		[Browsable( false )]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public string UserName { get { return userName; } }

		/// <summary>Gets or sets the count of uploading threads.</summary>
		[DefaultValue( 4 )]
		[Category( "Transfer" )]
		[Description( "Specifies the number of concurrent threads used for uploading file. Use this and the property UploadBlockSize properly will speed up uploading files." )]
		public int UploadBlocks
		{
			get { return uploadBlocks; }
			set
			{
				// The accepted range is 1 to 99 threads.
				if ( value <= 0 || value >= 100 )
					throw new ArgumentOutOfRangeException( "value", value, "The number of threads is out of range of valid values." );

				lock ( syncRoot )
					uploadBlocks = value;
			}
		}

		/// <summary>Gets or sets the size of upload buffer.</summary>
		[DefaultValue( 4096 * 7 )]
		[Category( "Transfer" )]
		[Description( "Specifies the upload buffer size. Use this and the property UploadBlocks properly will speed up uploading files." )]
		public int UploadBlockSize
		{
			get { return uploadBlockSize; }
			set
			{
				// The accepted range is 1 to Int32.MaxValue - 2 bytes.
				if ( value <= 0 || value >= Int32.MaxValue - 1 )
					throw new ArgumentOutOfRangeException( "value", value, "Buffer size is out of range of valid values." );

				lock ( syncRoot )
					uploadBlockSize = value;
			}
		}

		/// <summary>Gets or sets the count of download threads.</summary>
		[DefaultValue( 4 )]
		[Category( "Transfer" )]
		[Description( "Specifies the number of concurrent threads used for downloading file. Use this and the property DownloadBlockSize properly will speed up downloading files." )]
		public int DownloadBlocks
		{
			get { return downloadBlocks; }
			set
			{
				// The accepted range is 1 to 99 threads.
				if ( value <= 0 || value >= 100 )
					throw new ArgumentOutOfRangeException( "value", value, "The number of threads is out of range of valid values." );

				lock ( syncRoot )
					downloadBlocks = value;
			}
		}

		/// <summary>Gets or sets the size of download buffer.</summary>
		[DefaultValue( 4096 * 7 )]
		[Category( "Transfer" )]
		[Description( "Specifies the download buffer size." )]
		public int DownloadBlockSize
		{
			get { return downloadBlockSize; }
			set
			{
				// The accepted range is 1 to Int32.MaxValue - 2 bytes.
				if ( value <= 0 || value >= Int32.MaxValue - 1 )
					throw new ArgumentOutOfRangeException( "value", value, "Buffer size is out of range of valid values." );

				lock ( syncRoot )
					downloadBlockSize = value;
			}
		}

		/// <summary>
		/// Gets or sets whether to enable SFTP version 4 features.
		/// </summary>
		[Description( "Indicates whether to enable SFTP version 4 features." )]
		[DefaultValue( true )]
		[Category( "Behavior" )]
		public bool EnableSftp4
		{
			get { return enableSftp4; }
			set { enableSftp4 = value; }
		}

		/// <summary>Gets or sets whether to enable data transfer compression if the server supports.</summary>
		[Description( "Indicates whether to enable data transfer compression if the server supports." )]
		[Category( "Transfer" )]
		[DefaultValue( true )]
		public bool EnableCompression
		{
			get { return enableCompression; }
			set { enableCompression = value; }
		}

		#endregion
		
		#region Internal Properties

		internal ProxySettings ProxySettings
		{
			get
			{
				return proxySettings;
			}
			set
			{
				lock ( syncRoot )
				{
					proxySettings = value;
				}
			}
		}

		internal OperationResult ConnectionState
		{
			get
			{
				// The socket is probed only while the client reports itself connected and not
				// closed. Otherwise the result is a failure with code 0.
				if ( isConnected && state != RemoteFileSystemState.Disconnected )
				{
					// A null result means the probe found no socket error, and any error's native
					// code is passed on in the result.
					SocketException socketError = CheckConnection();

					if ( socketError == null )
						return OperationResult.Success;
					else
						return new OperationResult( false, socketError.NativeErrorCode );
				}
				return new OperationResult( false, 0 );
			}
		}

		internal SftpClientSession ClientSession
		{
			get
			{
				lock ( syncRoot )
				{
					// Callers get the live session or an exception, never null.
					if ( clientSession == null )
						throw new InvalidOperationException( "Not connected to the server." );

					return clientSession;
				}
			}
		}

		#endregion

		#region Attach / Prepare Commands

		/// <summary>Uploads source stream to a remote path without overwriting any part existed.</summary>
		/// <param name="sourceStream">Source stream.</param>
		/// <param name="remotePath">Remote file path.</param>
		public long ResumeUploadFile( Stream sourceStream, string remotePath )
		{
			if ( sourceStream == null )
				throw new ArgumentNullException( "sourceStream" );
			
			long fileSize = 0L, sourceStreamLength;
			bool fileExists;

			try
			{
				fileSize = GetFileLength( remotePath );
				fileExists = true;
			}
			catch ( SftpException ex )
			{
				// Only a missing remote file is treated as length 0; any other SFTP error reaches
				// the caller.
				if ( ex.Code != SftpErrorCode.NoSuchFile )
					throw;

				fileExists = false;
			}

			// When the remote file is missing and the source is empty, neither early return
			// applies, so the upload still runs from offset 0 and creates an empty remote file.
			sourceStreamLength = sourceStream.Length;
			
			// The return value is 0 when the remote file already exists with the same length, and
			// -1 when the remote file is longer than the source, so nothing is appended. Otherwise
			// the upload starts at the remote length. For example, remote 300 bytes and source
			// 1000 bytes sends bytes 300 to 999.
			if ( fileExists && sourceStreamLength == fileSize )
				return 0L;
			else if ( sourceStreamLength < fileSize )
				return -1L;
			else
				return UploadFile( sourceStream, remotePath, fileSize, -1L );
		}

		/// <summary>Uploads a file to remote path without overwriting any part existed.</summary>
		/// <param name="localPath">Local file path.</param>
		/// <param name="remotePath">Remote file path.</param>
		public long ResumeUploadFile( string localPath, string remotePath )
		{
			long fileSize;
			bool fileExists;

			try
			{
				fileSize = GetFileLength( remotePath );
				fileExists = true;
			}
			catch ( SftpException ex )
			{
				if ( ex.Code != SftpErrorCode.NoSuchFile )
					throw;

				fileSize = 0L;
				fileExists = false;
			}

			// FileInfo.Length throws FileNotFoundException if the local file does not exist, after
			// the remote length has already been queried.
			FileInfo localFile = new FileInfo( localPath );
			long streamLength = localFile.Length;

			// Same outcome rules as the stream overload: 0 when the lengths already match, -1 when
			// the remote file is longer, otherwise append from the remote length.
			if ( fileExists && streamLength == fileSize )
				return 0L;
			else if ( streamLength < fileSize )
				return -1L;
			else
				return UploadFile( localPath, remotePath, fileSize, fileSize, -1L );
		}
		
		/// <summary>Downloads a file from remote path without overwriting any part existed.</summary>
		/// <param name="remotePath">Remote file path.</param>
		/// <param name="localPath">Local file path.</param>
		public long ResumeDownloadFile( string remotePath, string localPath )
		{
			long remoteSize;
			return ResumeDownloadFile( remotePath, localPath, out remoteSize );
		}

		/// <summary>Downloads a file from remote path without overwriting any part existed.</summary>
		/// <param name="remotePath">Remote file path.</param>
		/// <param name="localPath">Local file path.</param>
		/// <param name="remoteSize">The size of the remote file.</param>
		public long ResumeDownloadFile( string remotePath, string localPath, out long remoteSize )
		{
			// A missing remote file is not caught here, so the SFTP error reaches the caller,
			// unlike the upload overloads.
			remoteSize = GetFileLength( remotePath );
			FileInfo localFile = new FileInfo( localPath );
			long fileSize = localFile.Exists ? localFile.Length : 0L;

			// A local file longer than the remote one returns -1 and is left untouched.
			if ( fileSize > remoteSize )
				return -1L;
			else if ( localFile.Exists && fileSize == remoteSize )
				return 0L;
			
			// OpenOrCreate keeps the bytes already present locally, and the transfer starts at the
			// local length. For example, local 400 bytes and remote 1000 bytes fetches bytes 400
			// to 999. A missing local file starts at 0.
			return DownloadFileInternal( FileMode.OpenOrCreate, null, remotePath, remoteSize, localPath,
				fileSize, fileSize, -1L );
		}

		#endregion

		#region Async method completed event

		/// <summary>Occurs after a BeginResumeUploadFile call has been completed.</summary>
		[Description( "Occurs after a BeginResumeUploadFile call has been completed." )]
		public event EventHandler<AsyncMethodCompletedEventArgs> ResumeUploadFileCompleted
		{
			// Synchronized accessors lock the instance, so subscribing and unsubscribing from
			// several threads do not lose handlers.
			[MethodImpl( MethodImplOptions.Synchronized )]
			add { resumeUploadFileCompleted += value; }
			[MethodImpl( MethodImplOptions.Synchronized )]
			remove { resumeUploadFileCompleted -= value; }
		}

		/// <summary>Raises the ResumeUploadFileCompleted event.</summary>
		/// <param name="asyncResult">Specify the asynchronous operation result.</param>
		protected virtual void OnResumeUploadFileCompleted( IAsyncResult asyncResult )
		{
			if ( resumeUploadFileCompleted == null )
				return;

			// With a SynchronizingObject, handlers are queued with BeginInvoke and run later on
			// that object's thread, so this method returns before they run. Without one, they run
			// on the thread that completed the operation.
			if ( this.SynchronizingObject != null )
				this.SynchronizingObject.BeginInvoke( resumeUploadFileCompleted, new object[] {
					this, new AsyncMethodCompletedEventArgs( asyncResult ) } );
			else
				resumeUploadFileCompleted( this, new AsyncMethodCompletedEventArgs( asyncResult ) );
		}

		/// <summary>Occurs after a BeginResumeDownloadFile call has been completed.</summary>
		[Description( "Occurs after a BeginResumeDownloadFile call has been completed." )]
		public event EventHandler<AsyncMethodCompletedEventArgs> ResumeDownloadFileCompleted
		{
			[MethodImpl( MethodImplOptions.Synchronized )]
			add { resumeDownloadFileCompleted += value; }
			[MethodImpl( MethodImplOptions.Synchronized )]
			remove { resumeDownloadFileCompleted -= value; }
		}

		/// <summary>Raises the ResumeDownloadFileCompleted event.</summary>
		/// <param name="asyncResult">Specify the asynchronous operation result.</param>
		protected virtual void OnResumeDownloadFileCompleted( IAsyncResult asyncResult )
		{
			if ( resumeDownloadFileCompleted == null )
				return;

			// With a SynchronizingObject, handlers are queued with BeginInvoke and run later on
			// that object's thread. Without one, they run on the completing thread.
			if ( this.SynchronizingObject != null )
				this.SynchronizingObject.BeginInvoke( resumeDownloadFileCompleted, new object[] {
					this, new AsyncMethodCompletedEventArgs( asyncResult ) } );
			else
				resumeDownloadFileCompleted( this, new AsyncMethodCompletedEventArgs( asyncResult ) );
		}

		#endregion

		#region Async method

		// ResumeUploadFile

		/// <summary>Starts an asynchronous operation of uploading stream.</summary>
		/// <param name="sourceStream">The source stream to upload.</param>
		/// <param name="remotePath">The remote file path.</param>
		/// <param name="callback">An optional asynchronous callback, to be called when the operation is complete.</param>
		/// <param name="state">A user-provided object that distinguishes this particular asynchronous operation request from other requests.</param>
		public IAsyncResult BeginResumeUploadFile( Stream sourceStream, string remotePath, AsyncCallback callback, object state )
		{
			if ( sourceStream == null )
				throw new ArgumentNullException( "sourceStream", "Stream cannot be null." );
			// Arguments are checked before the operation is queued, so bad input throws here on
			// the caller's thread instead of surfacing later from EndResumeUploadFile.
			Dalratra.IO.FileSystemPath.ValidateRemotePath( remotePath, "remotePath" );

			return BeginInvokeOperation( callback, state, SftpMethods.ResumeUploadFileStream, new object[] { sourceStream, remotePath } );
		}

		/// <summary>Starts an asynchronous operation of uploading stream.</summary>
		/// <param name="sourceStream">The source stream to upload.</param>
		/// <param name="remotePath">The remote file path.</param>
		/// <param name="state">A user-provided object that distinguishes this particular asynchronous operation request from other requests.</param>
		public IAsyncResult BeginResumeUploadFile( Stream sourceStream, string remotePath, object state )
		{
			// Overloads without a callback route completion through OnResumeUploadFileCompleted so
			// that the ResumeUploadFileCompleted event fires. If a caller supplies its own
			// callback, this path does not raise the event.
			return BeginResumeUploadFile( sourceStream, remotePath, new AsyncCallback(
				OnResumeUploadFileCompleted ), state );
		}

		/// <summary>Starts an asynchronous operation of uploading stream.</summary>
		/// <param name="sourceStream">The source stream to upload.</param>
		/// <param name="remotePath">The remote file path.</param>
		public IAsyncResult BeginResumeUploadFile( Stream sourceStream, string remotePath )
		{
			return BeginResumeUploadFile( sourceStream, remotePath, new AsyncCallback(
				OnResumeUploadFileCompleted ), null );
		}

		/// <summary>Starts an asynchronous operation of uploading a file.</summary>
		/// <param name="localPath">The local file to upload.</param>
		/// <param name="remotePath">The remote file path.</param>
		/// <param name="callback">An optional asynchronous callback, to be called when the operation is complete.</param>
		/// <param name="state">A user-provided object that distinguishes this particular asynchronous operation request from other requests.</param>
		public IAsyncResult BeginResumeUploadFile( string localPath, string remotePath, AsyncCallback callback, object state )
		{
			Dalratra.IO.FileSystemPath.ValidateRemotePath( remotePath, "remotePath" );
			Dalratra.IO.FileSystemPath.ValidateLocalPath( localPath, "localPath" );

			return BeginInvokeOperation( callback, state, SftpMethods.ResumeUploadFileByName, new object[] { localPath, remotePath } );
		}

		/// <summary>Starts an asynchronous operation of uploading a file.</summary>
		/// <param name="localPath">The local file to upload.</param>
		/// <param name="remotePath">The remote file path.</param>
		/// <param name="state">A user-provided object that distinguishes this particular asynchronous operation request from other requests.</param>
		public IAsyncResult BeginResumeUploadFile( string localPath, string remotePath, object state )
		{
			return BeginResumeUploadFile( localPath, remotePath, new AsyncCallback(
				OnResumeUploadFileCompleted ), state );
		}

		/// <summary>Starts an asynchronous operation of uploading a file.</summary>
		/// <param name="localPath">The local file to upload.</param>
		/// <param name="remotePath">The remote file path.</param>
		public IAsyncResult BeginResumeUploadFile( string localPath, string remotePath )
		{
			return BeginResumeUploadFile( localPath, remotePath, new AsyncCallback(
				OnResumeUploadFileCompleted ), null );
		}

		/// <summary>Handles the end of an asynchronous operation of uploading stream.</summary>
		/// <param name="asyncResult">An IAsyncResult instance that stores state information and any user defined data for this asynchronous operation.</param>
		public long EndResumeUploadFile( IAsyncResult asyncResult )
		{
			// The result is the same long returned by the blocking ResumeUploadFile: 0 when
			// already complete, -1 when the remote file is longer, otherwise the value returned by
			// UploadFile.
			return (long)EndInvokeOperation( asyncResult, SftpMethods.ResumeUploadFileStream );
		}

		// ResumeDownloadFile

		/// <summary>Starts an asynchronous operation of downloading a file.</summary>
		/// <param name="remotePath">The remote file to download.</param>
		/// <param name="localPath">The local file path.</param>
		/// <param name="callback">An optional asynchronous callback, to be called when the operation is complete.</param>
		/// <param name="state">A user-provided object that distinguishes this particular asynchronous operation request from other requests.</param>
		public IAsyncResult BeginResumeDownloadFile( string remotePath, string localPath, AsyncCallback callback, object state )
		{
			// Both paths are checked before the operation is queued, so invalid input throws
			// synchronously.
			Dalratra.IO.FileSystemPath.ValidateRemotePath( remotePath, "remotePath" );
			Dalratra.IO.FileSystemPath.ValidateLocalPath( localPath, "localPath" );

			return BeginInvokeOperation( callback, state, SftpMethods.ResumeDownloadFile, new object[] { remotePath, localPath } );
		}

		/// <summary>Starts an asynchronous operation of downloading a file.</summary>
		/// <param name="remotePath">A remote file to download.</param>
		/// <param name="localPath">The local file path.</param>
		/// <param name="state">A user-provided object that distinguishes this particular asynchronous operation request from other requests.</param>
		public IAsyncResult BeginResumeDownloadFile( string remotePath, string localPath, object state )
		{
			// Overloads without a callback route completion through OnResumeDownloadFileCompleted
			// so that the ResumeDownloadFileCompleted event fires. A caller-supplied callback
			// bypasses the event.
			return BeginResumeDownloadFile( remotePath, localPath, new AsyncCallback(
				OnResumeDownloadFileCompleted ), state );
		}

		/// <summary>Starts an asynchronous operation of downloading a file.</summary>
		/// <param name="remotePath">The remote file to download.</param>
		/// <param name="localPath">The local file path.</param>
		public IAsyncResult BeginResumeDownloadFile( string remotePath, string localPath )
		{
			return BeginResumeDownloadFile( remotePath, localPath, new AsyncCallback(
				OnResumeDownloadFileCompleted ), null );
		}

		/// <summary>Handles the end of an asynchronous operation of downloading a file.</summary>
		/// <param name="asyncResult">An IAsyncResult instance that stores state information and any user defined data for this asynchronous operation.</param>
		public long EndResumeDownloadFile( IAsyncResult asyncResult )
		{
			return (long)EndInvokeOperation( asyncResult, SftpMethods.ResumeDownloadFile );
		}
		
		#endregion

		#region SFTP utilities

		/// <summary>Sets the attributes of all of files under a specific directory.</summary>
		/// <param name="remotePath">Specifies the path of the directory where files to be set.</param>
		/// <param name="attributes">Attributes to be set.</param>
		/// <param name="recursive">Indicates whether to update subdirectories.</param>
		public void SetMultipleFilesAttributes( string remotePath, SftpFileAttributes attributes, bool recursive )
		{
			SetMultipleFilesAttributes( remotePath, attributes, recursive, null );
		}
		
		/// <summary>Sets the attributes of all of files under a specific directory.</summary>
		/// <param name="remotePath">Specifies the path of the directory where files to be set.</param>
		/// <param name="attributes">Attributes to be set.</param>
		/// <param name="recursive">Indicates whether to update subdirectories.</param>
		/// <param name="searchCondition">Specifies the search condition.</param>
		public void SetMultipleFilesAttributes( string remotePath, SftpFileAttributes attributes, bool recursive,
			Dalratra.IO.SearchCondition searchCondition )
		{
			// An empty path passes this check, unlike the single-file methods that use
			// ValidateRemotePath.
			Dalratra.IO.FileSystemPath.ValidateRemotePathCanBeEmpty( remotePath, "remotePath" );

			// Every BeginLoop is paired with EndLoop in the finally block, so an exception partway
			// through the walk still ends the loop.
			BeginLoop();

			try
			{
				// Files under the directory are updated first, then the directory itself.
				SetMultipleFilesAttributesInternal( remotePath, attributes, recursive, searchCondition );

				// The root "/" never has its own attributes set. When a search condition is given,
				// only the entries it matches are updated and the directory itself is skipped.
				if ( searchCondition == null && remotePath != "/" )
					SetFileAttributes( remotePath, attributes );
			}
			finally
			{
				EndLoop();
			}
		}
		
		#endregion
	}
}
