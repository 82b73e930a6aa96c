using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Dalratra.IO;
using Dalratra.Licensing.Scp;


namespace Dalratra.Net
	{
	/// <summary>
	/// Copies files to and from an SSH server with the SCP protocol. Each transfer runs the remote
	/// "scp" program over an exec channel of the SSH session: "scp -t" when the server is the sink,
	/// "scp -f" when it is the source.
	/// </summary>
	public class ScpFileSystem : IDisposable
		{
		private static readonly byte[] FileMode = Encoding.ASCII.GetBytes("0644");
		private static readonly byte[] DirectoryMode = Encoding.ASCII.GetBytes("0755");

		private readonly object syncRoot = new object();
		private readonly Encoding encoding = Encoding.UTF8;
		private readonly int timeout = 60000;
		private SftpClientSession session;
		private bool isConnecting;
		private bool isConnected;
		private bool isAuthenticated;
		private bool disposed;

		/// <summary>
		/// The licence is checked first; an expired trial throws DalratraLicenseException.
		/// </summary>
		public ScpFileSystem()
			{
			DalratraLicenseManager.VerifyLicense();
			}

		#region Connection

		/// <summary>
		/// Connects to the SSH server.
		/// </summary>
		public void Connect(string serverName, int serverPort)
			{
			if(serverName==null)
				throw new ArgumentNullException("serverName", "Hostname cannot be null.");
			if(serverPort<=0 || serverPort>ushort.MaxValue)
				throw new ArgumentOutOfRangeException("serverPort", serverPort, "Port is out of range of valid values.");

			lock(syncRoot)
				{
				CheckDisposed();
				if(isConnecting)
					throw new InvalidOperationException(ErrorMessages.AlreadyConnectingMessage);
				if(isConnected)
					throw new InvalidOperationException(ErrorMessages.AlreadyConnectedMessage);
				isConnecting=true;
				}

			try
				{
				SessionChannel channel=new WebProxyEx().Connect();
				channel.Timeout=timeout;
				channel.Connect(serverName, serverPort);

				SftpClientSession newSession=new SftpClientSession(channel);
				newSession.Timeout=timeout;
				newSession.Connect();

				session=newSession;
				isConnected=true;
				}
			catch(SshException e)
				{
				throw new ScpException(e);
				}
			finally
				{
				isConnecting=false;
				}
			}

		/// <summary>
		/// Logs in with a password and/or a private key (file path or key text) and its passphrase.
		/// </summary>
		public void Authenticate(string userName, string password, string privateKey, string privateKeyPassphrase)
			{
			if(userName==null)
				throw new ArgumentNullException("userName");
			if(password==null && privateKey==null)
				throw new ArgumentException(ErrorMessages.KeyOrPasswordRequiredMessage);

			SftpClientSession current;
			lock(syncRoot)
				{
				CheckDisposed();
				if(!isConnected)
					throw new InvalidOperationException(ErrorMessages.NotConnectedMessage);
				if(isAuthenticated)
					throw new InvalidOperationException(ErrorMessages.AlreadyAuthenticatedMessage);
				current=session;
				}

			try
				{
				current.Authenticate(userName, password, privateKey, privateKeyPassphrase);
				isAuthenticated=true;
				}
			catch(SshException e)
				{
				// SSH.NET ends the connection when a login fails.
				Disconnect();
				throw new ScpException(e);
				}
			}

		/// <summary>
		/// Logs in with a private key (file path or key text) and its passphrase.
		/// </summary>
		public void Authenticate(string userName, string privateKey, string privateKeyPassphrase)
			{
			Authenticate(userName, null, privateKey, privateKeyPassphrase);
			}

		public void Disconnect()
			{
			lock(syncRoot)
				{
				SftpClientSession current=session;
				session=null;
				isConnected=false;
				isAuthenticated=false;
				if(current!=null)
					current.Disconnect();
				}
			}

		public void Dispose()
			{
			lock(syncRoot)
				{
				if(disposed)
					return;
				disposed=true;
				}
			Disconnect();
			}

		#endregion

		#region Transfers

		/// <summary>
		/// Downloads a remote file into the stream; returns the number of bytes.
		/// </summary>
		public long DownloadFile(string remotePath, Stream outputStream)
			{
			FileSystemPath.ValidateRemotePath(remotePath, "remotePath");
			if(outputStream==null)
				throw new ArgumentNullException("outputStream");

			long length=0;
			Run(ScpDirection.Source, remotePath, false, delegate(ScpChannel channel)
				{
				channel.SendAck();
				int code=channel.ReadByte();
				// A time record (sent for "-p") comes before the file; it is acknowledged and
				// skipped.
				if(code==(int)ScpCommandKind.SetTime)
					{
					channel.ReadLine();
					channel.SendAck();
					code=channel.ReadByte();
					}
				if(code!=(int)ScpCommandKind.CreateFile)
					{
					channel.CheckResponse(code);
					throw new ScpException("Unexpected SCP record " + ScpCommand.FormatCode((ScpCommandKind)code) + ".", ScpExceptionStatus.InvalidResponse);
					}

				// "C<mode> <length> <name>"
				string[] fields=channel.ReadLine().Split(new char[] { ' ' }, 3);
				if(fields.Length<3 || !long.TryParse(fields[1], out length))
					throw new ScpException("Invalid SCP file record.", ScpExceptionStatus.InvalidResponse);
				channel.SendAck();

				byte[] buffer=new byte[32768];
				for(long left=length; left>0; )
					{
					int n=channel.Read(buffer, 0, (int)Math.Min(buffer.Length, left));
					outputStream.Write(buffer, 0, n);
					left-=n;
					}
				channel.ReadAck();
				channel.SendAck();
				});
			return length;
			}

		/// <summary>
		/// Downloads a remote file to a local path; returns the number of bytes.
		/// </summary>
		public long DownloadFile(string remotePath, string localPath)
			{
			if(localPath==null)
				throw new ArgumentNullException("localPath");
			using(FileStream stream=File.Create(localPath))
				return DownloadFile(remotePath, stream);
			}

		/// <summary>
		/// Uploads the rest of the stream (from its position) to the remote path; the stream must be
		/// seekable so that its length is known.
		/// </summary>
		public long UploadFile(Stream sourceStream, string remotePath)
			{
			if(sourceStream==null)
				throw new ArgumentNullException("sourceStream");
			FileSystemPath.ValidateRemotePath(remotePath, "remotePath");
			if(!sourceStream.CanSeek)
				throw new ArgumentException(ErrorMessages.UnknownStreamLengthMessage, "sourceStream");

			long length=sourceStream.Length-sourceStream.Position;
			string name=remotePath.Substring(remotePath.LastIndexOf('/')+1);
			Run(ScpDirection.Sink, remotePath, false, delegate(ScpChannel channel)
				{
				channel.ReadAck();
				channel.SendFile(sourceStream, length, name);
				});
			return length;
			}

		/// <summary>
		/// Uploads a local file to the remote path; returns the number of bytes.
		/// </summary>
		public long UploadFile(string localPath, string remotePath)
			{
			if(localPath==null)
				throw new ArgumentNullException("localPath");
			using(FileStream stream=File.OpenRead(localPath))
				return UploadFile(stream, remotePath);
			}

		/// <summary>
		/// Uploads the files of a local directory (and its subdirectories when the options are
		/// recursive) that match the options' search condition into the remote directory.
		/// </summary>
		public void UploadFiles(string localDirectoryPath, string remoteDirectoryPath, TransferOptions options)
			{
			UploadFiles(localDirectoryPath, (IFileInfo[])null, remoteDirectoryPath, options);
			}

		/// <summary>
		/// Uploads the named files and directories of a local directory.
		/// </summary>
		public void UploadFiles(string localDirectoryPath, string[] localFilesToTransfer, string remoteDirectoryPath, TransferOptions options)
			{
			if(localFilesToTransfer==null)
				throw new ArgumentNullException("localFilesToTransfer");
			IFileInfo[] files=new IFileInfo[localFilesToTransfer.Length];
			for(int i=0; i<files.Length; i++)
				{
				string path=Path.Combine(localDirectoryPath, localFilesToTransfer[i]);
				files[i]=DiskFileSystem.Default.GetFileInfo(path);
				if(files[i]==null)
					throw new FileNotFoundException("File not found.", path);
				}
			UploadFiles(localDirectoryPath, files, remoteDirectoryPath, options);
			}

		/// <summary>
		/// Uploads the given local files and directories (all of the local directory when null).
		/// </summary>
		public void UploadFiles(string localDirectoryPath, IFileInfo[] localFilesToTransfer, string remoteDirectoryPath, TransferOptions options)
			{
			if(localDirectoryPath==null)
				throw new ArgumentNullException("localDirectoryPath");
			FileSystemPath.ValidateRemotePath(remoteDirectoryPath, "remoteDirectoryPath");
			if(options==null)
				options=new TransferOptions();

			ICollection files=localFilesToTransfer;
			if(files==null)
				files=DiskFileSystem.Default.ListDirectory(localDirectoryPath, options.SearchCondition, true);

			// The remote directory is sent as a directory record to its parent, so that the sink
			// creates it when it is missing.
			string target=remoteDirectoryPath.TrimEnd('/');
			int slash=target.LastIndexOf('/');
			string name=target.Substring(slash+1);
			string parent=slash<0 ? "." : (slash==0 ? "/" : target.Substring(0, slash));
			if(name.Length==0 || name=="." || name=="..")
				{
				parent=remoteDirectoryPath;
				name=null;
				}

			Run(ScpDirection.Sink, parent, true, delegate(ScpChannel channel)
				{
				channel.ReadAck();
				if(name!=null)
					{
					channel.Send(new ScpCommand(ScpCommandKind.CreateDirectory, DirectoryMode, 0, name));
					channel.ReadAck();
					}
				SendItems(channel, files, options);
				if(name!=null)
					{
					channel.Send(new ScpCommand(ScpCommandKind.FinishDirectory));
					channel.ReadAck();
					}
				});
			}

		/// <summary>
		/// Uploads the files of a local directory tree that match the search pattern, like the
		/// TransferOptions(searchPattern, ...) overload.
		/// </summary>
		public void UploadFiles(string localDirectoryPath, string remoteDirectoryPath, string searchPattern)
			{
			TransferOptions options=new TransferOptions(searchPattern, FileExistsResolveAction.OverwriteAll, false);
			UploadFiles(localDirectoryPath, (IFileInfo[])null, remoteDirectoryPath, options);
			}

		/// <summary>
		/// Sends files as C records and directories as D...E blocks. Directories are sent only for
		/// recursive options, and empty ones only with CreateEmptyDirectory; symbolic links to files
		/// are skipped, as FileSystem.TransferFiles does.
		/// </summary>
		private void SendItems(ScpChannel channel, ICollection items, TransferOptions options)
			{
			foreach(IFileInfo item in items)
				{
				if(item.IsDirectory)
					{
					if(!options.Recursive)
						continue;
					IFileInfoCollection children=DiskFileSystem.Default.ListDirectory(item.FullName, options.SearchCondition, true);
					if(!options.CreateEmptyDirectory && children.Count==0)
						continue;

					channel.Send(new ScpCommand(ScpCommandKind.CreateDirectory, DirectoryMode, 0, item.Name));
					channel.ReadAck();
					SendItems(channel, children, options);
					channel.Send(new ScpCommand(ScpCommandKind.FinishDirectory));
					channel.ReadAck();
					}
				else if(!item.IsSymlink && (options.SearchCondition==null || options.SearchCondition.Matches(item)))
					{
					using(FileStream stream=File.OpenRead(item.FullName))
						channel.SendFile(stream, stream.Length, item.Name);
					}
				}
			}

		/// <summary>
		/// Runs one SCP exchange on a new exec channel. SSH errors become ScpException; an error
		/// caused by Dispose during the transfer becomes ObjectDisposedException.
		/// </summary>
		private void Run(ScpDirection remoteRole, string remotePath, bool recursive, Action<ScpChannel> exchange)
			{
			SftpClientSession current;
			lock(syncRoot)
				{
				CheckDisposed();
				if(!isConnected)
					throw new InvalidOperationException(ErrorMessages.NotConnectedMessage);
				if(!isAuthenticated)
					throw new InvalidOperationException(ErrorMessages.NotAuthenticatedMessage);
				current=session;
				}

			try
				{
				ScpChannel channel=new ScpChannel(current, remoteRole, remotePath, recursive, timeout, encoding);
				try
					{
					exchange(channel);
					channel.Finish();
					}
				finally
					{
					channel.Dispose();
					}
				}
			catch(Exception e)
				{
				if(disposed)
					throw new ObjectDisposedException("ScpFileSystem", ErrorMessages.ScpDisposedMessage);
				SshException sshException=SshException.Wrap(e) as SshException;
				if(sshException!=null)
					throw new ScpException(sshException);
				throw;
				}
			}

		private void CheckDisposed()
			{
			if(disposed)
				throw new ObjectDisposedException("ScpFileSystem");
			}

		#endregion

		/// <summary>
		/// The remote "scp" program on an exec channel: its standard input gets the records and file
		/// data, its standard output gives the acknowledgements (and records and data when it is the
		/// source).
		/// </summary>
		private sealed class ScpChannel : IDisposable
			{
			private readonly ScpDirection remoteRole;
			private readonly CommandChannel command;
			private readonly Stream input;
			private readonly Stream output;
			private readonly int timeout;
			private readonly Encoding encoding;

			internal ScpChannel(SftpClientSession session, ScpDirection remoteRole, string remotePath, bool recursive, int timeout, Encoding encoding)
				{
				this.remoteRole=remoteRole;
				this.timeout=timeout;
				this.encoding=encoding;
				string path="'" + remotePath.Replace("'", "'\\''") + "'";
				command=session.CreateCommandChannel("scp " + (recursive ? "-r " : "") + (remoteRole==ScpDirection.Sink ? "-t " : "-f ") + path);
				input=command.Input;
				output=command.Output;
				}

			internal void Send(ScpCommand record)
				{
				byte[] bytes=record.ToBytes(encoding);
				input.Write(bytes, 0, bytes.Length);
				input.Flush();
				}

			internal void SendAck()
				{
				input.WriteByte((byte)ScpCommandKind.SetSuccess);
				input.Flush();
				}

			/// <summary>
			/// "C" record, the data, then a zero byte; the sink acknowledges the record and the data.
			/// </summary>
			internal void SendFile(Stream source, long length, string name)
				{
				Send(new ScpCommand(ScpCommandKind.CreateFile, FileMode, length, name));
				ReadAck();
				byte[] buffer=new byte[32768];
				for(long left=length; left>0; )
					{
					int n=source.Read(buffer, 0, (int)Math.Min(buffer.Length, left));
					if(n==0)
						throw new ScpException("The source stream ended before its length.", ScpExceptionStatus.OperationFailed);
					input.Write(buffer, 0, n);
					left-=n;
					}
				SendAck();
				ReadAck();
				}

			internal void ReadAck()
				{
				int code=ReadByte();
				if(code!=(int)ScpCommandKind.SetSuccess)
					{
					CheckResponse(code);
					throw new ScpException("Unexpected SCP response " + ScpCommand.FormatCode((ScpCommandKind)code) + ".", ScpExceptionStatus.InvalidResponse);
					}
				}

			/// <summary>
			/// A warning or fatal error (with its message line) becomes ScpException; success
			/// returns.
			/// </summary>
			internal void CheckResponse(int code)
				{
				switch((ScpCommandKind)code)
					{
					case ScpCommandKind.SetSuccess:
						return;
					case ScpCommandKind.SetWarning:
						throw new ScpException(ReadLine(), ScpExceptionStatus.OperationFailed);
					case ScpCommandKind.SetFatalError:
						throw new ScpException(ReadLine(), ScpExceptionStatus.ProtocolError);
					}
				}

			internal int ReadByte()
				{
				byte[] one=new byte[1];
				Read(one, 0, 1);
				return one[0];
				}

			internal string ReadLine()
				{
				MemoryStream line=new MemoryStream();
				for(int b=ReadByte(); b!='\n'; b=ReadByte())
					line.WriteByte((byte)b);
				return encoding.GetString(line.ToArray());
				}

			/// <summary>
			/// Reads at least one byte, waiting up to the timeout; the end of the output throws.
			/// </summary>
			internal int Read(byte[] buffer, int offset, int count)
				{
				Task<int> read=output.ReadAsync(buffer, offset, count);
				try
					{
					if(!read.Wait(timeout))
						throw new ScpException("Timed out waiting for the server.", ScpExceptionStatus.Timeout);
					}
				catch(AggregateException e)
					{
					throw e.InnerException;
					}
				if(read.Result==0)
					throw new ScpException(ErrorMessages.ConnectionClosedMessage, ScpExceptionStatus.ConnectionClosed);
				return read.Result;
				}

			/// <summary>
			/// Ends the remote program's input and waits for it to exit. A source ("scp -f") exits by
			/// itself after the last acknowledgement: no EOF is sent to it, since SSH.NET may send one
			/// after answering the server's channel close, and sshd then drops the whole session.
			/// </summary>
			internal void Finish()
				{
				if(remoteRole==ScpDirection.Sink)
					input.Dispose();
				command.WaitForExit(timeout);
				}

			public void Dispose()
				{
				command.Dispose();
				}
			}
		}
	}
