// Stand-in for the maker's SSH core library (not the maker's code): a remote command on an SSH exec
// channel (e.g. SCP's "scp -t"), with its standard input and output as streams. It hands on to
// SSH.NET 2025.1.0's public SshCommand: BeginExecute, CreateInputStream, OutputStream, EndExecute.
using System;
using System.IO;
using Renci.SshNet;

namespace Dalratra.Net
{
	internal class CommandChannel : IDisposable
	{
		private readonly SshCommand command;
		private readonly IAsyncResult execution;

		internal CommandChannel(SshClient client, string commandText)
		{
			command = client.CreateCommand(commandText);
			execution = command.BeginExecute();
			Input = command.CreateInputStream();
		}

		/// <summary>The command's standard input; disposing it sends EOF.</summary>
		public Stream Input { get; private set; }

		/// <summary>The command's standard output.</summary>
		public Stream Output
		{
			get { return command.OutputStream; }
		}

		/// <summary>
		/// Waits up to timeout milliseconds for the command to exit.
		/// </summary>
		public void WaitForExit(int timeout)
		{
			if (execution.AsyncWaitHandle.WaitOne(timeout))
				command.EndExecute(execution);
		}

		public void Dispose()
		{
			command.Dispose();
		}
	}
}
