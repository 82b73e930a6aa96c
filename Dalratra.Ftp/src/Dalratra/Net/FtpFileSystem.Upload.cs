/*
 * Uploads data to an FTP server and opens the data connections that transfers use. UploadLocalFile
 * opens a disk file and hands it to StoreRemoteFile, which validates arguments, raises a start
 * event, locks the object, wraps a new FtpWriteStream in a ThrottledStream and calls RunTransfer
 * before pumping the source into it block by block. RunTransfer picks the transfer type,
 * negotiates data-channel protection through NegotiateDataSecurity and opens the data connection
 * in one of three ways before sending the command. All control-channel commands go through
 * SendCommandLine. Shared fields such as currentTransfer, throttledStream, dataProtection,
 * isLocked and cancelRequested link these steps.
 */
namespace Dalratra.Net {
	using System;
	using System.Threading;
	using System.Net;
	using System.Text;
	using System.Net.Sockets;
	using System.IO;
	using System.Diagnostics;
	using Dalratra.IO;

	/// <summary>
	/// Allows you to send and receive files and directories via File Transfer Protocol/SSL.
	/// </summary>
	public partial class FtpFileSystem : FileSystem, IRemoteFileSystem {

		/// <summary>
		/// Brings the data connection to the point where bytes can flow: the type, mode and
		/// protection are settled first, then the connection is opened and the command is sent.
		/// There are three paths: reuse a channel that TryOpenChannel reports open, connect to a
		/// passive endpoint (also used behind an HTTP CONNECT proxy), or listen and accept an
		/// active connection. Any failure resets progress, closes the data stream and rethrows.
		/// </summary>
		private void RunTransfer(bool download, string command, FtpDataStream dataStream, FileSystem localFileSystem, string localPath, long remoteOffset, long localOffset, TransferState state, string remotePath, Stream localStream, long length, Stream outputStream)
		{
			TraceMessage(TraceEventType.Verbose, LogCategory.Info, "Data transfer started.", new object[0]);

			if (connectionSecured)
				NegotiateDataSecurity(preferSecureData);

			FtpTransferType type;
			bool fileTransfer;
			// Listing commands (LIST, MLSD, NLST) are always sent in ASCII and are not counted as
			// file transfers. Every other command uses the configured transferType.
			if (command != null && (command.StartsWith("LIST", StringComparison.InvariantCultureIgnoreCase)
				|| command.StartsWith("MLSD", StringComparison.InvariantCultureIgnoreCase)
				|| command.StartsWith("NLST", StringComparison.InvariantCultureIgnoreCase))) {
				type = FtpTransferType.Ascii;
				fileTransfer = false;
			} else {
				type = transferType;
				fileTransfer = true;
			}

			// TYPE and MODE are sent only when they differ from the current setting, which saves a
			// round trip on repeated transfers.
			if ((int) type != currentTransferType)
				SetTransferType(type);

			if (requestedTransferMode != transferMode)
				SetTransferMode(requestedTransferMode);

			bool channelOpen = dataStream.TryOpenChannel(transferMode, socketFactory, dataProtection);

			try {
				FtpResponse response;
				if (channelOpen) {
					SetRestOffset(command, remoteOffset);
					RaiseProgress(download, fileTransfer, state, remotePath, localStream, localFileSystem, localPath, remoteOffset, localOffset, length, outputStream);
					SendCommandLine(command);
					response = ReadReply(0);
					// Reply class 1 (preliminary) or 2 (completion) means the server accepted the
					// command. Any other class ends the transfer.
					if (response.CodeClass != 1 && response.CodeClass != 2)
						throw new FtpException(response);
				} else {
					// For this server type, TLS on a passive data connection is started before the
					// command is sent rather than after.
					bool secureBeforeCommand = serverType == ServerType.Xfb;

					if (usePassive || connectionProxy.ProxyType == FtpProxyType.HttpConnect) {
						if ((serverFeatures & requiredFeatures & ListingFacts.Created) != 0)
							SendPret(command);

						// REST is sent before connecting so that the restart offset is in place
						// before the transfer command.
						EndPoint endPoint = GetPassiveEndPoint();
						SetRestOffset(command, remoteOffset);
						dataStream.Connect(endPoint);
						RaiseProgress(download, fileTransfer, state, remotePath, localStream, localFileSystem, localPath, remoteOffset, localOffset, length, outputStream);

						if (dataProtection == DataChannelMode.Active && secureBeforeCommand)
							dataStream.SecureDataChannel(tlsSettings, lastDataSecurityInfo, capabilities, state);

						SendCommandLine(command);
						response = ReadReply(0);
						if (response.CodeClass != 1 && response.CodeClass != 2)
							throw new FtpException(response);
					} else {
						// In active mode the listener must exist and PORT must be sent before the
						// command, because the server connects back only after it accepts the
						// command.
						EndPoint endPoint = dataStream.Listen(controlChannel.ControlSocket);
						SendPortCommand(endPoint);
						SetRestOffset(command, remoteOffset);
						SendCommandLine(command);

						try {
							response = ReadReply(0);
						} catch (FtpException ex) {
							if (ex.Status == FtpExceptionStatus.Timeout)
								throw new FtpException("No response received from the server. The server was probably unable to establish the active mode data connection.", ex, ex.Status);
							throw new FtpException(ex);
						}

						if (response.CodeClass != 1 && response.CodeClass != 2)
							throw new FtpException(response);

						RestartTimeout();
						IAsyncResult asyncResult = dataStream.BeginAccept();
						// Polls the pending accept. While waiting after a class 1 reply, a second
						// reply on the control channel that is not class 2 abandons the accept and
						// fails. WaitForOperationTimeout enforces the overall time limit.
						while (!asyncResult.IsCompleted) {
							if (response.CodeClass == 1 && controlChannel.HasDataAvailable(1)) {
								response = ReadReply(0);
								if (response.CodeClass != 2) {
									dataStream.FinishAccept(asyncResult, true);
									throw new FtpException(response);
								}
							}

							WaitForOperationTimeout();
							Thread.Sleep(1);
						}

						dataStream.FinishAccept(asyncResult, false);
						RaiseProgress(download, fileTransfer, state, remotePath, localStream, localFileSystem, localPath, remoteOffset, localOffset, length, outputStream);
					}

					// Secures the data channel after it opens, unless the passive path already did
					// so before the command.
					if (dataProtection == DataChannelMode.Active && (!secureBeforeCommand || !usePassive)) {
						try {
							dataStream.SecureDataChannel(tlsSettings, lastDataSecurityInfo, capabilities, state);
						} catch (SecureSocketException ex) {
							// A TLS failure is often caused by a server refusal. The code waits up
							// to 1000 for a reply, prefers a 4xx or 5xx reply as the error, and
							// otherwise reports a closed connection.
							if (controlChannel.HasDataAvailable(1000)) {
								response = ReadReply(0);
								if (response.CodeClass == 4 || response.CodeClass == 5)
									throw new FtpException(response);
							}
							throw new FtpException("The server has closed the connection.", ex, FtpExceptionStatus.ConnectionClosed);
						}
					}
				}

				// A successful transfer start counts as control-channel activity, so the
				// keep-alive counters are reset.
				pendingNoOps = 0;
				lastKeepAliveTick = Environment.TickCount;
				dataStream.SetResponse(response);
			} catch (Exception ex) {
				TraceMessage(TraceEventType.Verbose, LogCategory.Info, "An error has encountered: {0}", new object[] { ex.Message });
				RaiseProgress(false, false, TransferState.None, null, null, null, null, 0L, 0L, 0L, null);
				dataStream.CloseConnection();
				throw;
			}
		}

