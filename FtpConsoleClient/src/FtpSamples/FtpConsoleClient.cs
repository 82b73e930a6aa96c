using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Dalratra.IO;
using Dalratra.Net;
using Dalratra.Security.Certificates;
using Dalratra.Security;

namespace FtpSamples
{
	internal class FtpConsoleClient
	{
		private readonly FtpFileSystem _client;

		private DateTime _operationTime = DateTime.MinValue;

		public FtpConsoleClient()
		{
			_client = new FtpFileSystem();
			// The timeout is in milliseconds (25 seconds).
			_client.Timeout = 25000;
			_client.CommandResponse += CommandResponse;
			_client.Progress += Progress;
			_client.CertificateReceived += _client_CertificateReceived;
			_client.CertificateRequired += _client_CertificateRequired;
		}

		[STAThread]
		private static void Main(string[] args)
		{
			Console.ForegroundColor = ConsoleColor.Green;
			Console.WriteLine("DalratraFtp Console Client Demo");
			Console.WriteLine("DalratraFtp is available at http://www.vendor.example");
			Console.WriteLine();
			Console.ResetColor();
			
			FtpConsoleClient client = new FtpConsoleClient();

			// Any command-line arguments are used as host, port and security. Login follows only
			// if the connection opened, and the interactive loop runs in every case.
			if (args.Length > 0)
			{
				try
				{
					if (client.OpenConnection(args))
					{
						client.AuthenticateUser(null);
					}
				}
				catch (Exception ex)
				{
					ConsoleUtil.WriteError(ex.Message);
				}
			}

			client.MainLoop();
		}

		/// <summary>
		/// Splits the arguments into options, which start with '-', and plain parameters. It
		/// returns false unless the total count is within min..max and each group is within its own
		/// bounds. Empty groups come back as null, not as empty arrays. A null argument list
		/// succeeds only when min is 0.
		/// </summary>
		private static bool GetOptionsAndParams(string[] parameters, int min, int max, int minopts, int maxopts, out string[] outOptions, int minparams, int maxparams, out string[] outParams)
		{
			if (parameters == null)
			{
				outOptions = null;
				outParams = null;

				// With no input there are no options and no parameters, so the call is valid only
				// if the command allows zero arguments.
				return min == 0;
			}

			if (parameters.Length < min || parameters.Length > max)
			{
				outOptions = null;
				outParams = null;

				return false;
			}

			List<string> options = new List<string>();
			List<string> @params = new List<string>();

			foreach (string param in parameters)
			{
				if (param[0] == '-')
				{
					options.Add(param);
				}
				else
				{
					@params.Add(param);
				}
			}

			bool result = options.Count >= minopts && options.Count <= maxopts
				&& @params.Count >= minparams && @params.Count <= maxparams;

			if (result)
			{
				outOptions = (options.Count == 0) ? null : options.ToArray();
				outParams = (@params.Count == 0) ? null : @params.ToArray();
			}
			else
			{
				outOptions = null;
				outParams = null;
			}

			return result;
		}

		/// <summary>
		/// Reads a line from the keyboard without echoing the typed text, and returns it when Enter
		/// is pressed. AuthenticateUser uses it for the password.
		/// </summary>
		public static string ReadLine()
		{
			StringBuilder line = new StringBuilder();
			bool exit = false;

			while (!exit)
			{
				ConsoleKeyInfo keyInfo = Console.ReadKey(true);
				switch (keyInfo.Key)
				{
					case ConsoleKey.Backspace:
						if (line.Length > 0)
						{
							// Backspace is echoed, then a space, then backspace again. This moves
							// the cursor back, blanks the last masked "*" and leaves the cursor on
							// that blank cell.
							line = line.Remove(line.Length - 1, 1);

							Console.Write(keyInfo.KeyChar);
							Console.Write(" ");
							Console.Write(keyInfo.KeyChar);
						}
						break;

					case ConsoleKey.Enter:
						exit = true;
						break;

					default:
						// Control characters other than Tab are dropped. Each accepted character
						// is echoed as "*" so the password never appears on screen.
						if (keyInfo.KeyChar >= 32 || keyInfo.Key == ConsoleKey.Tab)
						{
							line = line.Append(keyInfo.KeyChar);
							Console.Write("*");
						}
						break;
				}
			}

			Console.WriteLine();

			return line.ToString();
		}

		public void CommandResponse(object sender, CommandResponseEventArgs e)
		{
			if (e.Command != null)
			{
				ConsoleUtil.WriteLine(ConsoleColor.DarkGray, e.Command);
			}
			else
			{
				ConsoleUtil.WriteLine(ConsoleColor.DarkGray, e.Response);
			}
		}

