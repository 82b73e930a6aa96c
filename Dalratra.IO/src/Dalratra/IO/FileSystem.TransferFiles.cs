using System;
using System.Collections;
using System.ComponentModel;
using Dalratra.Net;

namespace Dalratra.IO
{
	#region FileSystem

	/// <summary>
	/// Represents a file system that can be navigated.
	/// </summary>
	public abstract partial class FileSystem: Component, IFileSystem
	{
		#region Methods

        /// <summary>
        /// Returns true only when this call opened the connection, so the caller knows it owns that
        /// connection and should close it afterwards; already-connected or local file systems
        /// return false and are left untouched.
        /// </summary>
        private static bool ConnectFileSystemForBulkOperations(IFileSystem target, object[] connectParams, object[] authenticateParams)
        {
            IRemoteFileSystem remote = target as IRemoteFileSystem;
            if ((remote != null) && !(remote.IsConnected))
            {
                // A null or empty parameter array falls back to the parameters the remote file
                // system supplies itself; the same rule applies to authentication below.
                if ((connectParams != null) && (connectParams.Length > 0))
                {
                    remote.Connect(connectParams);
                }
                else
                {
                    remote.Connect(remote.GetConnectionParameters());
                }
                // Authentication is wrapped so that a failed sign-in never leaves a connection
                // this method opened; a failure during Connect itself propagates without a
                // disconnect.
                try
                {
                    if ((authenticateParams != null) && (authenticateParams.Length > 0))
                    {
                        remote.Authenticate(authenticateParams);
                    }
                    else
                    {
                        remote.Authenticate(remote.GetAuthenticationParameters());
                    }
                    return true;
                }
                catch
                {
                    remote.Disconnect();
                    throw;
                }
            }
            return false;
        }

		#endregion Methods
		
		#region TransferFiles()

        /// <summary>
        /// Walks one source folder and records its subfolders and matching files in the transfer
        /// context, recursing into subfolders only when the options ask for the tree to be built
        /// before transfer.
        /// </summary>
        private static void BuildDirectoryStructure(
			FileSystem sourceFileSystem, 
			FileSystem destinationFileSystem, 
			Entry prefixedDirectoryToTransfer, 
			string sourceDirectoryPath, 
			Worker workerContext)
		{
			IFileInfoCollection sourceFilesToTransfer = null;
			IFileInfo sourceFileToTransfer = null;

			Entry prefixedDirectoryToCreate = null;
			IEnumerator ei = null;

			FileSystemProgressEventArgs e = new FileSystemProgressEventArgs(
				null, 
				TransferState.BuildingDirectoryStructure, 
				0, 
				0,  
				sourceFileSystem, 
				sourceDirectoryPath, 
				destinationFileSystem, 
				null, 
				null,
				0,
				0,
				0,
                null);

			// Both file systems see the same event object, so a Skip set by either handler skips
			// this folder and everything beneath it.
			sourceFileSystem.OnProgress(e);
			destinationFileSystem.OnProgress(e);

			if (e.Skip)
			{
				return;
			}

			// Some file systems can only list the current directory, so the folder is made current
			// first; this leaves the source's current directory changed after the call.
			if (sourceFileSystem.ChangeDirectoryBeforeListing)
			{
				sourceFileSystem.SetCurrentDirectory(sourceDirectoryPath);
				sourceFilesToTransfer =
					sourceFileSystem.ListDirectory(workerContext.Options.SearchCondition, true);
			}
			else
			{
				sourceFilesToTransfer =
					sourceFileSystem.ListDirectory(sourceDirectoryPath, workerContext.Options.SearchCondition, true);
			}

			// The enumerator is handled by hand so that it can be disposed in the finally block
			// even when a cancel throws part way through.
			ei = sourceFilesToTransfer.GetEnumerator();

			try
			{
				while (ei.MoveNext())
				{
					sourceFileToTransfer = (IFileInfo)ei.Current;

					// Cancellation is checked once per entry, so a request from either side stops
					// the walk at the next item by throwing rather than returning a partial list.
					if (destinationFileSystem.IsCanceling() || sourceFileSystem.IsCanceling())
					{
						throw new FileOperationException(
							"The operation was canceled.", 
							FileOperationExceptionStatus.OperationCanceled);
					}

					if (sourceFileToTransfer.IsDirectory)
					{
						// Without the recursive option, subfolders are neither recorded nor
						// counted.
						if (!workerContext.Options.Recursive)
						{
							continue;
						}

						// The new entry is linked to its parent's prefixed directory, so nested
						// folders keep their relative position under the transfer root.
						prefixedDirectoryToCreate = new Entry(
							sourceFileToTransfer,
							prefixedDirectoryToTransfer);

						workerContext.AggregateEntry(prefixedDirectoryToCreate);

						workerContext.DirectoryCount += 1;

						// When the tree is not built up front, the folder is still recorded and
						// counted here but its contents are not listed by this method.
						if (workerContext.Options.BuildDirectoryTreeBeforeTransfer)
						{
							BuildDirectoryStructure(
								sourceFileSystem, 
								destinationFileSystem, 
								prefixedDirectoryToCreate, 
								sourceFileToTransfer.FullName, 
								workerContext);
						}
					}
					else
					{
						// Symbolic links to files are skipped so that they are not copied as
						// ordinary files; links to folders take the directory branch above.
						if (sourceFileToTransfer.IsSymlink)
						{
							continue;
						}

						// The listing already received the search condition, but each file is
						// tested again here; a null condition accepts every file.
						if ((workerContext.Options.SearchCondition == null) ||
							workerContext.Options.SearchCondition.Matches(sourceFileToTransfer))
						{
							workerContext.AggregateFile(sourceFileToTransfer, prefixedDirectoryToTransfer);
						}
					}
				}
			}
			finally
			{
				IDisposable disposable = ei as IDisposable;
				if (disposable != null)
				{
					disposable.Dispose();
				}
			}
		}

