using System;
using System.IO;
using System.ComponentModel;
using System.Security.Permissions;
using System.Collections.Generic;

namespace Dalratra.IO
{
	/// <summary>
	/// This class represents a file system which uses functions provided by
	/// .NET Framework.
	/// </summary>
	[ToolboxItem(false)]
	public class DiskFileSystem : FileSystem
	{
		/// <summary>
		/// Shared by all instances; each constructor takes the next value, so UniqueId values stay
		/// distinct until the counter wraps past int.MaxValue.
		/// </summary>
		static int id = 0;

		/// <summary>
		/// Interlocked keeps ids distinct when instances are built on several threads. Default
		/// below is created during static setup after id is set to 0, so it gets UniqueId 1.
		/// </summary>
		public DiskFileSystem()
		{
			// Get the unique number.
			UniqueId = System.Threading.Interlocked.Increment(ref id);
		}

		/// <summary>
		/// A default instance of the <see cref="DiskFileSystem"/> component.
		/// </summary>
		public static DiskFileSystem Default = new DiskFileSystem();
		
		/// <summary>
		/// Deletes the specified file.
		/// </summary>
		/// <param name="path">Deleted path.</param>
		public override void DeleteFile(string path)
		{
			// File.Delete does not throw when the file is already missing.
			File.Delete(path);
		}

		/// <summary>
		/// Determines whether the file exists.
		/// </summary>
		/// <param name="filePath">Checked file path.</param>
		/// <returns>True if the file specified by 'filePath' exists; otherwise false.</returns>
		public override bool FileExists(string filePath)
		{
			return File.Exists(filePath);
		}

		/// <summary>
		/// Renames the specified entry.
		/// </summary>
		/// <param name="path">Renamed path.</param>
		/// <param name="newPath">New path.</param>
		public override void Rename(string path, string newPath)
		{
			// FileInfo.Exists is false for a directory, so directories and paths that do not exist
			// at all both go to Directory.Move, which throws for a missing path.
			FileInfo fileInfo = new FileInfo(path);

			// If this entry is file...
			if (fileInfo.Exists)
			{
				// Rename to move..
				File.Move(path, newPath);
			}

			// If this entry is directory...
			else
			{
				// Rename to move.
				Directory.Move(path, newPath);
			}
		}

		/// <summary>
		/// Sets last write tiem of the specified entry.
		/// </summary>
		/// <param name="path">Entry path.</param>
		/// <param name="lastWriteTime">Last write time to set.</param>
		public override void SetLastWriteTime(string path, DateTime lastWriteTime)
		{
			// A path that is neither a file nor a directory reaches Directory.SetLastWriteTime,
			// which throws.
			if (File.Exists(path))
				File.SetLastWriteTime(path, lastWriteTime);
			else
				Directory.SetLastWriteTime(path, lastWriteTime);
		}

		/// <summary>
		/// Gets last write tiem of the specified entry.
		/// </summary>
		/// <param name="path">Entry path.</param>
		public override DateTime GetLastWriteTime(string path)
		{
			// For a path that is neither, Directory.GetLastWriteTime returns a fixed placeholder
			// time rather than throwing.
			if (File.Exists(path))
				return File.GetLastWriteTime(path);
			return Directory.GetLastWriteTime(path);
		}

		/// <summary>
		/// Gets the file length.
		/// </summary>
		/// <param name="filePath">Gotten length.</param>
		public override long GetFileLength(string filePath)
		{
			// Get the file informatin.
			FileInfo fileInfo = new FileInfo(filePath);

			// Return the file length.
			return fileInfo.Length;
		}

		/// <summary>
		/// Creates a file information instance.
		/// </summary>
		/// <param name="path">File path.</param>
		/// <param name="attrs">File attributes.</param>
		/// <param name="size">File size.</param>
		/// <returns>File information</returns>
		public override IFileInfo CreateFileInfo(
			string path, FileAttributes attrs, long size)
		{
			// Builds the entry from the given values only; the disk is not consulted.
			return new DiskFileInfo(path, attrs, size);
		}

		/// <summary>
		/// Deletes the specified directory.
		/// </summary>
		/// <param name="path">Deleted directory.</param>
		public override void DeleteDirectory(string path)
		{
			// Not recursive: Directory.Delete throws when the directory still has entries.
			Directory.Delete(path);
		}

