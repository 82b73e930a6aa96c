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
		private partial class c
		{
			// [Methods]

			/// <summary>
			/// Runs the background thread until its work is done or stopped, then completes it.
			/// </summary>
			public void StartBackgroundThread()
			{
				FileSystem.a item;
				IRemoteFileSystem remote;
				IRemoteFileSystem remote2;

				try
				{
					while (true)
					{
						if (this.ᜂ.bl == FileSystem.ᜂ.ᜃ || this.ᜃ.bl == FileSystem.ᜂ.ᜃ)
							break;

						if (this.cf.bl == FileSystem.ᜂ.ᜄ || this.cg.bl == FileSystem.ᜂ.ᜄ)
							break;

						// The loop stops once active plus finished workers reach the total, or
						// when the shared flag is set.
						if (this.ce.bx + this.ce.bw >= this.ce.bv || this.ce.bz)
							break;

						if (this.ᜂ.bl != FileSystem.ᜂ.ᜀ && this.ᜂ.bl != FileSystem.ᜂ.ᜁ)
						{
							Thread.Sleep(200);
							continue;
						}

						item = this.ce.ᜀ();

						if (item == null)
						{
							// The first empty poll moves both file systems to the idle state, and
							// the loop can end here; later empty polls only sleep.
							if (this.ᜂ.bl != FileSystem.ᜂ.ᜁ)
							{
								this.ᜂ.bl = FileSystem.ᜂ.ᜁ;
								this.ᜃ.bl = FileSystem.ᜂ.ᜁ;

								if (ᜀ())
									break;
							}

							Thread.Sleep(50);
							continue;
						}

						if (this.ᜂ.bl == FileSystem.ᜂ.ᜁ)
						{
							this.ᜂ.bl = FileSystem.ᜂ.ᜀ;
							this.ᜃ.bl = FileSystem.ᜂ.ᜀ;
							// The counter is decremented when an idle worker takes a new item, so
							// it must have been incremented when this worker went idle, or the
							// exit test would count the worker twice.
							this.ce.bx--;
						}

						if (!ᜀ(item))
						{
							ᜀ();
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
				if (this.ch)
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

				if (this.ci)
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
					this.ce.bw++;

					// Only the worker that brings the finished count up to the total thread count
					// runs the shared cleanup below; the others leave after reporting their own
					// completion.
					if (this.ce.bw != this.ce.bv)
						return;

					if (this.ce.ᜂ != null && (this.cf.ChangeDirectoryBeforeFileOperation || this.cf.ChangeDirectoryBeforeListing))
					{
						try
						{
							this.cf.SetCurrentDirectory(this.ce.ᜂ);
						}
						catch
						{ }
					}

					if (this.ce.ᜃ != null && (this.cg.ChangeDirectoryBeforeFileOperation || this.cg.ChangeDirectoryBeforeListing))
					{
						try
						{
							this.cg.SetCurrentDirectory(this.ce.ᜃ);
						}
						catch
						{ }
					}

					this.cf.OnThreadsCompleted(new ThreadsCompletedEventArgs());
					this.cg.OnThreadsCompleted(new ThreadsCompletedEventArgs());

					this.cf.aw = 0L;
					this.cf.ax = 0;
					this.cf.az = 0L;
					this.cf.ay = 0;

					this.cg.aw = 0L;
					this.cg.ax = 0;
					this.cg.az = 0L;
					this.cg.ay = 0;

					this.cf.EndLoop();
					this.cf.bl = FileSystem.ᜂ.ᜀ;

					this.cg.EndLoop();
					this.cg.bl = FileSystem.ᜂ.ᜀ;

					// Signalled last, after the directories and counters are reset, so waiting
					// code sees the final state.
					this.ce.ca.Set();
				}
			}
		}
	}
}
