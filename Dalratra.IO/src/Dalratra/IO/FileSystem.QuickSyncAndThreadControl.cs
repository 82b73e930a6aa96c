using System;
using System.Collections.Generic;
using System.Collections;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using Dalratra.XFileSync;

namespace Dalratra.IO
{
	public abstract partial class FileSystem : Component, IFileSystem
	{
		private static void SynchronizeDirectory(FileSystem source, FileSystem destination, string dirSource, string current_Source, string dirDest, string current_Destination, QuickSyncOptions syncOptions)
		{
			Dictionary<string, IFileInfo> ht_destination = new Dictionary<string, IFileInfo>();
			Dictionary<string, IFileInfo> ht_source = new Dictionary<string, IFileInfo>();
			IFileInfoCollection fileInfoCollection_Source;
			IFileInfoCollection fileInfoCollection_Destination;

			bool sourceChangesDirectory = source.ChangeDirectoryBeforeFileOperation || source.ChangeDirectoryBeforeListing;
			bool destinationChangesDirectory = destination.ChangeDirectoryBeforeFileOperation || destination.ChangeDirectoryBeforeListing;

			if (destinationChangesDirectory)
			{
				destination.SetCurrentDirectory(current_Destination);
				fileInfoCollection_Destination = destination.ListDirectory(syncOptions.SearchConditions, true);
			}
			else
			{
				fileInfoCollection_Destination = destination.ListDirectory(current_Destination, syncOptions.SearchConditions, true);
			}

			foreach (IFileInfo fileInfo_Dest in fileInfoCollection_Destination)
			{
				if (fileInfo_Dest.IsSymlink)
					continue;

				ht_destination.Add(fileInfo_Dest.Name, fileInfo_Dest);
			}

			if (sourceChangesDirectory)
			{
				source.SetCurrentDirectory(current_Source);
				fileInfoCollection_Source = source.ListDirectory(syncOptions.SearchConditions, true);
			}
			else
			{
				fileInfoCollection_Source = source.ListDirectory(current_Source, syncOptions.SearchConditions, true);
			}

			foreach (IFileInfo fileInfo_Source in fileInfoCollection_Source)
			{
				if (destination.IsCanceling() || source.IsCanceling())
					throw new FileOperationException("The operation was canceled.", FileOperationExceptionStatus.OperationCanceled);

				ht_source.Add(fileInfo_Source.Name, fileInfo_Source);
				string path_Destination = destination.CombinePath(current_Destination, fileInfo_Source.Name);

				IFileInfo fileInfo_Destination;
				ht_destination.TryGetValue(fileInfo_Source.Name, out fileInfo_Destination);

				string sourcePath = sourceChangesDirectory ? fileInfo_Source.Name : fileInfo_Source.FullName;
				string destinationPath = destinationChangesDirectory ? fileInfo_Source.Name : path_Destination;

				if (fileInfo_Destination == null)
				{
					if (fileInfo_Source.IsFile)
					{
						source.CopyTo(sourcePath, fileInfo_Source.Length, destination, destinationPath);
					}
					else if (fileInfo_Source.IsDirectory && syncOptions.Recursive)
					{
						TransferOptions transferOptions = new TransferOptions(false, true, true, syncOptions.SearchConditions, FileExistsResolveAction.OverwriteAll, SymlinksResolveAction.Skip, syncOptions.SyncFileDateTime);
						TransferFiles(source, fileInfo_Source.FullName, (IFileInfo[])null, destination, path_Destination, transferOptions, 0, false);
					}
				}
				else if (fileInfo_Source.IsFile)
				{
					IComparer<IFileInfo> comparer = syncOptions.Comparer;
					if (comparer == null)
						throw new FileOperationException("Comparer in QuickSyncOptions is null reference.", FileOperationExceptionStatus.InvalidOperation);

					if (comparer.Compare(fileInfo_Destination, fileInfo_Source) != 0)
					{
						source.CopyTo(sourcePath, fileInfo_Source.Length, destination, destinationPath);
					}
				}
				else if (fileInfo_Source.IsDirectory && syncOptions.Recursive)
				{
					SynchronizeDirectory(source, destination, current_Source, fileInfo_Source.FullName, current_Destination, path_Destination, syncOptions);
				}

				if (fileInfo_Source.IsFile && syncOptions.SyncFileDateTime)
				{
					try
					{
						destination.SetLastWriteTime(destinationPath, fileInfo_Source.LastWriteTime);
					}
					catch
					{
						syncOptions.SyncFileDateTime = false;
					}
				}
			}

			foreach (IFileInfo fileInfo_Dest in ht_destination.Values)
			{
				if (destination.IsCanceling() || source.IsCanceling())
					throw new FileOperationException("The operation was canceled.", FileOperationExceptionStatus.OperationCanceled);

				if (ht_source.ContainsKey(fileInfo_Dest.Name))
					continue;

				if (fileInfo_Dest.IsFile)
				{
					if (destinationChangesDirectory)
						destination.DeleteFile(fileInfo_Dest.Name);
					else
						destination.DeleteFile(destination.CombinePath(current_Destination, fileInfo_Dest.Name));
				}
				else if (fileInfo_Dest.IsDirectory)
				{
					if (destinationChangesDirectory)
						destination.DeleteDirectory(fileInfo_Dest.Name, true);
					else
						destination.DeleteDirectory(destination.CombinePath(current_Destination, fileInfo_Dest.Name), true);
				}
			}

			if (destinationChangesDirectory)
			{
				destination.SetCurrentDirectory(dirDest);
			}

			if (sourceChangesDirectory)
			{
				source.SetCurrentDirectory(dirSource);
			}
		}


