using System;
using System.Collections;
using System.IO;
using Dalratra.IO;

namespace Dalratra.Net
{
	/// <summary>
	/// Provides interface for sending and receiving files to/from FTP remote file system.
	/// </summary>
	public partial class FtpFileSystem : FileSystem, IRemoteFileSystem
	{
		#region Download
		/// <summary>
		/// Opens download stream for reading file on remote file system.
		/// </summary>
		/// <param name="remotePath">File to open for download.</param>
		/// <returns>Readable <see cref="System.IO.Stream"/> object.</returns>
		public Stream GetDownloadStream(string remotePath)
		{
			return GetDownloadStream(remotePath, SeekOrigin.Begin, 0L);
		}

		/// <summary>
		/// Opens download stream for reading file on remote file system.Seek to specific position before returning stream object.
		/// </summary>
		/// <param name="remotePath">File to open for download.</param>
		/// <param name="origin">An <see cref="System.IO.SeekOrigin"/> object.</param>
		/// <param name="offset">A <see cref="long"/> object.</param>
		/// <returns>Readable <see cref="System.IO.Stream"/> object.</returns>
		public Stream GetDownloadStream(string remotePath, SeekOrigin origin, long offset)
		{
			FileSystemPath.ValidateRemotePath(remotePath, "remotePath");

			EnsureConnected();

			// The size is asked under the lock, like any other command, before the transfer
			// takes the lock again.
			long length	= GetFileLength(remotePath);

			// With SeekOrigin.End the offset is taken relative to the remote size, so a file of
			// 1000 bytes with offset -100 starts reading at byte 900.
			if( origin==SeekOrigin.End )
				offset	+= length;

			// This check comes after the End adjustment, so a negative offset is rejected only
			// once it still points before the start of the file.
			if( offset<0 )
				throw new FtpException("Invalid offset.", FtpExceptionStatus.OperationFailed);

			string command = "RETR " + remotePath;
			Lock();

			try
			{
				// The new download stream is given the previous currentTransfer, and the file
				// length read above, before the transfer is started.
				currentTransfer			= new FtpDownloadStream(this, currentTransfer, command, offset, length);
				// The stream is assigned to currentTransfer before RunTransfer so that the running
				// transfer and the returned stream refer to the same object.
				RunTransfer(true, command, currentTransfer, null, null, offset, 0L,
								TransferState.Downloading, remotePath, null, 0L, null);
				throttledStream			= new ThrottledStream(currentTransfer);
				throttledStream.SetReadLimit(maxDownloadSpeedKb);
				throttledStream.SetWriteLimit(maxUploadSpeedKb);

				Stream stream;

				// Decompression wraps the throttled stream, so the speed limit counts bytes as
				// they arrive on the wire, not decompressed bytes.
				stream		= throttledStream;
				if( transferMode==FtpTransferMode.ZlibCompressed )
					stream		= new HeaderedDeflateStream(stream, System.IO.Compression.CompressionMode.Decompress, false);

				return stream;
			}
			catch(Exception exception)
			{
				// The lock taken for this transfer is released here only on failure; on success it
				// stays held while the caller uses the returned stream.
				Unlock();
				ProcessException(exception);
				throw;
			}
		}
		#endregion

		#region Download
		/// <summary>
		/// Downloads file from remote file system to local <see cref="System.IO.Stream"/> object.
		/// </summary>
		/// <param name="remotePath">Path to remote file that will be downloaded.</param>
		/// <param name="outputStream">Local <see cref="System.IO.Stream"/> to output data.</param>
		/// <returns>A <see cref="long"/> value.</returns>
		public long DownloadFile(string remotePath, Stream outputStream)
		{
			return DownloadFile(remotePath, outputStream, 0L);
		}

		/// <summary>
		/// Downloads file from remote file system to local path.
		/// </summary>
		/// <param name="remotePath">Path to remote file that will be downloaded.</param>
		/// <param name="localPath">Local file name.</param>
		/// <returns>A <see cref="long"/> value.</returns>
		public long DownloadFile(string remotePath, string localPath)
		{
			return DownloadFile(remotePath, localPath, 0L, 0L);
		}

