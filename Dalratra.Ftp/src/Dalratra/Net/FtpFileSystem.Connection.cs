using System;
using System.Net.Sockets;
using System.Diagnostics;
using Dalratra;
using Dalratra.IO;

namespace Dalratra.Net
{
	/// <summary>
	/// Represents a file system of a remote FTP or FTP/SSL server.
	/// </summary>
	/// <remarks>
	/// Configure an instance of FtpFileSystem object by setting the connection details,
	/// such as remote server IP, username and password and connect to the server.
	/// Once connected, you can obtain a listing of the
	/// remote directory with <see cref="FileSystem.GetFiles"/> and
	/// <see cref="FileSystem.GetDirectories"/> methods, upload files with one of the
	/// <see cref="FileSystem.PutFile"/> or <see cref="FileSystem.PutDirectory"/> methods,
	/// download files with one of the <see cref="FileSystem.GetFile"/> or
	/// <see cref="FileSystem.GetDirectory"/> methods and much more.
	/// </remarks>
	public partial class FtpFileSystem : FileSystem, IRemoteFileSystem
	{
		internal String ConnectCore(
			String serverName,
			Int32 serverPort,
			ClientCertificate settings,
			SecurityMode securityMode
			)
		{
			String result;
			Uri uri;
			FtpResponse response;
			FtpProxyType pt;
			String tr;
			String welcome;
			Boolean detectFeatures;

			if (serverName == null)
			{
				throw new ArgumentNullException("serverName", "Hostname cannot be null.");
			}

			serverName = serverName.Trim();

			if (0 == serverName.Length)
			{
				throw new ArgumentException("Hostname cannot be empty.", "serverName");
			}

			if (serverName.StartsWith("ftp://"))
			{
				// serverName is actually a URL

				try
				{
					uri = new Uri(serverName);
				}
				catch
				{
					uri = null;
				}

				if (uri != null)
				{
					if (uri.Port != DefaultPort && serverPort != DefaultPort && uri.Port != serverPort)
					{
						throw new InvalidOperationException("Two different server ports specified.");
					}

					if (serverPort == DefaultPort)
					{
						serverPort = uri.Port;
					}

					serverName = uri.Host;
				}
			}

			if (!HostNameValidator.IsValid(serverName))
			{
				throw new ArgumentException("Hostname is invalid.", "serverName");
			}

			if (serverPort < 1 || serverPort > 65535)
			{
				throw new ArgumentOutOfRangeException("serverPort", serverPort, "Port is out of range of valid values.");
			}

			Lock();

			try
			{
				try
				{
					// While a socket factory is set, or when the proxy is bypassed for this host,
					// a direct connection is used in place of the configured proxy.
					if (proxySettings.IsBypassed(serverName, serverPort) || socketFactory != null)
					{
						connectionProxy = new FtpProxy();
					}
					else
					{
						connectionProxy = proxySettings;
					}

					// FTP-level proxies relay the control channel as plain commands, so TLS on the
					// channel cannot be combined with them.
					if (securityMode != SecurityMode.None)
					{
						switch (connectionProxy.ProxyType)
						{
							case FtpProxyType.Site:
							case FtpProxyType.User:
							case FtpProxyType.Open:
							{
								throw new InvalidOperationException("Invalid operation. TLS/SSL cannot be used with FTP proxy.");
							}
						}
					}

					SetState(RemoteFileSystemState.Connecting);

					if (socketFactory != null)
					{
						tr = socketFactory.ToString();
					}
					else
					{
						tr = proxySettings.ToString();
					}

					TraceMessage(
						TraceEventType.Information,
						LogCategory.Info,
						"Connecting to {0}:{1} through proxy {4} [{2} v{3} (Evaluation Version)].",
						new Object[]
						{
							serverName,
							serverPort,
							"BelroRo",
							GetType().Assembly.GetName().Version,
							tr
						});
					Dalratra.Licensing.Ftp.DalratraLicenseManager.Validate();
					controlChannel = new FtpControlChannel(this, socketFactory, serverName, serverPort);
					hostName = serverName;
					remotePort = serverPort;

					// The settings are cloned so that setting the target host does not change
					// the caller's object. Implicit TLS starts before any FTP traffic is
					// exchanged.
					if (securityMode == SecurityMode.Implicit)
					{
						if (settings == null)
						{
							settings = new ClientCertificate();
						}
						else
						{
							settings = settings.Clone();
						}

						// When no target host is given, the connected host name is used for the
						// TLS handshake.
						if (String.IsNullOrEmpty(settings.GetTargetHost()))
						{
							settings.SetTargetHost(hostName);
						}

						try
						{
							controlChannel.EnableTls(settings);
						}
						catch (SecureSocketException ex)
						{
							// The exception carries the raw text the server sent before the
							// handshake failed. That text is used to tell the caller which kind of
							// server answered.
							String reply = ex.GetData(null) as String;

							if (reply != null)
							{
								// A reply beginning with "SSH-" is an SSH identification line,
								// meaning the port belongs to an SSH server and not an FTP one.
								if (reply.StartsWith("SSH-"))
								{
									throw new FtpException("You are trying to connect to an SSH server that is not supported by BelroRo. Please use DalratraSftp or DalratraSshShellTelnet instead. It is available at http://www.components.example/sftp.aspx", ex, FtpExceptionStatus.InvalidResponse);
								}
								else if
								(
									char.IsNumber(reply[0]) &&
									char.IsNumber(reply[1]) &&
									char.IsNumber(reply[2]) &&
									(
										reply[3] == ' ' ||
										reply[3] == '-'
									)
								)
								{
									throw new FtpException("You are trying to connect to an ordinary FTP or explicitly secured FTP/SSL server using the Implicit FTP/SSL mode. Please use Explicit security mode instead.", ex, FtpExceptionStatus.InvalidResponse);
								}
							}

							throw new SecureSocketException(ex.Message, ex);
						}

						connectionMode = AccessFlags.Write;
						tlsSettings = settings;
						this.securityMode = securityMode;
						connectionSecured = true;
					}

					SetState(RemoteFileSystemState.Reading);

					try
					{
						// Waits for a 2xx greeting. A timeout at this point usually means the
						// security mode does not match what the server expects.
						response = ReadReply(2);
					}
					catch (FtpException ex)
					{
						if (ex.Status == FtpExceptionStatus.Timeout)
						{
							throw new FtpException("No welcome message received within the allowed time. It is possible that you have tried to connect to the server with wrong security settings, be sure that the server is an ordinary FTP or explicitly secured FTP/SSL server and your security settings are correct.", ex, FtpExceptionStatus.Timeout);
						}
						else
						{
							throw new FtpException(ex);
						}
					}

					// Both values are reset on every connect so that a previous connection's proxy
					// logon suffixes are not reused.
					userNameSuffix = "";
					passwordSuffix = "";
					pt = connectionProxy.ProxyType;

					// The host string sent to the proxy includes the port only when it is not the
					// default. Port 2121 produces "host:2121", while the default port leaves it as
					// "host".
					if (serverPort != DefaultPort)
					{
						serverName = serverName + ":" + serverPort;
					}

					welcome = response.RawResponse;

					switch (pt)
					{
						case FtpProxyType.Site:
						{
							SendCommandLine("SITE " + serverName);
							response = ReadReply(2);
							// Once the proxy has been told the target, later commands go straight
							// through. Only the proxy type is kept so that code later on still
							// knows a proxy is in the path.
							connectionProxy = new FtpProxy();
							connectionProxy.ProxyType = pt;
							break;
						}
						case FtpProxyType.User:
						{
							// With a User-type proxy nothing is sent now. The target is kept as a
							// suffix for the login name, in the form "@proxyuser@host", and the
							// proxy password becomes a suffix of the password, so the logon
							// sequence must append them.
							userNameSuffix = "@" + serverName;

							if (!String.IsNullOrEmpty(connectionProxy.UserName))
							{
								userNameSuffix = "@" + connectionProxy.UserName + userNameSuffix;

								if (!String.IsNullOrEmpty(connectionProxy.Password))
								{
									passwordSuffix = "@" + connectionProxy.Password;
								}
							}

							connectionProxy = new FtpProxy();
							connectionProxy.ProxyType = pt;
							break;
						}
						case FtpProxyType.Open:
						{
							SendCommandLine("OPEN " + serverName);
							response = ReadReply(2);
							connectionProxy = new FtpProxy();
							connectionProxy.ProxyType = pt;
							break;
						}
						default:
						{
							detectFeatures = true;

							if (welcome != null)
							{
								// This server is flagged before feature detection runs. A server
								// whose banner contains "ICC FTP Service" skips feature detection
								// entirely.
								if (welcome.IndexOf("Microsoft FTP Service (Version 5.0)") >= 0)
								{
									serverType = ServerType.MsFtp5;
								}
								else if (welcome.IndexOf("ICC FTP Service") >= 0)
								{
									detectFeatures = false;
								}
							}

							if (detectFeatures && securityMode == SecurityMode.Implicit)
							{
								DetectFeatures();
							}

							// A copy is kept so that later changes to the user's proxy settings do
							// not affect this open connection.
							connectionProxy = connectionProxy.Clone();
							break;
						}
					}

					// For Site and Open proxies, the response here is the one from the real server
					// after the SITE or OPEN command, not the proxy's greeting. Product detection
					// therefore uses the target's banner.
					welcome = response.RawResponse;

					if (welcome != null)
					{
						if (welcome.IndexOf("Microsoft FTP Service (Version 5.0)") >= 0)
						{
							serverType = ServerType.MsFtp5;
						}
						else if (welcome.IndexOf("GlobalSCAPE") >= 0)
						{
							serverType = ServerType.GlobalScape;
						}
						else if (welcome.IndexOf("WS_FTP") >= 0)
						{
							serverType = ServerType.WsFtp;
						}
						else if (welcome.IndexOf("XFB Gateway") >= 0)
						{
							serverType = ServerType.Xfb;
						}
						else if (welcome.IndexOf("zFTPServer") >= 0)
						{
							serverType = ServerType.Zftp;
						}
						else if (welcome.IndexOf("Serv-U") >= 0)
						{
							serverType = ServerType.Servu;
						}
						else if (welcome.IndexOf("SecureTransport") >= 0)
						{
							serverType = ServerType.Tumbleweed;
						}
						else if (welcome.IndexOf("VShell") >= 0)
						{
							serverType = ServerType.VShell;
						}
						else if (welcome.IndexOf("Cerberus") >= 0)
						{
							serverType = ServerType.Cerberus;
						}
						else if (welcome.IndexOf("Gene6") >= 0)
						{
							serverType = ServerType.Gene6;

							// ServerVersion is set only for the listed versions. Any other version
							// leaves the existing value unchanged.
							if (welcome.IndexOf("v3.0") >= 0 || welcome.IndexOf("v3.1") >= 0)
							{
								ServerVersion = 30;
							}
						}
						else if (welcome.IndexOf("vsFTPd") >= 0)
						{
							serverType = ServerType.VsFtpd;

							// For vsFTPd, 1.x gives level 10, 2.0 gives 20, and every later
							// version gives 21.
							if (welcome.IndexOf("vsFTPd 1.") >= 0)
							{
								ServerVersion = 10;
							}
							else if (welcome.IndexOf("vsFTPd 2.0") >= 0)
							{
								ServerVersion = 20;
							}
							else
							{
								ServerVersion = 21;
							}
						}
					}

					// HOST is sent only when the server advertises the feature and it is also
					// requested. Its reply is read whatever the result, so that the channel stays
					// in step.
					if ((serverFeatures & requiredFeatures & ListingFacts.Link) != 0)
					{
						SendCommandLine("HOST " + serverName);
						ReadReply(0);
					}

					// Explicit TLS is negotiated over the plain control channel after the
					// greeting, so it has to come after the connection is marked as connected.
					isConnected = true;

					if (securityMode == SecurityMode.Explicit)
					{
						NegotiateSecurity(
							settings,
							settings != null && settings.GetValidationResult() == ValidationResult.Accepted ? AccessFlags.Write : AccessFlags.ReadWrite);
						this.securityMode = securityMode;
					}

					SendSiteAuth();
					Unlock();
					result = welcome;
				}
				catch (System.Net.Sockets.SocketException ex)
				{
					CloseConnection();
					throw new FtpException(ex, FtpExceptionStatus.SocketError);
				}
				catch (ProxySocketException ex)
				{
					CloseConnection();
					FtpExceptionStatus status;

					switch (ex.Status)
					{
						default:
						{
							status = FtpExceptionStatus.SocketError;
							break;
						}
						case ProxySocketExceptionStatus.ConnectionClosed:
						{
							status = FtpExceptionStatus.ConnectionClosed;
							break;
						}
						case ProxySocketExceptionStatus.ConnectionFailed:
						{
							status = FtpExceptionStatus.ConnectionFailed;
							break;
						}
						case ProxySocketExceptionStatus.HostNotFound:
						{
							status = FtpExceptionStatus.UnknownHost;
							break;
						}
					}

					throw new FtpException(ex.Message, ex, status);
				}
				catch (SecureSocketException ex)
				{
					CloseConnection();
					throw new SecureSocketException(ex.Message, ex);
				}
				catch
				{
					CloseConnection();
					throw;
				}
			}
			catch (Exception ex)
			{
				ProcessException(ex);
				throw;
			}

			return result;
		}