		public void Progress(object sender, FileSystemProgressEventArgs e)
		{
			// Prints at most one progress line per second, and only for the Completed and Uploaded
			// states. Commands that start a transfer reset _operationTime first so the one-second
			// window starts from the command.
			if ((e.State != TransferState.Completed && e.State != TransferState.FileUploaded)
				|| DateTime.Now - _operationTime <= TimeSpan.FromSeconds(1))
			{
				return;
			}

			ConsoleUtil.WriteInfo(string.Format("{0:00.0}% completed.", e.Percentage));
			_operationTime = DateTime.Now;
		}

		private static void ShowHelp()
		{
			Console.ForegroundColor = ConsoleColor.Green;

			Console.WriteLine("!         disconnect   rmdir       timedif");
			Console.WriteLine("?         exit         user        ccc");
			Console.WriteLine("ascii     help         chmod       connect");
			Console.WriteLine("active    ls           get         del");
			Console.WriteLine("binary    mkdir        put         cls");
			Console.WriteLine("bye       open         rget        ren");
			Console.WriteLine("cd        passive      rput        calc");
			Console.WriteLine("close     pwd          putdir      ");
			Console.WriteLine("dir       quit         getdir");

			Console.ResetColor();
		}

		private void CloseConnection()
		{
			if (_client.State == RemoteFileSystemState.Disconnected)
			{
				ConsoleUtil.WriteError("Not connected.");

				return;
			}

			ConsoleUtil.WriteInfo("Disconnecting...");
			_client.Disconnect();
		}

		private bool OpenConnection(string[] parameters)
		{
			try
			{
				if (_client.State != RemoteFileSystemState.Disconnected)
				{
					ConsoleUtil.WriteError("Already connected. Disconnect first.");

					return false;
				}

				string hostName;

				if (parameters == null || parameters.Length == 0)
				{
					ConsoleUtil.WriteInfo(
						"Usage: hostname [port] [security]\r\n" + 
						"   port       The server port (eg. 21)\r\n" + 
						"   security   This can be explicit(ex) or implicit(im).");

					// Asks again until the host name contains something other than whitespace. The
					// line is then split like a command line, so it may also include a port and a
					// security mode.
					while (true)
					{
						Console.Write("Connect to: ");
						hostName = Console.ReadLine();

						if (hostName.Trim().Length == 0)
						{
							ConsoleUtil.WriteError("Host name cannot be empty");
						}
						else
						{
							break;
						}
					}

					parameters = ConsoleUtil.ParseParams(hostName);

					if (parameters.Length == 0)
					{
						ConsoleUtil.WriteError("Host cannot be empty");

						return false;
					}
				}

				if (parameters.Length > 3)
				{
					ConsoleUtil.WriteInfo(
						"Usage: hostname [port] [security]\r\n" + 
						"   port    The server port (eg. 21)\r\n" + 
						"   security   This can be explicit(ex) or implicit(im).");
					
					return false;
				}

				hostName = parameters[0];
				int port = 0;
				SecurityMode securityMode = SecurityMode.None;

				// Only one argument means the default FTP port, 21. Any given port must parse to a
				// value from 1 to 65535.
				switch (parameters.Length)
				{
					case 1:
						port = FtpFileSystem.DefaultPort;
						break;

					case 2:
						try
						{
							port = int.Parse(parameters[1]);
						}
						catch
						{
							port = -1;
						}

						if (port <= 0 || port > 65535)
						{
							ConsoleUtil.WriteError("Invalid port number.");

							return false;
						}
						break;

					case 3:
						try
						{
							port = int.Parse(parameters[1]);
						}
						catch
						{
							port = -1;
						}

						if (port <= 0 || port > 65535)
						{
							ConsoleUtil.WriteError("Invalid port number.");

							return false;
						}

						// The long security names are matched without regard to case, but "im" and
						// "ex" must be lowercase. An unrecognised value leaves the connection
						// without security.
						if (string.Compare(parameters[2], "implicit", true) == 0 || string.Compare(parameters[2], "im") == 0)
						{
							securityMode = SecurityMode.Implicit;
						}
						else if (string.Compare(parameters[2], "explicit", true) == 0 || string.Compare(parameters[2], "ex") == 0)
						{
							securityMode = SecurityMode.Explicit;
						}
						break;
				}

				_client.Connect(hostName, port, securityMode);

				return true;
			}
			catch (Exception ex)
			{
				ConsoleUtil.WriteError(ex.Message);

				return false;
			}
		}

