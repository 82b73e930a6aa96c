/*
 * Read-only view of one file-system entry: its names, timestamps, attributes, size and kind flags,
 * plus the IFileSystem it belongs to. Matches tests the entry against a SearchCondition.
 */
namespace Dalratra.IO
{
	using System;
	using System.IO;
	using System.Runtime.CompilerServices;

	public interface IFileInfo
	{
		string Name { get; }

		string LongName { get; }

		string FullName { get; }

		DateTime CreationTime { get; }

		DateTime LastAccessTime { get; }

		DateTime LastWriteTime { get; }

		FileAttributes Attributes { get; }

		long Length { get; }

		bool IsFile { get; }

		bool IsDirectory { get; }

		bool IsSymlink { get; }

		bool IsArchiveItem { get; }

		IFileSystem FileSystem { get; }

		bool Matches(SearchCondition conditions);
	}
}