		/// <summary>
		/// Disconnects from the FTP or FTP/SSL server.
		/// </summary>
		/// <remarks>
		/// Once connected to a server, you can use
		/// this method to disconnect from it.
		/// </remarks>
		public void Disconnect()
		{
			Lock();

			try
			{
				// Calling Disconnect when already disconnected only releases the lock.
				if (connectionState == RemoteFileSystemState.Disconnected)
				{
					Unlock();
				}
				else
				{
					try
					{
						// QUIT is sent only when the channel is idle or processing. Errors from it
						// are ignored because the connection is closed in either case.
						if (connectionState == RemoteFileSystemState.Idle || connectionState == RemoteFileSystemState.Processing)
						{
							SendCommandLine("QUIT");
							ReadReply(2);
						}
					}
					catch (InvalidOperationException)
					{
					}
					catch (FtpException)
					{
					}
					catch (SecureSocketException)
					{
					}
					finally
					{
						CloseConnection();
					}
				}
			}
			catch (Exception ex)
			{
				ProcessException(ex);
				throw;
			}
		}

		/// <summary>
		/// Check for new messages in the FTP command channel.
		/// </summary>
		/// <param name="timeLimit">
		/// Time (in seconds) to wait for an incoming message. An
		/// <see cref="ArgumentOutOfRangeException"/> is thrown
		/// if the value is negative.
		/// </param>
		/// <returns>
		/// <see cref="FtpResponse"/>
		/// </returns>
		public FtpResponse Flush(Int32 timeLimit)
		{
			if (timeLimit < 0)
			{
				throw new ArgumentOutOfRangeException("timeLimit", timeLimit, "Timeout is out of range of valid values.");
			}

			Lock();

			try
			{
				try
				{
					DataSocket socket;
					FtpResponse response;

					EnsureConnected();
					socket = controlChannel.ControlSocket;

					switch (connectionState)
					{
						case RemoteFileSystemState.Idle:
						{
							// This is a zero-wait check in the idle state. If no data is pending,
							// null is returned at once without changing state.
							if (!socket.Poll(1, SelectMode.SelectRead))
							{
								return null;
							}

							// A readable socket with state 0 means the peer closed the connection
							// and no reply is waiting.
							if (socket.GetState() == 0)
							{
								throw new FtpException("The server has closed the connection.", FtpExceptionStatus.ConnectionClosed);
							}

							break;
						}
						case RemoteFileSystemState.Sending:
						case RemoteFileSystemState.Processing:
						{
							SetState(RemoteFileSystemState.Reading);
							break;
						}
						case RemoteFileSystemState.Reading:
						{
							break;
						}
						default:
						{
							throw new InvalidOperationException(String.Format("Invalid operation. FtpFileSystem object is {0}.", connectionState.ToString().ToLower()));
						}
					}

					// timeLimit is given in seconds and Poll takes microseconds, so 5 becomes
					// 5000000 here. Values above about 2147 seconds overflow Int32.
					if (!socket.Poll(timeLimit * 1000000, SelectMode.SelectRead))
					{
						if (socket.GetState() == 0)
						{
							throw new FtpException("The server has closed the connection.", FtpExceptionStatus.ConnectionClosed);
						}

						SetState(RemoteFileSystemState.Idle);
						return null;
					}

					response = ReadReply(0);

					// A 1xx or 3xx reply is preliminary or intermediate, so the reply that follows
					// it is read and returned instead.
					if (response.CodeClass == 1 || response.CodeClass == 3)
					{
						return ReadReply(0);
					}

					return response;
				}
				catch (Exception ex)
				{
					ProcessException(ex);
					throw;
				}
			}
			finally
			{
				Unlock();
			}
		}

