/*
 * Delegate type for the IFileSystem.Progress event, carrying FileSystemProgressEventArgs.
 */
namespace Dalratra.IO
{
	public delegate void FileSystemProgressEventHandler(object sender, FileSystemProgressEventArgs e);
}
