namespace Dalratra.Net {
    /// <summary>
    /// Specifies the cause of an SftpException.
    /// </summary>
    public enum SftpExceptionStatus : int {
        /// <summary>
        /// An error occurred attempting to connect to the remote host.
        /// </summary>
        ConnectionFailed = 0,

        /// <summary>
        /// The connection to the remote host was closed.
        /// </summary>
        ConnectionClosed = 1,

        /// <summary>
        /// An error occurred sending or recieving data on the socket connection to the remote host.
        /// </summary>
        SocketError = 2,

        /// <summary>
        /// The remote host could not be found from the supplied URI.
        /// </summary>
        UnknownHost = 3,

        /// <summary>
        /// An unknown packet was received, or a packet was received with an invalid parameter.
        /// </summary>
        ProtocolError = 4,

        /// <summary>
        /// The network stream to the remote host was corrupted.
        /// </summary>
        InvalidResponse = 5,

        /// <summary>
        /// An unkown error occurred during an operation.
        /// </summary>
        UnknownError = 6,

        /// <summary>
        /// An operation timed out.
        /// </summary>
        Timeout = 7,

        /// <summary>
        /// An async operation error occurred.
        /// </summary>
        AsyncCallError = 8,

        /// <summary>
        /// The operation failed.
        /// </summary>
        OperationFailed = 9,

        /// <summary>
        /// The requested action failed due to the requested functionality not being implemented on the remote host.
        /// </summary>
        Unsupported = 10,

        /// <summary>
        /// The SFTP client has been disposed. The app tried to perform an operation on a disposed SFTP client.
        /// </summary>
        Disposed = 11
    }

}
