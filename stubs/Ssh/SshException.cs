// Stand-in for the maker's SSH core library (not the maker's code): a small replacement that hands
// on to the NuGet package SSH.NET 2025.1.0. Its exceptions become SshException with a status.
using System;
using System.Net.Sockets;
using System.Reflection;
using Dalratra.SecureShell;
using Renci.SshNet.Common;

namespace Dalratra.SecureShell
{
	/// <summary>
	/// What went wrong in the SSH layer.
	/// </summary>
	public enum SshExceptionStatus
	{
		ConnectionFailed,
		ConnectionClosed,
		Timeout,
		ProtocolError,
		AuthenticationFailed
	}
}

namespace Dalratra.Net
{
	/// <summary>
	/// An error of the SSH layer (connection, key exchange, authentication or channel).
	/// </summary>
	[Serializable]
	public class SshException : Exception
	{
		private readonly SshExceptionStatus status;

		public SshException(string message, SshExceptionStatus status) : this(message, status, null)
		{
		}

		public SshException(string message, SshExceptionStatus status, Exception innerException) : base(message, innerException)
		{
			this.status = status;
		}

		public SshExceptionStatus Status
		{
			get { return status; }
		}

		/// <summary>
		/// Turns an SSH.NET (or socket) exception into an SshException with the matching status;
		/// other exceptions are returned as they are.
		/// </summary>
		internal static Exception Wrap(Exception e)
		{
			if (e is TargetInvocationException && e.InnerException != null)
				e = e.InnerException;

			if (e is SshOperationTimeoutException)
				return new SshException(e.Message, SshExceptionStatus.Timeout, e);
			if (e is SshAuthenticationException)
				return new SshException(e.Message, SshExceptionStatus.AuthenticationFailed, e);
			if (e is SshConnectionException)
				return new SshException(e.Message, SshExceptionStatus.ConnectionClosed, e);
			if (e is ProxyException || e is SocketException)
				return new SshException(e.Message, SshExceptionStatus.ConnectionFailed, e);
			if (e is Renci.SshNet.Common.SshException)
				return new SshException(e.Message, SshExceptionStatus.ProtocolError, e);
			return e;
		}
	}
}