		/// <summary>
		/// Checks whether a specified file exists remotely.
		/// </summary>
		/// <param name="remotePath">
		/// Remote path and name of the file to check for.
		/// Passing '.' or '/' as remotePath to check for root directory
		/// existence is allowed.
		/// </param>
		/// <returns>
		/// Returns true if the file does exist on the FTP server, false
		/// otherwise.
		/// </returns>
		public override Boolean FileExists(String remotePath)
		{
			FileSystemPath.ValidateRemotePath(remotePath, "remotePath");

			// The root path is handled without a server round trip.
			if (remotePath == "." || remotePath == "/")
			{
				return false;
			}

			Lock();

			try
			{
				try
				{
					EnsureConnected();
					return IsFile(remotePath);
				}
				catch (Exception ex)
				{
					ProcessException(ex);
					throw;
				}
			}
			finally
			{
				Unlock();
			}
		}

		/// <summary>
		/// Checks whether a specified directory exists remotely.
		/// </summary>
		/// <param name="remotePath">
		/// Remote path of the directory to check for.
		/// </param>
		/// <returns>
		/// Returns true if the directory does exist on the FTP server, false
		/// otherwise.
		/// </returns>
		public override Boolean DirectoryExists(String remotePath)
		{
			FileSystemPath.ValidateRemotePath(remotePath, "remotePath");
			Lock();

			try
			{
				try
				{
					EnsureConnected();
					return IsDirectory(remotePath);
				}
				catch (Exception ex)
				{
					ProcessException(ex);
					throw;
				}
			}
			finally
			{
				Unlock();
			}
		}

