using System;
using System.Diagnostics;
using System.Net.Sockets;
using Dalratra.IO;

namespace Dalratra.Net
{
	public partial class SftpFileSystem : FileSystem, IRemoteFileSystem
	{
		#region Public Methods

		/// <summary>
		/// Cancels currently executing transfer or other operation.
		/// </summary>
		/// <param name="state">Operation state passed to FileSystem methods.</param>
		public void Cancel(object state)
		{
			Trace(TraceEventType.Verbose, SftpLogCategory.Info, "Aborting...");
			base.Cancel();
			// With a null state every pending operation is flagged; otherwise only those whose
			// Context is the same object reference as state.
			lock (syncRoot)
  			{
				foreach (PendingOperation operation in operations)
				if (state == null || operation.Context == state)
				{
					operation.Canceled = true;
				}
			}
		}

		/// <summary>
		/// Determines whether the current operation is being canceled.
		/// </summary>
		/// <returns>true if the operation is being canceled; otherwise, false.</returns>
		public override bool IsCanceling()
		{
			return IsCanceling(null);
		}

		/// <summary>
		/// Returns true when the base class reports canceling, or when a matching pending operation
		/// has been flagged by Cancel; a null state matches any operation.
		/// </summary>
		public bool IsCanceling(object state)
		{
			lock (syncRoot)
			{
				if (base.IsCanceling())
				{
					 return true;
				}

				foreach (PendingOperation operation in operations)
				if (state == null || operation.Context == state)
  				{
					if (operation.Canceled)
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Sets up the SFTP session over an already open channel. It fails if the instance is
		/// connected or still connecting, and marks the instance connected before the session is
		/// initialized; a failed start leaves it unconnected, without a session.
		/// </summary>
		internal void InitializeSession(SessionChannel channel)
		{
			RemoteServerOs detectedOs;

			lock (syncRoot)
			{
              	if (state == RemoteFileSystemState.Disposed)
               	{
              		throw new ObjectDisposedException("SftpFileSystem");
              	}

				if (isConnected)
				{
					throw new InvalidOperationException("Already connected to the server.");
				}

				if (isConnecting)
				{
					throw new InvalidOperationException("Already connected to the server.");
				}

				try
				{
					sessionChannel = channel;

					isConnected = true;

					sftpSession = new SftpSession(this, encoding, SftpServerVendor.Unknown);
					sftpSession.ReceivingTimeout = timeout;
					detectedOs = sftpSession.Initialize(sessionChannel);

					// A server OS that is already known is kept; the detected value is used only
					// while it is Unknown.
					if (serverOs == RemoteServerOs.Unknown)
					{
						serverOs = detectedOs;
					}

					ResolveHomeDirectory();
				}
				catch (SocketException exc) { isConnected = false; sftpSession = null; throw ProcessException(exc); }
				catch (Exception exc)
				{
					isConnected = false;
					sftpSession = null;
					ProcessException(exc);
					throw;
				}
			}

			// The Ready state is set outside the lock, and only after the home directory has been
			// resolved without an exception.
			SetState(RemoteFileSystemState.Idle);
		}

		/// <summary>
		/// Changes the current remote directory to the specified path.
		/// </summary>
		/// <param name="remotePath">The remote path.</param>
		/// <exception cref="System.InvalidOperationException">Not authenticated to the server.</exception>
		/// <exception cref="System.ObjectDisposedException">Instance has been disposed.</exception>
		/// <exception cref="SshException">The SSH error occurs.</exception>
		/// <exception cref="SocketException">The connection to server is closed or a socket error occurs.</exception>
		public override void SetCurrentDirectory(string remotePath)
		{
			FileSystemPath.ValidateRemotePathCanBeEmpty(remotePath, "remotePath");

			try
			{
				lock (syncRoot)
				{
					EnsureAuthenticated();

					// "." keeps the current directory and skips resolution and validation
					// entirely.
					if (remotePath != ".")
					{
						remotePath = GetAbsolutePath(remotePath);

						// A trailing slash is added before resolving, so the server resolves the
						// path as a directory.
						if (!remotePath.EndsWith("/"))
						{
							remotePath += "/";
						}

						string directory = sftpSession.RealPath(remotePath);

						if (directory != null)
						{
							remotePath = directory;
						}
						else if (serverSoftware == SftpServerVendor.CoreFtp)
						{
							remotePath = GetAbsolutePath(remotePath);
						}
						else
						{
							throw new SftpException((uint)SftpErrorCode.NoSuchFile, "No such directory.");
						}

						// Trailing slashes are trimmed so the stored path has no trailing slash,
						// except for the root: "/" trims to "", which is turned back into "/".
						remotePath = remotePath.TrimEnd('/');

						if (remotePath.Length == 0)
						{
							remotePath = "/";
						}

						// The resolved path must also exist as a directory; a file target is
						// rejected with the same error as a missing path.
						SftpFileInfo info = sftpSession.GetFileInfo(remotePath, true, true, true, serverOs);
						if (!info.IsDirectory)
						{
							throw new SftpException((uint)SftpErrorCode.NoSuchFile, "No such directory.");
						}

						currentDirectory = remotePath;
					}
				}
			}
			catch (SocketException exc) { throw ProcessException(exc); }
			catch (SshException exc) { throw ProcessException(exc); }
			catch (Exception exc)
			{
				ProcessException(exc);
				throw;
			}
		}

		/// <summary>
		/// Requires a session, not just a connection: sftpSession is set only by
		/// InitializeSession.
		/// </summary>
		private void EnsureAuthenticated()
		{
			if (state == RemoteFileSystemState.Disposed)
			{
				throw new ObjectDisposedException("SftpFileSystem");
			}

			if (sftpSession == null)
			{
				throw new InvalidOperationException("Not authenticated to the server.");
			}
		}

		private void EnsureConnected()
		{
			if (state == RemoteFileSystemState.Disposed)
			{
				throw new ObjectDisposedException("SftpFileSystem");
			}

			if (!isConnected)
			{
				throw new InvalidOperationException("Not connected to the server.");
			}
		}

		/// <summary>
		/// Connects to specified SFTP server.
		/// Port number 22 is used.
		/// </summary>
		/// <param name="serverName">Hostname or IP address of the SFTP server.</param>
		public void Connect(string serverName)
		{
			ConnectWithOptions(serverName, SftpFileSystem.DefaultPort, null);
		}

		/// <summary>
		/// Connects to specified SFTP server using specified port.
		/// </summary>
		/// <param name="serverName">Hostname or IP address of the SFTP server.</param>
		/// <param name="serverPort">Port number of the SFTP server.</param>
		/// <exception cref="System.ArgumentNullException"><paramref name="serverName" /> cannot be null or empty.</exception>
		/// <exception cref="System.ArgumentOutOfRangeException">Valid values are between 1 and UInt16.MaxValue.
		/// <para>Parameter name: serverPort</para></exception>
		/// <exception cref="System.ArgumentException">Invalid hostname.
		/// <para>Parameter name: serverName</para></exception>
		/// <exception cref="System.InvalidOperationException">Already connecting to the server.</exception>
		/// <exception cref="System.InvalidOperationException">Already connected to the server.</exception>
		/// <exception cref="System.ObjectDisposedException">Instance has been disposed.</exception>
		/// <exception cref="ProxySocketException">SOCKS or HTTP proxy error occurs.</exception>
		/// <exception cref="SshException">SSH error occurs.</exception>
		/// <exception cref="SocketException">Socket error occurs.</exception>
		public void Connect(string serverName, int serverPort)
		{
			ConnectWithOptions(serverName, serverPort, null);
		}

		/// <summary>
		/// Connects to the server using specified parameters in form of the array. Index 0 is
		/// server name (string) and index 1 is port number (integer).
		/// </summary>
		/// <param name="parameters">Array containing server name (string) and port number (integer).</param>
		/// <exception cref="System.ArgumentNullException"><paramref name="parameters" /> cannot be null or empty.</exception>
		/// <exception cref="System.ArgumentException">List must contain exactly two items (hostname and port number).</exception>
		/// <exception cref="System.ArgumentOutOfRangeException">Port must be between 1 and UInt16.MaxValue.</exception>
		/// <exception cref="System.ArgumentException">Invalid hostname.
		/// <para>Parameter name: serverName</para></exception>
		/// <exception cref="System.InvalidOperationException">Already connecting to the server.</exception>
		/// <exception cref="System.InvalidOperationException">Already connected to the server.</exception>
		/// <exception cref="System.ObjectDisposedException">Instance has been disposed.</exception>
		/// <exception cref="ProxySocketException">SOCKS or HTTP proxy error occurs.</exception>
		/// <exception cref="SshException">SSH error occurs.</exception>
		/// <exception cref="SocketException">Socket error occurs.</exception>
		public void Connect(object[] parameters)
		{
			string serverName;
			int serverPort;

			if (parameters == null)
			{
				throw new ArgumentNullException("parameters");
			}

			if (parameters.Length != 2)
			{
				throw new ArgumentException("First item must be server address and the second item must be port number", "parameters");
			}

			try
			{
				// A wrong element type raises InvalidCastException, and a null port raises
				// NullReferenceException; both are reported as the same ArgumentException.
				serverName = (string) parameters[0];
				serverPort = (int) parameters[1];
			}
			catch
			{
				throw new ArgumentException("First item must be server address and the second item must be port number", "parameters");
			}

			Connect(serverName, serverPort);
		}

		internal void ConnectWithOptions(string serverName, int serverPort, ConnectOptions options)
		{

			if (serverName == null)
			{
				throw new ArgumentNullException("serverName", "Hostname cannot be null.");
			}
			serverName = serverName.Trim();

			if (serverName.Length == 0)
			{
				throw new ArgumentException("Hostname cannot be empty.", "serverName");
			}

			if (!HostNameValidator.IsValid(serverName))
			{
				throw new ArgumentException("Hostname is invalid.", "serverName");
			}

			// Valid ports are 1 to 65535.
			if (serverPort <= 0 || serverPort > ushort.MaxValue)
			{
				throw new ArgumentOutOfRangeException("serverPort", serverPort, "Port is out of range of valid values.");
			}

			// Compression is turned off only when no options were passed; options supplied by the
			// caller are used as given, even when enableCompression is false.
			if (options == null && !enableCompression)
			{
				options = new ConnectOptions();
				options.EnableCompression = false;
			}
			// isConnecting is set under the lock so a second concurrent connect fails; a refused
			// call throws before the try, so it leaves the running or live connection alone. The
			// finally block clears isConnecting again on both success and failure.
			lock (syncRoot)
			{
				if (state == RemoteFileSystemState.Disposed)
				{
					throw new ObjectDisposedException("SftpFileSystem");
				}

				if (isConnecting)
				{
					throw new InvalidOperationException("Already connecting to the server.");
				}

				if (isConnected)
				{
					throw new InvalidOperationException("Already connected to the server.");
				}

				isConnecting = true;
			}
			try{
			connectionParameters = new object[] { serverName, serverPort };

			SetState(RemoteFileSystemState.Connecting);

			ProxySettings proxy = proxySettings;
			WebProxyEx webProxy = proxy as WebProxyEx;
			// A proxy that bypasses this host is replaced by a default WebProxyEx, so the
			// connection is made through that instead of the configured proxy.
			if (proxy == null || (webProxy != null && webProxy.IsBypassed(serverName, serverPort)))
			{
				proxy = new WebProxyEx();
			}

			// The log shows the configured proxySettings, not the substituted one, so a bypassed
			// host still logs the configured proxy.
			string proxyString = proxySettings == null ? "NONE" : proxySettings.ToString();
			Trace(TraceEventType.Information, SftpLogCategory.Info,
				"Connecting to {0}:{1} through proxy {4} [{2} v{3} (Evaluation Version)].",
				serverName, serverPort, "RennoTo", GetType().Assembly.GetName().Version, proxyString);

			SessionChannel channel = proxy.Connect();
			channel.Timeout = timeout;
			channel.Connect(serverName, serverPort);

			server = serverName;
			port = serverPort;

			SftpClientSession session = new SftpClientSession(channel);
			session.OnAuthenticationBanner(new BannerEventHandler(OnBanner));
			session.OnHostKeyVerifying(new HostKeyVerifyingEventHandler(OnHostKeyVerifying));
			session.OnPasswordChangeRequest(new PasswordChangeRequestEventHandler(OnPasswordChangeRequest));
			session.Timeout = timeout;
			session.Options = options;
			session.Connect();

			clientSession = session;

			isConnected = true;

			Trace(TraceEventType.Information, SftpLogCategory.Info,
				"Server: {0}, Host key: {1} - {2}",
				session.RemoteHost,
				session.RemoteHostKeyType,
				session.RemoteHostKeyFingerprint);

			string serverIdentifier = session.ServerIdentifier;

			// The order of these checks matters: "WeOnlyDo 1" must be tested before the plain
			// "WeOnlyDo" match, or every WeOnlyDo server would be classed as WeOnlyDo2. Servers
			// matching none of these strings leave serverSoftware unchanged.
			if (serverIdentifier.IndexOf("sshlib: WinSSHD 4") >= 0)
			{
				serverSoftware = SftpServerVendor.BitVise;
			}
			else if (serverIdentifier.IndexOf("sshlib: WinSSHD 3") >= 0)
			{
				serverSoftware = SftpServerVendor.BitVise;
			}
			else if (serverIdentifier.IndexOf("sshlib: GlobalScape") >= 0)
			{
				serverSoftware = SftpServerVendor.GlobalScape;
			}
			else if (serverIdentifier.IndexOf("sshlib: GlobalSCAPE") >= 0)
			{
				serverSoftware = SftpServerVendor.GlobalScape;
			}
			else if (serverIdentifier.IndexOf("WeOnlyDo 1") >= 0)
			{
				serverSoftware = SftpServerVendor.WeOnlyDo1;
			}
			else if (serverIdentifier.IndexOf("WeOnlyDo") >= 0)
			{
				serverSoftware = SftpServerVendor.WeOnlyDo2;
			}
			else if (serverIdentifier.IndexOf("FTPshellSSH") >= 0)
			{
				serverSoftware = SftpServerVendor.ShellFtp;
			}
			else if (serverIdentifier.IndexOf("-OpenSSH") >= 0)
			{
				serverSoftware = SftpServerVendor.OpenSsh;
			}
			else if (serverIdentifier.IndexOf("WS_FTP") >= 0)
			{
				serverSoftware = SftpServerVendor.WsFtp;
			}
			else if (serverIdentifier.IndexOf("CoreFTP") >= 0)
			{
				serverSoftware = SftpServerVendor.CoreFtp;
			}
			else if (serverIdentifier.IndexOf("JSCAPE") >= 0)
			{
				serverSoftware = SftpServerVendor.JScape;
			}
			else if (serverIdentifier.IndexOf("mod-sftp") >= 0)
			{
				serverSoftware = SftpServerVendor.ModSftp;
			}

			SetState(RemoteFileSystemState.Connected);

			}
			catch (ProxySocketException exc) { CloseSession(); throw ProcessException(exc); }
			catch (SocketException exc) { CloseSession(); throw ProcessException(exc); }
			catch (SshException exc) { CloseSession(); throw ProcessException(exc); }
			catch (Exception exc)
			{
				// Any failure after the socket opens closes the partial session before the
				// exception is passed on, so a later Connect does not see isConnected already set.
				CloseSession();
				ProcessException(exc);
				throw;
			}
			finally
			{
				lock (syncRoot)
				{
					isConnecting = false;
				}
			}
		}

		/// <summary>
		/// Creates the directory.
		/// </summary>
		/// <param name="remotePath">The remote path.</param>
		/// <exception cref="System.InvalidOperationException">Not authenticated to the server.</exception>
		/// <exception cref="SshException">The SSH error occurs.</exception>
		/// <exception cref="SocketException">The connection to server is closed or a socket error occurs.</exception>
		public override void CreateDirectory(string remotePath)
		{
			FileSystemPath.ValidateRemotePath(remotePath, "remotePath");

			SftpSession session;
			string path;

			try
			{
				lock (syncRoot)
				{
					EnsureAuthenticated();
					// The session is copied under the lock, so the remote call below runs without
					// holding syncRoot.
					session = sftpSession;

					// A relative path is joined to the current directory with exactly one
					// separator. For example, "/home" with "a" gives "/home/a", and "/" with "a"
					// gives "/a".
					if (!remotePath.StartsWith("/"))
					{
						if (currentDirectory.EndsWith("/"))
						{
							remotePath = currentDirectory + remotePath;
						}
						else
						{
							remotePath = currentDirectory + '/' + remotePath;
						}
					}
				}

				session.CreateDirectory(remotePath);
				path = remotePath;

				// The new directory is checked by resolving it. CoreFTP and mod-sftp may return
				// null even after a successful create, so a null result is not treated as an error
				// for them.
				remotePath = session.RealPath(path);

				if (remotePath == null && serverSoftware != SftpServerVendor.CoreFtp && serverSoftware != SftpServerVendor.ModSftp)
				{
					throw new SftpException((uint)SftpErrorCode.NoSuchFile, "No such directory.");
				}
			}
			catch (SocketException exc) { throw ProcessException(exc); }
			catch (SshException exc) { throw ProcessException(exc); }
			catch (Exception exc)
			{
				ProcessException(exc);
				throw;
			}
		}

		/// <summary>
		/// Deletes the file.
		/// </summary>
		/// <param name="remotePath">The remote path.</param>
		/// <exception cref="System.InvalidOperationException">Not authenticated to the server.</exception>
		/// <exception cref="SshException">The SSH error occurs.</exception>
		/// <exception cref="SocketException">The connection to server is closed or a socket error occurs.</exception>
		public override void DeleteFile(string remotePath)
		{
			FileSystemPath.ValidateRemotePath(remotePath, "remotePath");

			try
			{
				SftpSession session;

				lock (syncRoot)
				{
					EnsureAuthenticated();
					session = sftpSession;

					remotePath = GetAbsolutePath(remotePath);
				}

				session.DeleteFile(remotePath);
			}
			catch (SocketException exc) { throw ProcessException(exc); }
			catch (SshException exc) { throw ProcessException(exc); }
			catch (Exception exc)
			{
				ProcessException(exc);
				throw;
			}
		}

		private void ResolveHomeDirectory()
		{
			string path = null;

			currentDirectory = "/";

			// WeOnlyDo servers keep "/" as the starting directory without being asked for it.
			if (serverSoftware == SftpServerVendor.WeOnlyDo1 || serverSoftware == SftpServerVendor.WeOnlyDo2)
			{
				return;
			}

			path = sftpSession.RealPath(".");

			// If the home directory cannot be resolved, "/" is kept and only a warning is logged;
			// the connection still succeeds.
			if (path == null)
			{
				this.Trace(TraceEventType.Warning, SftpLogCategory.Info, "Cannot determine default directory. Home directory of this user may be incorrectly set on the SFTP server.");
				return;
			}

			path = path.TrimEnd('/');

			// A home directory of "/" trims to an empty string, so the "/" default stays in place.
			if (path.Length > 0)
			{
				currentDirectory = path;
			}

			this.Trace(TraceEventType.Information, SftpLogCategory.Info, "Current directory: \"{0}\"", currentDirectory);
		}


		/// <summary>
		/// Determines whether the specified directory exists.
		/// </summary>
		/// <param name="remotePath">The remote path.</param>
		/// <exception cref="System.InvalidOperationException">Not authenticated to the server.</exception>
		/// <exception cref="SocketException">The connection to server is closed or a socket error occurs.</exception>
		public override bool DirectoryExists(string remotePath)
		{
			// A null result, meaning the path was not found, is reported as "does not exist"
			// rather than as an error.
			SftpFileInfo info = GetFileInfo(remotePath, false, true);
			if (info == null)
			{
				return false;
			}

			return info.IsDirectory;
		}

		/// <summary>
		/// Disconnects this instance.
		/// </summary>
		public void Disconnect()
		{
			lock (syncRoot)
			{
				// CloseSession is called under syncRoot, so a disconnect cannot interleave with
				// another operation's locked section.
				CloseSession();
			}
		}

		#endregion Public Methods
	}
}
