/*
 * Wraps SCP transfer failures in a serializable exception that carries a status category and a
 * transferred count. When it wraps an SshException, connection failures and timeouts keep their
 * meaning, and every other SSH status becomes ConnectionClosed.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Dalratra.SecureShell;


namespace Dalratra.Net
	{
	[Serializable]
	public class ScpException : Exception
		{
		private readonly ScpExceptionStatus status;
		/// <summary>
		/// Only the copy constructor and deserialization set this, so every other constructor
		/// leaves it at zero.
		/// </summary>
		private readonly long transferred;

		public ScpException() : this("Unclassifiable SCP error.", null, ScpExceptionStatus.UnknownError)
			{
			}

		/// <summary>
		/// Rewraps another ScpException, keeping its message, status and transferred count and
		/// nesting it as the inner exception.
		/// </summary>
		internal ScpException(ScpException exception) : base(exception.Message, exception)
			{
			status=exception.status;
			transferred=exception.transferred;
			}

		/// <summary>
		/// The SSH exception becomes the inner exception, and transferred stays zero here.
		/// </summary>
		internal ScpException(SshException exception) : base(exception.Message, exception)
			{
			switch(exception.Status)
				{
				case SshExceptionStatus.ConnectionFailed:
					status=ScpExceptionStatus.ConnectionFailed;
					break;

				case SshExceptionStatus.Timeout:
					status=ScpExceptionStatus.Timeout;
					break;

				default:
					status=ScpExceptionStatus.ConnectionClosed;
					break;
				}
			}

		public ScpException(string message) : this(message, null, ScpExceptionStatus.UnknownError)
			{
			}

		/// <summary>
		/// Counterpart of GetObjectData, reading the same "status" and "transferred" keys, so
		/// renaming a key on either side breaks round-tripping.
		/// </summary>
		protected ScpException(SerializationInfo info, StreamingContext context) : base(info, context)
			{
			if(info==null)
				throw new ArgumentNullException("info");

			status=(ScpExceptionStatus)info.GetValue("status", typeof(ScpExceptionStatus));
			transferred=info.GetInt64("transferred");
			}

		public ScpException(string message, ScpExceptionStatus status) : this(message, null, status)
			{
			}

		public ScpException(string message, Exception innerException) : this(message, innerException, ScpExceptionStatus.UnknownError)
			{
			}

		public ScpException(string message, Exception innerException, ScpExceptionStatus status) : base(message, innerException)
			{
			this.status=status;
			}

		[SecurityPermission(SecurityAction.Demand, SerializationFormatter=true)]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
			{
			if(info==null)
				throw new ArgumentNullException("info");

			// The base call stores the message and inner exception, and the two added values
			// follow under the keys the deserialization constructor reads.
			base.GetObjectData(info, context);
            info.AddValue("status", status);
            info.AddValue("transferred", transferred);
			}

		public ScpExceptionStatus Status {
			get {
				return status;
                }
			}

		public long Transferred {
			get {
				return transferred;
				}
			}
		}


	public enum ScpExceptionStatus
		{
		ConnectionFailed,
		ConnectionClosed,
		SocketError,
		InvalidResponse,
		UnknownHost,
		ProtocolError,
		UnknownError,
		Timeout,
		AsyncCallError,
		OperationFailed
		}
	}
