/*
 * Works out whether a remote path exists, whether it is a file or a directory, and its size and
 * modification time, using whatever commands the server proves to support. GetFileInfo tries MLST
 * first, then MDTM and SIZE, then a CWD test, and finally a listing of the parent directory. Each
 * step narrows two tri-state values in which Passive means unknown, Active means yes and Default
 * means no. The results of probing SIZE, MDTM and PRET are kept in fields that ResetState
 * restores, so each new connection probes again. The file also holds helpers for the lock,
 * tracing, PORT, PRET and path quoting.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using Dalratra.IO;
using Dalratra.Net.Diagnostics;

namespace Dalratra.Net
{
  public partial class FtpFileSystem : FileSystem, IRemoteFileSystem
  {
    public override IFileInfo GetFileInfo(string remotePath)
    {
      FtpResponse response = null;

      // Servers that support MLST report everything we need in one go.

      if(serverType != ServerType.Gene6 || ServerVersion >= 32) {

        // MLST is used when any listing fact is both offered by the server and required by this
        // object.
        if((serverFeatures & requiredFeatures & ListingFacts.All) != 0) {

          SendCommandLine("MLST " + QuotePath(remotePath));
          response = ReadReply(0);

          // A 500 reply means MLST was not understood, so the code falls through to the other
          // probes instead of failing.
          if(response.Code != 500) {

            if(response.Code == 550)
              return null;

            if(response.Code == 250)
              return FtpFileInfo.Create(this, FtpResponseParser.ParseMlstResponse(response.RawResponse), FtpListingCommand.Mlsd);

            throw new FtpException(response);
          }
        }
      }

      // SIZE counts can depend on the transfer type, so binary is set before SIZE is sent.
      if(currentTransferType != (int)FtpTransferType.Binary)
        SetTransferType(FtpTransferType.Binary);

      // The probes send SIZE and MDTM on "." only while their state is still Connected, so each
      // runs at most once per connection.
      ProbeSizeSupport();
      ProbeMdtmSupport();

      // Passive marks both values as unknown until a command settles them.
      DataChannelMode isFile = DataChannelMode.Passive;
      DataChannelMode exists = DataChannelMode.Passive;
      long length = 0;
      DateTime lastWriteTime = DateTime.MinValue;

      // Check for the existence of the file via MDTM

      if(dataChannelType != CommandProbeState.Closed) {

        SendCommandLine("MDTM " + remotePath);
        response = ReadReply(0);

        // In the Idle state a 2xx reply also proves the path is a file, because that server
        // refused MDTM on a directory. In the Connecting state it proves only that the path
        // exists.
        if(response.CodeClass == 2) {

          if(dataChannelType == CommandProbeState.Idle)
            isFile = DataChannelMode.Active;

          exists = DataChannelMode.Active;
          lastWriteTime = FtpResponseParser.ParseModifiedTime(response.RawResponse);
        }
        else if(dataChannelType == CommandProbeState.Idle) {

          // In the Idle state a failure only says the path is not a file, and it may still be a
          // directory.
          isFile = DataChannelMode.Default;
        }
        else if(dataChannelType == CommandProbeState.Connecting) {

          // In the Connecting state, where directories also answer, a failure means the path does
          // not exist.
          exists = DataChannelMode.Default;
        }
      }

      // Check for the existence of the file via SIZE

      if(exists != DataChannelMode.Default && dataStream != CommandProbeState.Closed) {

        SendCommandLine("SIZE " + remotePath);
        response = ReadReply(0);

        if(response.CodeClass == 2) {

          if(dataStream == CommandProbeState.Idle)
            isFile = DataChannelMode.Active;

          exists = DataChannelMode.Active;
          length = FtpResponseParser.ParseSize(response.RawResponse);
        }
        else if(dataStream == CommandProbeState.Idle) {

          isFile = DataChannelMode.Default;
        }
        else if(dataStream == CommandProbeState.Connecting) {

          exists = DataChannelMode.Default;
        }
      }

      // If either value is still unknown, SIZE is sent again unless commandSupport has already
      // been set to Default. A 500 reply or a 5xx reply saying "is not support" sets it to
      // Default, so this step and the CWD test below are skipped from then on.
      if((exists == DataChannelMode.Passive || isFile == DataChannelMode.Passive)
      && commandSupport != DataChannelMode.Default) {

        SendCommandLine("SIZE " + remotePath);
        response = ReadReply(0);

        if(response.CodeClass == 2) {

          commandSupport = DataChannelMode.Active;
          exists = DataChannelMode.Active;
          length = FtpResponseParser.ParseSize(response.RawResponse);
        }
        else if(response.Code == 500
        || (response.CodeClass == 5 && response.InfoText.IndexOf("is not support") != -1)) {

          commandSupport = DataChannelMode.Default;
        }
      }

      if(exists == DataChannelMode.Passive
      || (exists != DataChannelMode.Default && isFile == DataChannelMode.Passive)) {

        bool resolved = false;

        if(commandSupport != DataChannelMode.Default) {

          // If the path can be entered it is a directory. Otherwise an earlier "not a file" means
          // it does not exist, and an earlier "exists" means it is a file.
          if(CanEnterDirectory(remotePath)) {

            exists = DataChannelMode.Active;
            isFile = DataChannelMode.Default;
            resolved = true;
          }
          else if(isFile == DataChannelMode.Default) {

            exists = DataChannelMode.Default;
            resolved = true;
          }
          else if(exists == DataChannelMode.Active) {

            isFile = DataChannelMode.Active;
            resolved = true;
          }
        }

        if(!resolved) {

          // Fall back to a listing of the parent directory.

          int index = remotePath.LastIndexOfAny(FileSystemPath.PathSeparators);
          string currentDir = null;

          try {

            string fileName;

            // For a bare name there is no separator, so the current directory is listed and no CWD
            // is needed.
            if(index == -1) {

              fileName = remotePath;
            }
            else {

              string path;
              // A separator at index 0 means the parent is the root, for example "/a.txt" gives
              // "/" and "a.txt". "dir/sub/x" gives "dir/sub" and "x".
              if(index == 0) {
                char c = remotePath[0];
                path = c.ToString();
              }
              else {
                path = remotePath.Substring(0, index);
              }

              fileName = remotePath.Substring(index + 1);

              SendCommandLine("PWD");
              currentDir = FtpResponseParser.ParseQuotedPath(ReadReply(2).RawResponse);

              if(path != currentDir) {

                SendCommandLine("CWD " + path);
                ReadReply(2);
              }
              else {

                // Clearing currentDir tells the finally block that no CWD is needed to return.
                currentDir = null;
              }
            }

            // Set while listing so Lock and ProcessException take their early return for
            // this nested call.
            LockHeldByCaller = true;
            FtpFileInfoCollection items = (FtpFileInfoCollection)ListDirectory(new NameSearchCondition(fileName));

            // Only the first match is used. An empty result is taken as proof that the path does
            // not exist.
            if(items.Count != 0) {

              exists = DataChannelMode.Active;
              FtpFileInfo item = items[0];
              isFile = item.IsFile ? DataChannelMode.Active : DataChannelMode.Default;
              length = item.Length;
            }
            else {

              exists = DataChannelMode.Default;
            }
          }
          finally {

            // Go back to the original path the user set.

            if(currentDir != null) {

              SendCommandLine("CWD " + currentDir);
              ReadReply(2);
            }

            LockHeldByCaller = false;
          }
        }
      }

      // A definite "does not exist", from a command's reply or from the parent listing, returns
      // null; an existence still unknown throws below.
      if(exists == DataChannelMode.Default)
        return null;

      // The path exists but it is still unknown whether it is a file, so the method throws instead
      // of guessing.
      if(exists != DataChannelMode.Active || isFile == DataChannelMode.Passive)
        throw new FtpException("This FTP file system does not support necessary commands to determine whether this FTP item exists or not.", FtpExceptionStatus.OperationFailed);

      // Directories are reported with a length of 0, whatever SIZE returned.
      if(isFile == DataChannelMode.Default)
        length = 0;

      return new FtpFileInfo(
        this, remotePath, System.IO.Path.GetFileName(remotePath.TrimEnd(FileSystemPath.PathSeparators)), length,
        isFile == DataChannelMode.Default ? FtpFileType.Directory : FtpFileType.File,
        lastWriteTime, null, null, null, null
      );
    }

    private void ProbeMdtmSupport()
    {
      // "MDTM ." probes the current directory. A 2xx reply sets Connecting, a 500 or 5xx "not
      // supported" reply sets Closed, and a 550 reply sets Idle. Any other reply leaves Connected,
      // so the probe is sent again on the next call.
      if(dataChannelType == CommandProbeState.Connected) {

        FtpResponse response;

        SendCommandLine("MDTM .");

        response = ReadReply(0);

        if(response.CodeClass == 2) {

          dataChannelType = CommandProbeState.Connecting;
          return;
        }

        if(response.Code == 500
        || (response.InfoText.IndexOf("not supported") != -1 && response.CodeClass == 5)) {

          dataChannelType = CommandProbeState.Closed;
          return;
        }

        if(response.Code == 550)
          dataChannelType = CommandProbeState.Idle;
      }
    }

    private void ProbeSizeSupport()
    {
      // Same probe as ProbeMdtmSupport, with SIZE, and with the result kept in dataStream.
      if(dataStream == CommandProbeState.Connected) {

        FtpResponse response;

        SendCommandLine("SIZE .");

        response = ReadReply(0);

        if(response.CodeClass == 2) {

          dataStream = CommandProbeState.Connecting;
          return;
        }

        if(response.Code == 500
        || (response.InfoText.IndexOf("not supported") != -1 && response.CodeClass == 5)) {

          dataStream = CommandProbeState.Closed;
          return;
        }

        if(response.Code == 550)
          dataStream = CommandProbeState.Idle;
      }
    }

    private void ResetState()
    {
      // Runs under syncLock so the connection, lock and probe state are cleared together.
      // currentTransferType -1 forces the next binary check to send the type again.
      lock(syncLock) {

        controlChannel = null;
        activeOperation = null;
        isLocked = false;
        cancelRequested = false;
        waitStart = 0;
        isConnected = false;

        featureList = null;
        utf8Enabled = false;
        featuresDetected = false;
        serverFeatures = ListingFacts.None;
        transferType = FtpTransferType.Binary;
        currentTransferType = -1;
        requestedTransferMode = FtpTransferMode.Stream;
        transferMode = FtpTransferMode.Stream;
        connectionProxy = null;

        userNameSuffix = null;
        passwordSuffix = null;
        lastKeepAliveTick = 0;
        pendingNoOps = 0;
        serverType = ServerType.Unknown;
        ServerVersion = 0;
        dataStream = CommandProbeState.Connected;
        commandSupport = DataChannelMode.Passive;
        dataChannelType = CommandProbeState.Connected;
        pretSupport = DataChannelMode.Passive;

        hostName = null;
        connectionSecured = false;
        dataProtection = DataChannelMode.Passive;
        tlsSettings = null;
        connectionMode = AccessFlags.ReadWrite;

        lastDataSecurityInfo = null;
        securityMode = SecurityMode.None;

        lastUserName = null;
        remotePort = 0;
      }
    }

    private static bool IsPrivateAddress(IPAddress address)
    {
      if(address.AddressFamily == AddressFamily.InterNetwork) {

        Byte[] bytes;
        UInt32 value;

        bytes = address.GetAddressBytes();
        if(bytes.Length != 4)
          return false;

        if(BitConverter.IsLittleEndian)
          Array.Reverse(bytes, 0, bytes.Length);
        value = BitConverter.ToUInt32(bytes, 0);

        if((value & 0xff000000) == 0x0a000000)
          return true;

        if((value & 0xffff0000) == 0xc0a80000)
          return true;

        if((value & 0xfff00000) == 0xac100000)
          return true;

        if((value & 0xff000000) == 0x7f000000)
          return true;

        return false;
      }

      return false;
    }

    private void Lock()
    {
      // A nested call made while GetFileInfo lists the parent directory returns here without
      // waiting on itself.
      if(LockHeldByCaller)
        return;

      // Polls every millisecond until CanStartOperation allows it, and checks for disposal on each
      // pass so a waiting caller does not spin forever.
      for(;;) {

        lock(syncLock) {

          if(connectionState == RemoteFileSystemState.Disposed)
            throw new ObjectDisposedException("FtpFileSystem", "Ftp object was disposed.");

          if(CanStartOperation()) {

            isLocked = true;
            return;
          }
        }

        Thread.Sleep(1);
      }
    }

    internal void TraceMessage(TraceEventType eventType, LogCategory category, string format, params object[] args)
    {
      NetTrace.WriteLine(null, this, eventType, UniqueId, string.Format(format, args), category.ToString());
    }

    internal void TraceBytes(TraceEventType eventType, LogCategory category, string message, byte[] buffer, int offset, int count)
    {
      NetTrace.WriteLine(null, this, eventType, UniqueId, message, category.ToString(), buffer, offset, count);
    }

    private void SendSiteAuth()
    {
      // Only Tumbleweed servers on a secured connection whose session has a certificate get SITE
      // AUTH. The reply is read and its code is not inspected.
      if(serverType == ServerType.Tumbleweed && connectionSecured) {

        ChannelSession session = controlChannel.Session;
        if(session != null && session.GetCertificate() != null) {

          SendCommandLine("SITE AUTH");
          ReadReply(0);
        }
      }
    }

    private void SendPortCommand(System.Net.EndPoint endPoint)
    {
      IPEndPoint ipEndPoint = endPoint as IPEndPoint;
      // PORT can describe only an IP endpoint, so any other endpoint type is rejected before a
      // command is sent.
      if(ipEndPoint == null)
        throw new FtpException("The FTP control channel is running over a non-TCP socket.", FtpExceptionStatus.OperationFailed);

      string cmd = FtpResponseParser.FormatPortCommand(ipEndPoint);

      SendCommandLine(cmd);
      ReadReply(2);
    }

    private void SendPret(string command)
    {
      FtpResponse response;

      // Once a 5xx reply has set Default, PRET is never sent again. That first 5xx reply still
      // throws, and so does any reply that is not 2xx or 5xx.
      if(pretSupport != DataChannelMode.Default) {

        SendCommandLine("PRET " + command);

        response = ReadReply(0);

        if(response.CodeClass == 2) {

          pretSupport = DataChannelMode.Active;
          return;
        }

        if(response.CodeClass == 5)
          pretSupport = DataChannelMode.Default;

        throw new FtpException(response);
      }
    }

    protected override Exception ProcessException(Exception x)
    {
      // Nested calls return the exception untouched and untraced, so the outer operation handles
      // it once.
      if(LockHeldByCaller)
        return x;

      TraceMessage(TraceEventType.Error, LogCategory.Info, x.Message);

      // If disposal happened while the operation was running, the cause is wrapped in an
      // FtpException, unless the cause is itself an ObjectDisposedException.
      if(connectionState == RemoteFileSystemState.Disposed && !(x is ObjectDisposedException))
        throw new FtpException("FtpFileSystem object was disposed while an operation was in progress.", x, FtpExceptionStatus.OperationFailed);

      return x;
    }

    private string QuotePath(string path)
    {
      if(path == null)
        return path;
      // Only WsFtp servers get quoting, and only for paths with a space or a quote mark. Embedded
      // quotes are doubled, so a b"c becomes "a b""c".
      if(serverType == ServerType.WsFtp)
      if(path.IndexOf(' ') >= 0 || path.IndexOf('"') >= 0)
      return '"' + path.Replace("\"", "\"\"") + '"';
      return path;
    }
  }
}