		/// <summary>
		/// Synchronizes the local directory with its counterpart in source.
		/// </summary>
		/// <param name="sourceDirectory">Directory in the source <see cref="Dalratra.IO.FileSystem"/> which will be compared to destDirectory. This can be either an absolute or a relative path.</param>
		/// <param name="localDirectory">Local directory. This can be either an absolute or a relative path.</param>
		/// <param name="sourceIsMaster">true if source FileSystem is master, otherwise false.</param>
		/// <param name="syncOptions">Specifies options. Specifies the search conditions and synchornization options.</param>
		public void QuickSynchronize(string sourceDirectory, string localDirectory, bool sourceIsMaster, QuickSyncOptions syncOptions)
		{
			QuickSynchronize(this, DiskFileSystem.Default, sourceDirectory, localDirectory, sourceIsMaster, syncOptions);
		}

		/// <summary>
		/// Synchronizes two <see cref="Dalratra.IO.FileSystem"/>s.
		/// </summary>
		/// <param name="destination">Specifies the destination <see cref="Dalratra.IO.FileSystem"/>. The call affects to this object's directory tree.</param>
		/// <param name="sourceDirectory">Directory in the source <see cref="Dalratra.IO.FileSystem"/> which will be compared to destDirectory. This can be either an absolute or a relative path.</param>
		/// <param name="destDirectory">Directory in the destination <see cref="Dalratra.IO.FileSystem"/>. This can be either an absolute or a relative path.</param>
		/// <param name="sourceIsMaster">true if source FileSystem is master, otherwise false.</param>
		/// <param name="syncOptions">Specifies options. Specifies the search conditions and synchornization options.</param>
		public void QuickSynchronize(FileSystem destination, string sourceDirectory, string destDirectory, bool sourceIsMaster, QuickSyncOptions syncOptions)
		{
			QuickSynchronize(this, destination, sourceDirectory, destDirectory, sourceIsMaster, syncOptions);
		}

