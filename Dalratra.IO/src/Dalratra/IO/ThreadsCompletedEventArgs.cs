using System;

namespace Dalratra.IO
{
	/// <summary>
	/// Event arguments for ThreadsCompletedEventHandler.
	/// </summary>
	public class ThreadsCompletedEventArgs : EventArgs
	{
		/// <summary>
		/// Internal, so only this assembly creates it; it carries no data.
		/// </summary>
		internal ThreadsCompletedEventArgs()
		{
		}
	}
}
