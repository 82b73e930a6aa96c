namespace Dalratra.IO
{
	/// <summary>
	/// Status codes that classify a failed file operation. Many have a matching text in Messages,
	/// such as OperationCanceled, FileAlreadyExists and LinkNotFound.
	/// </summary>
	public enum FileOperationExceptionStatus
	{
		UnknownError,
		OperationCanceled,
		BothSourceAndDestinationDoNotSupportDataTransfer,
		InvalidOperation,
		AsyncCallError,
		FileAlreadyExists,
		LinkNotFound,
		CannotCreateDirectory,
		OperationFailed,
		LinkDetected,
		RecursiveLinkDetected,
		TransferFailed,
		FileOrDirectoryNotFound,
		NotSupported
	}
}