		/// <summary>
		/// Sends PBSZ 0, then PROT P (protected) or PROT C (clear), and records the new mode only
		/// if both steps pass. If the requested mode is already active, it returns without sending
		/// anything.
		/// </summary>
		private void NegotiateDataSecurity(bool secure) {
			DataChannelMode mode = secure ? DataChannelMode.Active : DataChannelMode.Default;
			if (mode == dataProtection)
				return;

			SendCommandLine("PBSZ 0");
			FtpResponse response = ReadReply(0);
			// A non-2xx PBSZ reply is tolerated in implicit security mode or when connectionMode
			// is Write. A non-2xx PROT reply is tolerated only in implicit mode.
			if (connectionMode != AccessFlags.Write && securityMode != SecurityMode.Implicit && response.CodeClass != 2)
				throw new FtpException(response);

			if (secure)
				SendCommandLine("PROT P");
			else
				SendCommandLine("PROT C");

			response = ReadReply(0);
			if (securityMode != SecurityMode.Implicit && response.CodeClass != 2)
				throw new FtpException(response);

			dataProtection = mode;
		}

		internal void Unlock() {
			// A transfer that spans several calls keeps the object locked; Unlock does nothing
			// until LockHeldByCaller is cleared.
			if (LockHeldByCaller)
				return;

			lock (syncLock) {
				// Unlocking an unlocked object is an error, except when the connection is already
				// disconnected or disposed.
				if (!isLocked && connectionState != RemoteFileSystemState.Disconnected && connectionState != RemoteFileSystemState.Disposed) {
					TraceMessage(TraceEventType.Error, LogCategory.Info, "FtpFileSystem object is not locked.", new object[0]);
					throw new InvalidOperationException("FtpFileSystem object is not locked.");
				}

				isLocked = false;
				// Clearing cancelRequested here stops a cancel meant for this operation from
				// affecting the next one.
				cancelRequested = false;
			}
		}