		/// <summary>
		/// Downloads file from remote file system to local <see cref="System.IO.Stream"/> object, using specified offset.
		/// </summary>
		/// <param name="remotePath">Path to remote file that will be downloaded.</param>
		/// <param name="outputStream">Local <see cref="System.IO.Stream"/> to output data.</param>
		/// <param name="remoteOffset">A <see cref="long"/> object.</param>
		/// <returns>A <see cref="long"/> value.</returns>
		public long DownloadFile(string remotePath, Stream outputStream, long remoteOffset)
		{
			FileSystemPath.ValidateRemotePath(remotePath, "remotePath");

			if( outputStream==null )
				throw new ArgumentNullException("outputStream", "Stream cannot be null.");
			if( remoteOffset<0L )
				throw new ArgumentOutOfRangeException("remoteOffset", remoteOffset, "Argument is out of range of valid values.");

			// Connection errors go through ProcessException before they reach the caller, which
			// matches the other public entry points.
			try{EnsureConnected();}catch(Exception exception){ProcessException(exception);throw;}

			// A length of -1 is passed through to TransferFile for the whole-file downloads here
			// and in TransferToLocalFile.
			return TransferFile("RETR " + remotePath, remotePath, -1L, null, null, outputStream, remoteOffset);
		}

		/// <summary>
		/// Downloads file from remote file system to local path, using specified offsets.
		/// </summary>
		/// <param name="remotePath">Path to remote file that will be downloaded.</param>
		/// <param name="localPath">Local file name.</param>
		/// <param name="remoteOffset">Offset within remote file that defines position within remote file to start downloading.</param>
		/// <param name="localOffset">Offset within local file that defines position within local file to store remote file.</param>
		/// <returns>A <see cref="long"/> value.</returns>
		public long DownloadFile(string remotePath, string localPath, long remoteOffset, long localOffset)
		{
			FileSystemPath.ValidateRemotePath(remotePath, "remotePath");
			FileSystemPath.ValidateLocalPath(localPath, "localPath");

			if( remoteOffset<0L )
				throw new ArgumentOutOfRangeException("remoteOffset", remoteOffset, "Argument is out of range of valid values.");
			if( localOffset<0L )
				throw new ArgumentOutOfRangeException("localOffset", localOffset, "Argument is out of range of valid values.");

			return TransferToLocalFile(remotePath, localPath, remoteOffset, localOffset, false);
		}

		/// <summary>
		/// When append is true, LockHeldByCaller is raised for the whole call and always cleared in
		/// the finally block, even if opening the file or the transfer fails.
		/// </summary>
		internal long TransferToLocalFile(string remotePath, string localPath, long remoteOffset, long localOffset, bool append)
		{
			if( append )
				LockHeldByCaller				= true;

			FileStream outputStream = null;
			try
			{
				try
				{
					EnsureConnected();
					// A positive local offset keeps the existing local file and writes from that
					// position; otherwise the file is created or truncated.
					if( localOffset>0 )
					{
						outputStream			= System.IO.File.OpenWrite(localPath);
						// OpenWrite leaves the position at 0, so seeking from Current has the same
						// effect as seeking from Begin.
						outputStream.Seek(localOffset, SeekOrigin.Current);
					}
					else
						outputStream			= System.IO.File.Create(localPath);
				}
				catch(Exception exception)
				{
					ProcessException(exception);
					throw;
				}

				// The disk file system and local path are handed to TransferFile together with the
				// open stream.
				return	TransferFile("RETR " + remotePath, remotePath, -1L, DiskFileSystem.Default, localPath, outputStream, remoteOffset);
			}
			finally
			{
				if( append )
					LockHeldByCaller			= false;
				// The local file is closed on every path, including when TransferFile throws.
				if( outputStream!=null )
					outputStream.Close();
			}
		}
		#endregion

