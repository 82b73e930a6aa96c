namespace Dalratra.IO
{
	/// <summary>
	/// Connection and activity states reported by IRemoteFileSystem.State and StateChanged.
	/// </summary>
	public enum RemoteFileSystemState
	{
		Disconnected,
		Connecting,
		Connected,
		Idle,
		Sending,
		Reading,
		Processing,
		Disposed,
		Aborting,
		Authenticating,
		Closing
	}
}
