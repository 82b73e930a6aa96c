using System;
using System.Globalization;
using System.Reflection;
using System.Threading;

namespace Dalratra.IO
{
	/// <summary>
	/// The pending call started by <see cref="FileSystem.BeginInvokeOperation"/> (or by another
	/// owner's Begin method): runs the method on a pool thread, keeps its result (or the exception
	/// it threw) and then calls the callback.
	/// </summary>
	internal class FileSystemAsyncResult : IAsyncResult
	{
		private readonly object owner;
		protected readonly MethodInfo method;
		private readonly AsyncCallback callback;
		private readonly object state;
		private readonly object[] args;
		private readonly ManualResetEvent completedEvent = new ManualResetEvent(false);
		private volatile bool isCompleted;
		private bool ended;
		private object result;

		public FileSystemAsyncResult(object owner, MethodInfo method, AsyncCallback callback, object state, object[] args)
		{
			this.owner = owner;
			this.method = method;
			this.callback = callback;
			this.state = state;
			this.args = args;
		}

		public void Start()
		{
			if (method == null)
				throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, Messages.AsyncMethodNotFound, "(null)"), "method");

			ThreadPool.QueueUserWorkItem(Run);
		}

		private void Run(object unused)
		{
			try
			{
				result = method.Invoke(owner, args);
			}
			catch (TargetInvocationException x)
			{
				result = x.InnerException;
			}
			catch (Exception x)
			{
				result = x;
			}

			isCompleted = true;
			completedEvent.Set();

			if (callback != null)
				callback(this);
		}

		/// <summary>
		/// Waits for the call to finish and returns its result; an exception thrown by the method
		/// is returned, not thrown.
		/// </summary>
		public object GetResult(object owner, MethodInfo method)
		{
			if (owner != this.owner || method.Name != this.method.Name)
				throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, Messages.InvalidAsyncResult, method.Name), "asyncResult");

			lock (this)
			{
				if (ended)
					throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, Messages.EndCalledTwice, method.Name));
				ended = true;
			}

			completedEvent.WaitOne();
			return result;
		}

		public object AsyncState
		{
			get { return state; }
		}

		public WaitHandle AsyncWaitHandle
		{
			get { return completedEvent; }
		}

		public bool CompletedSynchronously
		{
			get { return false; }
		}

		public bool IsCompleted
		{
			get { return isCompleted; }
		}
	}
}
