using Dalratra.Net;

internal partial class SftpSession
{
    private SessionChannel _sessionChannel;
    private ShellChannel _shellChannel;

    public void DeleteFile(string path)
    {
        uint nextId = GetNewRequestId();
        var removeFileRequest = new RemoveFileRequest(nextId, path);
        CheckResult(SendRequest(removeFileRequest, nextId, null), null);
    }
}
