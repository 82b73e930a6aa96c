/*
 * Carries one raw listing line, the listing command that produced it and the entry parsed from it,
 * to event handlers. A handler can replace the entry through File, or set the Cancel or Skip
 * flags, whose effect depends on the code that raises the event.
 */
namespace Dalratra.Net
{
	using System;

	[Serializable]
	public class FtpListingEventArgs : EventArgs
	{
		#region Fields (5)

		private bool cancel;

		private bool skip;
		private FtpFileInfo file;

		private readonly FtpListingCommand command;

		private readonly string rawData;

		#endregion Fields

		#region Constructors (1)

		/// <summary>
		/// Cancel and Skip start false. The command and raw line are fixed, while the file can be
		/// swapped by a handler.
		/// </summary>
		internal FtpListingEventArgs(FtpListingCommand command, string rawData, FtpFileInfo file)
		{
			this.command = command;
			this.rawData = rawData;
			this.file = file;
		}

		#endregion Constructors

		#region Properties (5)

		public bool Cancel
		{
			get { return cancel; }
			set { cancel = value; }
		}

		public bool Skip
		{
			get { return skip; }
			set { skip = value; }
		}

		/// <summary>
		/// Gets/sets the file.
		/// </summary>
		public FtpFileInfo File
		{
			get { return file; }
			set { file = value; }
		}

		public string RawData
		{
			get { return rawData; }
		}

		public FtpListingCommand ListingCommand
		{
			get { return command; }
		}

		#endregion Properties
	}
}