		/// <summary>
		/// Gets the last write time of remote file.
		/// </summary>
		/// <param name="remotePath">Pathwithin the remote file system to target file or folder.</param>
		/// <returns>A <see cref="DateTime"/> value.</returns>
		public override DateTime GetLastWriteTime(string remotePath)
		{
			FileSystemPath.ValidateRemotePath(remotePath, "remotePath");

			// For this server type the time comes from the MLST fact line, with a quoted path;
			// other servers are asked with MDTM and an unquoted path.
			if(serverType==ServerType.VShell)
			{
				FtpResponse response	= ExecuteCommand("MLST " + QuotePath(remotePath));
				string pathInfo		= FtpResponseParser.ParseMlstResponse(response.RawResponse);
				return FtpFileInfo.Create(this, pathInfo, FtpListingCommand.Mlsd).LastWriteTime;
			}

			return FtpResponseParser.ParseModifiedTime(ExecuteCommand("MDTM " + remotePath).RawResponse);
		}

		/// <summary>
		/// Gets file length of the specified file.
		/// </summary>
		/// <param name="remotePath">Path within the remote file system.</param>
		/// <returns>File length of the file.</returns>
		public override long GetFileLength(string remotePath)
		{
			FileSystemPath.ValidateRemotePath(remotePath, "remotePath");

			// Lock is called before the try block, so Unlock in the finally block runs
			// only once the lock has been taken.
			Lock();
			try
			{
				EnsureConnected();
				return GetFileSize(remotePath);
			}
			catch(Exception exception)
			{
				ProcessException(exception);
				throw;
			}
			finally
			{
				Unlock();
			}
		}

		/// <summary>
		/// When overridden in a descendant class, returns file listing of a remote directory.
		/// </summary>
		/// <returns>An <see cref="IFileInfoCollection"/> collection object.</returns>
		public override IFileInfoCollection ListDirectory()
		{
			return ListDirectory((string)null);
		}

		/// <summary>
		/// When overridden in a descendant class, returns file listing of a remote directory.
		/// </summary>
		/// <param name="searchCondition">Criteria that determine which directory entry to return.</param>
		/// <returns>An <see cref="IFileInfoCollection"/> collection object.</returns>
		public override IFileInfoCollection ListDirectory(SearchCondition searchCondition)
		{
			return ListDirectory((string)null, searchCondition, false);
		}

		/// <summary>
		/// When overridden in a descendant class, returns file listing of a remote directory.
		/// </summary>
		/// <param name="parameter">A parameter that specifies a folder or path within the remote file system.</param>
		/// <returns>An <see cref="IFileInfoCollection"/> collection object.</returns>
		public override IFileInfoCollection ListDirectory(string parameter)
		{
			return ListDirectory(parameter, null, false);
		}

		/// <summary>
		/// When overridden in a descendant class, returns file listing of a remote directory.
		/// </summary>
		/// <param name="searchCondition">Criteria that determine which directory entry to return.</param>
		/// <param name="alwaysIncludeDirectories">value indicates whether to include directories in the resuls even
		/// if the value contradicts search condition.</param>
		/// <returns>An <see cref="IFileInfoCollection"/> collection object.</returns>
		public override IFileInfoCollection ListDirectory(SearchCondition searchCondition, bool alwaysIncludeDirectories)
		{
			return ListDirectory((string)null, searchCondition, alwaysIncludeDirectories);
		}

		/// <summary>
		/// When overridden in a descendant class, returns file listing of a remote directory.
		/// </summary>
		/// <param name="parameter">A parameter that specifies a folder or path within the remote file system.</param>
		/// <param name="searchCondition">Criteria that determine which directory entry to return.</param>
		/// <returns>An <see cref="IFileInfoCollection"/> collection object.</returns>
		public override IFileInfoCollection ListDirectory(string parameter, SearchCondition searchCondition)
		{
			return ListDirectory(parameter, searchCondition, false);
		}