		/// <summary>
		/// Copies from the current position of source into the destination file, from
		/// destinationOffset on, until length reaches zero or the source ends. OpenOrCreate does not
		/// truncate, so bytes of an existing file beyond those written stay in place.
		/// </summary>
		public override long TransferDataFromStreamToFile(
			IFileSystem sourceFileSystem, string sourcePath, Stream source, long sourceOffset,
			string destinationFilePath, long destinationOffset, long length)
		{
			// Get the destination stream.
			Stream destination =
				new FileStream(destinationFilePath, FileMode.OpenOrCreate, FileAccess.Write);
			long transferred = 0;

			try
			{
				destination.Seek(destinationOffset, SeekOrigin.Begin);

				// The buffer is never larger than length: length 3000 gives a 3000-byte buffer,
				// 100000 gives 8192. Length 0 gives an empty buffer and skips the loop; a negative
				// length makes the allocation throw.
				int bufferSize = (int)Math.Min(length, 8192);
				byte[] buffer = new byte[bufferSize];

				while (length > 0)
				{
					// Read data from the source buffer, never more than what is left of length.
					int bytesRead = source.Read(buffer, 0, (int)Math.Min(length, bufferSize));

					// End of the file is detected.
					if (bytesRead <= 0)
						break;

					// Write data to the destination stream.
					destination.Write(buffer, 0, bytesRead);
					length -= bytesRead;
					transferred += bytesRead;
				}
			}
			finally
			{
				// Dispose the destination stream.
				destination.Close();
			}
			return transferred;
		}

		/// <summary>
		/// Transfers the specified stream to the file system.
		/// </summary>
		/// <param name="sourceFileSystem">Source file system.</param>
		/// <param name="sourcePath">Source path.</param>
		/// <param name="source">Source stream.</param>
		/// <param name="destinationFilePath">Destination file path.</param>
		/// <returns>The number of transferred bytes.</returns>
		public override long TransferDataFromStreamToFile(
			IFileSystem sourceFileSystem, string sourcePath, Stream source, string destinationFilePath)
		{
			// Get the destination stream.
			Stream destination =
				new FileStream(destinationFilePath, FileMode.Create, FileAccess.Write);
			long transferred = 0;

			// The destination was opened with FileMode.Create, so an existing file is truncated
			// before the copy begins.
			try
			{
				int bufferSize = 8192;
				byte[] buffer = new byte[bufferSize];

				while (true)
				{
					// Read data from the source buffer.
					int bytesRead = source.Read(buffer, 0, bufferSize);

					// End of the file is detected.
					if (bytesRead <= 0)
						break;

					// Write data to the destination stream.
					destination.Write(buffer, 0, bytesRead);
					transferred += bytesRead;
				}
			}
			finally
			{
				// Dispose the destination stream.
				destination.Close();
			}
			return transferred;
		}

		/// <summary>
		/// Only the source file is opened and closed here; destinationStream stays open for the
		/// caller.
		/// </summary>
		public override long TransferDataFromFileToStream(
			string sourceFilePath, long sourceFileSize, long sourceOffset,
			IFileSystem destinationFileSystem, string destinationPath,
			Stream destinationStream, long length)
		{
			// Get the source stream.
			Stream source =
				new FileStream(sourceFilePath, FileMode.Open, FileAccess.Read);
			long transferred = 0;

			try
			{
				// An offset at or past the end makes the first read return 0, so nothing is
				// written.
				source.Seek(sourceOffset, SeekOrigin.Begin);

				// Same sizing rule as the stream-to-file overload: never larger than length.
				int bufferSize = (int)Math.Min(length, 8192);
				byte[] buffer = new byte[bufferSize];

				while (length > 0)
				{
					// Read data to the destination buffer, never more than what is left of length.
					int bytesRead = source.Read(buffer, 0, (int)Math.Min(length, bufferSize));

					// End of the file is detected.
					if (bytesRead <= 0)
						break;

					// Write data to destination stream.
					destinationStream.Write(buffer, 0, bytesRead);
					length -= bytesRead;
					transferred += bytesRead;
				}
			}
			finally
			{
				// Close the source stream.
				source.Close();
			}
			return transferred;
		}

		public override long TransferDataFromFileToStream(
			string sourceFilePath, long sourceFileSize,
			IFileSystem destinationFileSystem, string destinationPath, Stream destinationStream)
		{
			// Get the source stream.
			Stream source =
				new FileStream(sourceFilePath, FileMode.Open, FileAccess.Read);
			long transferred = 0;

			// Copies from the start of the file; destinationStream is left open for the caller.
			try
			{
				int bufferSize = 8192;
				byte[] buffer = new byte[bufferSize];

				while (true)
				{
					// Read data to the destination buffer.
					int bytesRead = source.Read(buffer, 0, bufferSize);

					// End of the file is detected.
					if (bytesRead <= 0)
						break;

					// Write data to destination stream.
					destinationStream.Write(buffer, 0, bytesRead);
					transferred += bytesRead;
				}
			}
			finally
			{
				// Close the source stream.
				source.Close();
			}
			return transferred;
		}