		private static string GetCertProblem(CertificateVerificationStatus status, int code)
		{
			switch (status)
			{
				case CertificateVerificationStatus.CERT_IS_VALID:
					return "Server's certificate has expired or is not valid yet.";

				case CertificateVerificationStatus.CERT_IS_REVOKED:
					return "Server's certificate has been revoked.";

				case CertificateVerificationStatus.CERT_IS_SIGNER_NOT_FOUND:
					return "Server's certificate was issued by an unknown authority.";

				case CertificateVerificationStatus.CERT_IS_SIGNER_NOT_CA:
					return "Server's certificate was issued by an untrusted authority.";

				case CertificateVerificationStatus.CERT_IS_NOT_TRUSTED:
					return "Server's certificate does not chain up to a trusted root authority.";

				case CertificateVerificationStatus.CERT_UNEXPECTED_OWNER:
					return "Server hostname does not match the certificate.";

				case CertificateVerificationStatus.CERT_MISSING_OR_CORRUPT:
					return "Server's certificate is malformed.";

				case CertificateVerificationStatus.X509_CERT_VERIFY_FAILED:
					return string.Format("Error {0:x} encountered while validating server's certificate.", code);

				default:
					return status.ToString();
			}
		}

		private static void _client_CertificateRequired(object sender, CertificateRequiredEventArgs e)
		{
			X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
			store.Open(OpenFlags.ReadOnly);
			X509Certificate2Collection certificates = store.Certificates;

			// With no personal certificates in the store, no client certificate is offered and the
			// user is not prompted.
			if (certificates.Count == 0)
			{
				e.Certificate = null;

				return;
			}

			Console.WriteLine("Select certificate:");
			// Entry 0 is the "skip" choice, so the loop runs up to Count inclusive, and entry i
			// shows certificates[i - 1].
			for (int i = 0; i <= certificates.Count; i++)
			{
				if (i == 0)
				{
					Console.WriteLine(string.Format("{0}. [Nothing, skip this step]", i));
				}
				else
				{
					Console.WriteLine(string.Format("{0}. {1}", i, certificates[i - 1].SubjectName.Name));
				}
			}

			while (true)
			{
				Console.Write(string.Format("Select certificate [0 - {0}]: ", certificates.Count));

				int index;
				try
				{
					index = int.Parse(Console.ReadLine());
				}
				catch
				{
					Console.WriteLine("ERROR: Wrong certificate index input!");
					continue;
				}

				// Choosing 0 leaves e.Certificate unset. Input that does not parse, or is out of
				// range, prompts again.
				if (index > 0 && index <= certificates.Count)
				{
					e.Certificate = certificates[index - 1];

					break;
				}
				else if (index == 0)
				{
					break;
				}
				else
				{
					Console.WriteLine(string.Format("ERROR: You must enter number between 0 and {0}.", certificates.Count));
				}
			}
		}

		private static void _client_CertificateReceived(object sender, CertificateReceivedEventArgs e)
		{
			X509Certificate2 serverCert = e.ServerCertificate;
			CertificateVerificationStatus status = e.Status;

			CertificateVerificationStatus[] statuses =
				(CertificateVerificationStatus[])Enum.GetValues(typeof(CertificateVerificationStatus));
			StringBuilder problems = new StringBuilder();

			// Each flag bit that is set in the status is cleared with XOR once it has been
			// reported, so every set flag adds exactly one line to the problem text.
			for (int loop = 0; loop < statuses.Length; loop++)
			{
				if ((status & statuses[loop]) != 0)
				{
					// Clearing the bit stops a later enum value that shares these bits from
					// reporting the same problem again.
					status ^= statuses[loop];

					problems.AppendFormat("{0}\r\n", GetCertProblem(statuses[loop], e.ErrorCode));
				}
			}

			Console.WriteLine("Issue: " + problems.ToString());
			Console.ForegroundColor = ConsoleColor.Green;
			Console.WriteLine("Subject: " + serverCert.SubjectName.Name);
			Console.WriteLine("Issuer: " + serverCert.IssuerName.Name);
			Console.WriteLine("Effective Date: " + serverCert.NotBefore);
			Console.WriteLine("Expiry Date: " + serverCert.NotAfter);
			Console.ResetColor();
			Console.Write("Do you want to accept this certificate (Add to trusted list, Yes, No) [a,y,n]?");

			string userInput = Console.ReadLine().Trim().ToLower();

			// "a" adds the certificate to the trusted list and "y" accepts it for this session
			// only. Any other reply leaves the certificate unaccepted.
			if (userInput == "a")
			{
				e.AddToTrustedRoot = true;
			}
			else if (userInput == "y")
			{
				e.Accept = true;
			}
		}

		private void Ccc()
		{
			if (_client.State == RemoteFileSystemState.Disconnected)
			{
				ConsoleUtil.WriteError("Not connected.");
				return;
			}

			// Clearing the command channel applies only to a secured control connection.
			if (!_client.IsConnectionSecured)
			{
				ConsoleUtil.WriteError("The control connection is not secured.");
				return;
			}

			_client.ClearCommandChannel();
		}

