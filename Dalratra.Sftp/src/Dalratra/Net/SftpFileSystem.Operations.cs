using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using Dalratra.IO;

namespace Dalratra.Net
{
	public partial class SftpFileSystem : FileSystem, IRemoteFileSystem
	{
		#region Session

		/// <summary>
		/// The transport channel an SFTP session was started on with InitializeSession.
		/// </summary>
		private SessionChannel sessionChannel;

		/// <summary>
		/// The "sftp" subsystem channel opened by Authenticate.
		/// </summary>
		private ShellChannel shellChannel;

		private void InitializeClient()
		{
			state = RemoteFileSystemState.Disconnected;
		}

		/// <summary>
		/// Drops the session objects after the channels have been closed.
		/// </summary>
		private void ReleaseResources()
		{
			sftpSession = null;
			shellChannel = null;
			clientSession = null;
			sessionChannel = null;
		}

		/// <summary>
		/// Probes the SSH socket: null while it is open, otherwise the error that closed it.
		/// </summary>
		private SocketException CheckConnection()
		{
			try
			{
				Socket socket = clientSession.Socket;
				if (socket.Poll(0, SelectMode.SelectRead) && socket.Available == 0)
					return new SocketException((int)SocketError.ConnectionReset);
				return null;
			}
			catch (SocketException e)
			{
				return e;
			}
			catch (ObjectDisposedException)
			{
				return new SocketException((int)SocketError.NotConnected);
			}
		}

		/// <summary>
		/// Turns transport errors (socket, proxy, SSH) into an SftpException that keeps the
		/// original as inner exception; other exceptions are returned unchanged.
		/// </summary>
		protected override Exception ProcessException(Exception x)
		{
			SftpExceptionStatus status;
			SshException sshException = x as SshException;
			if (sshException != null)
			{
				switch (sshException.Status)
				{
					case Dalratra.SecureShell.SshExceptionStatus.Timeout: status = SftpExceptionStatus.Timeout; break;
					case Dalratra.SecureShell.SshExceptionStatus.ConnectionClosed: status = SftpExceptionStatus.ConnectionClosed; break;
					case Dalratra.SecureShell.SshExceptionStatus.ProtocolError: status = SftpExceptionStatus.ProtocolError; break;
					case Dalratra.SecureShell.SshExceptionStatus.ConnectionFailed: status = SftpExceptionStatus.ConnectionFailed; break;
					default: status = SftpExceptionStatus.OperationFailed; break;
				}
			}
			else if (x is SocketException)
				status = ((SocketException)x).SocketErrorCode == SocketError.HostNotFound ? SftpExceptionStatus.UnknownHost : SftpExceptionStatus.SocketError;
			else if (x is ProxySocketException)
				status = SftpExceptionStatus.ConnectionFailed;
			else
				return x;

			TraceInternal(TraceEventType.Error, SftpLogCategory.Info, "{0}", new object[] { x.Message });
			return new SftpException(x.Message, status, x);
		}

		#endregion

		#region Authentication

		/// <summary>
		/// Authenticates with a password and opens the SFTP session.
		/// </summary>
		public void Authenticate(string userName, string password)
		{
			if (password == null)
				throw new ArgumentNullException("password");
			Authenticate(userName, password, null, null);
		}

		/// <summary>
		/// Authenticates a user of another domain ("domain\user") with a password.
		/// </summary>
		public void Authenticate(string userName, string password, string domain)
		{
			if (password == null)
				throw new ArgumentNullException("password");
			AuthenticateCore(string.IsNullOrEmpty(domain) ? userName : domain + "\\" + userName, password, null, null);
			authenticationParameters = new object[] { userName, password, domain };
		}

		/// <summary>
		/// Authenticates with a password, a private key (key text or key file path) or both.
		/// </summary>
		public void Authenticate(string userName, string password, string privateKey, string privateKeyPassphrase)
		{
			AuthenticateCore(userName, password, privateKey, privateKeyPassphrase);
			authenticationParameters = new object[] { userName, password, privateKey, privateKeyPassphrase };
		}

		/// <summary>
		/// Authenticates with what GetAuthenticationParameters returned: 2, 3 or 4 strings.
		/// </summary>
		public void Authenticate(object[] parameters)
		{
			if (parameters == null)
				throw new ArgumentNullException("parameters");
			switch (parameters.Length)
			{
				case 2: Authenticate((string)parameters[0], (string)parameters[1]); break;
				case 3: Authenticate((string)parameters[0], (string)parameters[1], (string)parameters[2]); break;
				case 4: Authenticate((string)parameters[0], (string)parameters[1], (string)parameters[2], (string)parameters[3]); break;
				default: throw new ArgumentException("List must contain user name, password and optionally domain or private key and passphrase.", "parameters");
			}
		}

