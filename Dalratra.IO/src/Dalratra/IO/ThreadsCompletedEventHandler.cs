/*
 * Delegate type for a completion event carrying ThreadsCompletedEventArgs.
 */
namespace Dalratra.IO
{
	public delegate void ThreadsCompletedEventHandler(object sender, ThreadsCompletedEventArgs e);
}
