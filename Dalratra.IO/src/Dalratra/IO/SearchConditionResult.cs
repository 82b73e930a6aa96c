/*
 * Three-way result of evaluating a search condition: Yes, No or OutOfScope.
 */
namespace Dalratra.IO
{
	public enum SearchConditionResult
	{
		Yes,
		No,
		OutOfScope
	}
}
