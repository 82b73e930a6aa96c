/*
 * Next actions for a transfer confirmation. Each value is a separate bit from 1 to 128, so the
 * values can be combined.
 */
namespace Dalratra.IO
{
	using System;

	[Flags]
	public enum TransferConfirmNextActions
	{
		FollowLink = 1,
		Overwrite = 2,
		CheckAndOverwriteFilesWithDifferentSizes = 4,
		CheckAndOverwriteOlderFiles = 8,
		Rename = 16,
		Retry = 32,
		Skip = 64,
		Cancel = 128
	}
}
