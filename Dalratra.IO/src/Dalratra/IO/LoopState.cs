namespace Dalratra.IO
{
	/// <summary>
	/// State of the transfer loop of a file system (field <c>loopState</c>): set by StopThread,
	/// PauseThread and UnpauseThread, and by the transfer threads while they wait for work.
	/// </summary>
	internal enum LoopState
	{
		Running,
		Paused,
		Stopped,
		Idle
	}
}