		/// <summary>
		/// When overridden in a descendant class, returns file listing of a remote directory.
		/// </summary>
		/// <param name="arguments">A string containing argument for LIST command.</param>
		/// <param name="searchCondition">Criteria that determine which directory entry to return.</param>
		/// <param name="alwaysIncludeDirectories">value indicates whether to include directories in the resuls even
		/// if the value contradicts search condition.</param>
		/// <returns>An <see cref="IFileInfoCollection"/> collection object.</returns>
		public override IFileInfoCollection ListDirectory(string arguments, SearchCondition searchCondition, bool alwaysIncludeDirectories)
		{
			string command;
			FtpFileInfoListingStream fileInfoCollection;
			try
			{
				EnsureConnected();

				// The working directory is fetched with PWD once and cached, and only when no path
				// argument is given, so listings of the current folder can report their folder
				// path.
				if( string.IsNullOrEmpty(arguments) && workingDirectory==null )
					workingDirectory		= FtpResponseParser.ParseQuotedPath(ExecuteCommand("PWD").RawResponse);

				command						= "LIST";
				FtpListingCommand lc		= FtpListingCommand.List;
				// MLSD replaces LIST only when bit 1 is set both in the server features and in the
				// required features.
				if( (serverFeatures & requiredFeatures & ListingFacts.FileType) != 0 )
				{
					command					= "MLSD";
					// Only MLSD arguments are quoted; a LIST argument is sent as given.
					arguments				= QuotePath(arguments);
					lc						= FtpListingCommand.Mlsd;
				}

				if( arguments!=null )
					command					+= " " + arguments;

				// With no argument the listing is tied to the cached working directory.
				string path					= arguments==null ? workingDirectory : arguments;		//<== if null path then PWD
				fileInfoCollection
					= new FtpFileInfoListingStream(this, searchCondition, alwaysIncludeDirectories, path, listingHandler, lc);
			}
			catch(Exception exception)
			{
				ProcessException(exception);
				throw;
			}

			// The parser itself is the output stream of the transfer, so entries are collected
			// while the data arrives.
			TransferFile(command, null, 0L, null, null, fileInfoCollection, 0L);
			// Closing the parser adds the last line and any entry it still holds.
			fileInfoCollection.Close();

			return fileInfoCollection.GetResult();
		}

		/// <summary>
		/// When overridden in a descendant class, returns file listing of a remote directory.
		/// </summary>
		/// <returns>An array of <see cref="string"/> objects.</returns>
		public override string[] ListName()
		{
			return GetNameList(null, FtpListingCommand.Nlst);
		}

		/// <summary>
		/// When overridden in a descendant class, returns file listing of a remote directory.
		/// </summary>
		/// <param name="arguments">A string containing argument for NLST command.</param>
		/// <returns>An array of <see cref="string"/> objects.</returns>
		public override string[] ListName(string arguments)
		{
			return GetNameList(arguments, FtpListingCommand.Nlst);
		}

		/// <summary>
		/// When overridden in a descendant class, returns file listing of a remote directory.
		/// </summary>
		/// <returns>An array of <see cref="string"/> objects.</returns>
		public override string[] ListRawName()
		{
			return GetNameList(null, FtpListingCommand.List);
		}

		/// <summary>
		/// When overridden in a descendant class, returns file listing of a remote directory.
		/// </summary>
		/// <param name="arguments">A string containing argument for LIST command.</param>
		/// <returns>An array of <see cref="string"/> objects.</returns>
		public override string[] ListRawName(string arguments)
		{
			return GetNameList(arguments, FtpListingCommand.List);
		}

		/// <summary>
		/// Parsed names are added to the list given to FtpListingStream, so the array is complete
		/// only after TransferFile returns; an empty listing gives an empty array.
		/// </summary>
		internal string[] GetNameList(string arguments, FtpListingCommand listingCommand)
		{
			ArrayList list				= new ArrayList();
			string command				= null;
			FtpListingStream namelistCollection;

			try{
			EnsureConnected();

			switch(listingCommand)
			{
				case FtpListingCommand.List:
					command				= "LIST";
					break;
				case FtpListingCommand.Nlst:
					command				= "NLST";
					break;
				case FtpListingCommand.Mlsd:
					arguments			= QuotePath(arguments);
					command				= "MLSD";
					break;
				default:
					// Only List, Nlst and Mlsd are accepted; any other value throws before a
					// command is sent.
					throw new ArgumentException("Unknown listing type.", "listingType");
			}

			if( arguments!=null )
				command					+= " " + arguments;

			namelistCollection
				= new FtpListingStream(this, null, false, null, listingHandler, listingCommand, list);
			}catch(Exception exception){ProcessException(exception);throw;}

			TransferFile(command, null, 0L, null, null, namelistCollection, 0L);
			// Closing the stream adds a last name that no line break ended.
			namelistCollection.Close();
			return (string[])list.ToArray(typeof(string));
		}