		private void AuthenticateUser(string[] parameters)
		{
			if (_client.State == RemoteFileSystemState.Disconnected)
			{
				ConsoleUtil.WriteError("Not connected.");
				return;
			}

			string username = null;

			if (parameters == null || parameters.Length == 0)
			{
				Console.Write("User: ");
				username = Console.ReadLine();
			}
			else if (parameters.Length != 1)
			{
				ConsoleUtil.WriteInfo("Usage: auth [username]");
				return;
			}
			else
			{
				username = parameters[0];
			}

			Console.Write("Password: ");
			string password = ReadLine();

			_client.Authenticate(username, password);
		}

		private void ShowCurrentDirectory()
		{
			if (_client.State == RemoteFileSystemState.Disconnected)
			{
				ConsoleUtil.WriteError("Not connected.");
				return;
			}

			_client.GetCurrentDirectory();
		}

		private void SetFilePermissions(string[] parameters)
		{
			if (_client.State == RemoteFileSystemState.Disconnected)
			{
				ConsoleUtil.WriteError("Not connected.");
				return;
			}

			string[] outParams, options;
			if (!GetOptionsAndParams(parameters, 2, 3, 0, 1, out options, 2, 2, out outParams))
			{
				ConsoleUtil.WriteInfo(
					"Usage: chmod [-r] mode names\r\n" +
					"   -r           Set permissions of specified files from all subdirectories.\r\n" +
					"   mode         The desired numeric permissions (e.g 644 - This gives the file\r\n" +
					"                read/write by the owner and only read by everyone else\r\n" +
					"                (-rw-r--r--)).\r\n" +
					"   names        Specifies a list of one or more files or directories.\r\n" +
					"                Wildcards may be used to set multiple files. If a directory\r\n" +
					"                is specified, all files within the directory will be set.");

				return;
			}

			// Only the first option is examined, and only "-r" switches on recursion. Any other
			// single option is accepted but ignored.
			bool recursive = (options != null && options[0] == "-r");
			string mode = outParams[0];
			string remotePath = outParams[1];
			string remoteDir = FileSystemPath.GetRemoteDirectoryName(remotePath);
			string remoteFile = FileSystemPath.GetRemoteFileName(remotePath);

			// With -r and no wildcard, the path is taken as a directory, and the mask "*.*" covers
			// every file inside it.
			if (recursive && remoteFile.IndexOfAny(new char[] { '*', '?' }) == -1)
			{
				remoteDir = remotePath;
				remoteFile = "*.*";
			}

			// A wildcard in the file part sends the request to the multi-file call on its
			// directory. Otherwise only the named path is changed.
			if (remoteFile.IndexOfAny(new char[] { '*', '?' }) != -1)
			{
				_client.SetMultipleFilesPermissions(remoteDir, mode, recursive, remoteFile);
			}
			else
			{
				_client.SetFilePermissions(remotePath, mode);
			}
		}

		private void ChangeDirectory(string[] parameters, string rawParams)
		{
			if (_client.State == RemoteFileSystemState.Disconnected)
			{
				ConsoleUtil.WriteError("Not connected.");
				return;
			}

			// A null parameter array comes from the "cd\" and "cd/" shortcuts and always changes
			// to rawParams. A bare "cd" with no argument only prints the current directory.
			if (parameters == null || parameters.Length >= 1)
			{
				_client.SetCurrentDirectory(rawParams);
			}

			ShowCurrentDirectory();
		}

		private void ChangeDirectoryUp()
		{
			if (_client.State == RemoteFileSystemState.Disconnected)
			{
				ConsoleUtil.WriteError("Not connected.");
				return;
			}

			_client.SetCurrentDirectory("..");
			ShowCurrentDirectory();
		}

