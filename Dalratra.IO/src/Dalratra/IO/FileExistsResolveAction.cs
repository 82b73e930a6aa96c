namespace Dalratra.IO
{
	/// <summary>
	/// Six modes for a file-exists conflict; CustomCompare pairs with Messages.CustomComparerNull.
	/// </summary>
	public enum FileExistsResolveAction
	{
		Confirm,
		SkipAll,
		OverwriteAll,
		OverwriteOlderFiles,
		OverwriteFilesWithDifferentSizes,
		CustomCompare
	}
}
