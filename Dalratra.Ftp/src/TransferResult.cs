/// <summary>
/// The outcome of one upload: bytes sent and the server reply that opened the data transfer.
/// </summary>
internal class TransferResult
{
    private long bytesTransferred;
    private Dalratra.Net.FtpResponse response;

    public long BytesTransferred
    {
        get { return bytesTransferred; }
        set { bytesTransferred = value; }
    }

    /// <summary>
    /// The same value as BytesTransferred.
    /// </summary>
    public long Length
    {
        get { return bytesTransferred; }
    }

    /// <summary>
    /// The reply to the transfer command; null when the transfer was skipped.
    /// </summary>
    public Dalratra.Net.FtpResponse Response
    {
        get { return response; }
        set { response = value; }
    }
}
