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
			// [Methods]

			/// <summary>
			/// Runs the background thread until its work is done or stopped, then completes it.
			/// </summary>
			public void StartBackgroundThread()
			{
				FileSystem.Entry item;
				IRemoteFileSystem remote;
				IRemoteFileSystem remote2;

				try
				{
					while (true)
					{
						if (this.ᜂ.loopState == LoopState.Stopped || this.ᜃ.loopState == LoopState.Stopped)
							break;

						if (this.cf.loopState == LoopState.Stopped || this.cg.loopState == LoopState.Stopped)
							break;

						// The loop stops once active plus finished workers reach the total, or
						// when the shared flag is set.
						if (this.ce.InitializedThreads + this.ce.ThreadsWaiting >= this.ce.MaximumCount || this.ce.FileSystemsInitialized)
							break;

						if (this.ᜂ.loopState != LoopState.Running && this.ᜂ.loopState != LoopState.Idle)
						{
							Thread.Sleep(200);
							continue;
						}

						item = this.ce.GetAggregateEntry();

						if (item == null)
						{
							// The first empty poll moves both file systems to the idle state, and
							// the loop can end here; later empty polls only sleep.
							if (this.ᜂ.loopState != LoopState.Idle)
							{
								this.ᜂ.loopState = LoopState.Idle;
								this.ᜃ.loopState = LoopState.Idle;

								if (GetTransferThreadFileSystems())
									break;
							}

							Thread.Sleep(50);
							continue;
						}

						if (this.ᜂ.loopState == LoopState.Idle)
						{
							this.ᜂ.loopState = LoopState.Running;
							this.ᜃ.loopState = LoopState.Running;
							// The counter is decremented when an idle worker takes a new item, so
							// it must have been incremented when this worker went idle, or the
							// exit test would count the worker twice. The context lock is the one
							// the increment takes, so concurrent changes are not lost.
							lock (this.ce)
							{
								this.ce.InitializedThreads--;
							}
						}

						if (!TransferFile(item))
						{
							GetTransferThreadFileSystems();
							break;
						}
					}
				}
				catch (Exception e)
				{
					NetTrace.WriteLine((TraceEventCache) null, (object) this.ᜂ, TraceEventType.Verbose, 0, "Error while starting a thread: " + e.Message, "FileSystem");

					FileOperationException ex = e as FileOperationException;

					// A cancellation is not stored as the thread's error, so completion handlers
					// see a null error for a cancelled run.
					if ((ex == null) || (ex.Status != FileOperationExceptionStatus.OperationCanceled))
					{
						this.cc = e;
					}
				} // end of catch

				#region Clean code

				// Connections are closed only when the flags are set, and a failed disconnect is
				// ignored so completion is still reported.
				if (this.DisconnectSourceFileSystem)
				{
					remote = this.ᜂ as IRemoteFileSystem;

					if (remote != null)
					{
						try
						{
							remote.Disconnect();
						}
						catch
						{ } // end of catch
					}
				}

				if (this.DisconnectDestinationFileSystem)
				{
					remote2 = this.ᜃ as IRemoteFileSystem;

					if (remote2 != null)
					{
						try
						{
							remote2.Disconnect();
						}
						catch
						{ } // end of catch
					}
				}

				#endregion

				this.cf.OnThreadCompleted(new ThreadCompletedEventArgs(this.ᜂ, this.cc));
				this.cg.OnThreadCompleted(new ThreadCompletedEventArgs(this.ᜃ, this.cc));

				lock (this.ce)
				{
					this.ce.ThreadsWaiting++;

					// Only the worker that brings the finished count up to the total thread count
					// runs the shared cleanup below; the others leave after reporting their own
					// completion.
					if (this.ce.ThreadsWaiting != this.ce.MaximumCount)
						return;

					if (this.ce.SourceSourceCurrentDirectory != null && (this.cf.ChangeDirectoryBeforeFileOperation || this.cf.ChangeDirectoryBeforeListing))
					{
						try
						{
							this.cf.SetCurrentDirectory(this.ce.SourceSourceCurrentDirectory);
						}
						catch
						{ }
					}

					if (this.ce.DestinationSourceCurrentDirectory != null && (this.cg.ChangeDirectoryBeforeFileOperation || this.cg.ChangeDirectoryBeforeListing))
					{
						try
						{
							this.cg.SetCurrentDirectory(this.ce.DestinationSourceCurrentDirectory);
						}
						catch
						{ }
					}

					this.cf.OnThreadsCompleted(new ThreadsCompletedEventArgs());
					this.cg.OnThreadsCompleted(new ThreadsCompletedEventArgs());

					this.cf.totalSize = 0L;
					this.cf.totalFiles = 0;
					this.cf.totalBytesTransferred = 0L;
					this.cf.filesTransferred = 0;

					this.cg.totalSize = 0L;
					this.cg.totalFiles = 0;
					this.cg.totalBytesTransferred = 0L;
					this.cg.filesTransferred = 0;

					this.cf.EndLoop();
					this.cf.loopState = LoopState.Running;

					this.cg.EndLoop();
					this.cg.loopState = LoopState.Running;

					// Signalled last, after the directories and counters are reset, so waiting
					// code sees the final state.
					this.ce.Monitor.Set();
				}
			}
		}
	}
}