		#region Upload
		/// <summary>
		/// Opens upload stream for writing file on remote file system.
		/// </summary>
		/// <param name="remotePath">File to open for upload.</param>
		/// <returns>Writable <see cref="System.IO.Stream"/> object.</returns>
		public Stream GetUploadStream(string remotePath)
		{
			return GetUploadStream(remotePath, SeekOrigin.Begin, 0L);
		}

		/// <summary>
		/// Opens upload stream for writing file on remote file system.Seek to specific position before returning stream object.
		/// </summary>
		/// <param name="remotePath">File to open for upload.</param>
		/// <param name="origin">An <see cref="System.IO.SeekOrigin"/> object.</param>
		/// <param name="offset">A <see cref="long"/> object.</param>
		/// <returns>Writable <see cref="System.IO.Stream"/> object.</returns>
		public Stream GetUploadStream(string remotePath, SeekOrigin origin, long offset)
		{
			FileSystemPath.ValidateRemotePath(remotePath, "remotePath");

			Lock();

			try
			{
				EnsureConnected();

				string command				= "STOR " + remotePath;
				// With SeekOrigin.End and a zero offset the data is appended with APPE; any other
				// End offset is turned into an absolute position from the current remote size and
				// still sent as STOR.
				if( origin==SeekOrigin.End )
				{
					if( offset==0L )
						command				= "APPE " + remotePath;
					else
						offset				+= GetFileSize(remotePath);
				}

				// The offset is checked after the End adjustment, so -100 on a 1000 byte file
				// gives a start of 900, while a result below zero throws.
				if( offset<0 )
					throw new FtpException("Invalid offset.", FtpExceptionStatus.OperationFailed);

				currentTransfer				= new FtpWriteStream(this, currentTransfer, command, offset, 0L, remotePath);
				RunTransfer(false, command, currentTransfer, null, null, offset, 0L,
								TransferState.Uploading, remotePath, null, 0L, null);
				throttledStream				= new ThrottledStream(currentTransfer);
				throttledStream.SetReadLimit(maxDownloadSpeedKb);
				throttledStream.SetWriteLimit(maxUploadSpeedKb);

				Stream sstream					= throttledStream;
				// Compression sits outside the throttled stream, so the limit applies to
				// compressed bytes.
				if( transferMode==FtpTransferMode.ZlibCompressed )
					sstream						= new HeaderedDeflateStream(sstream, System.IO.Compression.CompressionMode.Compress, false);

				return sstream;
			}
			catch(Exception exception)
			{
				// As with downloads, the lock is kept on success and released here only when setup
				// fails.
				Unlock();
				ProcessException(exception);
				throw;
			}
		}
		#endregion

		/// <summary>
		/// Sends a No Operation command to keep the server connection alive.
		/// </summary>
		public void KeepAlive()
		{
			if( isLocked )
				return;

			// NOOP is sent only while the connection is idle, so it never interleaves with a
			// running transfer.
			if( connectionState==RemoteFileSystemState.Idle )
			{
				// sendingKeepAlive is raised for the NOOP and always reset in the finally block, even if
				// the command throws.
				sendingKeepAlive			= true;

				try
				{
					ExecuteCommand("NOOP");
				}finally
				{
					sendingKeepAlive		= false;
				}
			}
		}

		/// <summary>
		/// Authenticates using user name and password.
		/// </summary>
		/// <param name="userName">User name.</param>
		/// <param name="password">Passwowrd.</param>
		public void Authenticate(string userName, string password)
		{
			Authenticate(userName, password, null);
		}

