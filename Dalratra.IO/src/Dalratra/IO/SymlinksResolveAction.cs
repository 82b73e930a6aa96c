/*
 * Three policies for symbolic links met during an operation: Follow, Skip or Confirm.
 */
namespace Dalratra.IO
{
	public enum SymlinksResolveAction
	{
		Follow,
		Skip,
		Confirm
	}
}
