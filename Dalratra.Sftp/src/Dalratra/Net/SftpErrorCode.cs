namespace Dalratra.Net {
    /// <summary>
    /// Specifies the error code of SFTP controll command replies.
    /// </summary>
    public enum SftpErrorCode : int {
        /// <summary>
        /// Negative, so it never clashes with a status code received from a server, which starts at
        /// 0.
        /// </summary>
        WrongMode = -1,
        /// <summary>
        /// Zero means success; every failure value is non-zero.
        /// </summary>
        Ok = 0,

        /// <summary>
        /// Specifies that the requested file doesn't exist on the remote machine.
        /// </summary>
        NoSuchFile = 2,

        /// <summary>
        /// Specifies that the connection was denied due to insufficient access rights on the remote machine.
        /// </summary>
        PermissionDenied = 3,

        /// <summary>
        /// Generic failure, used when no more specific code applies. The value 1 is not defined, so
        /// a raw 1 cast to this enum has no name.
        /// </summary>
        Failure = 4,

        /// <summary>
        /// Invalid protocol packet was sent.
        /// </summary>
        BadMessage = 5,

        /// <summary>
        /// There is no connection with the server.
        /// </summary>
        NoConnection = 6,

        /// <summary>
        /// Connection has been lost.
        /// </summary>
        ConnectionLost = 7,

        /// <summary>
        /// Specifies that the requested functionality has not been implemented on the remote host. 
        /// </summary>
        Unsupported = 8,

        /// <summary>
        /// The handle value was invalid.
        /// </summary>
        InvalidHandle = 9,

        /// <summary>
        /// Specifies that the requested path doesn't exist on the remote machine.
        /// </summary>
        NoSuchPath = 10,

        /// <summary>
        /// Specifies that the requested action failed due to a file with the specified name already existing on the remote host.
        /// </summary>
        FileAlreadyExists = 11,

        /// <summary>
        /// Write access is denied.
        /// </summary>
        WriteProtect = 12,

        /// <summary>
        /// No media in remote drive.
        /// </summary>
        NoMedia = 13,

        /// <summary>
        /// No space left on the remote storage volume.
        /// </summary>
        NoSpaceOnFileSystem = 14,

        /// <summary>
        /// Specifies that the requested action failed due to this quota being exceeded on the remote host.
        /// </summary>
        QuotaExceeded = 15,

        /// <summary>
        /// Specifies that the named user does not exist on the remote host.
        /// </summary>
        UnknowPrincipal = 16,

        /// <summary>
        /// Specifies that the requested action failed because a lock request could not be satisfied on the remote host.
        /// </summary>
        LockConflict = 17,

        /// <summary>
        /// Specifies that the expected operation can be performed only on an empty directory.
        /// </summary>
        DirectoryNotEmpty = 18,

        /// <summary>
        /// Specifies that a directory was expected but something other was found.
        /// </summary>
        NotADirectory = 19,

        /// <summary>
        /// Specifies that the file name is invalid on the remote host.
        /// </summary>
        InvalidFileName = 20,

        /// <summary>
        /// Specifies that a symbolic link points back at itself.
        /// </summary>
        LinkLoop = 21,

        /// <summary>
        /// Specifies that the file could not be deleted on the remote host because the file is open.
        /// </summary>
        CannotDelete = 22,

        /// <summary>
        /// Specifies that the request was rejected because of an incorrect parameter such as an incorrect permision mask for the file.
        /// </summary>
        InvalidParameter = 23,

        /// <summary>
        /// Specifies that a file was expected but a directory was found.
        /// </summary>
        FileIsADirectory = 24,

        /// <summary>
        /// The requested action failed because a portion of the file requested was locked on the remote host.
        /// </summary>
        ByteRangeLockConflict = 25,

        /// <summary>
        /// Specifies that the beginning or end of the locking range is past the maximun file size.
        /// </summary>
        ByteRangeLockRefused = 26,

        /// <summary>
        /// Delete operation is pending although not yet completed.
        /// </summary>
        DeletePending = 27,

        /// <summary>
        /// Specifies that the file on the remote host is corrupt.
        /// </summary>
        FileCorrupt = 28,

        /// <summary>
        /// Specifies that the owner was invalid on the remote host.
        /// </summary>
        OwnerInvalid = 29,

        /// <summary>
        /// Specifies that the group was invalid on the remote host.
        /// </summary>
        GroupInvalid = 30,

        /// <summary>
        /// Specifies that the specified version is not supported by the server.
        /// </summary>
        UnsupportedVersion = 100,

        /// <summary>
        /// Specifies that a bad packet was received.
        /// </summary>
        InvalidPacket = 101,

        /// <summary>
        /// Specifies that there was an error on the tunnel.
        /// </summary>
        TunnelError = 102,

        /// <summary>
        /// Specifies that the connection to the server has been closed.
        /// </summary>
        ConnectionClosed = 103,
    }

}
