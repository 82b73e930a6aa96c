/*
 * Delegate type for a completion event carrying ThreadCompletedEventArgs.
 */
namespace Dalratra.IO
{
	public delegate void ThreadCompletedEventHandler(object sender, ThreadCompletedEventArgs e);
}
