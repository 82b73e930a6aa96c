/*
 * Entry kinds as flags; FileOrDirectory is File|Directory (3), and Any sets 255.
 */
namespace Dalratra.IO
{
	using System;

	[Flags]
	public enum SearchConditionFileTypes
	{
		None = 0,
		Any = 255,
		File = 1,
		Directory = 2,
		FileOrDirectory = 3,
		Symlink = 4
	}
}
