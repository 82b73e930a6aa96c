using System;

namespace Dalratra.Net
{
	/// <summary>
	/// The exception that is thrown when an SFTP operation fails: either the server answered with
	/// an error status (see <see cref="Code"/>) or the session itself failed (see <see cref="Status"/>).
	/// </summary>
	[Serializable]
	public class SftpException : Exception
	{
		private readonly SftpErrorCode code = SftpErrorCode.Failure;
		private readonly SftpExceptionStatus status = SftpExceptionStatus.OperationFailed;

		/// <summary>
		/// Creates an exception from a non-OK status reply of the server.
		/// </summary>
		internal SftpException(StatusReply reply)
			: base(string.IsNullOrEmpty(reply.Message) ? ((SftpErrorCode)reply.Status).ToString() : reply.Message)
		{
			this.code = (SftpErrorCode)reply.Status;
			if (this.code == SftpErrorCode.Unsupported)
				this.status = SftpExceptionStatus.Unsupported;
		}

		/// <summary>
		/// Initializes a new instance with a message and the cause.
		/// </summary>
		public SftpException(string message, SftpExceptionStatus status)
			: base(message)
		{
			this.status = status;
		}

		/// <summary>
		/// Initializes a new instance with a message, the cause and the exception behind it.
		/// </summary>
		public SftpException(string message, SftpExceptionStatus status, Exception innerException)
			: base(message, innerException)
		{
			this.status = status;
		}

		/// <summary>
		/// Initializes a new instance with an SFTP status code and a message.
		/// </summary>
		public SftpException(uint code, string message)
			: base(message)
		{
			this.code = (SftpErrorCode)code;
		}

		/// <summary>
		/// Gets the SFTP status code; Failure when the error did not come from the server.
		/// </summary>
		public SftpErrorCode Code
		{
			get { return this.code; }
		}

		/// <summary>
		/// Gets the cause of the exception.
		/// </summary>
		public SftpExceptionStatus Status
		{
			get { return this.status; }
		}
	}
}
