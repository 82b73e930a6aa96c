/*
 * Delegate type for IRemoteFileSystem.StateChanged, carrying
 * RemoteFileSystemStateChangedEventArgs.
 */
namespace Dalratra.IO
{
	public delegate void RemoteFileSystemStateChangedEventHandler(object sender, RemoteFileSystemStateChangedEventArgs e);
}