		private void DeleteFiles(string[] parameters)
		{
			if (_client.State == RemoteFileSystemState.Disconnected)
			{
				ConsoleUtil.WriteError("Not connected.");
				return;
			}

			string[] outParams, options;
			if (!GetOptionsAndParams(parameters, 1, 2, 0, 1, out options, 1, 1, out outParams))
			{
				ConsoleUtil.WriteInfo(
					"Usage: del [-r] names\r\n" +
					"   -r           Delete specified files from all subdirectories.\r\n" +
					"   names        Specifies a list of one or more files or directories.\r\n" + 
					"                Wildcards may be used to delete multiple files. If a directory\r\n" + 
					"                is specified, all files within the directory will be deleted.");

				return;
			}

			bool recursive = (options != null && options[0] == "-r");

			string remotePath = outParams[0];
			string remoteDir = FileSystemPath.GetRemoteDirectoryName(remotePath);
			string remoteFile = FileSystemPath.GetRemoteFileName(remotePath);

			if (recursive && remoteFile.IndexOfAny(new char[] { '*', '?' }) == -1)
			{
				remoteDir = remotePath;
				remoteFile = "*.*";
			}

			if (remoteFile.IndexOfAny(new char[] { '*', '?' }) != -1)
			{
				// Matching every file requires an explicit y or n answer. Any other reply asks
				// again.
				if (remoteFile == "*.*")
				{
					while (true)
					{
						Console.Write("Are you sure you want to delete all files [y/n]?");
						string input = Console.ReadLine();

						if (input == "n")
						{
							return;
						}
						if (input == "y")
						{
							break;
						}
					}
				}

				_client.DeleteDirectory(remoteDir, recursive, remoteFile);
			}
			else
			{
				_client.DeleteFile(remotePath);
			}
		}

		private void CalculateFiles(string[] parameters)
		{
			if (_client.State == RemoteFileSystemState.Disconnected)
			{
				ConsoleUtil.WriteError("Not connected.");
				return;
			}

			string[] outParams, options;
			if (!GetOptionsAndParams(parameters, 1, 2, 0, 1, out options, 1, 1, out outParams))
			{
				ConsoleUtil.WriteInfo(
					"Usage: calc [-r] names\r\n" +
					"   -r           Calculate total size of the specified files from all\r\n" +
					"                subdirectories.\r\n" +
					"   names        Specifies a list of one or more files or directories.\r\n" +
					"                Wildcards may be used to delete multiple files. If a directory\r\n" +
					"                is specified, all files within the directory will be calculates.");

				return;
			}

			bool recursive = (options != null && options[0] == "-r");

			string remotePath = outParams[0];
			string remoteDir = FileSystemPath.GetRemoteDirectoryName(remotePath);
			string remoteFile = FileSystemPath.GetRemoteFileName(remotePath);

			if (recursive && remoteFile.IndexOfAny(new char[] { '*', '?' }) == -1)
			{
				remoteDir = remotePath;
				remoteFile = "*.*";
			}

			// A wildcard mask totals only the matching files in remoteDir. Otherwise the whole
			// path is sized, recursively if -r was given.
			long totalSize = (remoteFile.IndexOfAny(new char[] { '*', '?' }) != -1)
				? _client.GetDirectorySize(remoteDir, recursive, remoteFile)
				: _client.GetDirectorySize(remotePath, recursive);

			ConsoleUtil.WriteInfo("Total size: " + FormatSize(totalSize));
		}

		private void Quit()
		{
			if (_client.State != RemoteFileSystemState.Disconnected)
			{
				CloseConnection();
			}

			ConsoleUtil.WriteInfo("Thanks for using DalratraFtp .NET");
		}

		private void SwitchToAsciiTransMode()
		{
			if (_client.State == RemoteFileSystemState.Disconnected)
			{
				ConsoleUtil.WriteError("Not connected.");
				return;
			}

			ConsoleUtil.WriteInfo("Transfer type is switched to ASCII.");
			_client.TransferType = FtpTransferType.Ascii;
		}

		private void SwitchToBinaryTransMode()
		{
			if (_client.State == RemoteFileSystemState.Disconnected)
			{
				ConsoleUtil.WriteError("Not connected.");
				return;
			}

			ConsoleUtil.WriteInfo("Transfer type is switched to BINARY.");
			_client.TransferType = FtpTransferType.Binary;
		}

		private void SwitchToActiveMode()
		{
			_client.Passive = false;
			ConsoleUtil.WriteInfo("Passive mode is off.");
		}

		private void SwitchToPassiveMode()
		{
			_client.Passive = true;
			ConsoleUtil.WriteInfo("Passive mode is on.");
		}

		private void MakeDirectory(string[] parameters, string rawParams)
		{
			if (_client.State == RemoteFileSystemState.Disconnected)
			{
				ConsoleUtil.WriteError("Not connected.");
				return;
			}

			if (parameters.Length == 0)
			{
				ConsoleUtil.WriteInfo("Usage: mkdir dirname");
				return;
			}

			_client.CreateDirectory(rawParams);
		}