		/// <summary>
		/// Uploads length bytes from sourceStream and returns the server response and the byte
		/// count. A length of -1 means the rest of the stream after sourceOffset. For example, a
		/// Length of 1000 with sourceOffset 200 gives 800. The object is locked only after the
		/// start event, so a skipped upload never locks.
		/// </summary>
		internal TransferResult StoreRemoteFile(string command, string remotePath, FileSystem sourceFileSystem, string sourcePath, Stream sourceStream, long remoteOffset, long sourceOffset, long length) {
			if (command == null)
				throw new ArgumentNullException("command");
			if (command.Length == 0)
				throw new ArgumentException("Command has zero length.", "command");

			if (remotePath != null) {
				if (remotePath.IndexOfAny(FileSystemPath.RemoteInvalidChars) >= 0)
					throw new ArgumentException("Illegal characters in path.", "remotePath");
				if (remotePath.Length == 0)
					throw new ArgumentException("Path cannot be empty.", "remotePath");
			} else if (command != "STOU") {
				throw new ArgumentNullException("remotePath", "Path cannot be null.");
			}

			if (sourceStream == null)
				throw new ArgumentNullException("sourceStream", "Stream cannot be null.");
			if (remoteOffset < 0L)
				throw new ArgumentOutOfRangeException("remoteOffset", remoteOffset, "Argument is out of range of valid values.");
			if (length < -1L)
				throw new ArgumentOutOfRangeException("length", length, "Argument is out of range of valid values.");
			if (length == -1L)
				length = sourceStream.Length - sourceOffset;

			if (command != "STOU")
				command = string.Concat(command, " ", remotePath);

			FileSystemProgressEventArgs args = new FileSystemProgressEventArgs(null, TransferState.StartUploadFile, 0L, 0, sourceFileSystem, sourcePath, this, remotePath, sourceStream, sourceOffset, remoteOffset, length, null);
			OnProgress(args);
			// A progress handler can set Skip to bypass the upload. The method then returns a
			// result with a null response and zero bytes.
			if (args.Skip) {
				TransferResult skipped = new TransferResult();
				skipped.Response = null;
				skipped.BytesTransferred = 0L;
				return skipped;
			}

			Lock();

			try {
				EnsureConnected();
				// The previous currentTransfer is passed into the new write stream. Both speed
				// limits are applied to the throttle wrapping it.
				currentTransfer = new FtpWriteStream(this, currentTransfer, command, remoteOffset, length, remotePath);
				throttledStream = new ThrottledStream(currentTransfer);
				throttledStream.SetReadLimit(maxDownloadSpeedKb);
				throttledStream.SetWriteLimit(maxUploadSpeedKb);
				RunTransfer(false, command, currentTransfer, sourceFileSystem, sourcePath, remoteOffset, sourceOffset, TransferState.Uploading, remotePath, sourceStream, length, null);
			} catch (Exception ex) {
				// Setup failed after Lock, so the lock is released here before the exception is
				// processed and rethrown.
				Unlock();
				ProcessException(ex);
				throw;
			}

			TransferResult result;
			try {
				try {
					DeflateReadStream deflateStream;
					// In ZlibCompressed mode, the source is read through a DeflateReadStream, so
					// the bytes written are compressed data rather than raw file bytes.
					if (transferMode == FtpTransferMode.ZlibCompressed) {
						deflateStream = new DeflateReadStream(sourceStream, length);
						sourceStream = deflateStream;
					} else {
						deflateStream = null;
					}

					long transferred = 0L;
					bool canceled = false;
					long consumed = 0L;

					while (true) {
						int count = UploadBlockSize;

						if (deflateStream != null) {
							count = sourceStream.Read(uploadBuffer, 0, count);
							if (count == 0)
								break;

							throttledStream.Write(uploadBuffer, 0, count);
							RestartTimeout();
							// Progress counts source bytes consumed, not compressed bytes written.
							// For example, if consumption goes from 4096 to 6000, this block
							// reports 1904. A block that consumed nothing reports 0 and raises no
							// event.
							transferred = deflateStream.BytesConsumed();
							count = (int) (transferred - consumed);
							consumed = transferred;
						} else {
							// Reads are capped to the bytes still owed. For example, with a
							// 4096-byte block, length 10000 and 8192 sent, the next read asks for
							// 1808. Once nothing is owed, no read is made and the loop ends.
							if (length >= 0L)
								count = (int) Math.Min(length - transferred, (long) count);
							if (count != 0)
								count = sourceStream.Read(uploadBuffer, 0, count);
							if (count == 0)
								break;

							throttledStream.Write(uploadBuffer, 0, count);
							transferred += count;
							RestartTimeout();
						}

						if (count > 0) {
							args = new FileSystemProgressEventArgs(null, transferState, transferred, count, sourceFileSystem, sourcePath, this, remotePath, sourceStream, sourceOffset, remoteOffset, length, null);
							OnProgress(args);
						}

						// Cancellation is checked under syncLock after each block, so a cancel
						// takes effect at a block boundary.
						lock (syncLock) {
							if (cancelRequested) {
								canceled = true;
								break;
							}
						}
					}

					if (canceled)
						throw new FileOperationException("The operation was canceled.", FileOperationExceptionStatus.OperationCanceled);

					result = new TransferResult();
					result.Response = currentTransfer.Response;
					result.BytesTransferred = transferred;
				} catch (Exception ex) {
					ProcessException(ex);
					throw;
				}
			} finally {
				if (throttledStream != null) {
					throttledStream.Close();
					throttledStream = null;
				}

				// In Block mode currentTransfer is kept so that the next FtpWriteStream can be
				// built from it. In other modes it is dropped.
				if (transferMode != FtpTransferMode.Block)
					currentTransfer = null;
			}

			args = new FileSystemProgressEventArgs(null, TransferState.Completed, result.BytesTransferred, 0, sourceFileSystem, sourcePath, this, remotePath, sourceStream, sourceOffset, remoteOffset, length, null);
			OnProgress(args);
			return result;
		}