		/// <summary>
		/// Synchronizes two <see cref="Dalratra.IO.FileSystem"/>s.
		/// </summary>
		/// <param name="destination">Specifies the destination <see cref="Dalratra.IO.FileSystem"/>. The call affects to this object's directory tree.</param>
		/// <param name="sourceDirectory">Directory in the source <see cref="Dalratra.IO.FileSystem"/> which will be compared to destDirectory. This can be either an absolute or a relative path.</param>
		/// <param name="destDirectory">Directory in the destination <see cref="Dalratra.IO.FileSystem"/>. This can be either an absolute or a relative path.</param>
		/// <param name="sourceIsMaster">true if source FileSystem is master, otherwise false.</param>
		/// <param name="syncOptions">Specifies options. Specifies the search conditions and synchornization options.</param>
		public static void QuickSynchronize(FileSystem source, FileSystem destination, string sourceDirectory, string destDirectory, bool sourceIsMaster, QuickSyncOptions syncOptions)
		{
			//Temporary local variables
			string source_dir = null;
			string dest_dir = null;

			if (syncOptions == null)
				throw new ArgumentNullException("syncOptions");
			if (source == null)
				throw new ArgumentNullException("source");
			if (destination == null)
				throw new ArgumentNullException("destination");

			FileSystemPath.ValidateLocalPathCanBeEmpty(destDirectory, "destDirectory");
			FileSystemPath.ValidateRemotePathCanBeEmpty(sourceDirectory, "sourceDirectory");

			if (source.ChangeDirectoryBeforeFileOperation || source.ChangeDirectoryBeforeListing)
				source_dir = source.GetCurrentDirectory();

			//Check if source directory is specified
			if (sourceDirectory.Trim().Length == 0)
			{
				if (source_dir == null)
					source_dir = source.GetCurrentDirectory();
				sourceDirectory = source_dir;
			}
			else
			{
				if (!source.IsPathRooted(sourceDirectory))
				{
					if (source_dir == null)
						source_dir = source.GetCurrentDirectory();
					sourceDirectory = source.CombinePath(source_dir, sourceDirectory);
				}
			}

			if (destination.ChangeDirectoryBeforeFileOperation || destination.ChangeDirectoryBeforeListing)
				dest_dir = destination.GetCurrentDirectory();

			//Check if destination directory is specified
			if (destDirectory.Trim().Length == 0)
			{
				if (dest_dir == null)
					dest_dir = destination.GetCurrentDirectory();
				destDirectory = dest_dir;
			}
			else
			{
				if (!destination.IsPathRooted(destDirectory))
				{
					if (dest_dir == null)
						dest_dir = destination.GetCurrentDirectory();
					destDirectory = destination.CombinePath(dest_dir, destDirectory);
				}
			}

			source.BeginLoop();
			destination.BeginLoop();
			try
			{
				if (sourceIsMaster)
					SynchronizeDirectory(source, destination, source_dir, sourceDirectory, dest_dir, destDirectory, syncOptions);
				else 
					SynchronizeDirectory(destination, source, dest_dir, destDirectory, source_dir, sourceDirectory, syncOptions);
			}
			catch
			{
				if (source.ChangeDirectoryBeforeFileOperation || source.ChangeDirectoryBeforeListing)
				{
					try
					{
						source.SetCurrentDirectory(source_dir);
					}
					catch
					{
						//ignore
					}
				}

				if (destination.ChangeDirectoryBeforeFileOperation || destination.ChangeDirectoryBeforeListing)
				{
					try
					{
						destination.SetCurrentDirectory(dest_dir);
					}
					catch
					{
						//ignore
					}
				}
				throw;
			}
			finally
			{
				source.EndLoop();
				destination.EndLoop();
			}
		}