		/// <summary>
		/// Gets the writer of the file.
		/// </summary>
		/// <param name="filePath">Output file path.</param>
		/// <returns>Disposable stream to write.</returns>
		public override Stream GetStreamForWriting(string filePath)
		{
			// FileMode.Create truncates an existing file. The caller owns the returned stream and
			// must dispose it.
			return new FileStream(filePath, FileMode.Create, FileAccess.Write);
		}

		/// <summary>
		/// Gets the reader of the file.
		/// </summary>
		/// <param name="filePath">Input file path.</param>
		/// <returns>disposable stream to read</returns>
		public override Stream GetStreamForReading(string filePath)
		{
			// FileMode.Open throws when the file is missing. The caller must dispose the stream.
			return new FileStream(filePath, FileMode.Open, FileAccess.Read);
		}

		/// <summary>
		/// Gets information of the specified file or directory.
		/// </summary>
		/// <param name="path">Entry path.</param>
		/// <returns>File information.</returns>
		public override IFileInfo GetFileInfo(string path)
		{
			// Make the information of the file.
			if (File.Exists(path))
				return new DiskFileInfo(new FileInfo(path));

			// Make the information of the directory.
			if (Directory.Exists(path))
				return new DiskFileInfo(new DirectoryInfo(path));

			// Not found.
			return null;
		}

		/// <summary>
		/// Creates any missing parent directories and does nothing if the directory already exists.
		/// </summary>
		public override void CreateDirectory(string path)
		{
			Directory.CreateDirectory(path);
		}

		/// <summary>
		/// The overloads without a path list the process current directory.
		/// </summary>
		public override IFileInfoCollection ListDirectory()
		{
			return ListDirectory(GetCurrentDirectory());
		}

		public override IFileInfoCollection ListDirectory(SearchCondition searchCondition)
		{
			return ListDirectory(GetCurrentDirectory(), searchCondition, false);
		}

		public override IFileInfoCollection ListDirectory(
			SearchCondition searchCondition, bool alwaysIncludeDirectories)
		{
			return ListDirectory(
				GetCurrentDirectory(), searchCondition, alwaysIncludeDirectories);
		}

		/// <summary>
		/// Lists everything with directories always included, unlike the overloads taking a
		/// condition, which pass false for alwaysIncludeDirectories.
		/// </summary>
		public override IFileInfoCollection ListDirectory(string path)
		{
			return ListDirectory(path, new NameSearchCondition("*.*"), true);
		}

		public override IFileInfoCollection ListDirectory(
			string path, SearchCondition searchCondition)
		{
			return ListDirectory(path, searchCondition, false);
		}

		/// <summary>
		/// Directories come first, then files. A null condition matches every entry;
		/// alwaysIncludeDirectories lets directories bypass the condition, but never files.
		/// </summary>
		public override IFileInfoCollection ListDirectory(
			string path, SearchCondition searchCondition, bool alwaysIncludeDirectories)
		{
			// Initialize the informations list.
			DiskFileInfoCollection informations = new DiskFileInfoCollection();

			// Initialize the directory information; a null path is the current directory.
			DirectoryInfo directory = new DirectoryInfo(path ?? GetCurrentDirectory());

			// List all directories.
			foreach (DirectoryInfo subDirectory in directory.GetDirectories())
				if ((searchCondition == null ||
					searchCondition.Matches(new DiskFileInfo(subDirectory))) ||
					alwaysIncludeDirectories)
					informations.Add(new DiskFileInfo(subDirectory));

			// List all files.
			foreach (FileInfo file in directory.GetFiles())
				if (searchCondition == null ||
					searchCondition.Matches(new DiskFileInfo(file)))
					informations.Add(new DiskFileInfo(file));

			// Return the file informations.
			return informations;
		}

		public override string[] ListName()
		{
			return ListName(GetCurrentDirectory());
		}

