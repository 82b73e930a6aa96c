using System.Collections;
using System.Collections.Generic;

namespace Dalratra.IO
{
	/// <summary>
	/// Turns a non-generic enumerator into a typed one (used by the file info collections).
	/// </summary>
	internal static class EnumeratorExtensions
	{
		public static IEnumerator<T> AsIEnumeratorOf<T>(this IEnumerator enumerator)
		{
			while (enumerator.MoveNext())
				yield return (T)enumerator.Current;
		}
	}
}