		private void AuthenticateCore(string userName, string password, string privateKey, string privateKeyPassphrase)
		{
			if (userName == null)
				throw new ArgumentNullException("userName");
			if (userName.Length == 0)
				throw new ArgumentException("String cannot have zero length.", "userName");
			if (password == null && privateKey == null)
				throw new ArgumentException("Either private key or password must be specified.");

			try
			{
				lock (syncRoot)
				{
					EnsureConnected();
					if (sftpSession != null)
						throw new InvalidOperationException("Already authenticated.");

					clientSession.Authenticate(userName, password, privateKey, privateKeyPassphrase);
					this.userName = userName;
					InitializeSession();
				}
			}
			// A failed login ends the SSH connection, as a failed connect does.
			catch (SocketException exc) { CloseSession(); throw ProcessException(exc); }
			catch (SshException exc) { CloseSession(); throw ProcessException(exc); }
			catch (Exception exc)
			{
				ProcessException(exc);
				throw;
			}

			SetState(RemoteFileSystemState.Idle);
		}

		#endregion

		#region Tracing

		internal void Trace(TraceEventType type, SftpLogCategory category, string format, params object[] args)
		{
			TraceInternal(type, category, format, args);
		}

		internal void TraceInternal(TraceEventType type, SftpLogCategory category, string format, object[] args)
		{
			string message = args == null || args.Length == 0 ? format : string.Format(CultureInfo.InvariantCulture, format, args);
			Dalratra.Net.Diagnostics.NetTrace.WriteLine(null, this, type, UniqueId, message, category.ToString());
		}

		/// <summary>
		/// Logs a request that was sent and reports it through CommandResponse.
		/// </summary>
		internal void Trace(ResponsePacket request)
		{
			string command = request.ToString();
			TraceInternal(TraceEventType.Verbose, SftpLogCategory.Command, "{0}", new object[] { command });
			OnCommandResponse(new CommandResponseEventArgs(command, null));
		}

		/// <summary>
		/// Logs the reply to a request of the given type and reports it through CommandResponse.
		/// </summary>
		internal void Trace(Type requestType, ResponsePacket reply)
		{
			string response = reply.ToString();
			TraceInternal(TraceEventType.Verbose, SftpLogCategory.Response, "{0} <- {1}", new object[] { response, requestType.Name });
			OnCommandResponse(new CommandResponseEventArgs(null, response));
		}

		#endregion

		#region Paths and file information

		/// <summary>
		/// Makes a remote path absolute against the current directory.
		/// </summary>
		private string GetAbsolutePath(string path)
		{
			path = FileSystemPath.NormalizePath(path);
			if (path.StartsWith("/"))
				return path;
			return FileSystemPath.Combine(currentDirectory, path);
		}

		/// <summary>
		/// Takes the session and the absolute path under the lock, after checking authentication.
		/// </summary>
		private SftpSession GetSession(ref string remotePath)
		{
			lock (syncRoot)
			{
				EnsureAuthenticated();
				if (remotePath != null)
					remotePath = GetAbsolutePath(remotePath);
				return sftpSession;
			}
		}

		public override string GetCurrentDirectory()
		{
			lock (syncRoot)
			{
				EnsureAuthenticated();
				return currentDirectory;
			}
		}

		/// <summary>
		/// Gets information about a remote file without following a symbolic link.
		/// </summary>
		public override IFileInfo GetFileInfo(string remotePath)
		{
			return GetFileInfo(remotePath, true, false);
		}

		/// <summary>
		/// Stats a remote path; a missing path gives null unless throwIfMissing is set.
		/// </summary>
		private SftpFileInfo GetFileInfo(string remotePath, bool throwIfMissing, bool followLinks)
		{
			FileSystemPath.ValidateRemotePath(remotePath, "remotePath");
			try
			{
				SftpSession session = GetSession(ref remotePath);
				return session.GetFileInfo(remotePath, followLinks, throwIfMissing, true, serverOs);
			}
			catch (SocketException exc) { throw ProcessException(exc); }
			catch (SshException exc) { throw ProcessException(exc); }
			catch (Exception exc)
			{
				ProcessException(exc);
				throw;
			}
		}

		public override bool FileExists(string remotePath)
		{
			SftpFileInfo info = GetFileInfo(remotePath, false, true);
			return info != null && !info.IsDirectory;
		}

		public override long GetFileLength(string remotePath)
		{
			return GetFileInfo(remotePath, true, true).Length;
		}

		public override DateTime GetLastWriteTime(string remotePath)
		{
			return GetFileInfo(remotePath, true, true).LastWriteTime;
		}

		#endregion

		#region Listing

		public override IFileInfoCollection ListDirectory()
		{
			return ListDirectoryCore(string.Empty, null, false);
		}

		public override IFileInfoCollection ListDirectory(SearchCondition searchCondition)
		{
			return ListDirectoryCore(string.Empty, searchCondition, false);
		}

		public override IFileInfoCollection ListDirectory(SearchCondition searchCondition, bool alwaysIncludeDirectories)
		{
			return ListDirectoryCore(string.Empty, searchCondition, alwaysIncludeDirectories);
		}