		/// <summary>
		/// Returns bare names, not full paths, with directories before files.
		/// </summary>
		public override string[] ListName(string path)
		{
			List<string> names = new List<string>();
			DirectoryInfo directoryInfo = new DirectoryInfo(path);

			// List all directories.
			foreach (DirectoryInfo subDirectory in
				directoryInfo.GetDirectories("*.*", SearchOption.TopDirectoryOnly))
				names.Add(subDirectory.Name);

			// List all files.
			foreach (FileInfo file in directoryInfo.GetFiles("*.*", SearchOption.TopDirectoryOnly))
				names.Add(file.Name);
			return names.ToArray();
		}

		/// <summary>
		/// Gives the same result as ListName.
		/// </summary>
		public override string[] ListRawName()
		{
			return ListName(GetCurrentDirectory());
		}

		public override string[] ListRawName(string path)
		{
			return ListName(path);
		}

		public override bool DirectoryExists(string directoryPath)
		{
			return Directory.Exists(directoryPath);
		}

		/// <summary>
		/// The current directory belongs to the whole process, so SetCurrentDirectory affects every
		/// instance and every thread.
		/// </summary>
		public override string GetCurrentDirectory()
		{
			return Directory.GetCurrentDirectory();
		}

		public override void SetCurrentDirectory(string path)
		{
			Directory.SetCurrentDirectory(path);
		}

		public override bool IsPathRooted(string path)
		{
			return System.IO.Path.IsPathRooted(path);
		}

		/// <summary>
		/// Path.Combine returns path2 unchanged when path2 is rooted.
		/// </summary>
		public override string CombinePath(string path1, string path2)
		{
			return System.IO.Path.Combine(path1, path2);
		}

		/// <summary>
		/// Uses '\\' because it is first in DirectorySeparators; reordering that array changes
		/// normalized output.
		/// </summary>
		public override string NormalizePath(string path)
		{
			return FileSystemPath.NormalizePath(path, DirectorySeparators[0]);
		}

		public override char[] DirectorySeparators
		{
			get
			{
				// A new array on each call, so a caller may modify it without affecting others.
				return new char[] { Path.DirectorySeparatorChar, Path.DirectorySeparatorChar == '/' ? '\\' : '/' };
			}
		}

		public override char[] InvalidPathChars
		{
			get { return Path.GetInvalidPathChars(); }
		}

		/// <summary>
		/// The clone gets its own UniqueId from the constructor before members are copied onto it.
		/// </summary>
		public override IFileSystem Clone()
		{
			// Make the cloned file system.
			DiskFileSystem system = new DiskFileSystem();

			// Copy the data.
			CopyMembersToOtherSystem(system);
			return system;
		}

		/// <summary>
		/// Path.GetDirectoryName returns null for a root path.
		/// </summary>
		public override string GetDirectoryName(string path)
		{
			return Path.GetDirectoryName(path);
		}

		public override string GetFileName(string path)
		{
			return Path.GetFileName(path);
		}

		/// <summary>
		/// Gets a value indicating whether the current directory is changed
		/// before listing.  Always false; setting it is not supported.
		/// </summary>
		public override bool ChangeDirectoryBeforeListing
		{
			get { return false; }
			// Throws even when assigning false, the value the getter already returns.
			set
			{
				throw new FileOperationException("The operation is not supported.",
					FileOperationExceptionStatus.InvalidOperation);
			}
		}

		/// <summary>
		/// Gets a value indicating whether the current directory is changed
		/// before file operations.  Always false; setting it is not supported.
		/// </summary>
		public override bool ChangeDirectoryBeforeFileOperation
		{
			get { return false; }
			set
			{
				throw new FileOperationException("The operation is not supported.",
					FileOperationExceptionStatus.InvalidOperation);
			}
		}

		protected override void ValidatePath(string path, string paramName)
		{
			FileSystemPath.ValidateLocalPath(path, paramName);
		}

		protected override void ValidatePathCanBeEmpty(string path, string paramName)
		{
			FileSystemPath.ValidateLocalPathCanBeEmpty(path, paramName);
		}

		public override CanGetStreamResult CanGetStreamForWriting
		{
			get { return CanGetStreamResult.Yes; }
		}

		public override CanGetStreamResult CanGetStreamForReading
		{
			get { return CanGetStreamResult.Yes; }
		}

		/// <summary>
		/// Framework exceptions are passed through unchanged rather than wrapped in
		/// FileOperationException.
		/// </summary>
		protected override Exception ProcessException(Exception ex)
		{
			return ex;
		}

		public override string ToString()
		{
			return "Disk File System";
		}

		/// <summary>
		/// File system features.
		/// </summary>
		public override FileSystemFeatures FileSystemFeatures
		{
			get { return Dalratra.IO.FileSystemFeatures.All; }
		}
	}
}
