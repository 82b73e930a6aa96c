/*
 * Nests private helpers in FileSystem: an operation context class plus enumerations for operation
 * stage and entry kind.
 */
using System.ComponentModel;

namespace Dalratra.IO
{
	/// <summary>
	/// Represents a file system.
	/// </summary>
	public abstract partial class FileSystem : Component, IFileSystem
	{
		private partial class OperationContext
		{
			public OperationContext()
			{
			}
		}

		private enum OperationStage
		{
			Idle = 0,
			Starting = 1,
			Running = 2,
			Stopping = 3,
			Stopped = 4,
		}

		private enum EntryKind
		{
			/// <summary>
			/// Zero is the default, so an unset EntryKind reads as Unknown.
			/// </summary>
			Unknown = 0,
			File = 1,
			Directory = 2,
		}
	}
}