		public override IFileInfoCollection ListDirectory(string remotePath)
		{
			return ListDirectoryCore(remotePath, null, false);
		}

		public override IFileInfoCollection ListDirectory(string remotePath, SearchCondition searchCondition)
		{
			return ListDirectoryCore(remotePath, searchCondition, false);
		}

		public override IFileInfoCollection ListDirectory(string remotePath, SearchCondition searchCondition, bool alwaysIncludeDirectories)
		{
			return ListDirectoryCore(remotePath, searchCondition, alwaysIncludeDirectories);
		}

		public override string[] ListName()
		{
			return ListName(string.Empty);
		}

		/// <summary>
		/// Gets the names of the entries of a remote directory.
		/// </summary>
		public override string[] ListName(string remotePath)
		{
			SftpFileInfoCollection list = ListDirectoryCore(remotePath, null, false);
			string[] names = new string[list.Count];
			for (int i = 0; i < names.Length; i++)
				names[i] = list[i].Name;
			return names;
		}

		public override string[] ListRawName()
		{
			return ListRawName(string.Empty);
		}

		/// <summary>
		/// Gets the "ls -l" lines of the entries of a remote directory.
		/// </summary>
		public override string[] ListRawName(string remotePath)
		{
			SftpFileInfoCollection list = ListDirectoryCore(remotePath, null, false);
			string[] lines = new string[list.Count];
			for (int i = 0; i < lines.Length; i++)
				lines[i] = list[i].LongName;
			return lines;
		}

		/// <summary>
		/// Reads a remote directory ("." and ".." left out), raising Listing for each entry;
		/// directories pass the condition when alwaysIncludeDirectories is set.
		/// </summary>
		private SftpFileInfoCollection ListDirectoryCore(string remotePath, SearchCondition searchCondition, bool alwaysIncludeDirectories)
		{
			FileSystemPath.ValidateRemotePathCanBeEmpty(remotePath, "remotePath");
			try
			{
				SftpSession session = GetSession(ref remotePath);
				StatusReply status;
				SftpHandle handle = session.OpenDirectory(remotePath, true, out status);
				SftpFileInfoCollection list = new SftpFileInfoCollection();
				bool done = false;
				try
				{
					SftpFileInfo[] names;
					while (!done && (names = session.ReadDirectory(handle, remotePath)) != null)
					{
						foreach (SftpFileInfo item in names)
						{
							if (item.Name == "." || item.Name == "..")
								continue;
							SftpListingEventArgs e = new SftpListingEventArgs(item.LongName, item);
							OnListing(e);
							if (e.Cancel)
							{
								done = true;
								break;
							}
							if (e.Skip || e.File == null)
								continue;
							if ((alwaysIncludeDirectories && e.File.IsDirectory) || e.File.Matches(searchCondition))
								list.Add(e.File);
						}
					}
					done = true;
				}
				finally
				{
					CloseHandle(session, handle, !done);
				}
				return list;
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
		/// Closes a handle; after a failure, errors of the close itself are dropped so the first
		/// error is the one reported.
		/// </summary>
		private static void CloseHandle(SftpSession session, SftpHandle handle, bool failed)
		{
			if (!failed)
			{
				session.Close(handle, false);
				return;
			}
			try
			{
				session.Close(handle, true);
			}
			catch (Exception)
			{
			}
		}

		#endregion

		#region File operations

		public override void DeleteDirectory(string remotePath)
		{
			FileSystemPath.ValidateRemotePath(remotePath, "remotePath");
			try
			{
				GetSession(ref remotePath).RemoveDirectory(remotePath);
			}
			catch (SocketException exc) { throw ProcessException(exc); }
			catch (SshException exc) { throw ProcessException(exc); }
			catch (Exception exc)
			{
				ProcessException(exc);
				throw;
			}
		}

		public override void Rename(string remotePath, string newRemotePath)
		{
			FileSystemPath.ValidateRemotePath(remotePath, "remotePath");
			FileSystemPath.ValidateRemotePath(newRemotePath, "newRemotePath");
			try
			{
				SftpSession session = GetSession(ref remotePath);
				GetSession(ref newRemotePath);
				session.Rename(remotePath, newRemotePath);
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
		/// Sets the attributes of the files under a directory (and of the subdirectories and
		/// their files when recursive and no condition is given).
		/// </summary>
		private void SetMultipleFilesAttributesInternal(string remotePath, SftpFileAttributes attributes, bool recursive, SearchCondition searchCondition)
		{
			foreach (SftpFileInfo item in ListDirectoryCore(remotePath, null, false))
			{
				CheckForCancelation();
				if (item.IsDirectory)
				{
					if (!recursive)
						continue;
					SetMultipleFilesAttributesInternal(item.FullName, attributes, true, searchCondition);
					if (searchCondition == null)
						SetFileAttributes(item.FullName, attributes);
				}
				else if (item.Matches(searchCondition))
				{
					SetFileAttributes(item.FullName, attributes);
				}
			}
		}

		#endregion
	}
}