		[Description("Occurs after a BeginQuickSynchronize call has been completed.")]
		public event EventHandler<Dalratra.Net.AsyncMethodCompletedEventArgs> QuickSynchronizeCompleted
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.quickSynchronizeCompleted += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.quickSynchronizeCompleted -= value;
			}
		}

		protected virtual void OnQuickSynchronizeCompleted(IAsyncResult asyncResult)
		{
			EventHandler<Dalratra.Net.AsyncMethodCompletedEventArgs> handler = this.quickSynchronizeCompleted;
			if (handler != null)
			{
				Dalratra.Net.AsyncMethodCompletedEventArgs eventArgs = new Dalratra.Net.AsyncMethodCompletedEventArgs(asyncResult);

				if (this.synchronizingObject == null)
					handler(this, eventArgs);
				else
					this.synchronizingObject.BeginInvoke(handler, new object[] { this, eventArgs });
			}
		}

		
		/// <summary>
		/// Begins an asynchronous synchronization of the local directory with its counterpart in source.
		/// </summary>
		/// <param name="sourceDirectory">Directory in the source <see cref="Dalratra.IO.FileSystem"/> which will be compared to destDirectory. This can be either an absolute or a relative path.</param>
		/// <param name="destDirectory">Local directory. This can be either an absolute or a relative path.</param>
		/// <param name="sourceIsMaster">true if source FileSystem is master, otherwise false.</param>
		/// <param name="callback">The <see cref="System.AsyncCallback"/> class that represents an asynchronous callback.</param>
		/// <param name="state">Asynchronous state</param>
		/// <param name="syncOptions">Specifies options. Specifies the search conditions and synchornization options.</param>
		public IAsyncResult BeginQuickSynchronize(string sourceDirectory, string destDirectory, bool sourceIsMaster, QuickSyncOptions syncOptions, AsyncCallback callback, object state)
		{
			return BeginQuickSynchronize(DiskFileSystem.Default, sourceDirectory, destDirectory, sourceIsMaster, syncOptions, callback, state);
		}

		/// <summary>
		/// Begins an asynchronous synchronization of the local directory with its counterpart in source.
		///	It also specifies MethodName OnQuickSynchronizeCompleted as AsyncCallback method in this FileSystem class.
		/// </summary>
		/// <param name="sourceDirectory">Directory in the source <see cref="Dalratra.IO.FileSystem"/> which will be compared to destDirectory. This can be either an absolute or a relative path.</param>
		/// <param name="destDirectory">Local directory. This can be either an absolute or a relative path.</param>
		/// <param name="sourceIsMaster">true if source FileSystem is master, otherwise false.</param>
		/// <param name="state">Asynchronous state</param>
		/// <param name="syncOptions">Specifies options. Specifies the search conditions and synchornization options.</param>
		public IAsyncResult BeginQuickSynchronize(string sourceDirectory, string destDirectory, bool sourceIsMaster, QuickSyncOptions syncOptions, object state)
		{
			return BeginQuickSynchronize(DiskFileSystem.Default, sourceDirectory, destDirectory, sourceIsMaster, syncOptions, new AsyncCallback(this.OnQuickSynchronizeCompleted), state);
		}

		/// <summary>
		/// Begins an asynchronous synchronization of the local directory with its counterpart in source.
		///	The state of the asynchronous call is 'null'.
		///	It also specifies MethodName OnQuickSynchronizeCompleted as AsyncCallback method in this FileSystem class.
		/// </summary>
		/// <param name="sourceDirectory">Directory in the source <see cref="Dalratra.IO.FileSystem"/> which will be compared to destDirectory. This can be either an absolute or a relative path.</param>
		/// <param name="destDirectory">Local directory. This can be either an absolute or a relative path.</param>
		/// <param name="sourceIsMaster">true if source FileSystem is master, otherwise false.</param>
		/// <param name="syncOptions">Specifies options. Specifies the search conditions and synchornization options.</param>
		public IAsyncResult BeginQuickSynchronize(string sourceDirectory, string destDirectory, bool sourceIsMaster, QuickSyncOptions syncOptions)
		{
			return BeginQuickSynchronize(DiskFileSystem.Default, sourceDirectory, destDirectory, sourceIsMaster, syncOptions, new AsyncCallback(this.OnQuickSynchronizeCompleted), null);
		}
		
		/// <summary>
		/// Begins an asynchronous synchronization of the local directory with its counterpart in source.
		/// </summary>
		/// <param name="destination">Specifies the destination <see cref="Dalratra.IO.FileSystem"/>.</param>
		/// <param name="sourceDirectory">Directory in the source <see cref="Dalratra.IO.FileSystem"/> which will be compared to destination directory. This can be either an absolute or a relative path.</param>
		/// <param name="destDirectory">Directory in destination <see cref="Dalratra.IO.FileSystem"/>. This can be either an absolute or a relative path.</param>
		/// <param name="sourceIsMaster">true if source FileSystem is master, otherwise false.</param>
		/// <param name="callback">The <see cref="System.AsyncCallback"/> class that represents an asynchronous callback.</param>
		/// <param name="state">The state object of synchronization operation</param>
		/// <param name="syncOptions">Specifies options. Specifies the search conditions and synchornization options.</param>
		public IAsyncResult BeginQuickSynchronize(FileSystem destination, string sourceDirectory, string destDirectory, bool sourceIsMaster, QuickSyncOptions syncOptions, AsyncCallback callback, object state)
		{
			return this.BeginInvokeOperation(callback, state, FileSystemMethods.QuickSynchronizeMethod, destination, sourceDirectory, destDirectory, sourceIsMaster, syncOptions);
		}
		
		/// <summary>
		/// Begins an asynchronous synchronization of the local directory with its counterpart in source.
		///	It also specifies MethodName OnQuickSynchronizeCompleted as AsyncCallback method in this FileSystem class.
		/// </summary>
		/// <param name="destination">Specifies the destination <see cref="Dalratra.IO.FileSystem"/>.</param>
		/// <param name="sourceDirectory">Directory in the source <see cref="Dalratra.IO.FileSystem"/> which will be compared to destination directory. This can be either an absolute or a relative path.</param>
		/// <param name="destDirectory">Directory in destination <see cref="Dalratra.IO.FileSystem"/>. This can be either an absolute or a relative path.</param>
		/// <param name="sourceIsMaster">true if source FileSystem is master, otherwise false.</param>
		/// <param name="state">The state object of synchronization operation</param>
		/// <param name="syncOptions">Specifies options. Specifies the search conditions and synchornization options.</param>
		public IAsyncResult BeginQuickSynchronize(FileSystem destination, string sourceDirectory, string destDirectory, bool sourceIsMaster, QuickSyncOptions syncOptions, object state)
		{
			return BeginQuickSynchronize(destination, sourceDirectory, destDirectory, sourceIsMaster, syncOptions, new AsyncCallback(this.OnQuickSynchronizeCompleted), state);
		}

		/// <summary>
		/// Begins an asynchronous synchronization of the local directory with its counterpart in source.
		///	The state of the asynchronous call is 'null'.
		///	It also specifies MethodName OnQuickSynchronizeCompleted as AsyncCallback method in this FileSystem class.
		/// </summary>
		/// <param name="destination">Specifies the destination <see cref="Dalratra.IO.FileSystem"/>.</param>
		/// <param name="sourceDirectory">Directory in the source <see cref="Dalratra.IO.FileSystem"/> which will be compared to destination directory. This can be either an absolute or a relative path.</param>
		/// <param name="destDirectory">Directory in destination <see cref="Dalratra.IO.FileSystem"/>. This can be either an absolute or a relative path.</param>
		/// <param name="sourceIsMaster">true if source FileSystem is master, otherwise false.</param>
		/// <param name="syncOptions">Specifies options. Specifies the search conditions and synchornization options.</param>
		public IAsyncResult BeginQuickSynchronize(FileSystem destination, string sourceDirectory, string destDirectory, bool sourceIsMaster, QuickSyncOptions syncOptions)
		{
			return BeginQuickSynchronize(destination, sourceDirectory, destDirectory, sourceIsMaster, syncOptions, new AsyncCallback(this.OnQuickSynchronizeCompleted), null);
		}
		
		public void EndQuickSynchronize(IAsyncResult asyncResult)
		{
			this.EndInvokeOperation(asyncResult, FileSystemMethods.QuickSynchronizeMethod);
		}

		#region StopThread

		/// <summary>
		/// Stops the multitasking thread.
		/// </summary>
		public void StopThread()
		{
			this.loopState			= LoopState.Stopped;

			this.Cancel();
		}

		#endregion

		#region PauseThread

		/// <summary>
		/// Pauses multitasking thread.
		/// </summary>
		public void PauseThread()
		{
			this.loopState			= LoopState.Paused;
		}

		#endregion 

		#region IsThreadPaused

		/// <summary>
		/// Gets a value which indicates whether multitasking thread is paused.
		/// </summary>
		public bool IsThreadPaused()
		{
			return loopState == LoopState.Paused;
		}

		#endregion //IsThreadPaused

		#region UnpauseThread

		/// <summary>
		/// Unpauses paused multitasking thread.
		/// </summary>
		public void UnpauseThread() 
		{
			if (loopState == LoopState.Paused)
			{
				loopState			= LoopState.Running;
			}
		}

		#endregion
	}
}
