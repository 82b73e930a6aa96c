/*
 * Reasons a transfer raises a confirmation, covering directory, file, symlink and
 * unsupported-operation problems.
 */
namespace Dalratra.IO
{
	public enum TransferConfirmReason
	{
		InvalidDirectoryName,
		CannotCreateDirectory,
		DirectoryNotFound,
		InaccessibleDirectory,
		InvalidFileName,
		FileNotFound,
		FileTransferFailed,
		FileAlreadyExists,
		RecursiveSymlink,
		SymlinkDetected,
		CannotResolveSymlink,
		LinkNotFound,
		NotSupported
	}
}
