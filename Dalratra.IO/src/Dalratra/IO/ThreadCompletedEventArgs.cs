using System;

namespace Dalratra.IO
{
	/// <summary>
	/// Event arguments for the ThreadCompletedEventHandler.
	/// </summary>
	public class ThreadCompletedEventArgs : EventArgs
	{
		readonly IFileSystem fileSystem;
		readonly Exception lastException;

		/// <summary>
		/// Both values are stored exactly as given, with no null check.
		/// </summary>
		internal ThreadCompletedEventArgs(IFileSystem fileSystem, Exception lastException)
		{
			this.fileSystem = fileSystem;
			this.lastException = lastException;
		}

		/// <summary>
		/// Gets file system.
		/// </summary>
		public IFileSystem FileSystem
		{
			get { return fileSystem; }
		}

		/// <summary>
		/// Gets last exception.
		/// </summary>
		public Exception LastException
		{
			get { return lastException; }
		}
	}
}
