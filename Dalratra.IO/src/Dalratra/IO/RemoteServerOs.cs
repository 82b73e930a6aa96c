/*
 * Server operating system kind, exposed by the settable IRemoteFileSystem.ServerOs property.
 */
namespace Dalratra.IO
{
	public enum RemoteServerOs
	{
		Unknown,
		Windows,
		Unix,
		OS2
	}
}
