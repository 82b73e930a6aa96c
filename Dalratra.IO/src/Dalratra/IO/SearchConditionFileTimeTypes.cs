/*
 * Flags that select which timestamps to test; All (7) combines all three.
 */
namespace Dalratra.IO
{
	using System;

	[Flags]
	public enum SearchConditionFileTimeTypes
	{
		Creation = 1,
		LastAccess = 2,
		LastWrite = 4,
		All = 7
	}
}
