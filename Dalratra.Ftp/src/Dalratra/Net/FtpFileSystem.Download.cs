/*
 * Downloads data over the FTP data channel, finishes data transfers, and asks the server about a
 * remote path. TransferFile takes the connection lock, opens a download stream behind a throttle
 * (and a deflate decoder in zlib mode), and copies it into the destination while raising progress
 * events. That method unlocks only when starting the transfer fails; CompleteDataTransfer reads
 * the final reply and always unlocks in its finally block. IsFile and GetFileSize try MLST or SIZE
 * first, then fall back to changing into the parent directory and listing by name. The
 * commandSupport field remembers a refused SIZE so later calls skip it.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Dalratra.IO;

namespace Dalratra.Net
{
	public partial class FtpFileSystem : FileSystem, IRemoteFileSystem
	{
		protected override void Dispose(bool disposing)
		{
			lock (syncLock)
			{
				// The Closing check means a repeated Dispose raises no second StateChanged event.
				// The event is raised while syncLock is held.
				if (connectionState != RemoteFileSystemState.Closing)
				{
					RemoteFileSystemState previousState = connectionState;
					connectionState = RemoteFileSystemState.Closing;
					OnStateChanged(new RemoteFileSystemStateChangedEventArgs(previousState, RemoteFileSystemState.Closing));
				}
			}
			// Only an explicit dispose closes the connection. The finalizer path just resets
			// in-memory state.
			if (disposing)
			{
				CloseConnection();
			}
			else
			{
				ResetState();
			}
		}

		internal long TransferFile(string command, string remotePath, long length, FileSystem fileSystem, string path, Stream destination, long offset)
		{
			long transferred = 0L;
			// A length of -1 means unknown. It is looked up only when progress reporting needs a
			// total.
			if (base.NeedProgression && length == -1L)
			{
				length = GetFileLength(remotePath);
			}
			// The length becomes the bytes still to fetch, so 1000 with offset 400 gives 600. When
			// offset is at or past the length, the value is left as is.
			if (length > offset)
			{
				length -= offset;
			}
			FtpListingStream listing = destination as FtpListingStream;
			bool isRetrieve = command.StartsWith("RETR ");
			// Only RETR commands carry a name and progress events, so "RETR a.txt" gives "a.txt",
			// and listings report nothing.
			string name = isRetrieve ? command.Substring(5) : null;
			FileSystemProgressEventArgs e;
			if (isRetrieve)
			{
				e = new FileSystemProgressEventArgs(null, TransferState.StartDownloadFile, 0L, 0, this, name, fileSystem, path, null, offset, 0L, length, destination);
				OnProgress(e);
				// A handler can skip before the lock is taken, and the method then returns 0
				// without touching the server.
				if (e.Skip)
				{
					return 0L;
				}
			}
			Lock();
			try
			{
				currentTransfer = new FtpDownloadStream(this, currentTransfer, command, offset, 0L);
				throttledStream = new ThrottledStream(currentTransfer);
				throttledStream.SetReadLimit(maxDownloadSpeedKb);
				throttledStream.SetWriteLimit(maxUploadSpeedKb);
				RunTransfer(true, command, currentTransfer, fileSystem, path, offset, 0L, TransferState.Downloading, name, null, length, destination);
			}
			catch (Exception ex)
			{
				// The lock is released here only on failure. On success it stays held through the
				// read loop and is released later by CompleteDataTransfer.
				Unlock();
				ProcessException(ex);
				throw;
			}
			Stream stream = throttledStream;
			if (transferMode == FtpTransferMode.ZlibCompressed)
			{
				// In compressed mode, decompression sits on top of the throttle, so the speed
				// limit applies to compressed bytes.
				stream = new HeaderedDeflateStream(stream, CompressionMode.Decompress, false);
			}
			try
			{
				long total = 0L;
				bool canceled = false;
				while (true)
				{
					// A read of 0 bytes marks the end of the data stream and is the loop's normal
					// exit.
					int read = stream.Read(downloadBuffer, 0, bufferSize);
					if (read == 0)
					{
						break;
					}
					destination.Write(downloadBuffer, 0, read);
					total += read;
					// The timeout restarts after every chunk, so a long download doesn't time out
					// while data is still arriving.
					RestartTimeout();
					if (isRetrieve)
					{
						e = new FileSystemProgressEventArgs(null, TransferState.Downloading, total, read, this, name, fileSystem, path, null, offset, 0L, length, destination);
						OnProgress(e);
					}
					// A cancelled listing stops quietly, but a cancelRequested flag ends in an
					// OperationCanceled exception after the loop.
					if (listing != null && listing.IsCancelled())
					{
						break;
					}
					lock (syncLock)
					{
						if (cancelRequested)
						{
							canceled = true;
							break;
						}
					}
				}
				if (canceled)
				{
					throw new FileOperationException("The operation was canceled.", FileOperationExceptionStatus.OperationCanceled);
				}
				transferred = total;
			}
			catch (Exception ex)
			{
				ProcessException(ex);
				throw;
			}
			finally
			{
				if (throttledStream != null)
				{
					throttledStream.Close();
					throttledStream = null;
				}
				// In Block mode currentTransfer is kept after the read, and other modes clear it.
				if (transferMode != FtpTransferMode.Block)
				{
					currentTransfer = null;
				}
			}
			// The Completed event fires only when the loop ended without an exception.
			if (isRetrieve)
			{
				e = new FileSystemProgressEventArgs(null, TransferState.Completed, transferred, 0, this, name, fileSystem, path, null, offset, 0L, length, destination);
				OnProgress(e);
			}
			return transferred;
		}

		internal void CompleteDataTransfer(FtpDataStream channel, FtpResponse response, string command, long expectedSize, string remotePath, bool uploadPending)
		{
			bool accepted = false;
			try
			{
				if (response.CodeClass == 1)
				{
					// A 1xx preliminary reply is followed by a read of the final reply only in the
					// Reading state. Otherwise the method returns early, but the finally block
					// still unlocks.
					if (connectionState != RemoteFileSystemState.Reading)
					{
						return;
					}
					response = ReadReply(0);
				}
				if (response.CodeClass != 2)
				{
					TraceMessage(TraceEventType.Verbose, LogCategory.Info, "Error code received after transferring data: {0}.", new object[] { response.Code });
					// FileZilla can report 426 after a protected upload that did succeed. The
					// transfer is accepted when SIZE matches the expected byte count.
					if (serverType == ServerType.FileZilla && response.Code == 426 && dataProtection == DataChannelMode.Active && transferState == TransferState.Uploading && remotePath != null && !capabilities.DrainRepliesAfterTransfer() && !command.StartsWith("APPE "))
					{
						SendCommandLine("SIZE " + remotePath);
						FtpResponse sizeResponse = ReadReply(0);
						if (sizeResponse.CodeClass == 2 && FtpResponseParser.ParseSize(sizeResponse.RawResponse) == expectedSize)
						{
							accepted = true;
						}
					}
					else if (serverType == ServerType.Cerberus && response.Code == 550 && dataProtection == DataChannelMode.Active && transferState == TransferState.Downloading && !capabilities.DrainRepliesAfterTransfer() && command.StartsWith("RETR "))
					{
						// The RETR argument is reused as the SIZE argument to check the downloaded
						// size against expectedSize.
						SendCommandLine(command.Replace("RETR ", "SIZE "));
						FtpResponse sizeResponse = ReadReply(0);
						if (sizeResponse.CodeClass == 2 && FtpResponseParser.ParseSize(sizeResponse.RawResponse) == expectedSize)
						{
							accepted = true;
						}
					}
					// Any other non-2xx final reply, or a workaround whose size doesn't match, is
					// raised as an FtpException.
					if (!accepted)
					{
						throw new FtpException(response);
					}
				}
				if (uploadPending)
				{
					TraceMessage(TraceEventType.Verbose, LogCategory.Info, "The server has ended the upload operation.", new object[0]);
					// A successful reply while an upload is still pending is reported as error
					// 10054, a connection reset.
					throw new SocketException(10054);
				}
				TraceMessage(TraceEventType.Verbose, LogCategory.Info, "Data transfer completed.", new object[0]);
				// Replies to NOOPs sent during the transfer are consumed here so they aren't read
				// as answers to the next command.
				if (capabilities.DrainRepliesAfterTransfer() && pendingNoOps > 0)
				{
					while (controlChannel.HasDataAvailable(500000))
					{
						controlChannel.ProcessIncomingData();
					}
					pendingNoOps = 0;
				}
				if (dataProtection == DataChannelMode.Active)
				{
					// The data channel's connection info is kept only for Active data protection.
					lastDataSecurityInfo = channel.ConnectionInfo;
				}
			}
			finally
			{
				// The nested finally makes Unlock run even when the final RaiseProgress throws.
				try
				{
					if (transferMode != FtpTransferMode.Block)
					{
						currentTransfer = null;
					}
					throttledStream = null;
					RaiseProgress(false, false, TransferState.None, null, null, null, null, 0L, 0L, 0L, null);
				}
				finally
				{
					Unlock();
				}
			}
		}

		private FtpResponse ExecuteCommand(string command)
		{
			if (command != "NOOP")
			{
				// Every command except NOOP waits in 70 ms steps while a keep-alive is being sent.
				while (sendingKeepAlive)
				{
					Thread.Sleep(70);
				}
			}
			Lock();
			FtpResponse response;
			try
			{
				EnsureConnected();
				SendCommandLine(command);
				response = ReadReply(2);
			}
			catch (Exception ex)
			{
				ProcessException(ex);
				throw;
			}
			finally
			{
				Unlock();
			}
			return response;
		}

		private bool IsFile(string path)
		{
			// MLST is used only when the server's features and the required features both include
			// the file-type fact. A non-250 reply counts as "not a file".
			if ((serverFeatures & requiredFeatures & ListingFacts.FileType) != 0)
			{
				SendCommandLine("MLST " + QuotePath(path));
				FtpResponse mlstResponse = ReadReply(0);
				if (mlstResponse.Code != 250)
				{
					return false;
				}
				return FtpListingParser.ParseFactType(FtpResponseParser.ParseMlstResponse(mlstResponse.RawResponse)) == "file";
			}
			// The transfer type is switched to binary first, and SIZE is sent only while
			// commandSupport isn't Default.
			if (currentTransferType != (int)FtpTransferType.Binary)
			{
				SetTransferType(FtpTransferType.Binary);
			}
			if (commandSupport != DataChannelMode.Default)
			{
				ProbeSizeSupport();
				SendCommandLine("SIZE " + path);
				FtpResponse sizeResponse = ReadReply(0);
				// A 2xx SIZE reply while the probe state is Idle means a file, and it marks SIZE
				// as supported.
				if (sizeResponse.CodeClass == 2 && dataStream == CommandProbeState.Idle)
				{
					commandSupport = DataChannelMode.Active;
					return true;
				}
				// A 500 reply, or a 5xx whose text says "is not support", marks SIZE unsupported
				// and falls through to the listing check below.
				if (sizeResponse.Code == 500 || (sizeResponse.CodeClass == 5 && sizeResponse.InfoText.IndexOf("is not support") != -1))
				{
					commandSupport = DataChannelMode.Default;
				}
				else
				{
					if (sizeResponse.Code == 550)
					{
						return false;
					}
					if (dataStream == CommandProbeState.Idle)
					{
						return false;
					}
					// When the SIZE reply is ambiguous, the path is a file if the client cannot
					// change into it.
					return !CanEnterDirectory(path);
				}
			}
			// The listing fallback splits the path at its last separator. For example,
			// "/pub/a.txt" gives directory "/pub" and name "a.txt", "/a.txt" gives "/" and
			// "a.txt", and "a.txt" changes no directory.
			int separatorIndex = path.LastIndexOfAny(FileSystemPath.PathSeparators);
			string previousDirectory = null;
			bool found;
			try
			{
				string name;
				if (separatorIndex == -1)
				{
					name = path;
				}
				else
				{
					string directory = (separatorIndex == 0) ? path[0].ToString() : path.Substring(0, separatorIndex);
					name = path.Substring(separatorIndex + 1);
					SendCommandLine("PWD");
					previousDirectory = FtpResponseParser.ParseQuotedPath(ReadReply(2).RawResponse);
					if (directory != previousDirectory)
					{
						SendCommandLine("CWD " + directory);
						ReadReply(2);
					}
					else
					{
						// previousDirectory is cleared when no CWD was sent, so the finally block
						// restores nothing.
						previousDirectory = null;
					}
				}
				LockHeldByCaller = true;
				FtpFileInfoCollection items = (FtpFileInfoCollection)ListDirectory(new NameSearchCondition(name));
				found = items.Count != 0;
			}
			finally
			{
				// The original directory is restored even when the listing throws.
				if (previousDirectory != null)
				{
					SendCommandLine("CWD " + previousDirectory);
					ReadReply(2);
				}
				LockHeldByCaller = false;
			}
			return found;
		}

		internal Encoding GetEncoding()
		{
			if (utf8Enabled)
			{
				// While utf8Enabled is set, UTF-8 is used whatever encoding is configured.
				return Encoding.UTF8;
			}
			return textEncoding;
		}

		private string GetFeatureArgument(string featureName)
		{
			if (featureList == null)
			{
				return null;
			}
			// Multiline anchors match a whole line of the FEAT text, case-insensitively. For
			// example, "MLST type*;size*;" with featureName "MLST" returns "type*;size*;", and a
			// bare "MLST" line returns an empty string.
			Match match = new Regex(string.Format(CultureInfo.InvariantCulture, "^{0}(?:\\x20(.*))?$", featureName), RegexOptions.IgnoreCase | RegexOptions.Multiline).Match(featureList);
			if (!match.Success)
			{
				return null;
			}
			return match.Result("$1");
		}

		private long GetFileSize(string path)
		{
			if (commandSupport != DataChannelMode.Default)
			{
				if (currentTransferType != (int)FtpTransferType.Binary)
				{
					SetTransferType(FtpTransferType.Binary);
				}
				SendCommandLine("SIZE " + path);
				FtpResponse response = ReadReply(0);
				if (response.CodeClass == 2)
				{
					commandSupport = DataChannelMode.Active;
					return FtpResponseParser.ParseSize(response.RawResponse);
				}
				// Any SIZE error other than "unsupported" is raised at once, not retried through a
				// listing.
				if (response.Code != 500 && (response.CodeClass != 5 || response.InfoText.IndexOf("is not support") == -1))
				{
					throw new FtpException(response);
				}
				commandSupport = DataChannelMode.Default;
			}
			int separatorIndex = path.LastIndexOfAny(FileSystemPath.PathSeparators);
			string previousDirectory = null;
			long size;
			try
			{
				string name;
				if (separatorIndex == -1)
				{
					name = path;
				}
				else
				{
					string directory = (separatorIndex == 0) ? path[0].ToString() : path.Substring(0, separatorIndex);
					name = path.Substring(separatorIndex + 1);
					SendCommandLine("PWD");
					previousDirectory = FtpResponseParser.ParseQuotedPath(ReadReply(2).RawResponse);
					if (directory != previousDirectory)
					{
						SendCommandLine("CWD " + directory);
						ReadReply(2);
					}
					else
					{
						previousDirectory = null;
					}
				}
				LockHeldByCaller = true;
				FtpFileInfoCollection items = (FtpFileInfoCollection)ListDirectory(new NameSearchCondition(name));
				// The size comes from the first entry listed under that name, and an empty listing
				// throws "not found".
				if (items.Count == 0)
				{
					throw new FtpException(string.Format("'{0}' not found", path));
				}
				size = items[0].Length;
			}
			finally
			{
				if (previousDirectory != null)
				{
					SendCommandLine("CWD " + previousDirectory);
					ReadReply(2);
				}
				LockHeldByCaller = false;
			}
			return size;
		}
	}
}
