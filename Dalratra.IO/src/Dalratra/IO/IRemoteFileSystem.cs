/*
 * Connection and authentication lifecycle for a remote file system, which is disposable. Connect
 * and Authenticate come in typed and object[] forms, and GetConnectionParameters and
 * GetAuthenticationParameters return object arrays. StateChanged reports RemoteFileSystemState
 * transitions.
 */
namespace Dalratra.IO
{
	using System;

	public interface IRemoteFileSystem : IDisposable
	{
		bool IsConnected { get; }

		bool IsBusy { get; }

		void Connect(string server, int port);

		void Connect(object[] parameters);

		void Disconnect();

		void Authenticate(string userName, string password);

		void Authenticate(object[] parameters);

		object[] GetConnectionParameters();

		object[] GetAuthenticationParameters();

		string Server { get; }

		int Port { get; }

		string UserName { get; }

		RemoteFileSystemState State { get; }

		RemoteServerOs ServerOs { get; set; }

		event RemoteFileSystemStateChangedEventHandler StateChanged;
	}
}
