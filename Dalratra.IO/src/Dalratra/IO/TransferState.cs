/*
 * Stages of a transfer: building the directory structure, uploading or downloading each file,
 * deletions, skips and completion.
 */
namespace Dalratra.IO
{
	public enum TransferState
	{
		None,
		BuildingDirectoryStructure,
		DirectoryStructureBuilt,
		StartUploadFile,
		Uploading,
		FileUploaded,
		StartDownloadFile,
		Downloading,
		FileDownloaded,
		DeletingFile,
		DeletingDirectory,
		FileSkipped,
		Completed
	}
}