		/// <summary>
		/// Authenticates using user name, password and account name.
		/// </summary>
		/// <param name="userName">User name.</param>
		/// <param name="password">Passwowrd.</param>
		/// <param name="accountName">Account name.</param>
		public void Authenticate(string userName, string password, string accountName)
		{
			Lock();

			// The credentials are stored before connecting, so EnsureConnected can use them.
			authParameters = new object[] { userName, password, accountName };

			try
			{
				EnsureConnected();

				// An empty user name switches to anonymous login, and a default password is
				// supplied only if none was given.
				if( string.IsNullOrEmpty(userName) )
				{
					userName = "anonymous";
					if( string.IsNullOrEmpty(password) )
						password = "user@anonymous.com";
				}

				lastUserName = userName;

				FtpResponse response = null;

				// The user name suffix is appended to the USER line; when it is null nothing is
				// appended.
				SendCommandLine("USER " + userName + userNameSuffix);

				if( userNameSuffix==null )
					response	= ReadReply(0);
				else
				{
					// When a suffix was appended, replies that fail to parse are discarded and
					// reading is retried until a valid reply arrives; any other FTP error still
					// throws.
					while( response==null )
					{
						try
						{
							response		= ReadReply(0);
						}
						catch(FtpException exception)
						{
							if( exception.Status!=FtpExceptionStatus.InvalidResponse )
								throw;

							controlChannel.ResetResponse();
						}
					}
				}

				// A 2xx reply to USER means no password is needed, so the method returns, except
				// under a User proxy with a non-empty password, where one more reply is read
				// before PASS is sent.
				if( response.CodeClass==2 )
				{
					userNameSuffix		= "";
					passwordSuffix		= "";

					if( proxySettings.ProxyType!=FtpProxyType.User )
						return;

					if( string.IsNullOrEmpty(password) )
						return;

					SetState(RemoteFileSystemState.Authenticating);
					response			= ReadReply(0);
				}
				else if( response.CodeClass!=3 )
					throw new FtpException(response);

				// A marker string in the reply sets a server type that later commands can depend
				// on.
				if( response.RawResponse.IndexOf("edi.pubnet.org")>=0 )
					serverType			= ServerType.EdiPubnet;

				string actualPassword = "PASS " + password + passwordSuffix;
				// The display text keeps "PASS " and replaces the rest with asterisks of the same
				// length, so a 6 character password shows as "PASS ******".
				string passwordForDisplay = "PASS ".PadRight(actualPassword.Length, '*');

				SendCommandLine(actualPassword, passwordForDisplay);
				response				= ReadReply(0);

				if( response.CodeClass==2 )
				{
					// The server type is taken from known prefixes at the start of the reply text,
					// checked only after a successful login.
					if( response.InfoText.IndexOf("Connect:Enterprise UNIX")==0 )
						serverType		= ServerType.ConnectEnterpriseUnix;
					else if( response.InfoText.IndexOf("CONNECT:Enterprise for UNIX")==0 )
						serverType		= ServerType.ConnectEnterpriseUnix;
				}
				else if( response.CodeClass==3 )
				{
					// A 3xx reply after PASS asks for an account; "unknown" is sent when none was
					// given, and anything but 2xx then fails.
					string account
						= String.IsNullOrEmpty(accountName) ? "unknown" : accountName;

					SendCommandLine("ACCT " + account);
					response			= ReadReply(0);

					if( response.CodeClass!=2 )
						throw new FtpException(response);
				}
				else
					throw new FtpException(response);

				// Features, server type and UTF-8 are set up only after a full login, and the
				// user name and password suffixes are cleared so they are not sent again.
				DetectFeatures();
				DetectServerType();
				ConfigureUtf8();
				userNameSuffix			= "";
				passwordSuffix			= "";
			}
			catch(Exception exception)
			{
				ProcessException(exception);
				throw;
			}
			finally
			{
				Unlock();
			}
		}

		/// <summary>
		/// Authenticates using user name, password and account name.
		/// </summary>
		/// <param name="parameters">
		/// Parameters to authenticate. Parameter list consists of user name(parameters[0]), password(parameters[1]) and account name(parameters[2]).
		/// </param>
		public void Authenticate(object[] parameters)
		{
			// The array must hold exactly three strings in the order user name, password, account
			// name; nulls are allowed, and a value of another type is reported as an
			// ArgumentException.
			if( parameters==null )
				throw new ArgumentNullException("parameters");

			string userName;
			string password;
			string accountName;

			if( parameters.Length!=3 )
				throw new ArgumentException("Parameter list must contain user name, password and account name", "parameters");

			try
			{
				userName		= (string)parameters[0];
				password		= (string)parameters[1];
				accountName		= (string)parameters[2];
			}
			catch
			{
				throw new ArgumentException("Parameter list must contain user name, password and account name", "parameters");
			}

			Authenticate(userName, password, accountName);
		}