		/// <summary>
		/// Opens the file, seeks to localOffset and uploads it through StoreRemoteFile with
		/// DiskFileSystem.Default as the source file system. The finally block always clears the
		/// caller-held lock flag and closes the file, even when the upload throws.
		/// </summary>
		internal TransferResult UploadLocalFile(string command, string remotePath, string localPath, long remoteOffset, long localOffset, long length, bool keepTransferring) {
			FileSystemPath.ValidateLocalPath(localPath, "localPath");
			if (localOffset < 0L)
				throw new ArgumentOutOfRangeException("localOffset", localOffset, "Argument is out of range of valid values.");

			TransferResult result;
			FileStream stream = null;
			try {
				stream = File.OpenRead(localPath);
				if (localOffset > 0L)
					stream.Seek(localOffset, SeekOrigin.Begin);

				// Keeping LockHeldByCaller set stops StoreRemoteFile's error path from unlocking the
				// object between files.
				if (keepTransferring)
					LockHeldByCaller = true;

				result = StoreRemoteFile(command, remotePath, DiskFileSystem.Default, localPath, stream, remoteOffset, localOffset, length);
			} finally {
				if (keepTransferring)
					LockHeldByCaller = false;

				if (stream != null)
					stream.Close();
			}

			return result;
		}

		private void SendCommandLine(string command) {
			this.SendCommandLine(command, null);
		}

		/// <summary>
		/// logText, when given, is logged in place of the command that is actually sent.
		/// </summary>
		private void SendCommandLine(string command, string logText) {
			if (connectionState == RemoteFileSystemState.Disposed)
				throw new ObjectDisposedException("FtpFileSystem");

			// Every command except NOOP waits in 70 ms steps while a keep-alive is being sent, so
			// the two never interleave on the control channel. NOOP does not wait, because it is
			// the keep-alive itself.
			if (command != "NOOP") {
				while (sendingKeepAlive)
					Thread.Sleep(70);
			}

			try {
				SetState(RemoteFileSystemState.Sending);
				RestartTimeout();
				// Each command is encoded with the connection's encoding and terminated with CRLF.
				byte[] data = GetEncoding().GetBytes(command + "\r\n");
				controlChannel.SendBytes(data);

				if (logText == null)
					LogCommand(command);
				else
					LogCommand(logText);

				SetState(RemoteFileSystemState.Reading);
			} catch (FtpException ex) {
				// A closed connection or a socket error tears down the control connection. Socket
				// errors are reported as FtpException with status SendFailed.
				if (ex.Status == FtpExceptionStatus.ConnectionClosed)
					CloseConnection();
				throw;
			} catch (SocketException ex) {
				CloseConnection();
				throw new FtpException(ex, FtpExceptionStatus.SendFailed);
			}
		}

		[Marker]
		internal static string ValidateMethods() {
			return MethodTableValidator.Validate(typeof(FtpMethodCache));
		}
	}
}