		/// <summary>
		/// Deletes a specified file remotely.
		/// </summary>
		/// <remarks>
		/// Calling this method deletes specified file on the FTP server.
		/// </remarks>
		/// <param name="remotePath">
		/// Remote path and name of the file to delete.
		/// </param>
		public override void DeleteFile(String remotePath)
		{
			FileSystemPath.ValidateRemotePath(remotePath, "remotePath");
			ExecuteCommand("DELE " + remotePath);
		}

		/// <summary>
		/// Creates a specified directory remotely.
		/// </summary>
		/// <remarks>
		/// Calling this method creates a specified directory on the FTP server.
		/// </remarks>
		/// <param name="remotePath">
		/// Remote path of the directory to create.
		/// </param>
		public override void CreateDirectory(String remotePath)
		{
			FileSystemPath.ValidateRemotePath(remotePath, "remotePath");
			Lock();

			try
			{
				try
				{
					EnsureConnected();
					MakeDirectory(remotePath);
				}
				catch (System.Exception e)
				{
					ProcessException(e);
					throw;
				}
			}
			finally
			{
				Unlock();
			}
		}

		/// <summary>
		/// Gets the current working directory on the remote server.
		/// </summary>
		/// <returns>
		/// Name of the current working directory.
		/// </returns>
		public override String GetCurrentDirectory()
		{
			String posixPath = FtpResponseParser.ParseQuotedPath(ExecuteCommand("PWD").RawResponse);

			// A PWD reply without a quoted path cannot be turned into a directory name, so it is
			// reported as an invalid response.
			if (posixPath == null)
			{
				throw new FtpException(String.Format("Unable to parse server response to {0} command.", "PWD"), FtpExceptionStatus.InvalidResponse);
			}

			return posixPath;
		}
	}
}