		private void RemoveDirectory(string[] parameters)
		{
			if (_client.State == RemoteFileSystemState.Disconnected)
			{
				ConsoleUtil.WriteError("Not connected.");
				return;
			}

			string[] outParams, options;
			if (!GetOptionsAndParams(parameters, 1, 2, 0, 1, out options, 1, 1, out outParams))
			{
				ConsoleUtil.WriteInfo(
					"Usage: rmdir [-r] dirname\r\n" +
					"   -r      Removes all directories and files in the specified directory\r\n" +
					"           in addition to the directory itself. Used to remove a directory tree."
					);
				return;
			}

			bool tree = (options != null && options[0] == "-r");

			string dirName = outParams[0];

			// Any accepted option makes the call pass the tree flag. The flag is true only for
			// "-r".
			if (options != null)
			{
				_client.DeleteDirectory(dirName, tree);
			}
			else
			{
				_client.DeleteDirectory(dirName);
			}
		}

		private void ShowFiles(string[] parameters, string rawParams)
		{
			if (_client.State == RemoteFileSystemState.Disconnected)
			{
				ConsoleUtil.WriteError("Not connected.");
				return;
			}

			string oldDir = null;

			// Resets the progress throttle so a progress line cannot appear within the first
			// second of the listing.
			_operationTime = DateTime.Now;

			// We don't compare dir structure
			// this is up to user to enter correct path
			if (!string.IsNullOrEmpty(rawParams))
			{
				// The current directory is saved so the finally block can return to it after the
				// listing, even if the listing throws. oldDir is set to null when it equals the
				// requested path, because there is then nothing to restore.
				oldDir = _client.GetCurrentDirectory();
				_client.SetCurrentDirectory(rawParams);

				if (oldDir == rawParams)
				{
					oldDir = null;
				}
			}

			try
			{
				FtpFileInfoCollection collection = _client.ListDirectory() as FtpFileInfoCollection;

				long totalSize = 0;
				int fileCount = 0;

				for (int loop = 0; loop < collection.Count; loop++)
				{
					FtpFileInfo fileInfo = collection[loop];

					if (fileInfo.FilePermissions != null)
					{
						Console.Write(fileInfo.FilePermissions + " " + Convert.ToString(
							(int)fileInfo.FilePermissionsEnum, 16).PadLeft(3, '0') + " ");
					}
					else
					{
						if (fileInfo.IsSymlink)
						{
							Console.Write("s ");
						}
						else if (fileInfo.IsDirectory)
						{
							Console.Write("d ");
						}
						else
						{
							Console.Write("- ");
						}

						Console.Write("??? ");
					}

					DateTime lastModifiedTime = fileInfo.LastWriteTime;
					Console.Write(lastModifiedTime.ToString("u").Substring(0, 16));
					Console.Write(FormatSize(fileInfo.Length).PadLeft(10, ' '));
					Console.Write(" {0}", fileInfo.Name);

					if (fileInfo.IsSymlink)
					{
						Console.Write(" -> " + fileInfo.SymlinkPath);
					}

					Console.WriteLine();

					totalSize += fileInfo.Length;

					if (fileInfo.Name != "." && fileInfo.Name != "..")
					{
						fileCount++;
					}
				}

				ConsoleUtil.WriteInfo("{0} ftp file(s) found - {1}", fileCount, FormatSize(totalSize));
			}
			finally
			{
				if (oldDir != null)
				{
					_client.SetCurrentDirectory(oldDir);
				}
			}
		}

		private void ListNameOnly()
		{
			if (_client.State == RemoteFileSystemState.Disconnected)
			{
				ConsoleUtil.WriteError("Not connected.");
				return;
			}

			_operationTime = DateTime.Now;
			FtpFileInfoCollection collection = _client.ListDirectory() as FtpFileInfoCollection;

			for (int loop = 0; loop < collection.Count; loop++)
			{
				Console.WriteLine(collection[loop].Name);
			}
		}

		private void GetFile(string[] parameters, string rawParams)
		{
			if (_client.State == RemoteFileSystemState.Disconnected)
			{
				ConsoleUtil.WriteError("Not connected.");
				return;
			}

			if (parameters.Length == 0)
			{
				ConsoleUtil.WriteInfo("Usage: get remotePath");
				return;
			}

			try
			{
				_operationTime = DateTime.Now;
				string remoteFile = rawParams;
				_client.DownloadFile(remoteFile, Path.GetFileName(remoteFile));
			}
			catch (Exception ex)
			{
				// FtpException is rethrown so MainLoop can decide whether to disconnect. Other
				// errors, such as local file problems, are only reported here.
				if (ex is FtpException)
				{
					throw;
				}

				ConsoleUtil.WriteError(ex.Message);
			}
		}

