using System;
using System.IO;

namespace Dalratra.IO
{
	/// <summary>
	/// Arguments of progress changed event.
	/// </summary>
	[Serializable]
	public class FileSystemProgressEventArgs : EventArgs
	{
		/// <summary>
		/// Totals are copied from a file system at construction, so later progress there does not
		/// show up in this instance.
		/// </summary>
		readonly int _totalFiles;
		readonly int _filesTransferred;

		readonly long _lastBytesTransferred;
		readonly long _bytesTransferred;
		readonly object userObject;

		readonly FileSystem sourceFileSystem;
		readonly FileSystem destinationFileSystem;

		readonly long totalSize;
		readonly long totalBytesTransferred;

		readonly long length;
		readonly long destinationOffset;
		/// <summary>
		/// The only writable field, so an event handler can set Skip on the instance it receives.
		/// </summary>
		bool skip;

		readonly string destinationPath;
		readonly string sourcePath;
		readonly long sourceOffset;
		readonly Stream sourceStream;
		readonly Stream outputStream;

		readonly TransferState state;

		internal FileSystemProgressEventArgs(
			object userObject, TransferState state, long bytesTransferred,
			int lastBytesTransferred,
			FileSystem sourceFileSystem, string sourcePath,
			FileSystem destinationFileSystem, string destinationPath,
			Stream sourceStream, long sourceOffset, long destinationOffset,
			long readLength, Stream outputStream)
		{
			// Initialize informations.
			this.userObject = userObject;
			this.state = state;
			this._bytesTransferred = bytesTransferred;
			// Widened from int to long.
			this._lastBytesTransferred = lastBytesTransferred;
			this.sourceFileSystem = sourceFileSystem;
			this.destinationFileSystem = destinationFileSystem;
			this.destinationPath = destinationPath;
			this.sourcePath = sourcePath;
			this.sourceStream = sourceStream;
			this.sourceOffset = sourceOffset;
			this.destinationOffset = destinationOffset;
			this.length = readLength;
			this.outputStream = outputStream;

			// Totals come from the source file system when there is one, otherwise from the
			// destination; when both are null this throws NullReferenceException.
			if (sourceFileSystem != null)
			{
				this.totalSize = sourceFileSystem.totalSize;
				this.totalBytesTransferred = sourceFileSystem.totalBytesTransferred;
				this._totalFiles = sourceFileSystem.totalFiles;
				this._filesTransferred = sourceFileSystem.filesTransferred;
			}
			else
			{
				this.totalSize = destinationFileSystem.totalSize;
				this.totalBytesTransferred = destinationFileSystem.totalBytesTransferred;
				this._totalFiles = destinationFileSystem.totalFiles;
				this._filesTransferred = destinationFileSystem.filesTransferred;
			}
		}

		/// <summary>
		/// Gets the bytes transferred since the last progress changed event was raised.
		/// </summary>
		public long LastBytesTransferred
		{
			get { return _lastBytesTransferred; }
		}

		/// <summary>
		/// Gets the total bytes transferred.
		/// </summary>
		public long BytesTransferred
		{
			get { return _bytesTransferred; }
		}

		/// <summary>
		/// Gets the user object.
		/// </summary>
		public object UserObject
		{
			get { return userObject; }
		}

		/// <summary>
		/// Gets transfer state.
		/// </summary>
		public TransferState State
		{
			get { return state; }
		}

		/// <summary>
		/// Gets the source file system.
		/// </summary>
		public FileSystem SourceFileSystem
		{
			get { return sourceFileSystem; }
		}

		/// <summary>
		/// Gets the destination file system.
		/// </summary>
		public FileSystem DestinationFileSystem
		{
			get { return destinationFileSystem; }
		}

		/// <summary>
		/// Gets the destination path.
		/// </summary>
		public string DestinationPath
		{
			get { return destinationPath; }
		}

		/// <summary>
		/// Gets the source path.
		/// </summary>
		public string SourcePath
		{
			get { return sourcePath; }
		}

		/// <summary>
		/// Gets source offset.
		/// </summary>
		public long SourceOffset
		{
			get { return sourceOffset; }
		}

		/// <summary>
		/// Gets destination offset.
		/// </summary>
		public long DestinationOffset
		{
			get { return destinationOffset; }
		}

		/// <summary>
		/// Gets or sets skip flag.
		/// </summary>
		public bool Skip
		{
			get { return skip; }
			set { skip = value; }
		}

		/// <summary>
		/// Gets source stream.
		/// </summary>
		public Stream SourceStream
		{
			get { return sourceStream; }
		}

		/// <summary>
		/// Gets length.
		/// </summary>
		public long Length
		{
			get { return length; }
		}

		/// <summary>
		/// Gets output stream.
		/// </summary>
		public Stream OutputStream
		{
			get { return outputStream; }
		}

		/// <summary>
		/// Gets the total size to be transferred.
		/// </summary>
		public long TotalSize
		{
			get { return totalSize; }
		}

		/// <summary>
		/// Gets the total bytes transferred from started file.
		/// </summary>
		public long TotalBytesTransferred
		{
			// Bytes finished before the current file plus this file's progress, e.g. 1000 + 250 =
			// 1250.
			get { return totalBytesTransferred + _bytesTransferred; }
		}

		/// <summary>
		/// Gets the number of total processed files.
		/// </summary>
		public int TotalFiles
		{
			get { return _totalFiles; }
		}

		/// <summary>
		/// Gets the number of transferred files.
		/// </summary>
		public int FilesTransferred
		{
			get { return _filesTransferred; }
		}

		/// <summary>
		/// Gets percentage of the total transfer progress.
		/// </summary>
		public float TotalPercentage
		{
			get
			{
				// A zero total yields 0 instead of dividing by zero; results above 100 are capped.
				// E.g. 1250 of 5000 bytes gives 25.
				if (totalSize > 0)
				{
					float percentage =
						(float)(TotalBytesTransferred * 100) / (float)totalSize;
					if (percentage > 100)
						return 100;
					return percentage;
				}
				else
					return 0;
			}
		}

		/// <summary>
		/// Gets percentage of the progress of current file.
		/// </summary>
		public float Percentage
		{
			get
			{
				// Relative to the read length of the current transfer, with the same zero and cap
				// rules as TotalPercentage.
				if (length > 0)
				{
					float percentage =
						(float)(_bytesTransferred * 100) / (float)length;
					if (percentage > 100)
						return 100;
					return percentage;
				}
				else
					return 0;
			}
		}
	}
}
