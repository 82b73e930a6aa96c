/*
 * Implements the control-connection work of an FTP client outside plain transfers: setting a
 * file's modification time, aborting a running download, probing server features and server type,
 * switching on UTF-8, and telling a directory from a file. Most exchanges are a SendCommandLine
 * followed by a ReadReply, and the reply's Code or CodeClass picks the next step. DetectFeatures
 * fills serverFeatures, which SetLastWriteTime, ConfigureUtf8 and IsDirectory mask with
 * requiredFeatures before choosing a command. AbortTransfer and WaitForOperationTimeout share
 * waitStart and cancelRequested: each reply wait restarts the clock, and the abort timeout only
 * counts while cancelRequested is set.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Dalratra.IO;

namespace Dalratra.Net
{
	/// <summary>
	/// Provides functionality to transfer files and directories over FTP/SSL protocol.
	/// </summary>
	public partial class FtpFileSystem : FileSystem, IRemoteFileSystem
	{
		/// <summary>
		/// Sets the last write time of a remote file.
		/// </summary>
		public override void SetLastWriteTime(string remotePath, DateTime newDateTime)
		{
			FileSystemPath.ValidateRemotePath(remotePath, "remotePath");
			// Lock is taken before the try, so Unlock in the finally runs only once the lock is
			// held.
			Lock();
			try
			{
				try
				{
					EnsureConnected();
					// Both masks must carry the Modified bit, which DetectFeatures sets when the
					// server lists MFMT; otherwise the MDTM fallback below is used.
					if ((serverFeatures & requiredFeatures & ListingFacts.Modified) != 0)
					{
						// The time is converted to UTC and written as fourteen digits with the
						// invariant culture, so the local culture cannot change the digits or
						// separators.
						SendCommandLine("MFMT " + newDateTime.ToUniversalTime().ToString("yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture) + " " + FileSystemPath.EncloseWithQuotes(remotePath));
						ReadReply(2);
					}
					else
					{
						// A plain MDTM query must succeed first, so a missing file fails here
						// before any change is attempted.
						SendCommandLine("MDTM " + remotePath);
						ReadReply(2);
						SendCommandLine("MDTM " + newDateTime.ToString("yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture) + " " + remotePath);
						// The reply is read with 0 and its class checked here, so any non-2xx
						// answer to the two-argument MDTM becomes an OperationFailed error.
						if (ReadReply(0).CodeClass != 2)
							throw new FtpException("The requested operation is not supported.", FtpExceptionStatus.OperationFailed);
					}
				}
				catch (Exception exception)
				{
					// ProcessException sees every failure before the original exception is
					// rethrown unchanged.
					ProcessException(exception);
					throw;
				}
			}
			finally
			{
				Unlock();
			}
		}

		/// <summary>
		/// This records the socket factory under the lock and does not itself read anything from
		/// the server.
		/// </summary>
		internal void SetSocketFactory(FtpCommand factory)
		{
			Lock();
			socketFactory = factory;
			Unlock();
		}

		/// <summary>
		/// Returns string representation of this object.
		/// </summary>
		/// <returns/>
		public override string ToString()
		{
			return string.Format("{0}, Unique Id:{1}, Thread Id:{2}", "FtpFileSystem", UniqueId, ThreadId);
		}

		/// <summary>
		/// The finally block resets transfer state, sets the state to Idle and calls Unlock, so a
		/// caller reaching the try must already hold the lock. streamLength is passed into every
		/// FtpException thrown here.
		/// </summary>
		internal void AbortTransfer(FtpDownloadStream stream, long streamLength)
		{
			FtpResponse response;
			FtpException abortException;
			bool timedOut;
			bool aborted;

			if (connectionState == RemoteFileSystemState.Disconnected)
				return;

			AbortReplyPending = 0;
			TraceMessage(TraceEventType.Information, LogCategory.Info, "Aborting...", new object[0]);

			try
			{
				// Setting cancelRequested makes WaitForOperationTimeout apply abortTimeout to the
				// reply waits below.
				cancelRequested = true;
				response = null;
				abortException = null;
				timedOut = false;
				aborted = false;

				if (capabilities.SkipAbortCommand())
					aborted = true;
				else
				{
					AbortTransfer();
					try
					{
						waitStart = Environment.TickCount;
						response = ReadReply(0);
						// Any reply that is not 4xx counts as a completed abort, except a 550 from
						// one specific server type. Example: a 226 sets aborted; a 426 leaves it
						// false, so the code goes on to wait for a 2xx below.
						if (response.CodeClass != 4 && !(response.Code == 550 && serverType == ServerType.MsFtp7))
						{
							aborted = true;
							SetState(RemoteFileSystemState.Aborting);
						}
					}
					catch (FtpException ftpException)
					{
						response = null;
						abortException = ftpException;
					}

					if (abortException != null)
					{
						// Only a timeout is tolerated here; any other error leaves at once with
						// streamLength attached.
						if (abortException.Status != FtpExceptionStatus.Timeout)
							throw new FtpException(abortException.Message, abortException, abortException.Status, streamLength);
						timedOut = true;
					}
				}

				if (timedOut || aborted)
				{
					// After a timeout or an accepted abort the data connection is closed, and one
					// more reply is read to drain the server's answer; a timeout on that read is
					// ignored.
					stream.CloseConnection();
					try
					{
						waitStart = Environment.TickCount;
						response = ReadReply(0);
					}
					catch (FtpException ftpException)
					{
						if (ftpException.Status != FtpExceptionStatus.Timeout)
							throw new FtpException(ftpException.Message, ftpException, ftpException.Status, streamLength);
						response = null;
					}
					if (aborted)
						return;
				}

				// Reached when the first reply was 4xx or the first read timed out; a 2xx is now
				// required.
				abortException = null;
				SetState(RemoteFileSystemState.Aborting);
				try
				{
					waitStart = Environment.TickCount;
					ReadReply(2);
				}
				catch (FtpException ftpException)
				{
					// AbortReplyPending is set to 1 when the expected 2xx did not arrive.
					AbortReplyPending = 1;
					abortException = ftpException;
					TraceMessage(TraceEventType.Verbose, LogCategory.Info, "Exception encountered when waiting for ABOR successful response: {0}. Trying to close the socket and wait again.", new object[] { ftpException.Message });
				}

				if (abortException == null)
					return;

				if (abortException.Status == FtpExceptionStatus.ProtocolError)
				{
					int code = abortException.Response.Code;
					if (code == 426)
					{
						// response holds the earlier reply here. Example: an earlier 226 followed
						// by a 426 is taken as a finished abort.
						if (response != null && response.CodeClass == 2)
							return;
					}
					else if (code == 500)
					{
						if (abortException.Response.InfoText.IndexOf("BOR") >= 0)
							return;
					}
					else if (code == 550)
					{
						if (abortException.Response.InfoText.IndexOf("network name is no longer available") >= 0)
							return;
					}
					throw new FtpException(abortException.Message, abortException, abortException.Status, streamLength);
				}

				// On a timeout the control channel's current response is checked once more; class
				// 0 or 2 is accepted and cleared with ResetResponse.
				if (abortException.Status == FtpExceptionStatus.Timeout && controlChannel != null)
				{
					response = controlChannel.GetResponse();
					if (response.CodeClass == 0 || response.CodeClass == 2)
					{
						controlChannel.ResetResponse();
						return;
					}
				}

				throw new FtpException(abortException.Message, abortException, abortException.Status, streamLength);
			}
			finally
			{
				try
				{
					// In Block mode currentTransfer is kept; the other fields are always cleared.
					if (transferMode != FtpTransferMode.Block)
						currentTransfer = null;
					throttledStream = null;
					cancelRequested = false;
					RaiseProgress(false, false, default(TransferState), null, null, null, null, 0, 0, 0, null);
				}
				finally
				{
					SetState(RemoteFileSystemState.Idle);
					Unlock();
				}
			}
		}

		private bool CanEnterDirectory(string path)
		{
			FtpResponse response;
			string currentDirectoryAbsolute;

			// PWD saves the current directory so it can be restored after the CWD probe.
			SendCommandLine("PWD");

			response = ReadReply(0);
			if (response.CodeClass != 2)
				throw new FtpException(response);

			currentDirectoryAbsolute = FtpResponseParser.ParseQuotedPath(response.RawResponse);
			if (currentDirectoryAbsolute == null)
				throw new FtpException(string.Format("Unable to parse server response to {0} command.", "PWD"), FtpExceptionStatus.InvalidResponse);

			SendCommandLine("CWD " + path);
			if (ReadReply(0).CodeClass != 2)
				return false;

			// The restore CWD is sent only when the exact strings differ, and its reply is read
			// but not checked.
			if (currentDirectoryAbsolute != path)
			{
				SendCommandLine("CWD " + currentDirectoryAbsolute);
				ReadReply(0);
			}

			return true;
		}

		private bool CanStartOperation()
		{
			// When another operation holds the lock, the capability decides between returning
			// false and throwing NotFinished.
			if (isLocked)
			{
				if (capabilities.WaitForRunningOperation())
					return false;

				TraceMessage(TraceEventType.Error, LogCategory.Info, "Previous operation has not finished yet.", new object[0]);
				throw new FtpException("Previous operation has not finished yet.", FtpExceptionStatus.NotFinished);
			}

			return true;
		}

		private void EnsureConnected()
		{
			if (!isConnected)
				throw new InvalidOperationException("Not connected to the server.");
		}

		/// <summary>
		/// waitStart holds the tick count at which the current wait began. For example, with
		/// operationTimeout 30000, a waitTime of 30001 ticks throws.
		/// </summary>
		internal void WaitForOperationTimeout()
		{
			Monitor.Enter(syncLock);
			try
			{
				int waitTime = Environment.TickCount - waitStart;

				// The operation timeout is skipped only when an operation is active and the
				// capability suppresses it; a zero or negative operationTimeout or abortTimeout
				// turns that check off.
				if ((activeOperation == null || !capabilities.SuppressOperationTimeout()) && operationTimeout > 0 && waitTime > operationTimeout)
					throw new FtpException("Operation has timed out.", FtpExceptionStatus.Timeout);

				if (cancelRequested && abortTimeout > 0 && waitTime > abortTimeout)
					throw new FtpException("Abort operation has timed out.", FtpExceptionStatus.Timeout);
			}
			finally
			{
				Monitor.Exit(syncLock);
			}
		}

		internal string MakeDirectory(string path)
		{
			SendCommandLine("MKD " + path);
			// The created path is parsed from the quoted part of the reply.
			return FtpResponseParser.ParseQuotedPath(ReadReply(2).RawResponse);
		}

		private void DetectFeatures()
		{
			FtpResponse response;
			string featureText;
			int i;
			ListingFacts features;
			string mode;

			// Detection runs only once, because featuresDetected is set after a successful FEAT or on
			// MsFtp5.
			if (capabilities.SkipFeatureDetection() || featuresDetected)
				return;

			if (serverType == ServerType.MsFtp5)
			{
				// One server type gets an empty feature list and counts as detected without FEAT
				// being sent.
				featureList = "";
				featuresDetected = true;
				return;
			}

			SendCommandLine("FEAT");
			response = ReadReply(0);
			if (response.CodeClass != 2)
			{
				featureList = "";
				// featuresDetected stays false after a failed FEAT, so a later call sends FEAT
				// again.
				featuresDetected = false;
			}
			else
			{
				featureText = FtpResponseParser.StripResponseCodes(response);
				featureList = "";
				if (featureText != null)
				{
					// The first line of the FEAT text is dropped. featuresDetected is set only when a
					// newline is found past position 0, so an empty or single-line reply leaves it
					// false.
					i = featureText.IndexOf('\n');
					if (i > 0)
					{
						featureList = featureText.Substring(i + 1);
						featuresDetected = true;
					}
				}
			}

			// Each advertised command sets one ListingFacts bit in serverFeatures, which later
			// callers mask with requiredFeatures.
			features = ListingFacts.None;
			if (GetFeatureArgument("MLST") != null)
				features |= ListingFacts.FileType;
			if (GetFeatureArgument("MFMT") != null)
				features |= ListingFacts.Modified;
			if (GetFeatureArgument("SSCN") != null)
				features |= ListingFacts.Permissions;
			if (GetFeatureArgument("PRET") != null)
				features |= ListingFacts.Created;
			if (GetFeatureArgument("XCRC") != null)
				features |= ListingFacts.Owner;
			if (GetFeatureArgument("XMD5") != null)
				features |= ListingFacts.Group;
			if (GetFeatureArgument("XSHA1") != null)
				features |= ListingFacts.Unique;
			if (GetFeatureArgument("HOST") != null)
				features |= ListingFacts.Link;
			mode = GetFeatureArgument("MODE");
			// MODE counts only when its argument is exactly "Z" or starts with "Z " followed by
			// more; "ZX" does not match.
			if (mode != null && (mode == "Z" || mode.StartsWith("Z ")))
				features |= ListingFacts.Mode;
			if (GetFeatureArgument("UTF8") != null)
				features |= ListingFacts.Media;

			serverFeatures = features;
		}

		private void DetectServerType()
		{
			FtpResponse response;
			string siteCommands;
			string authArgument;

			// Wrapping the SITE argument in semicolons and upper-casing it lets ";ABOUT;" match
			// only a whole entry. If GetFeatureArgument returns null, the concatenation yields
			// ";;", which the check further down relies on.
			siteCommands = (";" + GetFeatureArgument("SITE") + ";").ToUpper();
			if (siteCommands.IndexOf(";ABOUT;") >= 0)
			{
				SendCommandLine("SITE ABOUT");
				response = ReadReply(0);
				if (response.CodeClass == 2 && response.RawResponse.IndexOf("Nofeel FTP") >= 0)
				{
					serverType = ServerType.Nofeel;
					return;
				}
			}

			// SYST is sent only when CLNT is listed with an empty argument and the type is not
			// already Gene6.
			if (GetFeatureArgument("CLNT") == "" && serverType != ServerType.Gene6)
			{
				SendCommandLine("SYST");
				response = ReadReply(0);
				if (response.CodeClass == 2 && response.RawResponse.IndexOf("FileZilla") >= 0)
				{
					serverType = ServerType.FileZilla;
					return;
				}
			}

			authArgument = GetFeatureArgument("AUTH");
			if (authArgument == null)
				return;

			// The AUTH argument is compared as an exact string, so order and trailing semicolon
			// must match.
			if (authArgument == "TLS;TLS-C;SSL;TLS-P;")
			{
				SendCommandLine("SITE");
				response = ReadReply(0);
				if (response.CodeClass == 2 && response.RawResponse.IndexOf("DIRSTYLE") >= 0)
					serverType = ServerType.MsFtp7;
				return;
			}

			// This probe runs only when AUTH, SYST and QUIT are listed with empty arguments and
			// SITE is absent or empty.
			if (authArgument == "" && siteCommands == ";;" && GetFeatureArgument("SYST") == "" && GetFeatureArgument("QUIT") == "")
			{
				SendCommandLine("SITE FEAT");
				response = ReadReply(0);
				if (response.CodeClass == 2 && response.RawResponse.IndexOf("FEATURES") >= 0)
					serverType = ServerType.Tumbleweed;
			}
		}

		private void ConfigureUtf8()
		{
			// UTF-8 is switched on only when the server advertises it and the client allows it.
			// utf8Enabled records whether OPTS UTF8 ON succeeded.
			if ((serverFeatures & requiredFeatures & ListingFacts.Media) == 0)
			{
				utf8Enabled = false;
				return;
			}

			if (serverType == ServerType.Gene6)
			{
				// For this server type a CLNT command goes first, and its reply is read but
				// ignored.
				SendCommandLine("CLNT BelroRo");
				ReadReply(0);
			}

			SendCommandLine("OPTS UTF8 ON");
			utf8Enabled = ReadReply(0).CodeClass == 2;
		}

		private bool IsDirectory(string path)
		{
			FtpResponse response;

			/////////////////////////////////////////////////////////
			// Try MLST command

			if (serverType != ServerType.Gene6 || ServerVersion >= 32)
			{
				// MLST is used only when both masks hold the FileType bit, which DetectFeatures
				// sets from MLST. Any reply other than 250 means "not a directory".
				if ((serverFeatures & requiredFeatures & ListingFacts.FileType) != 0)
				{
					SendCommandLine("MLST " + QuotePath(path));
					response = ReadReply(0);
					if (response.Code != 250)
						return false;
					return FtpListingParser.ParseFactType(FtpResponseParser.ParseMlstResponse(response.RawResponse)) == "dir";
				}
			}

			// The transfer type is switched to binary before the SIZE probe, and only when it is
			// not already binary.
			if (currentTransferType != (int)FtpTransferType.Binary)
				SetTransferType(FtpTransferType.Binary);
			ProbeSizeSupport();
			ProbeMdtmSupport();

			// The MDTM/SIZE test runs only in this probe state, and is skipped for the root path
			// on one server type.
			if (dataChannelType == CommandProbeState.Connecting && dataStream == CommandProbeState.Idle && (serverType != ServerType.FileZilla || path != "/"))
			{
				SendCommandLine("MDTM " + path);
				response = ReadReply(0);
				// 500 means the command was not understood, so the code falls through to the CWD
				// test.
				if (response.Code != 500)
				{
					if (response.CodeClass != 2)
						return false;

					SendCommandLine("SIZE " + path);
					response = ReadReply(0);
					// A SIZE that succeeds marks a file; any other error except 500 marks a
					// directory, and 500 falls through to CWD.
					if (response.CodeClass == 2)
						return false;
					if (response.Code != 500)
						return true;
				}
			}

			// When no cheaper test decided, a real CWD and restore settles it.
			return CanEnterDirectory(path);
		}
	}
}