		private void ResumeGetFile(string[] parameters, string rawParams)
		{
			if (_client.State == RemoteFileSystemState.Disconnected)
			{
				ConsoleUtil.WriteError("Not connected.");
				return;
			}

			if (parameters.Length == 0)
			{
				ConsoleUtil.WriteInfo("Usage: rget remotePath");
				return;
			}

			string remoteFile = rawParams;
			long newLength = _client.ResumeDownloadFile(remoteFile, Path.GetFileName(remoteFile));

			// The return value follows this convention: -1 means the local copy is already larger,
			// 0 means nothing was left to transfer, and any other value is the number of bytes
			// transferred.
			switch (newLength)
			{
				case -1:
					ConsoleUtil.WriteInfo("Local file is larger than remote file");
					break;

				case 0:
					ConsoleUtil.WriteInfo("File has been already downloaded - local file size is equal to remote file size");
					break;

				default:
					ConsoleUtil.WriteInfo("{0} byte(s) downloaded", newLength);
					break;
			}
		}

		private void UploadDirectory(string[] parameters, string rawParams)
		{
			if (_client.State == RemoteFileSystemState.Disconnected)
			{
				ConsoleUtil.WriteError("Not connected.");
				return;
			}

			if (parameters.Length == 0)
			{
				ConsoleUtil.WriteInfo("Usage: putdir localPath");
				return;
			}

			string localPath = rawParams;

			if (!Directory.Exists(localPath))
			{
				ConsoleUtil.WriteError("Path does not exist.");
				return;
			}

			_operationTime = DateTime.Now;
			// The remote target is the last segment of the local path, created relative to the
			// current remote directory.
			string remotePath = Path.GetFileName(localPath);
			_client.UploadFiles(localPath, remotePath);
		}

		private void GetDirectory(string[] parameters, string rawParams)
		{
			if (_client.State == RemoteFileSystemState.Disconnected)
			{
				ConsoleUtil.WriteError("Not connected.");
				return;
			}

			if (parameters.Length == 0)
			{
				ConsoleUtil.WriteInfo("Usage: getdir remotePath");
				return;
			}

			string remotePath = rawParams;

			_operationTime = DateTime.Now;
			string localPath = Path.GetFileName(remotePath);
			_client.DownloadFiles(remotePath, localPath);
		}

		public void GetTimeDif()
		{
			if (_client.State == RemoteFileSystemState.Disconnected)
			{
				ConsoleUtil.WriteError("Not connected.");
				return;
			}

			TimeSpan time = _client.GetServerTimeDifference();
			ConsoleUtil.WriteInfo("Time difference between the client PC and the FTP server: " + time.ToString());
		}

		private void UploadFile(string[] parameters, string rawParams)
		{
			if (_client.State == RemoteFileSystemState.Disconnected)
			{
				ConsoleUtil.WriteError("Not connected.");
				return;
			}

			if (parameters.Length == 0)
			{
				ConsoleUtil.WriteInfo("Usage: put localPath");
				return;
			}

			string localFile = rawParams;

			try
			{
				_operationTime = DateTime.Now;
				_client.UploadFile(localFile, Path.GetFileName(localFile));
			}
			catch (Exception ex)
			{
				if (ex is FtpException)
				{
					throw;
				}

				ConsoleUtil.WriteError(ex.Message);
			}
		}

		private void ResumePutFile(string[] parameters, string rawParams)
		{
			if (_client.State == RemoteFileSystemState.Disconnected)
			{
				ConsoleUtil.WriteError("Not connected.");
				return;
			}

			if (parameters.Length == 0)
			{
				ConsoleUtil.WriteInfo("Usage: rput localPath");
				return;
			}

			_operationTime = DateTime.Now;
			string localFile = rawParams;
			long newLength = _client.ResumeUploadFile(localFile, Path.GetFileName(localFile));

			switch (newLength)
			{
				case -1:
					ConsoleUtil.WriteInfo("Remote file is larger than local file");
					break;

				case 0:
					ConsoleUtil.WriteInfo("File has been already uploaded - remote file size is equal to local file size");
					break;

				default:
					ConsoleUtil.WriteInfo("{0} byte(s) uploaded", newLength);
					break;
			}
		}

		private void RenameFile(string[] parameters)
		{
			if (_client.State == RemoteFileSystemState.Disconnected)
			{
				ConsoleUtil.WriteError("Not connected.");
				return;
			}

			if (parameters.Length != 2)
			{
				ConsoleUtil.WriteInfo("Usage: ren oldPath newPath");
				return;
			}

			_client.Rename(parameters[0], parameters[1]);
		}

