using System;
using Dalratra;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using System.ComponentModel;
namespace Dalratra.IO {
/// <summary>
/// Abstract file system implementation.
/// </summary>
public abstract partial class FileSystem : Component, IFileSystem
{
protected FileSystem() {
}
static FileSystem() {
	FileSizeComparer = new FileSizeComparerImpl();
	FileContentComparer = new FileContentComparerImpl();
	FileAttributesComparer = new FileAttributesComparerImpl();
	FileNameComparer = new FileNameComparerImpl();
	FileLastWriteTimeComparer = new FileLastWriteTimeComparerImpl();
}
/// <summary>
/// Get the list of source-dest file transfers of a bulk operation.
/// </summary>
/// <param name="sourceFileSystem">Source <see cref="FileSystem"/> to iterate.</param>
/// <param name="sourceDirectoryPath">Path to the directory to iterate.</param>
/// <param name="files">Files to transfer.</param>
/// <param name="filePaths">Paths of the files to transfer.</param>
/// <param name="destinationFileSystem">Destination <see cref="FileSystem"/> to use for iterating.</param>
/// <param name="destinationDirectoryPath">Path to the destination directory.</param>
/// <param name="options">File transfer options.</param>
/// <param name="maxConcurrency">Number of transfer threads, zero transfers on the calling thread.</param>
/// <param name="wait">Whether to wait until the transfer threads are done.</param>
private static SourceDestinationFileSystemsPair[] TransferFiles(
        FileSystem sourceFileSystem,
        string sourceDirectoryPath,
        IFileInfo[] files,
        string[] filePaths,
        FileSystem destinationFileSystem,
        string destinationDirectoryPath,
        TransferOptions options,
        int maxConcurrency,
        bool wait)
{
	if(sourceFileSystem == null) {
		throw new ArgumentNullException("sourceFileSystem");
	}
	if(destinationFileSystem == null) {
		throw new ArgumentNullException("destinationFileSystem");
	}
	// validate the path is not empty if used as target
	// we need to access an arbitrary directory.
	sourceFileSystem.ValidatePathCanBeEmpty(sourceDirectoryPath, "sourceDirectoryPath");
	destinationFileSystem.ValidatePathCanBeEmpty(destinationDirectoryPath, "destinationDirectoryPath");
        if(options == null) {
                throw new ArgumentNullException("options");
        }
	DiskFileSystem diskSrcFileSystem = sourceFileSystem as DiskFileSystem;
	DiskFileSystem diskDestFileSystem = destinationFileSystem as DiskFileSystem;
	if(diskSrcFileSystem != null) {
		// Disk paths are made absolute first, and an empty path means the process's current
		// directory. A later empty or relative path check then only applies to non-disk stores.
		if(sourceDirectoryPath.Trim().Length == 0) {
			sourceDirectoryPath = diskSrcFileSystem.GetCurrentDirectory();
		} else {
			sourceDirectoryPath = Path.GetFullPath(sourceDirectoryPath);
		}
	}
	if(diskDestFileSystem != null) {
		if(destinationDirectoryPath.Trim().Length == 0) {
			destinationDirectoryPath = diskDestFileSystem.GetCurrentDirectory();
		} else {
			destinationDirectoryPath = Path.GetFullPath(destinationDirectoryPath);
		}
	}
	bool disconnectSource = ConnectFileSystemForBulkOperations(sourceFileSystem, options.SrcConnectionParameters, options.SrcAuthenticationParameters);
	string sourceCurrentDirectory = null;
	// The current directory is captured before any transfer changes it, so that serial mode can
	// restore it afterwards.
	if(sourceFileSystem.ChangeDirectoryBeforeFileOperation || sourceFileSystem.ChangeDirectoryBeforeListing) {
		sourceCurrentDirectory = sourceFileSystem.GetCurrentDirectory();
	}
	// validation...
	if(sourceDirectoryPath.Trim().Length == 0) {
		if(sourceCurrentDirectory == null) {
			sourceCurrentDirectory = sourceFileSystem.GetCurrentDirectory();
		}
		sourceDirectoryPath = sourceCurrentDirectory;
	} else {
		if(!sourceFileSystem.IsPathRooted(sourceDirectoryPath)) {
			if(sourceCurrentDirectory == null) {
				sourceCurrentDirectory = sourceFileSystem.GetCurrentDirectory();
			}
			sourceDirectoryPath = sourceFileSystem.CombinePath(sourceCurrentDirectory, sourceDirectoryPath);
		}
	}
	bool disconnectDestination = ConnectFileSystemForBulkOperations(destinationFileSystem, options.DestConnectionParameters, options.DestAuthenticationParameters);
	string destinationCurrentDirectory = null;
	if(destinationFileSystem.ChangeDirectoryBeforeFileOperation || destinationFileSystem.ChangeDirectoryBeforeListing) {
		destinationCurrentDirectory = destinationFileSystem.GetCurrentDirectory();
	}
	if(destinationDirectoryPath.Trim().Length == 0) {
		if(destinationCurrentDirectory == null) {
			destinationCurrentDirectory = destinationFileSystem.GetCurrentDirectory();
		}
		destinationDirectoryPath = destinationCurrentDirectory;
	} else {
		if(!destinationFileSystem.IsPathRooted(destinationDirectoryPath)) {
			if(destinationCurrentDirectory == null) {
				destinationCurrentDirectory = destinationFileSystem.GetCurrentDirectory();
			}
			destinationDirectoryPath = destinationFileSystem.CombinePath(destinationCurrentDirectory, destinationDirectoryPath);
		}
	}
	FileSystem.Worker workerContext = new FileSystem.Worker();
	workerContext.Aggregate = new List<FileSystem.Entry>();
	workerContext.MaximumCount = maxConcurrency;
	workerContext.Options = options;
	sourceFileSystem.BeginLoop();
	destinationFileSystem.BeginLoop();
	bool threadsStarted = false;
	try {
		if(filePaths != null) {
			// transfer from specified paths
			files = new IFileInfo[filePaths.Length];
			IFileInfo fileInfo;
			for(int index = 0; index < filePaths.Length; index++) {
				string filePath = filePaths[index];
				if(!sourceFileSystem.IsPathRooted(filePath)) {
					filePath = sourceFileSystem.CombinePath(sourceDirectoryPath, filePath);
				}

				fileInfo = sourceFileSystem.GetFileInfo(filePath);
				if(fileInfo == null) {
					throw new FileOperationException(string.Format("File or directory '{0}' not found", filePath), FileOperationExceptionStatus.FileOrDirectoryNotFound);
				}
				files[index] = fileInfo;
			}
		}
		if(files != null && files.Length > 0) {
			// A trailing separator is dropped so that the root plus each separator forms exactly
			// one prefix. For example, "/data/" becomes "/data", which is then searched as
			// "/data/" or "/data\".
			int sourceDirectoryPathLength = sourceDirectoryPath.Length;
			string rootDirectoryPath = sourceDirectoryPath;
			if(sourceDirectoryPathLength > 0) {
				char endSeparatorChar = sourceDirectoryPath [sourceDirectoryPathLength - 1];
				if(endSeparatorChar == '/' || endSeparatorChar == '\\') {
					rootDirectoryPath = sourceDirectoryPath.Substring(0, sourceDirectoryPathLength - 1);
				}
			}
			foreach(IFileInfo file in files) {
				if(destinationFileSystem.IsCanceling() || sourceFileSystem.IsCanceling()) {
					throw new FileOperationException("The operation was canceled.", FileOperationExceptionStatus.OperationCanceled);
				}
				if(sourceFileSystem.IsPathRooted(file.FullName)) {
					bool isUnderRoot = false;
					char[] separators = sourceFileSystem.DirectorySeparators;
					for(int separatorIndex = 0; separatorIndex < separators.Length; ++ separatorIndex) {
						char separator = separators[separatorIndex];
						// The match is case-insensitive and must be at the start of the full name.
						if(file.FullName.StartsWith(rootDirectoryPath + separator, System.StringComparison.InvariantCultureIgnoreCase)) {
							isUnderRoot = true;
							break;
						}
					}
					if(!isUnderRoot) {
						throw new ArgumentException(string.Format("File or directory '{0}' is invalid, it must be under '{1}'", file.FullName, sourceDirectoryPath), "sourceDirectoryPath");
					}
				}
				// add the file or directory to the aggregate collection
				workerContext.AggregateFile(file, null);
				// A directory is expanded up front only when both Recursive and
				// BuildDirectoryTreeBeforeTransfer are set. Otherwise only the directory entry
				// itself is queued here.
				if(file.IsDirectory && options.Recursive && options.BuildDirectoryTreeBeforeTransfer) {
					BuildDirectoryStructure(sourceFileSystem,
							destinationFileSystem, 
							null, 
							file.FullName,
							workerContext);
				}
			}
		} else {
			// With no explicit files, the whole source directory is traversed.
			BuildDirectoryStructure(sourceFileSystem,
				destinationFileSystem, 
				null, 
				sourceDirectoryPath,
				workerContext);
		}
		FileSystemProgressEventArgs progress = new FileSystemProgressEventArgs(null, //not supported in this case
				TransferState.DirectoryStructureBuilt,
				0L,
				0,
				sourceFileSystem,
				sourceDirectoryPath,
				destinationFileSystem,
				destinationDirectoryPath,
				null,
				0L,
				0L,
				0L,
				null);
		sourceFileSystem.OnProgress(progress);
		destinationFileSystem.OnProgress(progress);
		// A progress handler can cancel the whole operation at this point. Null is returned, and
		// the finally block still runs its cleanup.
		if(progress.Skip) {
			return null;
		}
		if(options.BuildDirectoryTreeBeforeTransfer) {
			sourceFileSystem.totalSize = workerContext.TotalSize;
			sourceFileSystem.totalFiles = workerContext.TotalFiles;
			destinationFileSystem.totalSize = workerContext.TotalSize;
			destinationFileSystem.totalFiles = workerContext.TotalFiles;
		} else {
			sourceFileSystem.totalSize = 0;
			sourceFileSystem.totalFiles = 0;
			destinationFileSystem.totalSize = 0;
			destinationFileSystem.totalFiles = 0;
		}
		sourceFileSystem.filesTransferred = 0;
		sourceFileSystem.totalBytesTransferred = 0;
		destinationFileSystem.filesTransferred = 0;
		destinationFileSystem.totalBytesTransferred = 0;
		// The destination root must exist before entries are created beneath it.
		if(destinationDirectoryPath.Length > 0 && !destinationFileSystem.DirectoryExists(destinationDirectoryPath)) {
			destinationFileSystem.CreateDirectory(destinationDirectoryPath);
		}
		// A trailing separator is appended so entry paths can later be built by plain
		// concatenation. Paths already ending in '/' or '\' are left as they are.
		if(sourceDirectoryPath.Length > 0 && 
				sourceDirectoryPath[sourceDirectoryPath.Length - 1] != '/' && 
				sourceDirectoryPath[sourceDirectoryPath.Length - 1] != '\\') {
				sourceDirectoryPath += sourceFileSystem.DirectorySeparators[0];
		}
		if(destinationDirectoryPath.Length > 0 && 
			destinationDirectoryPath[destinationDirectoryPath.Length - 1] != '/' && 
			destinationDirectoryPath[destinationDirectoryPath.Length - 1] != '\\') {
			destinationDirectoryPath += destinationFileSystem.DirectorySeparators[0];
		}
		workerContext.SourceDirectoryPath = sourceDirectoryPath;
		workerContext.DestinationDirectoryPath = destinationDirectoryPath;
		// When this call opened the connection itself, the saved directory is not passed on,
		// because the connection is closed afterwards anyway.
		workerContext.SourceCurrentDirectory = disconnectSource ? null : sourceCurrentDirectory;
		workerContext.DestinationCurrentDirectory = disconnectDestination ? null : destinationCurrentDirectory;
		// Zero concurrency runs every transfer on the calling thread and returns null.
		if(maxConcurrency == 0) {
			// read the files from one thread.
			FileSystem.WorkerThread wt = new FileSystem.WorkerThread();
			wt.ThreadId = -1;
			wt.Context = workerContext;
			wt.SourceFileSystem = sourceFileSystem;
			wt.DestinationFileSystem = destinationFileSystem;
			wt.MainSourceFileSystem = sourceFileSystem;
			wt.MainDestinationFileSystem = destinationFileSystem;
			int iterator = 0;
			// Count is read again on every pass, so entries appended to Aggregate while earlier
			// entries transfer are still processed.
			while(iterator < workerContext.Aggregate.Count) {
				if(destinationFileSystem.IsCanceling() || sourceFileSystem.IsCanceling()) {
					throw new FileOperationException("The operation was canceled.", FileOperationExceptionStatus.OperationCanceled);
				}
				FileSystem.Entry entry = workerContext.Aggregate[iterator];
				wt.TransferFile(entry);
				++ iterator;
			}
			return null;
		} else {
			sourceFileSystem.loopState = LoopState.Running;
			threadsStarted = true;
			SourceDestinationFileSystemsPair[] transferFileSystems = new SourceDestinationFileSystemsPair[maxConcurrency];
			for(int index = 0; index < maxConcurrency; index++) {
				FileSystem.WorkerThread wt = new FileSystem.WorkerThread();
				wt.ThreadId = index;
				wt.Context = workerContext;
				// Thread 0 reuses the caller's file systems and disconnects them only if this call
				// connected them. Every other thread gets its own clones, which it always
				// disconnects.
				if(index == 0) {
					// first one has to be the one specified as the source
					// file system...
					wt.SourceFileSystem = sourceFileSystem;
					wt.DestinationFileSystem = destinationFileSystem;
					wt.DisconnectSourceFileSystem = disconnectSource;
					wt.DisconnectDestinationFileSystem = disconnectDestination;
				} else {
					// hard part: clone the source and destination file systems
					// associated with this transfer operation.
					FileSystem cloneSourceFileSystemTemp =  (FileSystem)sourceFileSystem.Clone();
					cloneSourceFileSystemTemp.ThreadId = index;
					FileSystem cloneDestinationFileSystemTemp = (FileSystem)destinationFileSystem.Clone();
					cloneDestinationFileSystemTemp.ThreadId = index;
					wt.SourceFileSystem = cloneSourceFileSystemTemp;
					wt.DestinationFileSystem =  cloneDestinationFileSystemTemp;
					wt.DisconnectSourceFileSystem = true;
					wt.DisconnectDestinationFileSystem = true;
				}
				wt.MainSourceFileSystem = sourceFileSystem;
				wt.MainDestinationFileSystem = destinationFileSystem;
				// Threads are started one at a time while the loop is still running. Entries may
				// therefore be taken before all threads exist, which is what the idle
				// count in WorkerThread accounts for.
				Thread transferThread = new Thread(new ThreadStart(wt.StartBackgroundThread));
				transferFileSystems[index] = new SourceDestinationFileSystemsPair(wt.SourceFileSystem,
				        wt.DestinationFileSystem);
				transferThread.Start();
			}
			// wait for all threads...
			if(wait) {
				workerContext.Monitor.WaitOne();
			}

			return transferFileSystems;
		}
	} finally {
		// put them back; started threads do this themselves when the last one ends.
		if(maxConcurrency == 0 || !threadsStarted) {
			if(!disconnectSource) {
				if(sourceFileSystem.ChangeDirectoryBeforeFileOperation || sourceFileSystem.ChangeDirectoryBeforeListing) {
					// Errors while restoring the directory are swallowed so they cannot replace an
					// exception already leaving the try block.
					try {
						sourceFileSystem.SetCurrentDirectory(sourceCurrentDirectory);
					} catch {
					}
				}
			}
			if(!disconnectDestination) {
				if(destinationFileSystem.ChangeDirectoryBeforeFileOperation || destinationFileSystem.ChangeDirectoryBeforeListing) {
					try {
						destinationFileSystem.SetCurrentDirectory(destinationCurrentDirectory);
					} catch {
					}
				}
			}
			IRemoteFileSystem rfsSource = sourceFileSystem as IRemoteFileSystem;
			if(disconnectSource) {
				if(rfsSource.IsConnected) {
					rfsSource.Disconnect();
				}
			}
			IRemoteFileSystem rfsDestination = destinationFileSystem as IRemoteFileSystem;
			if(disconnectDestination) {
				if(rfsDestination.IsConnected) {
					rfsDestination.Disconnect();
				}
			}
			sourceFileSystem.totalSize = 0;
			sourceFileSystem.totalFiles = 0;
			sourceFileSystem.totalBytesTransferred = 0;
			destinationFileSystem.totalSize = 0;
			destinationFileSystem.totalFiles = 0;
			destinationFileSystem.totalBytesTransferred = 0;
			sourceFileSystem.filesTransferred = 0;
			destinationFileSystem.filesTransferred = 0;
			sourceFileSystem.EndLoop();
			destinationFileSystem.EndLoop();
		}
	}
}
/// <summary>
/// Worker metadata.
/// </summary>
private class Worker
{
	public string SourceCurrentDirectory;
	public string SourceDirectoryPath;
	public string DestinationCurrentDirectory;
	public string DestinationDirectoryPath;
	public TransferOptions Options;
	public long TotalSize;
	public int TotalFiles;
	public int TransferedFiles;
	/// <summary>
	/// Set once every running transfer thread is idle.
	/// </summary>
	public bool AllThreadsIdle;
	/// <summary>
	/// Event the caller waits on until the transfer completes.
	/// </summary>
	public readonly ManualResetEvent Monitor = new ManualResetEvent(false);
	/// <summary>
	/// Full names already aggregated. This is what detects a symbolic link that loops back, or the
	/// same item given twice. The default string comparer is ordinal and case-sensitive, so names
	/// that differ only in case count as different entries.
	/// </summary>
	private readonly Dictionary<string, bool> aggregatedNames = new Dictionary<string, bool>();
	public void AggregateFile(IFileInfo file, Entry parent) {
		// track recursiveness
		if(aggregatedNames.ContainsKey(file.FullName)) {
			string message = string.Format("Recursive link or duplicate item '{0}' detected.", file.FullName);
			throw new FileOperationException(message, FileOperationExceptionStatus.RecursiveLinkDetected);
		}
		Aggregate.Add(new Entry(file, parent));
		aggregatedNames.Add(file.FullName, true);
		if(file.IsFile) {
			TotalSize += file.Length;
			++ TotalFiles;
		}
	}
	/// <summary>
	/// Adds an entry found during traversal. Only TotalSize is increased here; TotalFiles is left
	/// as it is.
	/// </summary>
	public void AggregateEntry(Entry entry) {
		// track recursiveness
		if(aggregatedNames.ContainsKey(entry.File.FullName)) {
			return;
		}
		Aggregate.Add(entry);
		aggregatedNames.Add(entry.File.FullName, true);
		if(entry.File.IsFile) {
			TotalSize += entry.File.Length;
		}
	}
	/// <summary>
	/// List of files to transfer, this is the list of all files to transfer
	/// from a recursive request. Typically contains the files and directories structure.
	/// </summary>
	public List<Entry> Aggregate;
	private int AggregateEntryIndex;
	public Entry GetAggregateEntry()
	{
		// The lock makes each entry go to exactly one transfer thread. After the list is used up,
		// every caller gets null.
		lock(Aggregate) {
			if(AggregateEntryIndex < Aggregate.Count) {
				return Aggregate[AggregateEntryIndex ++];
			} else {
				return null;
			}
		}
	}
	/// <summary>
	/// Number of transfer threads that have finished.
	/// </summary>
	public int FinishedThreads;
	/// <summary>
	/// Number of idle transfer threads.
	/// </summary>
	public int IdleThreads;
	/// <summary>
	/// Maximum concurrent transfer threads.
	/// </summary>
	public int MaximumCount;
	public int DirectoryCount;
}
/// <summary>
/// Source file to transfer container.
/// </summary>
private class Entry
{
	public Entry(IFileInfo file, Entry parent) {
		File = file;
		Parent = parent;
	}
	/// <summary>
	/// File entry info.
	/// </summary>
	public IFileInfo File;
	/// <summary>
	/// Whether the entry is done.
	/// </summary>
	public bool Created;
	/// <summary>
	/// null if this is the entry we request the file system to perform recursive traversal with.
	/// This is for tracking purposes only.
	/// </summary>
	public readonly Entry Parent;
}
/// <summary>
/// Transfer thread state.
/// </summary>
private partial class WorkerThread
{
	private bool CountThreadAsIdle() {
		lock(Context) {
			++ Context.IdleThreads;
			// Counts this thread in under the context lock. Only the thread that brings the count
			// up to MaximumCount minus FinishedThreads sets AllThreadsIdle and gets true.
			// For example, with MaximumCount 4 and FinishedThreads 1, the third call returns true
			// and the first two return false.
			if (Context.IdleThreads != Context.MaximumCount - Context.FinishedThreads) {
				return false;
			}
			Context.AllThreadsIdle = true;
			return true;
		}
	}
	private string currentSourceDirectory;
	private string currentDestinationDirectory;
	private Exception lastException;
	public int ThreadId;
	public FileSystem.Worker Context;
	public FileSystem MainSourceFileSystem;
	public FileSystem MainDestinationFileSystem;
	public FileSystem SourceFileSystem;
	public FileSystem DestinationFileSystem;
	public bool DisconnectSourceFileSystem;
	public bool DisconnectDestinationFileSystem;
}
}}