		/// <summary>
		/// Transfers files between file systems. The number of threads used is defined in <see cref="TransferOptions.Threads"/> 
		/// of <paramref name="options"/>. 
		/// </summary>
		/// <param name="sourceFileSystem">The source file module to transfer files from.</param>
		/// <param name="sourceDirectoryPath">The path of the source directory to transfer files from. The directory is made current.</param>
		/// <param name="sourceFilesToTransfer">An <see cref="IFileInfo"/> array that define the files to transfer.</param>
		/// <param name="destinationFileSystem">The destination file module to transfer files to.</param>
		/// <param name="destinationDirectoryPath">The path of the destination directory to place the files to. The directory is made current.</param>
		/// <param name="options">The various options for the file transfer.</param>
		public static void TransferFiles(
			FileSystem sourceFileSystem, 
			string sourceDirectoryPath, 
			IFileInfo[] sourceFilesToTransfer, 
			FileSystem destinationFileSystem, 
			string destinationDirectoryPath,
			TransferOptions options)
		{
			// Zero threads defers to the Threads setting in the options, and false returns without
			// waiting for worker threads, so the pairs array is dropped.
			TransferFiles(
				sourceFileSystem, 
				sourceDirectoryPath, 
				sourceFilesToTransfer,
				destinationFileSystem, 
				destinationDirectoryPath, 
				options,
				0,
				false);
		}

		/// <summary>
		/// Transfers files between file systems. 
		/// </summary>
		/// <param name="sourceFileSystem">The source file module to transfer files from.</param>
		/// <param name="sourceDirectoryPath">The path of the source directory to transfer files from. The directory is made current.</param>
		/// <param name="sourceFilesToTransfer">A string array containing the file names of the files to transfer.</param>
		/// <param name="destinationFileSystem">The destination file module to transfer files to.</param>
		/// <param name="destinationDirectoryPath">The path of the destination directory to place the files to. The directory is made current.</param>
		/// <param name="options">The various options for the file transfer.</param>
		/// <param name="threads">
		/// The number of threads to use when transferring the files. 1 indicates a single threaded process. 
		/// The special value 0 (zero) indicates that the number of threads is determined by the setting for 
		/// the <see cref="TransferOptions.Threads"/> option.</param>
		/// <param name="waitForThreads">
		/// Indicates whether to wait for all threads to finish, to deliver progress and completed events. 
		/// A value of false indicates that the method will immediately return, releasing the file system object for use.
		/// </param>
		/// <returns>
		/// A <see cref="SourceDestinationFileSystemsPair"/> array with all source and destination <see cref="IFileSystem"/> 
		/// object pairs used during the thread operations. 
		/// </returns>
		public static SourceDestinationFileSystemsPair[] TransferFiles(
			FileSystem sourceFileSystem, 
			string sourceDirectoryPath, 
			string[] sourceFilesToTransfer, 
			FileSystem destinationFileSystem, 
			string destinationDirectoryPath,
			TransferOptions options,
			int threads,
			bool waitForThreads)
		{
			// Exactly one of the two source lists is passed on and the other is null, so the
			// shared overload can tell name-based requests from file-info-based ones.
			return TransferFiles(
				sourceFileSystem, 
				sourceDirectoryPath, 
				(IFileInfo[])null,
				sourceFilesToTransfer, 
				destinationFileSystem, 
				destinationDirectoryPath, 
				options, 
				threads, 
				waitForThreads);
		}

		/// <summary>
		/// Transfers files between file systems. 
		/// </summary>
		/// <param name="sourceFileSystem">The source file module to transfer files from.</param>
		/// <param name="sourceDirectoryPath">The path of the source directory to transfer files from. The directory is made current.</param>
		/// <param name="sourceFilesToTransfer">An <see cref="IFileInfo"/> array that define the files to transfer.</param>
		/// <param name="destinationFileSystem">The destination file module to transfer files to.</param>
		/// <param name="destinationDirectoryPath">The path of the destination directory to place the files to. The directory is made current.</param>
		/// <param name="options">The various options for the file transfer.</param>
		/// <param name="threads">
		/// The number of threads to use when transferring the files. 1 indicates a single threaded process. 
		/// The special value 0 (zero) indicates that the number of threads is determined by the setting for 
		/// the <see cref="TransferOptions.Threads"/> option.</param>
		/// <param name="waitForThreads">
		/// Indicates whether to wait for all threads to finish, to deliver progress and completed events. 
		/// A value of false indicates that the method will immediately return, releasing the file system object for use.
		/// </param>
		/// <returns>
		/// A <see cref="SourceDestinationFileSystemsPair"/> array with all source and destination <see cref="IFileSystem"/> 
		/// object pairs used during the thread operations. 
		/// </returns>
		public static SourceDestinationFileSystemsPair[] TransferFiles(
			FileSystem sourceFileSystem, 
			string sourceDirectoryPath, 
			IFileInfo[] sourceFilesToTransfer, 
			FileSystem destinationFileSystem, 
			string destinationDirectoryPath,
			TransferOptions options,
			int threads,
			bool waitForThreads)
		{
			return TransferFiles(
				sourceFileSystem, 
				sourceDirectoryPath, 
				sourceFilesToTransfer,
				(string[])null, 
				destinationFileSystem, 
				destinationDirectoryPath, 
				options, 
				threads, 
				waitForThreads);
		}

		#endregion TransferFiles()

	}	
	
	#endregion FileSystem
}
