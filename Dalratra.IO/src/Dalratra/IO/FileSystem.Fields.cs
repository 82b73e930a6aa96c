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
		private LoopState loopState;

		private ThreadsCompletedEventHandler threadsCompleted;
		private ThreadCompletedEventHandler threadCompleted;
		private EventHandler<AsyncMethodCompletedEventArgs> getFileInfoCompleted;
		private EventHandler<AsyncMethodCompletedEventArgs> listDirectoryCompleted;
		private EventHandler<AsyncMethodCompletedEventArgs> listNameCompleted;
		private EventHandler<AsyncMethodCompletedEventArgs> listRawNameCompleted;
		private EventHandler<AsyncMethodCompletedEventArgs> renameCompleted;
		private EventHandler<AsyncMethodCompletedEventArgs> setLastWriteTimeCompleted;
		private EventHandler<AsyncMethodCompletedEventArgs> quickSynchronizeCompleted;
	}
}