		public void MainLoop()
		{
			while (true)
			{
				Console.Write("Ftp> ");

				string line = Console.ReadLine().Trim();

				string[] parameters = ConsoleUtil.ParseParams(line);
				string command = parameters[0];

				// ParseParams on an empty line yields an empty first element, so blank input just
				// prompts again.
				if (command.Length == 0)
				{
					continue;
				}

				// Copy array to remove the first element
				string[] cmdParams = new string[parameters.Length - 1];
				for (int loop = 0; loop < cmdParams.Length; loop++)
				{
					cmdParams[loop] = parameters[loop + 1];
				}

				int index = line.IndexOfAny(new char[] { '\t', ' ' });
				// rawParams is everything after the first tab or space, with tabs, spaces and
				// double quotes trimmed from both ends. So `get "my file.txt"` yields my file.txt
				// as one path, which the split parameters would break into pieces. Commands that
				// take a single path use this raw text.
				string rawParams = (index != -1) ? line.Substring(index + 1).Trim(new char[] { '\t', ' ', '"' }) : string.Empty;

				try
				{
					switch (command)
					{
						case "bye":
						case "!":
						case "exit":
						case "quit":
							Quit();
							return;

						case "disconnect":
						case "close":
							CloseConnection();
							break;

						case "connect":
						case "open":
							if (OpenConnection(cmdParams))
							{
								AuthenticateUser(null);
							}
							break;

						case "user":
							AuthenticateUser(cmdParams);
							break;

						case "?":
						case "help":
							ShowHelp();
							break;

						case "del":
							DeleteFiles(cmdParams);
							break;

						case "ccc":
							Ccc();
							break;

						case "ascii":
							SwitchToAsciiTransMode();
							break;

						case "binary":
							SwitchToBinaryTransMode();
							break;

						case "active":
							SwitchToActiveMode();
							break;

						case "passive":
							SwitchToPassiveMode();
							break;

						case "cd":
							ChangeDirectory(cmdParams, rawParams);
							break;

						case "cd..":
							ChangeDirectoryUp();
							break;

						// Both the backslash and slash forms go to the server root.
						case "cd\\":
							ChangeDirectory(null, "/");
							break;

						case "cd/":
							ChangeDirectory(null, "/");
							break;

						case "pwd":
							ShowCurrentDirectory();
							break;

						case "chmod":
							SetFilePermissions(cmdParams);
							break;

						case "mkdir":
							MakeDirectory(cmdParams, rawParams);
							break;

						case "rmdir":
							RemoveDirectory(cmdParams);
							break;

						case "get":
							GetFile(cmdParams, rawParams);
							break;

						case "put":
							UploadFile(cmdParams, rawParams);
							break;

						case "rget":
							ResumeGetFile(cmdParams, rawParams);
							break;

						case "rput":
							ResumePutFile(cmdParams, rawParams);
							break;

						case "putdir":
							UploadDirectory(cmdParams, rawParams);
							break;

						case "getdir":
							GetDirectory(cmdParams, rawParams);
							break;

						case "timedif":
							GetTimeDif();
							break;

						case "dir":
							ShowFiles(cmdParams, rawParams);
							break;

						case "ls":
							// Only the exact form "ls -l" produces the long listing of the current
							// directory. Any other arguments list bare names.
							if (cmdParams.Length == 1 && cmdParams[0] == "-l")
							{
								ShowFiles(null, null);
							}
							else
							{
								ListNameOnly();
							}
							break;

						case "cls":
							Console.Clear();
							break;

						case "ren":
							RenameFile(cmdParams);
							break;

						case "calc":
							CalculateFiles(cmdParams);
							break;

						default:
							ConsoleUtil.WriteError(string.Format("'{0}' is not recognized as a supported command.", command));
							break;
					}
				}
				catch (Exception ex)
				{
					FtpException ftpException = ex as FtpException;

					ConsoleUtil.WriteError(ex.Message);

					// The connection is dropped only for an FtpException that is neither a login
					// nor a connection failure and whose message starts with "not supported".
					// Every other error leaves the session open so the loop can continue.
					if (ftpException != null
						&& ftpException.Status != FtpExceptionStatus.LoginFailed
						&& ftpException.Status != FtpExceptionStatus.ConnectionFailed
						&& ftpException.Message.IndexOf("not supported") == 0)
					{
						_client.Disconnect();
					}
				}
			}
		}

		/// <summary>
		/// Picks the unit by thresholds of 1024, one decimal at most: 512 gives "512 B", 1536 gives
		/// "1.5 KB", and 3,145,728 gives "3 MB" because "#.#" drops a zero fraction. Sizes of
		/// 1024^3 bytes or more are shown in GB.
		/// </summary>
		public static string FormatSize(long size)
		{
			if (size < 1024)
			{
				return size + " B";
			}

			if (size < 1024 * 1024)
			{
				return string.Format("{0:#.#} KB", ((float)size / 1024));
			}

			if (size >= 1024 * 1024 * 1024)
			{
				return string.Format("{0:#.#} GB", ((float)size / 1024 / 1024 / 1024));
			}

			return string.Format("{0:#.#} MB", ((float)size / 1024 / 1024));
		}
	}
}
