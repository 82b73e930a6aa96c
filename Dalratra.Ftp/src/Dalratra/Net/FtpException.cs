using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Dalratra.Net
{
	/// <summary>
	/// The exception thrown by FtpFileSystem when an FTP operation fails.
	/// </summary>
	[Serializable]
	public class FtpException : Exception
	{
		private readonly FtpExceptionStatus status;
		private readonly FtpResponse response;
		private readonly long transferred;

		public FtpException(string message)
			: this(message, FtpExceptionStatus.OperationFailed)
		{
		}

		public FtpException(string message, FtpExceptionStatus status)
			: base(message)
		{
			this.status = status;
		}

		public FtpException(string message, Exception innerException, FtpExceptionStatus status)
			: base(message, innerException)
		{
			this.status = status;
			// The server reply of a wrapped FTP failure stays reachable from the outer exception.
			FtpException inner = innerException as FtpException;
			if (inner != null)
				this.response = inner.response;
		}

		/// <summary>
		/// Keeps the number of bytes transferred before the failure.
		/// </summary>
		public FtpException(string message, FtpException innerException, FtpExceptionStatus status, long transferred)
			: this(message, (Exception)innerException, status)
		{
			this.transferred = transferred;
		}

		/// <summary>
		/// Rethrows an FTP failure with the same message, status and reply.
		/// </summary>
		public FtpException(FtpException innerException)
			: this(innerException.Message, innerException, innerException.Status, innerException.transferred)
		{
		}

		/// <summary>
		/// An unexpected server reply. 530 (not logged in) is reported as LoginFailed, any other
		/// code as ProtocolError.
		/// </summary>
		public FtpException(FtpResponse response)
			: base(response.InfoText)
		{
			this.response = response;
			this.status = response.Code == 530 ? FtpExceptionStatus.LoginFailed : FtpExceptionStatus.ProtocolError;
		}

		public FtpException(SocketException innerException, FtpExceptionStatus status)
			: base(innerException.Message, innerException)
		{
			this.status = status;
		}

		protected FtpException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			this.status = (FtpExceptionStatus)info.GetInt32("Status");
			this.response = (FtpResponse)info.GetValue("Response", typeof(FtpResponse));
			this.transferred = info.GetInt64("Transferred");
		}

		[SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("Status", (int)status);
			info.AddValue("Response", response);
			info.AddValue("Transferred", transferred);
		}

		/// <summary>
		/// The status of the failure.
		/// </summary>
		public FtpExceptionStatus Status
		{
			get { return status; }
		}

		/// <summary>
		/// The server reply that caused the failure; null when no reply was involved.
		/// </summary>
		public FtpResponse Response
		{
			get { return response; }
		}

		/// <summary>
		/// The same failure as a WebException, the form FtpWebRequest and its streams report.
		/// </summary>
		public Exception ToWebException()
		{
			WebExceptionStatus webStatus;
			switch (status)
			{
				case FtpExceptionStatus.ConnectionFailed:
				case FtpExceptionStatus.SocketError:
					webStatus = WebExceptionStatus.ConnectFailure;
					break;
				case FtpExceptionStatus.ConnectionClosed:
					webStatus = WebExceptionStatus.ConnectionClosed;
					break;
				case FtpExceptionStatus.UnknownHost:
					webStatus = WebExceptionStatus.NameResolutionFailure;
					break;
				case FtpExceptionStatus.ProtocolError:
				case FtpExceptionStatus.LoginFailed:
					webStatus = WebExceptionStatus.ProtocolError;
					break;
				case FtpExceptionStatus.ReceiveFailed:
					webStatus = WebExceptionStatus.ReceiveFailure;
					break;
				case FtpExceptionStatus.SendFailed:
					webStatus = WebExceptionStatus.SendFailure;
					break;
				case FtpExceptionStatus.InvalidResponse:
					webStatus = WebExceptionStatus.ServerProtocolViolation;
					break;
				case FtpExceptionStatus.Timeout:
					webStatus = WebExceptionStatus.Timeout;
					break;
				default:
					webStatus = WebExceptionStatus.UnknownError;
					break;
			}

			return new WebException(Message, this, webStatus, null);
		}
	}
}
