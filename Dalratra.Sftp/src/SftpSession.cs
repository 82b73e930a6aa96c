/*
 * Runs an SFTP client session over either a shell channel or a session channel: each request is
 * framed with a 4-byte big-endian length, sent under an output lock, and its reply is read into a
 * growing input buffer, parsed by its type byte and matched to the request by id.
 * _outstandingRequests is the shared state between threads. A pending id maps to itself, and a
 * reply that arrives while another thread is reading is stored under its id until its owner
 * collects it. Initialize must run first, because most requests and the NAME reply parser read
 * _initReply.Version. Synchronous calls go through SendRequest (PostRequest then ReceiveResponse),
 * while the Begin/End pairs split those two steps so several reads or writes can be in flight at
 * once.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using Dalratra.IO;
using Dalratra.Net;

internal partial class SftpSession
{
    /// <summary>
    /// SFTP status codes compared against StatusReply.Status: OK, end of file, no such file and
    /// permission denied.
    /// </summary>
    private const uint StatusOk = 0;
    private const uint StatusEof = 1;
    private const uint StatusNoSuchFile = 2;
    private const uint StatusPermissionDenied = 3;

    /// <summary>
    /// Used to decode strings in parsed replies. Initialize replaces it with UTF-8 for protocol
    /// versions above 3, and the Encoding setter can replace it again.
    /// </summary>
    private Encoding _encoding;
    private readonly int _maxSupportedVersion;
    /// <summary>
    /// Valid received bytes always start at index 0, with _bytesInInputBuffer counting them.
    /// ReceiveData doubles the buffer when a frame needs more room.
    /// </summary>
    private byte[] _inputBuffer = new byte[32768];
    private int _bytesInInputBuffer;
    /// <summary>
    /// Keys are request ids. The value is the boxed uint id while the request waits, and becomes
    /// the parsed ResponsePacket once another thread reads that reply. Every access locks SyncRoot.
    /// </summary>
    private readonly Hashtable _outstandingRequests = new Hashtable();
    /// <summary>
    /// Last issued id; only GetNewRequestId changes it.
    /// </summary>
    private uint _currentRequestId;
    /// <summary>
    /// Lets only one thread at a time read from the channel and parse frames, so the input buffer
    /// is never shared mid-parse.
    /// </summary>
    private readonly object _receiveLock = new object();
    private VersionResponse _initReply;
    private readonly SftpFileSystem _fileSystem;
    private readonly PacketWriter _outputStream;
    private readonly object _outputLock = new object();
    /// <summary>
    /// Set only for WsFtp and JScape. It turns the Encoding setter into a no-op and is passed on to
    /// NameReply parsing.
    /// </summary>
    private readonly bool _ignoreFileNameEncoding;
    /// <summary>
    /// Milliseconds, compared against differences of Environment.TickCount in ReceiveResponse.
    /// </summary>
    private int _receivingTimeout = 60000;

    public SftpSession(SftpFileSystem fileSystem, Encoding encoding, SftpServerVendor server)
    {
        // For these two vendors the caller's encoding is discarded in favour of UTF-8 and stays
        // fixed afterwards.
        switch (server)
        {
        case SftpServerVendor.WsFtp:
        case SftpServerVendor.JScape:
            _ignoreFileNameEncoding = true;
            encoding = Encoding.UTF8;
            break;
        }

        _fileSystem = fileSystem;

        _encoding = encoding;
        _outputStream = new PacketWriter(encoding);

        // Highest protocol version offered in the InitRequest; the server's VERSION reply decides
        // the version actually used.
        _maxSupportedVersion = _fileSystem.EnableSftp4 ? 4 : 3;
    }

    /// <summary>
    /// Only exceptions from sending or receiving are swallowed when ignoreErrors is set. A non-OK
    /// status reply still throws, because CheckResult runs outside the try.
    /// </summary>
    public void Close(SftpHandle handle, bool ignoreErrors)
    {
        uint id = GetNewRequestId();
        var closeRequest = new CloseRequest(id, handle.GetValue());
        ResponsePacket replyResult;
        try
        {
            replyResult = SendRequest(closeRequest, id, null);
        }
        catch
        {
            if (!ignoreErrors)
            {
                throw;
            }

            return;
        }

        // A null type accepts only a StatusReply with status OK.
        CheckResult(replyResult, null);
    }

    public RemoteServerOs Initialize(SessionChannel channel)
    {
        _sessionChannel = channel;
        return Initialize(RemoteServerOs.Unknown);
    }

    /// <summary>
    /// Handshake: sends INIT, then reads exactly one packet straight through GetPacket, bypassing
    /// the outstanding-request map because VERSION carries no request id. Any reply other than
    /// VersionResponse makes CheckResult throw.
    /// </summary>
    private RemoteServerOs Initialize(RemoteServerOs serverOs)
    {
        var initRequest = new InitRequest(_maxSupportedVersion);
        SendPacket(initRequest);

        ResponsePacket initPacket;
        GetPacket(out initPacket, null);
        _fileSystem.Trace(initRequest.GetType(), initPacket);

        CheckResult(initPacket, typeof(VersionResponse));
        _initReply = (VersionResponse)initPacket;

        // Above version 3 both the reply decoder and the packet writer switch to UTF-8, overriding
        // the constructor's encoding.
        if (_initReply.Version > 3)
        {
            _encoding = Encoding.UTF8;
            _outputStream.SetEncoding(Encoding.UTF8);
        }

        string osName = string.Empty;
        // The server's "newline" extension picks the OS. If it is absent, the caller's serverOs is
        // kept. Any other value, for example "\r\n", yields Unknown with the name "Unknown OS".
        string newline = _initReply.GetExtension("newline");
        RemoteServerOs detectedOs;
        if (newline == null)
        {
            detectedOs = serverOs;
        }
        else if (newline == "\r")
        {
            detectedOs = RemoteServerOs.Windows;
        }
        else if (newline == "\n")
        {
            detectedOs = RemoteServerOs.Unix;
        }
        else
        {
            detectedOs = RemoteServerOs.Unknown;
            osName = "Unknown OS";
        }

        // When the caller's serverOs of Unknown is kept, osName stays empty in the trace.
        switch (detectedOs)
        {
        case RemoteServerOs.Windows:
            osName = "Windows-like OS";
            break;
        case RemoteServerOs.Unix:
            osName = "Unix-like OS";
            break;
        }

        _fileSystem.Trace(
            TraceEventType.Information,
            SftpLogCategory.Session,
            "Connected to SFTP version {0} server.",
            new object[] { _initReply.Version });
        _fileSystem.Trace(TraceEventType.Verbose, SftpLogCategory.Info, "OS: " + osName);
        return detectedOs;
    }

    public RemoteServerOs Initialize(ShellChannel channel, RemoteServerOs initRemoteServerOs)
    {
        _shellChannel = channel;
        return Initialize(initRemoteServerOs);
    }

    /// <summary>
    /// Collects the reply for an id returned by BeginWrite. ReceiveResponse removes the entry, so
    /// each id can be ended only once.
    /// </summary>
    public void EndWrite(uint id)
    {
        var replyResult = ReceiveResponse(id, null);
        _fileSystem.Trace(typeof(WriteRequest), replyResult);
        CheckResult(replyResult, null);
    }

    /// <summary>
    /// An EOF status gives an empty array, the same result Read gives, so callers can treat a
    /// zero-length result as end of file.
    /// </summary>
    public byte[] EndRead(uint id)
    {
        var replyResult = ReceiveResponse(id, null);
        var statusReply = replyResult as StatusReply;
        if (statusReply != null && statusReply.Status == StatusEof)
        {
            return new byte[0];
        }

        CheckResult(replyResult, typeof(DataReply));
        var dataReply = (DataReply)replyResult;
        return dataReply.Data;
    }

    /// <summary>
    /// fileName is passed through to NAME reply parsing. It also lets trace output name the file.
    /// </summary>
    public ResponsePacket SendRequest(ResponsePacket request, uint requestId, string fileName)
    {
        PostRequest(request, requestId);
        var replyResult = ReceiveResponse(requestId, fileName);
        _fileSystem.Trace(request.GetType(), replyResult);
        return replyResult;
    }

    /// <summary>
    /// Issues FSTAT on an open handle. The returned info has no path or name because only the
    /// handle is known.
    /// </summary>
    public SftpFileInfo GetAttributes(SftpHandle handle, SftpAttributeFlags flags)
    {
        uint nextId = GetNewRequestId();
        var statRequest = new FStatRequest(nextId, handle.GetValue(), _initReply.Version);
        var replyResult = SendRequest(statRequest, nextId, null);
        CheckResult(replyResult, typeof(AttributesReply));
        var attributesReply = (AttributesReply)replyResult;
        return new SftpFileInfo(_fileSystem, null, null, attributesReply.Attributes);
    }

    /// <summary>
    /// Synchronized locks on the instance, so concurrent callers get distinct ids. After 0xFFFFFFFF
    /// the counter wraps to 0, which is skipped, so the next id is 1.
    /// </summary>
    [MethodImpl(MethodImplOptions.Synchronized)]
    public uint GetNewRequestId()
    {
        _currentRequestId++;
        if (_currentRequestId == 0)
        {
            _currentRequestId++;
        }

        return _currentRequestId;
    }

    public void CreateDirectory(string path)
    {
        uint nextId = GetNewRequestId();
        var makeDirectoryRequest = new MakeDirectoryRequest(nextId, path, _initReply.Version);
        CheckResult(SendRequest(makeDirectoryRequest, nextId, null), null);
    }

    /// <summary>
    /// Returns null only for a no-such-file status with throwIfMissing false. Every other status,
    /// and every non-handle reply, throws.
    /// </summary>
    public SftpHandle OpenFile(string path, SftpOpenFlags flags, bool throwIfMissing)
    {
        uint nextId = GetNewRequestId();
        var openRequest = new OpenRequest(nextId, path, flags, _initReply.Version);
        var replyResult = SendRequest(openRequest, nextId, null);
        var statusReply = replyResult as StatusReply;
        if (statusReply != null && statusReply.Status == StatusNoSuchFile && !throwIfMissing)
        {
            return null;
        }

        CheckResult(replyResult, typeof(HandleReply));
        var handleReply = (HandleReply)replyResult;
        return new SftpHandle(handleReply.Handle);
    }

    /// <summary>
    /// With throwOnError false, any status reply gives a null handle and is exposed through
    /// statusReply. On success statusReply is null.
    /// </summary>
    public SftpHandle OpenDirectory(string path, bool throwOnError, out StatusReply statusReply)
    {
        uint nextId = GetNewRequestId();
        var openDirectoryRequest = new OpenDirectoryRequest(nextId, path);
        var replyResult = SendRequest(openDirectoryRequest, nextId, path);
        statusReply = replyResult as StatusReply;
        if (statusReply != null && !throwOnError)
        {
            return null;
        }

        CheckResult(replyResult, typeof(HandleReply));
        var handleReply = (HandleReply)replyResult;
        return new SftpHandle(handleReply.Handle);
    }

    public byte[] Read(SftpHandle handle, long offset, int dataSize)
    {
        uint nextId = GetNewRequestId();
        var readRequest = new ReadRequest(nextId, handle.GetValue(), offset, dataSize);
        var replyResult = SendRequest(readRequest, nextId, null);
        var statusReply = replyResult as StatusReply;
        if (statusReply != null && statusReply.Status == StatusEof)
        {
            return new byte[0];
        }

        CheckResult(replyResult, typeof(DataReply));
        var dataReply = (DataReply)replyResult;
        return dataReply.Data;
    }

    /// <summary>
    /// Returns null on EOF, marking the end of the listing, so a loop reading the same handle can
    /// stop there.
    /// </summary>
    public SftpFileInfo[] ReadDirectory(SftpHandle handle, string tracingFileName)
    {
        uint nextId = GetNewRequestId();
        var readDirectoryRequest = new ReadDirectoryRequest(nextId, handle.GetValue());
        var replyResult = SendRequest(readDirectoryRequest, nextId, tracingFileName);
        var statusReply = replyResult as StatusReply;
        if (statusReply != null && statusReply.Status == StatusEof)
        {
            return null;
        }

        CheckResult(replyResult, typeof(NameReply));
        var nameReply = (NameReply)replyResult;
        return nameReply.Names;
    }

    /// <summary>
    /// Throws unless the NAME reply holds exactly one entry.
    /// </summary>
    public string ReadLink(string fileName)
    {
        var nextId = GetNewRequestId();
        var readLinkRequest = new ReadLinkRequest(nextId, fileName);
        var replyResult = SendRequest(readLinkRequest, nextId, null);
        CheckResult(replyResult, typeof(NameReply));
        var nameReply = (NameReply)replyResult;
        var names = nameReply.Names;
        if (names.Length != 1)
        {
            throw new SftpException(
                "A name reply with a single item was expected.",
                SftpExceptionStatus.InvalidResponse);
        }

        return names[0].Name;
    }

    /// <summary>
    /// Returns null when the server reports no such file. Otherwise it requires exactly one name.
    /// </summary>
    public string RealPath(string fileName)
    {
        var nextId = GetNewRequestId();
        var realPathRequest = new RealPathRequest(nextId, fileName);
        var replyResult = SendRequest(realPathRequest, nextId, null);
        var statusReply = replyResult as StatusReply;
        if (statusReply != null && statusReply.Status == StatusNoSuchFile)
        {
            return null;
        }

        CheckResult(replyResult, typeof(NameReply));
        var nameReply = (NameReply)replyResult;
        var names = nameReply.Names;
        if (names.Length != 1)
        {
            throw new SftpException(
                "A name reply with a single item was expected.",
                SftpExceptionStatus.InvalidResponse);
        }

        return names[0].Name;
    }

    /// <summary>
    /// Makes sure at least bytesNeeded bytes sit at the front of the buffer. Growth doubles the
    /// size, for example 100000 needed from 32768 gives 65536 and then 131072, and already received
    /// bytes are copied over.
    /// </summary>
    private void ReceiveData(int bytesNeeded)
    {
        if (bytesNeeded > _inputBuffer.Length)
        {
            int newLength = _inputBuffer.Length;
            while (newLength < bytesNeeded)
            {
                newLength *= 2;
            }

            var newArray = new byte[newLength];
            Array.Copy(_inputBuffer, 0, newArray, 0, _bytesInInputBuffer);
            _inputBuffer = newArray;
        }

        while (_bytesInInputBuffer < bytesNeeded)
        {
            int bytesReceived;
            // A shell channel takes precedence over the session channel when both are set.
            if (_shellChannel != null)
            {
                // Each read asks for all free space, so bytes from following frames can arrive now
                // and stay in the buffer for the next GetPacket.
                bytesReceived = _shellChannel.Read(
                    _inputBuffer, _bytesInInputBuffer, _inputBuffer.Length - _bytesInInputBuffer);
            }
            else
            {
                bytesReceived = _sessionChannel.Receive(
                    _inputBuffer, _bytesInInputBuffer, _inputBuffer.Length - _bytesInInputBuffer,
                    SocketFlags.None);
            }

            _bytesInInputBuffer += bytesReceived;
        }
    }

    /// <summary>
    /// Parses one frame: a 4-byte big-endian length covering the type byte and body, then the type
    /// byte, then usually a request id. A length below 5 cannot hold both the type byte and a
    /// 4-byte id, so it is rejected. Returns the id.
    /// </summary>
    private uint GetPacket(out ResponsePacket packet, string fileName)
    {
        ReceiveData(4);
        uint length = ParseUInt32(_inputBuffer, 0);
        if (length < 5)
        {
            throw new SftpException(
                string.Format("Message with invalid length {0} was received.", length),
                SftpExceptionStatus.InvalidResponse);
        }

        // Frame size including the length prefix; a length of 9 gives 13 bytes.
        int packetLength = ((int)length) + 4;
        // Frames over 1 MiB are rejected so a corrupt length cannot make the buffer grow without
        // limit. The unsigned length is compared, since a length with the high bit set wraps
        // packetLength negative or small.
        if (length > 1048576 - 4)
        {
            throw new SftpException(
                string.Format("Message with invalid length {0} was received.", length),
                SftpExceptionStatus.InvalidResponse);
        }

        ReceiveData(packetLength);
        byte packetType = _inputBuffer[4];
        // VERSION carries the version where other replies carry the id, so its id is reported as
        // 0, which GetNewRequestId never issues.
        uint requestId = packetType != (byte)SftpPacketType.SSH_FXP_VERSION ? ParseUInt32(_inputBuffer, 5) : 0;
        try
        {
            switch (packetType)
            {
            case (byte)SftpPacketType.SSH_FXP_VERSION:
                // Each parser gets the frame from the type byte onward: offset 4, with the length
                // excluding the prefix.
                packet = new VersionResponse(_inputBuffer, 4, packetLength - 4, _encoding);
                break;

            case (byte)SftpPacketType.SSH_FXP_STATUS:
                packet = new StatusReply(_inputBuffer, 4, packetLength - 4, _encoding);
                break;

            case (byte)SftpPacketType.SSH_FXP_HANDLE:
                packet = new HandleReply(_inputBuffer, 4, packetLength - 4, _encoding);
                break;

            case (byte)SftpPacketType.SSH_FXP_DATA:
                packet = new DataReply(_inputBuffer, 4, packetLength - 4, _encoding);
                break;

            case (byte)SftpPacketType.SSH_FXP_NAME:
                packet = new NameReply(_fileSystem, fileName, _inputBuffer, 4, packetLength - 4, _encoding, _initReply.Version, _ignoreFileNameEncoding);
                break;

            case (byte)SftpPacketType.SSH_FXP_ATTRS:
                packet = new AttributesReply(_inputBuffer, 4, packetLength - 4, _encoding, _initReply.Version);
                break;

            default:
                throw new SftpException(
                    string.Format(CultureInfo.InvariantCulture, "Unsupported reply {0} was received.", packetType),
                    SftpExceptionStatus.InvalidResponse);
            }

            return requestId;
        }
        finally
        {
            // Runs even when parsing throws. It drops the whole frame and shifts any leftover
            // bytes to index 0, so the next read starts on a frame boundary.
            _bytesInInputBuffer -= packetLength;
            Array.Copy(_inputBuffer, packetLength, _inputBuffer, 0, _bytesInInputBuffer);
        }
    }

    /// <summary>
    /// Each pass first checks whether another thread already stored this id's reply. If not, it
    /// reads one packet and either returns it or files it under its own id. For example, a thread
    /// waiting on 7 that reads the reply for 8 stores it in the map, and the thread waiting on 8
    /// finds it on its next pass.
    /// </summary>
    private ResponsePacket ReceiveResponse(uint requestId, string fileName)
    {
        int startTime = Environment.TickCount;
        while (true)
        {
            lock (_receiveLock)
            {
                ResponsePacket reply;
                lock (_outstandingRequests.SyncRoot)
                {
                    reply = _outstandingRequests[requestId] as ResponsePacket;
                }

                if (reply != null)
                {
                    lock (_outstandingRequests.SyncRoot)
                    {
                        _outstandingRequests.Remove(requestId);
                    }

                    return reply;
                }

                uint replyId = GetPacket(out reply, fileName);
                if (replyId == requestId)
                {
                    lock (_outstandingRequests.SyncRoot)
                    {
                        _outstandingRequests.Remove(requestId);
                    }

                    return reply;
                }

                lock (_outstandingRequests.SyncRoot)
                {
                    // Only an id still marked pending, holding a uint, may receive a reply. An
                    // unknown id, or a second reply for the same id, throws.
                    if (!(_outstandingRequests[replyId] is uint))
                    {
                        throw new SftpException(
                            "Reply for an unknown request was received.",
                            SftpExceptionStatus.InvalidResponse);
                    }

                    _outstandingRequests[replyId] = reply;
                }
            }

            // Int subtraction of TickCount values still measures elapsed time when TickCount
            // wraps, in the default unchecked context.
            if (Environment.TickCount - startTime > _receivingTimeout)
            {
                throw new SftpException("Timeout exceeded.", SftpExceptionStatus.Timeout);
            }
        }
    }

    public void RemoveDirectory(string path)
    {
        uint nextId = GetNewRequestId();
        var removeDirectoryRequest = new RmDirRequest(nextId, path);
        CheckResult(SendRequest(removeDirectoryRequest, nextId, null), null);
    }

    public void Rename(string oldPath, string newPath)
    {
        uint nextId = GetNewRequestId();
        var renameRequest = new RemoveRequest(nextId, oldPath, newPath);
        CheckResult(SendRequest(renameRequest, nextId, null), null);
    }

    public void RmDir(string path)
    {
        uint nextId = GetNewRequestId();
        var rmDirRequest = new RmDirRequest(nextId, path);
        CheckResult(SendRequest(rmDirRequest, nextId, null), null);
    }

    /// <summary>
    /// Writes four zero placeholder bytes, serializes the request, then patches in the body length
    /// big-endian. A 13-byte body becomes 00 00 00 0D followed by the body, 17 bytes sent in total.
    /// The lock keeps frames from interleaving and guards the shared writer.
    /// </summary>
    private void SendPacket(ResponsePacket outRequest)
    {
        lock (_outputLock)
        {
            _outputStream.SetLength(0L);
            _outputStream.WriteByte(0);
            _outputStream.WriteByte(0);
            _outputStream.WriteByte(0);
            _outputStream.WriteByte(0);
            outRequest.WriteTo(_outputStream);
            byte[] buffer = _outputStream.GetBuffer();
            int bodyLength = (int)(_outputStream.Length - 4L);
            buffer[0] = (byte)((bodyLength >> 24) & 0xFF);
            buffer[1] = (byte)((bodyLength >> 16) & 0xFF);
            buffer[2] = (byte)((bodyLength >> 8) & 0xFF);
            buffer[3] = (byte)(bodyLength & 0xFF);
            if (_shellChannel != null)
            {
                _shellChannel.Write(buffer, 0, bodyLength + 4);
            }
            else
            {
                _sessionChannel.Send(buffer, 0, bodyLength + 4, SocketFlags.None);
            }

            // Clears the writer so the next request starts from an empty stream.
            _outputStream.SetLength(0L);
        }

        _fileSystem.Trace(outRequest);
    }

    /// <summary>
    /// The id is registered before sending, so a reply read by another thread finds it pending.
    /// Hashtable.Add throws if the id is already present. If the send fails, the entry is removed
    /// again so it cannot linger.
    /// </summary>
    private void PostRequest(ResponsePacket outRequest, uint requestId)
    {
        lock (_outstandingRequests.SyncRoot)
        {
            _outstandingRequests.Add(requestId, requestId);
        }

        try
        {
            SendPacket(outRequest);
        }
        catch
        {
            lock (_outstandingRequests.SyncRoot)
            {
                _outstandingRequests.Remove(requestId);
            }

            throw;
        }
    }

    public void SetAttributes(string path, SftpFileAttributes attributes)
    {
        uint nextId = GetNewRequestId();
        var setStatRequest = new SetStatRequest(nextId, path, attributes, _initReply.Version);
        CheckResult(SendRequest(setStatRequest, nextId, null), null);
    }

    /// <summary>
    /// Posts the write without waiting and returns the id to pass to EndWrite.
    /// </summary>
    public uint BeginWrite(SftpHandle handle, long offset, byte[] data, int dataOffset, int dataSize)
    {
        uint id = GetNewRequestId();
        var writeRequest = new WriteRequest(id, handle.GetValue(), offset, data, dataOffset, dataSize);
        PostRequest(writeRequest, id);
        return id;
    }

    /// <summary>
    /// Posts the read without waiting and returns the id to pass to EndRead.
    /// </summary>
    public uint BeginRead(SftpHandle handle, long offset, int dataSize)
    {
        uint id = GetNewRequestId();
        var readRequest = new ReadRequest(id, handle.GetValue(), offset, dataSize);
        PostRequest(readRequest, id);
        return id;
    }

    /// <summary>
    /// Returns null for no-such-file or permission-denied statuses when the matching flag is false.
    /// Windows servers split the name on any path separator, other servers only on '/'.
    /// "/home/a.txt" gives "a.txt", but "/a" has its separator at index 0, so the whole path is
    /// used as the name.
    /// </summary>
    public SftpFileInfo GetFileInfo(string path, bool followLinks, bool throwIfMissing, bool throwIfDenied, RemoteServerOs serverOs)
    {
        uint nextId = GetNewRequestId();
        var statRequest = new StatRequest(nextId, path, followLinks, _initReply.Version);
        var replyResult = SendRequest(statRequest, nextId, null);
        var statusReply = replyResult as StatusReply;
        if (statusReply != null)
        {
            if (statusReply.Status == StatusNoSuchFile && !throwIfMissing)
            {
                return null;
            }

            if (statusReply.Status == StatusPermissionDenied && !throwIfDenied)
            {
                return null;
            }
        }

        CheckResult(replyResult, typeof(AttributesReply));
        var attributesReply = (AttributesReply)replyResult;

        int separatorIndex;
        if (serverOs == RemoteServerOs.Windows)
        {
            separatorIndex = path.LastIndexOfAny(FileSystemPath.PathSeparators);
        }
        else
        {
            separatorIndex = path.LastIndexOf('/');
        }

        string name = separatorIndex > 0 ? path.Substring(separatorIndex + 1) : path;
        return new SftpFileInfo(_fileSystem, path, name, attributesReply.Attributes);
    }

    /// <summary>
    /// An exact type match passes. A StatusReply passes only when it is OK and type is null. A
    /// non-OK status throws with that reply. An OK status when a typed reply was expected, or any
    /// other reply type, throws InvalidResponse.
    /// </summary>
    private static void CheckResult(ResponsePacket requestPacket, Type type)
    {
        if (requestPacket.GetType() == type)
        {
            return;
        }

        var reply = requestPacket as StatusReply;
        if (reply == null)
        {
            throw new SftpException(
                string.Format(CultureInfo.InvariantCulture, "Unexpected reply {0} was received.", requestPacket.GetType().Name),
                SftpExceptionStatus.InvalidResponse);
        }

        if (reply.Status != StatusOk)
        {
            throw new SftpException(reply);
        }

        if (type != null)
        {
            throw new SftpException(
                string.Format(CultureInfo.InvariantCulture, "Unexpected reply {0} was received.", requestPacket.GetType().Name),
                SftpExceptionStatus.InvalidResponse);
        }
    }

    /// <summary>
    /// Reads big-endian, so the bytes 00 00 01 02 give 258.
    /// </summary>
    public static uint ParseUInt32(byte[] buffer, int offset)
    {
        return
            ((uint)buffer[offset] << 24) + ((uint)buffer[offset + 1] << 16) +
            ((uint)buffer[offset + 2] << 8) + buffer[offset + 3];
    }

    /// <summary>
    /// Synchronous counterpart to BeginWrite and EndWrite: it waits for the status before
    /// returning.
    /// </summary>
    public void Write(SftpHandle handle, long offset, byte[] data, int dataOffset, int dataSize)
    {
        uint nextId = GetNewRequestId();
        var writeRequest = new WriteRequest(nextId, handle.GetValue(), offset, data, dataOffset, dataSize);
        CheckResult(SendRequest(writeRequest, nextId, null), null);
    }

    /// <summary>
    /// Updates both reply decoding and the packet writer. Setting it after Initialize replaces the
    /// UTF-8 chosen for version 4. It is ignored for the two vendors fixed to UTF-8.
    /// </summary>
    public Encoding Encoding
    {
        set
        {
            if (_ignoreFileNameEncoding)
            {
                return;
            }

            _encoding = value;
            _outputStream.SetEncoding(value);
        }
    }

    /// <summary>
    /// Milliseconds that ReceiveResponse waits in total for one reply.
    /// </summary>
    public int ReceivingTimeout
    {
        set
        {
            _receivingTimeout = value;
        }
    }
}
