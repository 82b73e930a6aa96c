using System;

namespace Dalratra.IO
{
	/// <summary>
	/// Event arguments for StateChanged event of remote file system.
	/// </summary>
	[Serializable]
	public class RemoteFileSystemStateChangedEventArgs : EventArgs
	{
		readonly RemoteFileSystemState state;
		readonly RemoteFileSystemState oldState;

		/// <summary>
		/// Instantiates RemoteFileSystemStateChangedEventArgs instance.
		/// </summary>
		/// <param name="oldState">Old state.</param>
		/// <param name="state">Changed state.</param>
		internal RemoteFileSystemStateChangedEventArgs(RemoteFileSystemState oldState,
			RemoteFileSystemState state)
		{
			// The old state is the first parameter and the new one second, the reverse of the
			// field order; swapping arguments silently inverts the reported change.
			this.oldState = oldState;
			this.state = state;
		}

		/// <summary>
		/// Gets changed state.
		/// </summary>
		public RemoteFileSystemState State
		{
			get { return state; }
		}

		/// <summary>
		/// Gets old state.
		/// </summary>
		public RemoteFileSystemState OldState
		{
			get { return oldState; }
		}
	}
}