		#region Upload
		/// <summary>
		/// Uploads file from local <see cref="System.IO.Stream"/> to remote file system.
		/// </summary>
		/// <param name="sourceStream">Source <see cref="System.IO.Stream"/> containing data to be uploaded.</param>
		/// <param name="remotePath">Path of remote file to upload to, if omitted file will be saved to default directory and created with random name.</param>
		/// <returns>File size.</returns>
		public long UploadFile(Stream sourceStream, string remotePath)
		{
			return StoreRemoteFile("STOR", remotePath, null, null, sourceStream, 0L, 0L, -1L).Length;
		}

		/// <summary>
		/// Uploads file from local path to remote file system.
		/// </summary>
		/// <param name="localPath">Local file path of file to upload.</param>
		/// <param name="remotePath">Path of remote file to upload to, if omitted file will be saved to default directory and created with random name.</param>
		/// <returns>File size.</returns>
		public long UploadFile(string localPath, string remotePath)
		{
			return UploadLocalFile("STOR", remotePath, localPath, 0L, 0L, -1L, false).Length;
		}

		/// <summary>
		/// Uploads file from local <see cref="System.IO.Stream"/> to remote file system, with specified initial remote file position and source data transmission length.
		/// </summary>
		/// <param name="sourceStream">Source <see cref="System.IO.Stream"/> containing data to be uploaded.</param>
		/// <param name="remotePath">Path of remote file to upload to, if omitted file will be saved to default directory and created with random name.</param>
		/// <param name="remoteOffset">Initial offset of destination remote file upon storing.</param>
		/// <param name="length">Number of bytes from file to transmit.</param>
		/// <returns>File size.</returns>
		public long UploadFile(Stream sourceStream, string remotePath, long remoteOffset, long length)
		{
			return StoreRemoteFile("STOR", remotePath, null, null, sourceStream, remoteOffset, 0L, length).Length;
		}

		/// <summary>
		/// Uploads file from local path to remote file system, with specified initial remote file position, initial local file position and file length to transmit.
		/// </summary>
		/// <param name="localPath">Local path of file to upload.</param>
		/// <param name="remotePath">Path of remote file to upload to, if omitted file will be saved to default directory and created with random name.</param>
		/// <param name="localOffset">Initial position in local file to start reading from.</param>
		/// <param name="remoteOffset">Initial offset of destination remote file upon storing.</param>
		/// <param name="length">Number of bytes from file to transmit.</param>
		/// <returns>File size.</returns>
		public long UploadFile(string localPath, string remotePath, long localOffset, long remoteOffset, long length)
		{
			return UploadLocalFile("STOR", remotePath, localPath, remoteOffset, localOffset, length, false).Length;
		}

		/// <summary>
		/// Uploads file from local <see cref="System.IO.Stream"/> to remote file system making sure that, file name is unique.
		/// </summary>
		/// <param name="sourceStream">Source <see cref="System.IO.Stream"/> containing data to be uploaded.</param>
		/// <remarks>
		/// <para>When you are transferring data using <i>UploadUniqueFile()</i>, FtpFileSystem component will initiate unique filename creation mechanism, by issuing STOU command to FTP server.
		/// The processing of uploading file will not begin until the component knows the proper file name that is determined by the server.</para>
		/// <para>As you can already guess, this would require additional overhead to determine the file name. Therefore, when you use this command to upload file considerably small number of times in rapid fashion, it is <b>highly recommended</b>
		/// to use other uploading methods provided by this class, and specify file name that you wish to upload as. Giving file a unique name locally would most likely make your file unique.</para></remarks>
		public string UploadUniqueFile(Stream sourceStream)
		{
			if( sourceStream==null )
				throw new ArgumentNullException("sourceStream", "Stream cannot be null.");

			// STOU is sent without a path; the server picks the name and it is read from the reply
			// text.
			TransferResult result = StoreRemoteFile("STOU", null, null, null, sourceStream, 0L, 0L, -1L);
			return FtpResponseParser.ParseStouPath(result.Response.InfoText);
		}

