/*
 * Common contract for a file system. It covers path queries and path manipulation, listings
 * filtered by SearchCondition, directory sizing and deletion, and stream-based data transfer
 * between two IFileSystem instances. Each transfer method takes the other side's file system and
 * path alongside the stream, and returns a long. Callers steer long operations through
 * cancellation, calls that stop or pause a worker thread, and the TransferConfirm and Progress
 * events. FileSystemFeatures and the two CanGetStream properties state what an implementation
 * supports.
 */
namespace Dalratra.IO
{
	using System;
	using System.IO;

	public interface IFileSystem
	{
		bool FileExists(string filePath);

		void Rename(string path, string newPath);

		void SetLastWriteTime(string path, DateTime lastWriteTime);

		DateTime GetLastWriteTime(string path);

		long GetFileLength(string filePath);

		/// <summary>
		/// Ranged form: reads from sourceOffset in the stream and writes at destinationOffset in
		/// the file, for length units.
		/// </summary>
		long TransferDataFromStreamToFile(IFileSystem sourceFileSystem, string sourcePath, System.IO.Stream source, long sourceOffset, string destinationFilePath, long destinationOffset, long length);

		long TransferDataFromStreamToFile(IFileSystem sourceFileSystem, string sourcePath, System.IO.Stream source, string destinationFilePath);

		/// <summary>
		/// Ranged form of the file-to-stream transfer; the caller passes the source file size
		/// together with the offset and length.
		/// </summary>
		long TransferDataFromFileToStream(string sourceFilePath, long sourceFileSize, long sourceOffset, IFileSystem destinationFileSystem, string destinationPath, System.IO.Stream destinationStream, long length);

		long TransferDataFromFileToStream(string sourceFilePath, long sourceFileSize, IFileSystem destinationFileSystem, string destinationPath, System.IO.Stream destinationStream);

		System.IO.Stream GetStreamForWriting(string filePath);

		System.IO.Stream GetStreamForReading(string filePath);

		IFileInfo GetFileInfo(string path);

		IFileInfo CreateFileInfo(string path, FileAttributes attrs, long size);

		void CreateDirectory(string path);

		void DeleteDirectory(string path);

		void DeleteDirectory(string path, bool recursive);

		/// <summary>
		/// Widest delete overload. It adds a flag for empty directories and a SearchCondition that
		/// limits which entries are removed.
		/// </summary>
		void DeleteDirectory(string path, bool recursive, bool deleteEmptyDirectory, SearchCondition condition);

		IFileInfoCollection ListDirectory();

		IFileInfoCollection ListDirectory(SearchCondition searchCondition);

		/// <summary>
		/// alwaysIncludeDirectories keeps directories in the result alongside entries that pass the
		/// condition.
		/// </summary>
		IFileInfoCollection ListDirectory(SearchCondition searchCondition, bool alwaysIncludeDirectories);

		IFileInfoCollection ListDirectory(string path);

		IFileInfoCollection ListDirectory(string path, SearchCondition condition);

		IFileInfoCollection ListDirectory(string path, SearchCondition searchCondition, bool alwaysIncludeDirectories);

		string[] ListName();

		string[] ListName(string path);

		string[] ListRawName();

		string[] ListRawName(string path);

		bool DirectoryExists(string directoryPath);

		long GetDirectorySize(string directoryPath);

		long GetDirectorySize(string directoryPath, bool recursive, SearchCondition searchConditions);

		string GetCurrentDirectory();

		void SetCurrentDirectory(string path);

		bool IsPathRooted(string path);

		string CombinePath(string path1, string path2);

		string NormalizePath(string path);

		char[] DirectorySeparators { get; }

		char[] InvalidPathChars { get; }

		string GetDirectoryName(string path);

		string GetFileName(string path);

		/// <summary>
		/// These flags tell callers whether to call SetCurrentDirectory before listing or before a
		/// file operation.
		/// </summary>
		bool ChangeDirectoryBeforeListing { get; }

		bool ChangeDirectoryBeforeFileOperation { get; }

		bool IsCanceling();

		void Cancel();

		IFileSystem Clone();

		/// <summary>
		/// Yes, No or TargetFirst; see CanGetStreamResult.
		/// </summary>
		CanGetStreamResult CanGetStreamForWriting { get; }

		CanGetStreamResult CanGetStreamForReading { get; }

		int UniqueId { get; }

		int ThreadId { get; }

		void StopThread();

		void PauseThread();

		void UnpauseThread();

		bool IsThreadPaused();

		event TransferConfirmEventHandler TransferConfirm;

		event FileSystemProgressEventHandler Progress;

		/// <summary>
		/// Bit flags from FileSystemFeatures; test a single capability with a bitwise AND.
		/// </summary>
		FileSystemFeatures FileSystemFeatures { get; }
	}
}
