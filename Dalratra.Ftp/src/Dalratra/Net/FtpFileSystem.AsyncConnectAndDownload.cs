using System;
using System.IO;
using Dalratra.IO;
using System.Net.Sockets;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Dalratra.Net
{
	/// <summary>
	/// FtpFileSystem allows you to transfer files and directories directly from your application using FTP/SSL.
	/// </summary>
	public partial class FtpFileSystem : FileSystem, IRemoteFileSystem
	{
		#region Public instance methods

		/// <summary>
		/// Completes an asynchronous call to BeginClearCommandChannel.
		/// </summary>
		/// <param name="asyncResult">The result of the corresponding call to BeginClearCommandChannel.</param>
		public void EndClearCommandChannel(IAsyncResult asyncResult)
		{
			EndInvokeOperation(asyncResult, FtpMethodCache.ClearCommandChannel);
		}

		#endregion

		#region Public instance events

		/// <summary>
		/// Occurs after a BeginConnect call has been completed.
		/// </summary>
		[Description("Occurs after a BeginConnect call has been completed.")]
		public event EventHandler<AsyncMethodCompletedEventArgs> ConnectCompleted
		{
			// Synchronized locks on the instance, so adding and removing handlers from different
			// threads cannot lose an update to the combined delegate.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				connectCompletedHandler += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				connectCompletedHandler -= value;
			}
		}

		/// <summary>
		/// Raises the <see cref="ConnectCompleted"/> event.
		/// </summary>
		/// <param name="asyncResult">The event data.</param>
		protected virtual void OnConnectCompleted(IAsyncResult asyncResult)
		{
			// The handler list is null when nobody has subscribed. In that case the completion is
			// not reported, and the caller must still call EndConnect to see any result or error.
			EventHandler<AsyncMethodCompletedEventArgs> handler = this.connectCompletedHandler;
			if (handler != null)
			{
				if (base.SynchronizingObject != null)
				{
					// BeginInvoke queues the handlers on the synchronizing object's thread and
					// returns without waiting, so they may run after this method has returned. The
					// sender and event data are packed into an object array in the order the
					// handler signature expects.
					base.SynchronizingObject.BeginInvoke(handler, new object[] { this, new AsyncMethodCompletedEventArgs(asyncResult) });
				}
				else
				{
					// With no synchronizing object, the handlers run on whatever thread completed
					// the operation, so subscribers that touch UI state must marshal the call
					// themselves.
					handler(this, new AsyncMethodCompletedEventArgs(asyncResult));
				}
			}
		}

		/// <summary>
		/// Begins an asynchronous call to Connect.
		/// </summary>
		/// <param name="serverName">The name of the FTP server to connect to.</param>
		/// <param name="state">An user-defined object that qualifies or contains information about an asynchronous operation.</param>
		/// <returns>An IAsyncResult that references the asynchronous operation.</returns>
		public IAsyncResult BeginConnect(string serverName, object state)
		{
			// Passing OnConnectCompleted as the callback is what raises ConnectCompleted.
			// Overloads that take a caller-supplied callback do not raise the event unless that
			// callback does.
			return BeginConnect(serverName, new AsyncCallback(OnConnectCompleted), state);
		}

		/// <summary>
		/// Begins an asynchronous call to Connect.
		/// </summary>
		/// <param name="serverName">The name of the FTP server to connect to.</param>
		/// <returns>An IAsyncResult that references the asynchronous operation.</returns>
		public IAsyncResult BeginConnect(string serverName)
		{
			return BeginConnect(serverName, new AsyncCallback(OnConnectCompleted), null);
		}

		/// <summary>
		/// Begins an asynchronous call to Connect.
		/// </summary>
		/// <param name="serverName">The name of the FTP server to connect to.</param>
		/// <param name="callback">The AsyncCallback delegate.</param>
		/// <param name="state">An user-defined object that qualifies or contains information about an asynchronous operation.</param>
		/// <returns>An IAsyncResult that references the asynchronous operation.</returns>
		public IAsyncResult BeginConnect(string serverName, AsyncCallback callback, object state)
		{
			// Arguments are checked here, before the operation is queued, so bad input throws on
			// the calling thread instead of surfacing later from EndConnect.
			if (serverName == null)
			{
				throw new ArgumentNullException("serverName", "Hostname cannot be null.");
			}
			// Trim rejects a host name made only of whitespace, such as "   ", as well as an empty
			// string.
			if (serverName.Trim().Length == 0)
			{
				throw new ArgumentException("Hostname cannot be empty.", "serverName");
			}
			// No port is given, so DefaultPort is used. The argument array must match the
			// parameter order of the method stored in FtpMethodCache.Connect.
			return BeginInvokeOperation(callback, state, FtpMethodCache.Connect, new object[] { serverName, DefaultPort });
		}

		/// <summary>
		/// Begins an asynchronous call to Connect.
		/// </summary>
		/// <param name="serverName">The name of the FTP server to connect to.</param>
		/// <param name="serverPort">The port on the FTP server to connect to.</param>
		/// <param name="callback">The AsyncCallback delegate.</param>
		/// <param name="state">An user-defined object that qualifies or contains information about an asynchronous operation.</param>
		/// <returns>An IAsyncResult that references the asynchronous operation.</returns>
		public IAsyncResult BeginConnect(string serverName, int serverPort, AsyncCallback callback, object state)
		{
			if (serverName == null)
			{
				throw new ArgumentNullException("serverName", "Hostname cannot be null.");
			}
			if (serverName.Trim().Length == 0)
			{
				throw new ArgumentException("Hostname cannot be empty.", "serverName");
			}
			// A TCP port must be 1 through 65535. Port 0 and anything above 16 bits are rejected.
			if (serverPort < 1 || serverPort > 65535)
			{
				throw new ArgumentOutOfRangeException("serverPort", serverPort, "Port is out of range of valid values.");
			}
			return BeginInvokeOperation(callback, state, FtpMethodCache.Connect, new object[] { serverName, serverPort });
		}

		/// <summary>
		/// Begins an asynchronous call to Connect.
		/// </summary>
		/// <param name="serverName">The name of the FTP server to connect to.</param>
		/// <param name="serverPort">The port on the FTP server to connect to.</param>
		/// <param name="state">An user-defined object that qualifies or contains information about an asynchronous operation.</param>
		/// <returns>An IAsyncResult that references the asynchronous operation.</returns>
		public IAsyncResult BeginConnect(string serverName, int serverPort, object state)
		{
			return BeginConnect(serverName, serverPort, new AsyncCallback(OnConnectCompleted), state);
		}

		/// <summary>
		/// Begins an asynchronous call to Connect.
		/// </summary>
		/// <param name="serverName">The name of the FTP server to connect to.</param>
		/// <param name="serverPort">The port on the FTP server to connect to.</param>
		/// <returns>An IAsyncResult that references the asynchronous operation.</returns>
		public IAsyncResult BeginConnect(string serverName, int serverPort)
		{
			return BeginConnect(serverName, serverPort, new AsyncCallback(OnConnectCompleted), null);
		}

		/// <summary>
		/// Begins an asynchronous call to Connect.
		/// </summary>
		/// <param name="serverName">The name of the FTP server to connect to.</param>
		/// <param name="serverPort">The port on the FTP server to connect to.</param>
		/// <param name="security">A value that indicates the security mode to use.</param>
		/// <param name="callback">The AsyncCallback delegate.</param>
		/// <param name="state">An user-defined object that qualifies or contains information about an asynchronous operation.</param>
		/// <returns>An IAsyncResult that references the asynchronous operation.</returns>
		public IAsyncResult BeginConnect(string serverName, int serverPort, SecurityMode security, AsyncCallback callback, object state)
		{
			if (serverName == null)
			{
				throw new ArgumentNullException("serverName", "Hostname cannot be null.");
			}
			if (serverName.Trim().Length == 0)
			{
				throw new ArgumentException("Hostname cannot be empty.", "serverName");
			}
			if (serverPort < 1 || serverPort > 65535)
			{
				throw new ArgumentOutOfRangeException("serverPort", serverPort, "Port is out of range of valid values.");
			}
			// The security mode is not checked here and is passed on unchanged to the
			// ConnectWithSecurityMode target.
			return BeginInvokeOperation(callback, state, FtpMethodCache.ConnectWithSecurityMode, new object[] { serverName, serverPort, security });
		}

		/// <summary>
		/// Begins an asynchronous call to Connect.
		/// </summary>
		/// <param name="serverName">The name of the FTP server to connect to.</param>
		/// <param name="serverPort">The port on the FTP server to connect to.</param>
		/// <param name="security">A value that indicates the security mode to use.</param>
		/// <param name="state">An user-defined object that qualifies or contains information about an asynchronous operation.</param>
		/// <returns>An IAsyncResult that references the asynchronous operation.</returns>
		public IAsyncResult BeginConnect(string serverName, int serverPort, SecurityMode security, object state)
		{
			return BeginConnect(serverName, serverPort, security, new AsyncCallback(OnConnectCompleted), state);
		}

		/// <summary>
		/// Begins an asynchronous call to Connect.
		/// </summary>
		/// <param name="serverName">The name of the FTP server to connect to.</param>
		/// <param name="serverPort">The port on the FTP server to connect to.</param>
		/// <param name="security">A value that indicates the security mode to use.</param>
		/// <returns>An IAsyncResult that references the asynchronous operation.</returns>
		public IAsyncResult BeginConnect(string serverName, int serverPort, SecurityMode security)
		{
			return BeginConnect(serverName, serverPort, security, new AsyncCallback(OnConnectCompleted), null);
		}

		/// <summary>
		/// Completes an asynchronous call to BeginConnect.
		/// </summary>
		/// <param name="asyncResult">The result of the corresponding call to BeginConnect.</param>
		public void EndConnect(IAsyncResult asyncResult)
		{
			// The same Connect key ends every BeginConnect overload, including the one that starts
			// ConnectWithSecurityMode.
			EndInvokeOperation(asyncResult, FtpMethodCache.Connect);
		}

		#endregion

		#region Public instance events

		/// <summary>
		/// Occurs after a BeginDisconnect call has been completed.
		/// </summary>
		[Description("Occurs after a BeginDisconnect call has been completed.")]
		public event EventHandler<AsyncMethodCompletedEventArgs> DisconnectCompleted
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				disconnectCompletedHandler += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				disconnectCompletedHandler -= value;
			}
		}

		/// <summary>
		/// Raises the <see cref="DisconnectCompleted"/> event.
		/// </summary>
		/// <param name="asyncResult">The event data.</param>
		protected virtual void OnDisconnectCompleted(IAsyncResult asyncResult)
		{
			EventHandler<AsyncMethodCompletedEventArgs> handler = this.disconnectCompletedHandler;
			if (handler != null)
			{
				if (base.SynchronizingObject != null)
				{
					base.SynchronizingObject.BeginInvoke(handler, new object[] { this, new AsyncMethodCompletedEventArgs(asyncResult) });
				}
				else
				{
					handler(this, new AsyncMethodCompletedEventArgs(asyncResult));
				}
			}
		}

		/// <summary>
		/// Begins an asynchronous call to Disconnect.
		/// </summary>
		/// <param name="callback">The AsyncCallback delegate.</param>
		/// <param name="state">An user-defined object that qualifies or contains information about an asynchronous operation.</param>
		/// <returns>An IAsyncResult that references the asynchronous operation.</returns>
		public IAsyncResult BeginDisconnect(AsyncCallback callback, object state)
		{
			// Disconnect takes no arguments, but an empty array is still passed so the invoke
			// helper always receives an argument list.
			return BeginInvokeOperation(callback, state, FtpMethodCache.Disconnect, new object[0]);
		}

		/// <summary>
		/// Begins an asynchronous call to Disconnect.
		/// </summary>
		/// <param name="state">An user-defined object that qualifies or contains information about an asynchronous operation.</param>
		/// <returns>An IAsyncResult that references the asynchronous operation.</returns>
		public IAsyncResult BeginDisconnect(object state)
		{
			return BeginDisconnect(new AsyncCallback(OnDisconnectCompleted), state);
		}

		/// <summary>
		/// Begins an asynchronous call to Disconnect.
		/// </summary>
		/// <returns>An IAsyncResult that references the asynchronous operation.</returns>
		public IAsyncResult BeginDisconnect()
		{
			return BeginDisconnect(new AsyncCallback(OnDisconnectCompleted), null);
		}

		/// <summary>
		/// Completes an asynchronous call to BeginDisconnect.
		/// </summary>
		/// <param name="asyncResult">The result of the corresponding call to BeginDisconnect.</param>
		public void EndDisconnect(IAsyncResult asyncResult)
		{
			EndInvokeOperation(asyncResult, FtpMethodCache.Disconnect);
		}

		#endregion

		#region Public instance events

		/// <summary>
		/// Occurs after a BeginGetCurrentDirectory call has been completed.
		/// </summary>
		[Description("Occurs after a BeginGetCurrentDirectory call has been completed.")]
		public event EventHandler<AsyncMethodCompletedEventArgs> GetCurrentDirectoryCompleted
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				getCurrentDirectoryCompletedHandler += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				getCurrentDirectoryCompletedHandler -= value;
			}
		}

		/// <summary>
		/// Raises the <see cref="GetCurrentDirectoryCompleted"/> event.
		/// </summary>
		/// <param name="asyncResult">The event data.</param>
		protected virtual void OnGetCurrentDirectoryCompleted(IAsyncResult asyncResult)
		{
			EventHandler<AsyncMethodCompletedEventArgs> handler = this.getCurrentDirectoryCompletedHandler;
			if (handler != null)
			{
				if (base.SynchronizingObject != null)
				{
					base.SynchronizingObject.BeginInvoke(handler, new object[] { this, new AsyncMethodCompletedEventArgs(asyncResult) });
				}
				else
				{
					handler(this, new AsyncMethodCompletedEventArgs(asyncResult));
				}
			}
		}

		/// <summary>
		/// Begins an asynchronous call to GetCurrentDirectory.
		/// </summary>
		/// <param name="callback">The AsyncCallback delegate.</param>
		/// <param name="state">An user-defined object that qualifies or contains information about an asynchronous operation.</param>
		/// <returns>An IAsyncResult that references the asynchronous operation.</returns>
		public IAsyncResult BeginGetCurrentDirectory(AsyncCallback callback, object state)
		{
			return BeginInvokeOperation(callback, state, FtpMethodCache.GetCurrentDirectory, new object[0]);
		}

		/// <summary>
		/// Begins an asynchronous call to GetCurrentDirectory.
		/// </summary>
		/// <param name="state">An user-defined object that qualifies or contains information about an asynchronous operation.</param>
		/// <returns>An IAsyncResult that references the asynchronous operation.</returns>
		public IAsyncResult BeginGetCurrentDirectory(object state)
		{
			return BeginGetCurrentDirectory(new AsyncCallback(OnGetCurrentDirectoryCompleted), state);
		}

		/// <summary>
		/// Begins an asynchronous call to GetCurrentDirectory.
		/// </summary>
		/// <returns>An IAsyncResult that references the asynchronous operation.</returns>
		public IAsyncResult BeginGetCurrentDirectory()
		{
			return BeginGetCurrentDirectory(new AsyncCallback(OnGetCurrentDirectoryCompleted), null);
		}

		/// <summary>
		/// Completes an asynchronous call to BeginGetCurrentDirectory.
		/// </summary>
		/// <param name="asyncResult">The result of the corresponding call to BeginGetCurrentDirectory.</param>
		/// <returns>The current working directory on the remote file system.</returns>
		public string EndGetCurrentDirectory(IAsyncResult asyncResult)
		{
			return (string)EndInvokeOperation(asyncResult, FtpMethodCache.GetCurrentDirectory);
		}

		#endregion

		#region Public instance methods

		/// <summary>
		/// Begins an asynchronous call to GetDownloadStream.
		/// </summary>
		/// <param name="remotePath">The fully-qualified path of the file to retrieve from the remote file system.</param>
		/// <param name="origin">A value indicating the starting position for the seek to <paramref name="offset"/>.</param>
		/// <param name="offset">An offset to the file specified by <paramref name="remotePath"/>.</param>
		/// <param name="callback">The AsyncCallback delegate.</param>
		/// <param name="state">An user-defined object that qualifies or contains information about an asynchronous operation.</param>
		/// <returns>An IAsyncResult that references the asynchronous operation.</returns>
		public IAsyncResult BeginGetDownloadStream(string remotePath, SeekOrigin origin, long offset, AsyncCallback callback, object state)
		{
			// The remote path is checked before queuing, so an invalid path throws from this call.
			// The offset is passed on unchecked and is read relative to the origin argument.
			FileSystemPath.ValidateRemotePath(remotePath, "remotePath");
			return BeginInvokeOperation(callback, state, FtpMethodCache.GetDownloadStream, new object[] { remotePath, origin, offset });
		}

		/// <summary>
		/// Completes an asynchronous call to BeginGetDownloadStream.
		/// </summary>
		/// <param name="asyncResult">The result of the corresponding call to BeginGetDownloadStream.</param>
		/// <returns>An open <see cref="Stream"/> object that represents the file data of the remote file to download.</returns>
		public Stream EndGetDownloadStream(IAsyncResult asyncResult)
		{
			// The true argument is the only difference from the other End methods, which go
			// through EndInvokeOperation; it is passed here because the result is a stream that is
			// still open for the caller to read.
			return (Stream)EndInvokeOperationCore(asyncResult, FtpMethodCache.GetDownloadStream, true);
		}

		#endregion

		#region Public instance events

		/// <summary>
		/// Occurs after a BeginDownloadFile call has been completed.
		/// </summary>
		[Description("Occurs after a BeginDownloadFile call has been completed.")]
		public event EventHandler<AsyncMethodCompletedEventArgs> DownloadFileCompleted
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				downloadFileCompletedHandler += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				downloadFileCompletedHandler -= value;
			}
		}

		/// <summary>
		/// Raises the <see cref="DownloadFileCompleted"/> event.
		/// </summary>
		/// <param name="asyncResult">The event data.</param>
		protected virtual void OnDownloadFileCompleted(IAsyncResult asyncResult)
		{
			EventHandler<AsyncMethodCompletedEventArgs> handler = this.downloadFileCompletedHandler;
			if (handler != null)
			{
				if (base.SynchronizingObject != null)
				{
					base.SynchronizingObject.BeginInvoke(handler, new object[] { this, new AsyncMethodCompletedEventArgs(asyncResult) });
				}
				else
				{
					handler(this, new AsyncMethodCompletedEventArgs(asyncResult));
				}
			}
		}

		/// <summary>
		/// Begins an asynchronous call to DownloadFile.
		/// </summary>
		/// <param name="remotePath">The file name to retrieve from the remote file system.</param>
		/// <param name="outputStream">The <see cref="Stream"/> where to write the retrieved file data.</param>
		/// <param name="callback">The AsyncCallback delegate.</param>
		/// <param name="state">An user-defined object that qualifies or contains information about an asynchronous operation.</param>
		/// <returns>An IAsyncResult that references the asynchronous operation.</returns>
		public IAsyncResult BeginDownloadFile(string remotePath, Stream outputStream, AsyncCallback callback, object state)
		{
			FileSystemPath.ValidateRemotePath(remotePath, "remotePath");
			if (outputStream == null)
			{
				throw new ArgumentNullException("outputStream", "Stream cannot be null.");
			}
			// An offset of 0 starts the download at the beginning of the remote file. The value is
			// boxed as an int here, but the overload below passes a long.
			return BeginInvokeOperation(callback, state, FtpMethodCache.DownloadFileToStream, new object[] { remotePath, outputStream, 0 });
		}

		/// <summary>
		/// Begins an asynchronous call to DownloadFile.
		/// </summary>
		/// <param name="remotePath">The file name to retrieve from the remote file system.</param>
		/// <param name="outputStream">The <see cref="Stream"/> where to write the retrieved file data.</param>
		/// <param name="state">An user-defined object that qualifies or contains information about an asynchronous operation.</param>
		/// <returns>An IAsyncResult that references the asynchronous operation.</returns>
		public IAsyncResult BeginDownloadFile(string remotePath, Stream outputStream, object state)
		{
			return BeginDownloadFile(remotePath, outputStream, new AsyncCallback(OnDownloadFileCompleted), state);
		}

		/// <summary>
		/// Begins an asynchronous call to DownloadFile.
		/// </summary>
		/// <param name="remotePath">The file name to retrieve from the remote file system.</param>
		/// <param name="outputStream">The <see cref="Stream"/> where to write the retrieved file data.</param>
		/// <returns>An IAsyncResult that references the asynchronous operation.</returns>
		public IAsyncResult BeginDownloadFile(string remotePath, Stream outputStream)
		{
			return BeginDownloadFile(remotePath, outputStream, new AsyncCallback(OnDownloadFileCompleted), null);
		}

		/// <summary>
		/// Begins an asynchronous call to DownloadFile.
		/// </summary>
		/// <param name="remotePath">The file name to retrieve from the remote file system.</param>
		/// <param name="localPath">The local file name where to write the retrieved file data.</param>
		/// <param name="callback">The AsyncCallback delegate.</param>
		/// <param name="state">An user-defined object that qualifies or contains information about an asynchronous operation.</param>
		/// <returns>An IAsyncResult that references the asynchronous operation.</returns>
		public IAsyncResult BeginDownloadFile(string remotePath, string localPath, AsyncCallback callback, object state)
		{
			FileSystemPath.ValidateRemotePath(remotePath, "remotePath");
			FileSystemPath.ValidateLocalPath(localPath, "localPath");
			// Remote and local offsets of 0 download the whole file into the start of the local
			// file.
			return BeginInvokeOperation(callback, state, FtpMethodCache.DownloadFileToPath, new object[] { remotePath, localPath, 0, 0 });
		}

		/// <summary>
		/// Begins an asynchronous call to DownloadFile.
		/// </summary>
		/// <param name="remotePath">The file name to retrieve from the remote file system.</param>
		/// <param name="localPath">The local file name where to write the retrieved file data.</param>
		/// <param name="state">An user-defined object that qualifies or contains information about an asynchronous operation.</param>
		/// <returns>An IAsyncResult that references the asynchronous operation.</returns>
		public IAsyncResult BeginDownloadFile(string remotePath, string localPath, object state)
		{
			return BeginDownloadFile(remotePath, localPath, new AsyncCallback(OnDownloadFileCompleted), state);
		}

		/// <summary>
		/// Begins an asynchronous call to DownloadFile.
		/// </summary>
		/// <param name="remotePath">The file name to retrieve from the remote file system.</param>
		/// <param name="localPath">The local file name where to write the retrieved file data.</param>
		/// <returns>An IAsyncResult that references the asynchronous operation.</returns>
		public IAsyncResult BeginDownloadFile(string remotePath, string localPath)
		{
			return BeginDownloadFile(remotePath, localPath, new AsyncCallback(OnDownloadFileCompleted), null);
		}

		/// <summary>
		/// Begins an asynchronous call to DownloadFile.
		/// </summary>
		/// <param name="remotePath">The file name to retrieve from the remote file system.</param>
		/// <param name="outputStream">The <see cref="Stream"/> where to write the retrieved file data.</param>
		/// <param name="remoteOffset">The offset within remote file to begin the download.</param>
		/// <param name="callback">The AsyncCallback delegate.</param>
		/// <param name="state">An user-defined object that qualifies or contains information about an asynchronous operation.</param>
		/// <returns>An IAsyncResult that references the asynchronous operation.</returns>
		public IAsyncResult BeginDownloadFile(string remotePath, Stream outputStream, long remoteOffset, AsyncCallback callback, object state)
		{
			FileSystemPath.ValidateRemotePath(remotePath, "remotePath");
			if (outputStream == null)
			{
				throw new ArgumentNullException("outputStream", "Stream cannot be null.");
			}
			// A negative remote offset is rejected. Zero means the start of the remote file, so 0
			// is allowed.
			if (remoteOffset < 0)
			{
				throw new ArgumentOutOfRangeException("remoteOffset", remoteOffset, "Argument is out of range of valid values.");
			}
			return BeginInvokeOperation(callback, state, FtpMethodCache.DownloadFileToStream, new object[] { remotePath, outputStream, remoteOffset });
		}

		/// <summary>
		/// Begins an asynchronous call to DownloadFile.
		/// </summary>
		/// <param name="remotePath">The file name to retrieve from the remote file system.</param>
		/// <param name="outputStream">The <see cref="Stream"/> where to write the retrieved file data.</param>
		/// <param name="remoteOffset">The offset within remote file to begin the download.</param>
		/// <param name="state">An user-defined object that qualifies or contains information about an asynchronous operation.</param>
		/// <returns>An IAsyncResult that references the asynchronous operation.</returns>
		public IAsyncResult BeginDownloadFile(string remotePath, Stream outputStream, long remoteOffset, object state)
		{
			return BeginDownloadFile(remotePath, outputStream, remoteOffset, new AsyncCallback(OnDownloadFileCompleted), state);
		}

		/// <summary>
		/// Begins an asynchronous call to DownloadFile.
		/// </summary>
		/// <param name="remotePath">The file name to retrieve from the remote file system.</param>
		/// <param name="outputStream">The <see cref="Stream"/> where to write the retrieved file data.</param>
		/// <param name="remoteOffset">The offset within remote file to begin the download.</param>
		/// <returns>An IAsyncResult that references the asynchronous operation.</returns>
		public IAsyncResult BeginDownloadFile(string remotePath, Stream outputStream, long remoteOffset)
		{
			return BeginDownloadFile(remotePath, outputStream, remoteOffset, new AsyncCallback(OnDownloadFileCompleted), null);
		}

		/// <summary>
		/// Begins an asynchronous call to DownloadFile.
		/// </summary>
		/// <param name="remotePath">The file name to retrieve from the remote file system.</param>
		/// <param name="localPath">The local file name where to write the retrieved file data.</param>
		/// <param name="remoteOffset">The offset within remote file to begin the download.</param>
		/// <param name="localOffset">The offset within local file to begin the download.</param>
		/// <param name="callback">The AsyncCallback delegate.</param>
		/// <param name="state">An user-defined object that qualifies or contains information about an asynchronous operation.</param>
		/// <returns>An IAsyncResult that references the asynchronous operation.</returns>
		public IAsyncResult BeginDownloadFile(string remotePath, string localPath, long remoteOffset, long localOffset, AsyncCallback callback, object state)
		{
			FileSystemPath.ValidateRemotePath(remotePath, "remotePath");
			FileSystemPath.ValidateLocalPath(localPath, "localPath");
			if (remoteOffset < 0)
			{
				throw new ArgumentOutOfRangeException("remoteOffset", remoteOffset, "Argument is out of range of valid values.");
			}
			// The local offset is checked on its own. For example, remote 1000 with local 1000
			// resumes a partial file at the same position in both files.
			if (localOffset < 0)
			{
				throw new ArgumentOutOfRangeException("localOffset", localOffset, "Argument is out of range of valid values.");
			}
			return BeginInvokeOperation(callback, state, FtpMethodCache.DownloadFileToPath, new object[] { remotePath, localPath, remoteOffset, localOffset });
		}

		/// <summary>
		/// Begins an asynchronous call to DownloadFile.
		/// </summary>
		/// <param name="remotePath">The file name to retrieve from the remote file system.</param>
		/// <param name="localPath">The local file name where to write the retrieved file data.</param>
		/// <param name="remoteOffset">The offset within remote file to begin the download.</param>
		/// <param name="localOffset">The offset within local file to begin the download.</param>
		/// <param name="state">An user-defined object that qualifies or contains information about an asynchronous operation.</param>
		/// <returns>An IAsyncResult that references the asynchronous operation.</returns>
		public IAsyncResult BeginDownloadFile(string remotePath, string localPath, long remoteOffset, long localOffset, object state)
		{
			return BeginDownloadFile(remotePath, localPath, remoteOffset, localOffset, new AsyncCallback(OnDownloadFileCompleted), state);
		}

		/// <summary>
		/// Begins an asynchronous call to DownloadFile.
		/// </summary>
		/// <param name="remotePath">The file name to retrieve from the remote file system.</param>
		/// <param name="localPath">The local file name where to write the retrieved file data.</param>
		/// <param name="remoteOffset">The offset within remote file to begin the download.</param>
		/// <param name="localOffset">The offset within local file to begin the download.</param>
		/// <returns>An IAsyncResult that references the asynchronous operation.</returns>
		public IAsyncResult BeginDownloadFile(string remotePath, string localPath, long remoteOffset, long localOffset)
		{
			return BeginDownloadFile(remotePath, localPath, remoteOffset, localOffset, new AsyncCallback(OnDownloadFileCompleted), null);
		}

		/// <summary>
		/// Completes an asynchronous call to BeginDownloadFile.
		/// </summary>
		/// <param name="asyncResult">The result of the corresponding call to BeginDownloadFile.</param>
		/// <returns>The total number of bytes downloaded to the local file.</returns>
		public long EndDownloadFile(IAsyncResult asyncResult)
		{
			// The return value is the byte count produced by the operation, unboxed as a long.
			return (long)EndInvokeOperation(asyncResult, FtpMethodCache.DownloadFileToPath);
		}

		#endregion

		#region Public instance events

		/// <summary>
		/// Occurs after a BeginAppendFile call has been completed.
		/// </summary>
		[Description("Occurs after a BeginAppendFile call has been completed.")]
		public event EventHandler<AsyncMethodCompletedEventArgs> AppendFileCompleted
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				appendFileCompletedHandler += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				appendFileCompletedHandler -= value;
			}
		}

		/// <summary>
		/// Raises the <see cref="AppendFileCompleted"/> event.
		/// </summary>
		/// <param name="asyncResult">The event data.</param>
		protected virtual void OnAppendFileCompleted(IAsyncResult asyncResult)
		{
			EventHandler<AsyncMethodCompletedEventArgs> handler = this.appendFileCompletedHandler;
			if (handler != null)
			{
				if (base.SynchronizingObject != null)
				{
					base.SynchronizingObject.BeginInvoke(handler, new object[] { this, new AsyncMethodCompletedEventArgs(asyncResult) });
				}
				else
				{
					handler(this, new AsyncMethodCompletedEventArgs(asyncResult));
				}
			}
		}

		/// <summary>
		/// Begins an asynchronous call to AppendFile.
		/// </summary>
		/// <param name="sourceStream">The <see cref="Stream"/> containing the file data to send to the remote file system.</param>
		/// <param name="remotePath">The file name to send to the remote file system.</param>
		/// <param name="callback">The AsyncCallback delegate.</param>
		/// <param name="state">An user-defined object that qualifies or contains information about an asynchronous operation.</param>
		/// <returns>An IAsyncResult that references the asynchronous operation.</returns>
		public IAsyncResult BeginAppendFile(Stream sourceStream, string remotePath, AsyncCallback callback, object state)
		{
			if (sourceStream == null)
			{
				throw new ArgumentNullException("sourceStream", "Stream cannot be null.");
			}
			FileSystemPath.ValidateRemotePath(remotePath, "remotePath");
			// A length of -1 is passed here. The overloads that take a length accept -1 as a value
			// separate from any byte count, and this overload uses it as its default.
			return BeginInvokeOperation(callback, state, FtpMethodCache.AppendFileFromStream, new object[] { sourceStream, remotePath, -1 });
		}

		/// <summary>
		/// Begins an asynchronous call to AppendFile.
		/// </summary>
		/// <param name="sourceStream">The <see cref="Stream"/> containing the file data to send to the remote file system.</param>
		/// <param name="remotePath">The file name to send to the remote file system.</param>
		/// <param name="state">An user-defined object that qualifies or contains information about an asynchronous operation.</param>
		/// <returns>An IAsyncResult that references the asynchronous operation.</returns>
		public IAsyncResult BeginAppendFile(Stream sourceStream, string remotePath, object state)
		{
			return BeginAppendFile(sourceStream, remotePath, new AsyncCallback(OnAppendFileCompleted), state);
		}

		/// <summary>
		/// Begins an asynchronous call to AppendFile.
		/// </summary>
		/// <param name="sourceStream">The <see cref="Stream"/> containing the file data to send to the remote file system.</param>
		/// <param name="remotePath">The file name to send to the remote file system.</param>
		/// <returns>An IAsyncResult that references the asynchronous operation.</returns>
		public IAsyncResult BeginAppendFile(Stream sourceStream, string remotePath)
		{
			return BeginAppendFile(sourceStream, remotePath, new AsyncCallback(OnAppendFileCompleted), null);
		}

		/// <summary>
		/// Begins an asynchronous call to AppendFile.
		/// </summary>
		/// <param name="localPath">The local file name to send to the remote file system.</param>
		/// <param name="remotePath">The file name to send to the remote file system.</param>
		/// <param name="callback">The AsyncCallback delegate.</param>
		/// <param name="state">An user-defined object that qualifies or contains information about an asynchronous operation.</param>
		/// <returns>An IAsyncResult that references the asynchronous operation.</returns>
		public IAsyncResult BeginAppendFile(string localPath, string remotePath, AsyncCallback callback, object state)
		{
			FileSystemPath.ValidateLocalPath(localPath, "localPath");
			FileSystemPath.ValidateRemotePath(remotePath, "remotePath");
			// A local offset of 0 and a length of -1 are the defaults for sending from the start
			// of the local file.
			return BeginInvokeOperation(callback, state, FtpMethodCache.AppendFileFromPath, new object[] { localPath, remotePath, 0, -1 });
		}

		/// <summary>
		/// Begins an asynchronous call to AppendFile.
		/// </summary>
		/// <param name="localPath">The local file name to send to the remote file system.</param>
		/// <param name="remotePath">The file name to send to the remote file system.</param>
		/// <param name="state">An user-defined object that qualifies or contains information about an asynchronous operation.</param>
		/// <returns>An IAsyncResult that references the asynchronous operation.</returns>
		public IAsyncResult BeginAppendFile(string localPath, string remotePath, object state)
		{
			return BeginAppendFile(localPath, remotePath, new AsyncCallback(OnAppendFileCompleted), state);
		}

		/// <summary>
		/// Begins an asynchronous call to AppendFile.
		/// </summary>
		/// <param name="localPath">The local file name to send to the remote file system.</param>
		/// <param name="remotePath">The file name to send to the remote file system.</param>
		/// <returns>An IAsyncResult that references the asynchronous operation.</returns>
		public IAsyncResult BeginAppendFile(string localPath, string remotePath)
		{
			return BeginAppendFile(localPath, remotePath, new AsyncCallback(OnAppendFileCompleted), null);
		}

		/// <summary>
		/// Begins an asynchronous call to AppendFile.
		/// </summary>
		/// <param name="sourceStream">The <see cref="Stream"/> containing the file data to send to the remote file system.</param>
		/// <param name="remotePath">The file name to send to the remote file system.</param>
		/// <param name="length">The number of bytes to send to the remote file system.</param>
		/// <param name="callback">The AsyncCallback delegate.</param>
		/// <param name="state">An user-defined object that qualifies or contains information about an asynchronous operation.</param>
		/// <returns>An IAsyncResult that references the asynchronous operation.</returns>
		public IAsyncResult BeginAppendFile(Stream sourceStream, string remotePath, long length, AsyncCallback callback, object state)
		{
			if (sourceStream == null)
			{
				throw new ArgumentNullException("sourceStream", "Stream cannot be null.");
			}
			FileSystemPath.ValidateRemotePath(remotePath, "remotePath");
			// Only -1 is allowed below zero. Zero is allowed, so an append of no bytes passes this
			// check.
			if (length < -1)
			{
				throw new ArgumentOutOfRangeException("length", length, "Argument is out of range of valid values.");
			}
			return BeginInvokeOperation(callback, state, FtpMethodCache.AppendFileFromStream, new object[] { sourceStream, remotePath, length });
		}

		/// <summary>
		/// Begins an asynchronous call to AppendFile.
		/// </summary>
		/// <param name="sourceStream">The <see cref="Stream"/> containing the file data to send to the remote file system.</param>
		/// <param name="remotePath">The file name to send to the remote file system.</param>
		/// <param name="length">The number of bytes to send to the remote file system.</param>
		/// <param name="state">An user-defined object that qualifies or contains information about an asynchronous operation.</param>
		/// <returns>An IAsyncResult that references the asynchronous operation.</returns>
		public IAsyncResult BeginAppendFile(Stream sourceStream, string remotePath, long length, object state)
		{
			return BeginAppendFile(sourceStream, remotePath, length, new AsyncCallback(OnAppendFileCompleted), state);
		}

		/// <summary>
		/// Begins an asynchronous call to AppendFile.
		/// </summary>
		/// <param name="sourceStream">The <see cref="Stream"/> containing the file data to send to the remote file system.</param>
		/// <param name="remotePath">The file name to send to the remote file system.</param>
		/// <param name="length">The number of bytes to send to the remote file system.</param>
		/// <returns>An IAsyncResult that references the asynchronous operation.</returns>
		public IAsyncResult BeginAppendFile(Stream sourceStream, string remotePath, long length)
		{
			return BeginAppendFile(sourceStream, remotePath, length, new AsyncCallback(OnAppendFileCompleted), null);
		}

		/// <summary>
		/// Begins an asynchronous call to AppendFile.
		/// </summary>
		/// <param name="localPath">The local file name to send to the remote file system.</param>
		/// <param name="remotePath">The file name to send to the remote file system.</param>
		/// <param name="localOffset">The offset within local file to begin the upload.</param>
		/// <param name="length">The number of bytes to send to the remote file system.</param>
		/// <param name="callback">The AsyncCallback delegate.</param>
		/// <param name="state">An user-defined object that qualifies or contains information about an asynchronous operation.</param>
		/// <returns>An IAsyncResult that references the asynchronous operation.</returns>
		public IAsyncResult BeginAppendFile(string localPath, string remotePath, long localOffset, long length, AsyncCallback callback, object state)
		{
			FileSystemPath.ValidateLocalPath(localPath, "localPath");
			FileSystemPath.ValidateRemotePath(remotePath, "remotePath");
			// A negative local offset is rejected. Zero starts the upload at the beginning of the
			// local file.
			if (localOffset < 0)
			{
				throw new ArgumentOutOfRangeException("localOffset", localOffset, "Argument is out of range of valid values.");
			}
			if (length < -1)
			{
				throw new ArgumentOutOfRangeException("length", length, "Argument is out of range of valid values.");
			}
			return BeginInvokeOperation(callback, state, FtpMethodCache.AppendFileFromPath, new object[] { localPath, remotePath, localOffset, length });
		}

		/// <summary>
		/// Begins an asynchronous call to AppendFile.
		/// </summary>
		/// <param name="localPath">The local file name to send to the remote file system.</param>
		/// <param name="remotePath">The file name to send to the remote file system.</param>
		/// <param name="localOffset">The offset within local file to begin the upload.</param>
		/// <param name="length">The number of bytes to send to the remote file system.</param>
		/// <param name="state">An user-defined object that qualifies or contains information about an asynchronous operation.</param>
		/// <returns>An IAsyncResult that references the asynchronous operation.</returns>
		public IAsyncResult BeginAppendFile(string localPath, string remotePath, long localOffset, long length, object state)
		{
			return BeginAppendFile(localPath, remotePath, localOffset, length, new AsyncCallback(OnAppendFileCompleted), state);
		}

		/// <summary>
		/// Begins an asynchronous call to AppendFile.
		/// </summary>
		/// <param name="localPath">The local file name to send to the remote file system.</param>
		/// <param name="remotePath">The file name to send to the remote file system.</param>
		/// <param name="localOffset">The offset within local file to begin the upload.</param>
		/// <param name="length">The number of bytes to send to the remote file system.</param>
		/// <returns>An IAsyncResult that references the asynchronous operation.</returns>
		public IAsyncResult BeginAppendFile(string localPath, string remotePath, long localOffset, long length)
		{
			return BeginAppendFile(localPath, remotePath, localOffset, length, new AsyncCallback(OnAppendFileCompleted), null);
		}

		/// <summary>
		/// Completes an asynchronous call to BeginAppendFile.
		/// </summary>
		/// <param name="asyncResult">The result of the corresponding call to BeginAppendFile.</param>
		/// <returns>The total number of bytes uploaded to the remote file system.</returns>
		public long EndAppendFile(IAsyncResult asyncResult)
		{
			// The return value is the number of bytes uploaded, unboxed as a long.
			return (long)EndInvokeOperation(asyncResult, FtpMethodCache.AppendFileFromPath);
		}

		#endregion

		#region Public instance events

		/// <summary>
		/// Occurs after a BeginSetFilePermissions call has been completed.
		/// </summary>
		[Description("Occurs after a BeginSetFilePermissions call has been completed.")]
		public event EventHandler<AsyncMethodCompletedEventArgs> SetFilePermissionsCompleted
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				permissionsCompletedHandler += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				permissionsCompletedHandler -= value;
			}
		}

		/// <summary>
		/// Raises the <see cref="SetFilePermissionsCompleted"/> event.
		/// </summary>
		/// <param name="asyncResult">The event data.</param>
		protected virtual void OnSetFilePermissionsCompleted(IAsyncResult asyncResult)
		{
			// The pattern matches the other completion raisers: nothing is raised when there are
			// no subscribers, and the handlers are marshaled when a synchronizing object is set.
			EventHandler<AsyncMethodCompletedEventArgs> handler = this.permissionsCompletedHandler;
			if (handler != null)
			{
				if (base.SynchronizingObject != null)
				{
					base.SynchronizingObject.BeginInvoke(handler, new object[] { this, new AsyncMethodCompletedEventArgs(asyncResult) });
				}
				else
				{
					handler(this, new AsyncMethodCompletedEventArgs(asyncResult));
				}
			}
		}

		#endregion
	}
}
