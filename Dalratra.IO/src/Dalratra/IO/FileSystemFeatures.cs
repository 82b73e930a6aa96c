/*
 * Bit flags for optional file-system capabilities. All is 65535, which sets every low 16 bits, so
 * it covers each defined flag.
 */
namespace Dalratra.IO
{
	using System;

	[Flags]
	public enum FileSystemFeatures
	{
		ReconnectAfterCancel = 4,
		ListDirectory = 8,
		CopyFileFromOtherSystem = 16,
		CopyFileToOtherSystem = 32,
		ResolveSymlink = 64,
		ResumeCopyFrom = 128,
		ResumeCopyTo = 256,
		All = 65535
	}
}
