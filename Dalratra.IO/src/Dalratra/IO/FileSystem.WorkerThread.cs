using System;
using System.ComponentModel;
using System.Threading;
using System.Diagnostics;
using System.Security.Permissions;
using System.Runtime.Remoting;

using Dalratra.Net.Diagnostics;

namespace Dalratra.IO
{
	/// <summary> 
	/// Represents the base class for file system access components for manipulating directories and files.
	/// </summary>
	public abstract partial class FileSystem : Component, IFileSystem
	{
		/// <summary> 
		/// Represents one thread of a multiple thread <see cref="FileSystem"/> operation.
		/// </summary>
		private partial class WorkerThread
		{
			/// <summary>
			/// Runs the background thread until its work is done or stopped, then completes it.
			/// </summary>
			public void StartBackgroundThread()
			{
				FileSystem.Entry item;
				IRemoteFileSystem remoteSource;
				IRemoteFileSystem remoteDestination;

				try
				{
					while (true)
					{
						if (this.SourceFileSystem.loopState == LoopState.Stopped || this.DestinationFileSystem.loopState == LoopState.Stopped)
							break;

						if (this.MainSourceFileSystem.loopState == LoopState.Stopped || this.MainDestinationFileSystem.loopState == LoopState.Stopped)
							break;

						// The loop stops once idle plus finished workers reach the total, or
						// when every running worker is idle.
						if (this.Context.IdleThreads + this.Context.FinishedThreads >= this.Context.MaximumCount || this.Context.AllThreadsIdle)
							break;

						if (this.SourceFileSystem.loopState != LoopState.Running && this.SourceFileSystem.loopState != LoopState.Idle)
						{
							Thread.Sleep(200);
							continue;
						}

						item = this.Context.GetAggregateEntry();

						if (item == null)
						{
							// The first empty poll moves both file systems to the idle state, and
							// the loop can end here; later empty polls only sleep.
							if (this.SourceFileSystem.loopState != LoopState.Idle)
							{
								this.SourceFileSystem.loopState = LoopState.Idle;
								this.DestinationFileSystem.loopState = LoopState.Idle;

								if (CountThreadAsIdle())
									break;
							}

							Thread.Sleep(50);
							continue;
						}

						if (this.SourceFileSystem.loopState == LoopState.Idle)
						{
							this.SourceFileSystem.loopState = LoopState.Running;
							this.DestinationFileSystem.loopState = LoopState.Running;
							// The counter is decremented when an idle worker takes a new item, so
							// it must have been incremented when this worker went idle, or the
							// exit test would count the worker twice. The context lock is the one
							// the increment takes, so concurrent changes are not lost.
							lock (this.Context)
							{
								this.Context.IdleThreads--;
							}
						}

						if (!TransferFile(item))
						{
							CountThreadAsIdle();
							break;
						}
					}
				}
				catch (Exception e)
				{
					NetTrace.WriteLine((TraceEventCache) null, this.SourceFileSystem, TraceEventType.Verbose, 0, "Error while starting a thread: " + e.Message, "FileSystem");

					FileOperationException ex = e as FileOperationException;

					// A cancellation is not stored as the thread's error, so completion handlers
					// see a null error for a cancelled run.
					if ((ex == null) || (ex.Status != FileOperationExceptionStatus.OperationCanceled))
					{
						this.lastException = e;
					}
				} // end of catch

				#region Clean code

				// Connections are closed only when the flags are set, and a failed disconnect is
				// ignored so completion is still reported.
				if (this.DisconnectSourceFileSystem)
				{
					remoteSource = this.SourceFileSystem as IRemoteFileSystem;

					if (remoteSource != null)
					{
						try
						{
							remoteSource.Disconnect();
						}
						catch
						{ } // end of catch
					}
				}

				if (this.DisconnectDestinationFileSystem)
				{
					remoteDestination = this.DestinationFileSystem as IRemoteFileSystem;

					if (remoteDestination != null)
					{
						try
						{
							remoteDestination.Disconnect();
						}
						catch
						{ } // end of catch
					}
				}

				#endregion

				this.MainSourceFileSystem.OnThreadCompleted(new ThreadCompletedEventArgs(this.SourceFileSystem, this.lastException));
				this.MainDestinationFileSystem.OnThreadCompleted(new ThreadCompletedEventArgs(this.DestinationFileSystem, this.lastException));

				lock (this.Context)
				{
					this.Context.FinishedThreads++;

					// Only the worker that brings the finished count up to the total thread count
					// runs the shared cleanup below; the others leave after reporting their own
					// completion.
					if (this.Context.FinishedThreads != this.Context.MaximumCount)
						return;

					if (this.Context.SourceCurrentDirectory != null && (this.MainSourceFileSystem.ChangeDirectoryBeforeFileOperation || this.MainSourceFileSystem.ChangeDirectoryBeforeListing))
					{
						try
						{
							this.MainSourceFileSystem.SetCurrentDirectory(this.Context.SourceCurrentDirectory);
						}
						catch
						{ }
					}

					if (this.Context.DestinationCurrentDirectory != null && (this.MainDestinationFileSystem.ChangeDirectoryBeforeFileOperation || this.MainDestinationFileSystem.ChangeDirectoryBeforeListing))
					{
						try
						{
							this.MainDestinationFileSystem.SetCurrentDirectory(this.Context.DestinationCurrentDirectory);
						}
						catch
						{ }
					}

					this.MainSourceFileSystem.OnThreadsCompleted(new ThreadsCompletedEventArgs());
					this.MainDestinationFileSystem.OnThreadsCompleted(new ThreadsCompletedEventArgs());

					this.MainSourceFileSystem.totalSize = 0L;
					this.MainSourceFileSystem.totalFiles = 0;
					this.MainSourceFileSystem.totalBytesTransferred = 0L;
					this.MainSourceFileSystem.filesTransferred = 0;

					this.MainDestinationFileSystem.totalSize = 0L;
					this.MainDestinationFileSystem.totalFiles = 0;
					this.MainDestinationFileSystem.totalBytesTransferred = 0L;
					this.MainDestinationFileSystem.filesTransferred = 0;

					this.MainSourceFileSystem.EndLoop();
					this.MainSourceFileSystem.loopState = LoopState.Running;

					this.MainDestinationFileSystem.EndLoop();
					this.MainDestinationFileSystem.loopState = LoopState.Running;

					// Signalled last, after the directories and counters are reset, so waiting
					// code sees the final state.
					this.Context.Monitor.Set();
				}
			}
		}
	}
}
