using System;

namespace Dalratra.Net
{
	/// <summary>
	/// Carries a command sent to the server or a response received from it; the other one is null.
	/// </summary>
	public class CommandResponseEventArgs : EventArgs
	{
		private readonly string command;
		private readonly string response;

		public CommandResponseEventArgs(string command, string response)
		{
			this.command = command;
			this.response = response;
		}

		/// <summary>
		/// The command sent, or null for a response.
		/// </summary>
		public string Command
		{
			get { return command; }
		}

		/// <summary>
		/// The response text received, or null for a command.
		/// </summary>
		public string Response
		{
			get { return response; }
		}
	}

	public delegate void CommandResponseEventHandler(object sender, CommandResponseEventArgs e);
}
