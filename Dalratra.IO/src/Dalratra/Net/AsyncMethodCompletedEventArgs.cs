using System;

namespace Dalratra.Net
{
	/// <summary>
	/// Provides data for the completion events of the Begin/End asynchronous methods.
	/// </summary>
	public class AsyncMethodCompletedEventArgs : EventArgs
	{
		private readonly IAsyncResult asyncResult;

		/// <summary>
		/// Initializes a new instance with the result of the completed operation.
		/// </summary>
		public AsyncMethodCompletedEventArgs(IAsyncResult asyncResult)
		{
			this.asyncResult = asyncResult;
		}

		/// <summary>
		/// Gets the <see cref="IAsyncResult"/> to pass to the matching End method.
		/// </summary>
		public IAsyncResult AsyncResult
		{
			get { return asyncResult; }
		}
	}
}