		/// <summary>
		/// Uploads file from local path to remote file system making sure that, file name is unique.
		/// </summary>
		/// <param name="localPath">Local path of file to upload.</param>
		/// <remarks>
		/// <para>When you are transferring data using <i>UploadUniqueFile()</i>, FtpFileSystem component will initiate unique filename creation mechanism, by issuing STOU command to FTP server.
		/// The processing of uploading file will not begin until the component knows the proper file name that is determined by the server.</para>
		/// <para>As you can already guess, this would require additional overhead to determine the file name. Therefore, when you use this command to upload file considerably small number of times in rapid fashion, it is <b>highly recommended</b>
		/// to use other uploading methods provided by this class, and specify file name that you wish to upload as. Giving file a unique name locally would most likely make your file unique.</para></remarks>
		public string UploadUniqueFile(string localPath)
		{
			FileSystemPath.ValidateLocalPath(localPath, "localPath");

			// The local-file variant also uses STOU, with no remote path and the whole file.
			TransferResult result = UploadLocalFile("STOU", null, localPath, 0L, 0L, -1L, false);
			return FtpResponseParser.ParseStouPath(result.Response.InfoText);
		}
		#endregion

		/// <summary>
		/// Reads data from control channel.
		/// </summary>
		/// <returns>A <see cref="FtpResponse"/> object containing data read from control channel.</returns>
		public FtpResponse ReadResponse()
		{
			Lock();

			try
			{
				EnsureConnected();
				return ReadReply(0);
			}
			catch(Exception exception)
			{
				ProcessException(exception);
				throw;
			}
			finally
			{
				Unlock();
			}
		}

		/// <summary>
		/// Removes a folder at the specified path within the remote file system.
		/// </summary>
		/// <param name="remotePath">The file name of the folder to remove.</param>
		/// <remarks>The remote directory specified on remotePath must be empty otherwise an FtpFileSystemException Exception will be thrown with status Other which has ftp server specific error message.</remarks>
		public override void DeleteDirectory(string remotePath)
		{
			FileSystemPath.ValidateRemotePath(remotePath, "remotePath");

			// RMD is sent without quoting the path, as with MDTM.
			ExecuteCommand("RMD " + remotePath);
		}

		/// <summary>
		/// Renames the specified file or directory.
		/// </summary>
		/// <param name="fromPath">The name of the folder or file to rename.</param>
		/// <param name="toPath">The new name of the folder or file.</param>
		public override void Rename(string fromPath, string toPath)
		{
			FileSystemPath.ValidateRemotePath(fromPath, "fromPath");
			FileSystemPath.ValidateRemotePath(toPath, "toPath");

			Lock();

			try
			{
				EnsureConnected();
				// Each step must get its expected reply class, 3xx after RNFR and 2xx after RNTO,
				// or it throws and RNTO is never sent.
				SendCommandLine("RNFR " + fromPath);
				ReadReply(3);
				SendCommandLine("RNTO " + toPath);
				ReadReply(2);
			}
			catch(Exception exception)
			{
				ProcessException(exception);
				throw;
			}
			finally
			{
				Unlock();
			}
		}

		/// <summary>
		/// Sends command to the remote host.
		/// </summary>
		/// <param name="command">FTP command to send to remote host.</param>
		public void SendCommand(string command)
		{
			if( command==null )
				throw new ArgumentNullException("command");
			// Only null and empty commands are refused; the text is sent as given and no reply is
			// read, so the caller reads it with ReadResponse.
			if( command.Length==0 )
				throw new ArgumentException("Command cannot be empty.", "command");

			Lock();

			try
			{
				EnsureConnected();
				SendCommandLine(command);
			}
			catch(Exception exception)
			{
				ProcessException(exception);
				throw;
			}
			finally
			{
				Unlock();
			}
		}
	}
}
