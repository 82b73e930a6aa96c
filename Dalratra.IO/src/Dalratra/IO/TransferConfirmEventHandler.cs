/*
 * Delegate type for IFileSystem.TransferConfirm, carrying TransferConfirmEventArgs.
 */
namespace Dalratra.IO
{
	public delegate void TransferConfirmEventHandler(object sender, TransferConfirmEventArgs e);
}
