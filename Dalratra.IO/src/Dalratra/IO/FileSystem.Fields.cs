using System;
using System.ComponentModel;
using Dalratra.Net;

namespace Dalratra.IO
{
	public abstract partial class FileSystem : Component, IFileSystem
	{
		private int uniqueId;
		private int threadId;
		private DateTime lastProgressDate;
		private TimeSpan progressInterval;
		private TransferOptions transferOptions;
		private Worker transferContext;
		private LoopState bl;

		private ThreadsCompletedEventHandler bi;
		private ThreadCompletedEventHandler bj;
		private EventHandler<AsyncMethodCompletedEventArgs> ᜉ;
		private EventHandler<AsyncMethodCompletedEventArgs> ᜊ;
		private EventHandler<AsyncMethodCompletedEventArgs> ᜋ;
		private EventHandler<AsyncMethodCompletedEventArgs> ᜌ;
		private EventHandler<AsyncMethodCompletedEventArgs> ᜍ;
		private EventHandler<AsyncMethodCompletedEventArgs> ᜎ;
		private EventHandler<AsyncMethodCompletedEventArgs> ᜏ;
	}
}
