using System;
using System.Runtime.Serialization;

namespace Dalratra.IO
{
	/// <summary>
	/// This exception class is thrown when the exception is occurred while
	/// file operation is processing.
	/// </summary>
	[Serializable]
	public class FileOperationException : Exception
	{
		/// <summary>
		/// Readonly and set in every constructor, so Status cannot change after construction.
		/// </summary>
		private readonly FileOperationExceptionStatus status;

		/// <summary>
		/// Instantiates FileOperationException.
		/// </summary>
		/// <param name="message">Exception message.</param>
		public FileOperationException(string message) : base(message)
		{
			// Constructors without a status argument record UnknownError.
			this.status = FileOperationExceptionStatus.UnknownError;
		}

		/// <summary>
		/// Instantiates FileOperationException.
		/// </summary>
		/// <param name="message">Exception message.</param>
		/// <param name="status">Exception status.</param>
		public FileOperationException(string message, FileOperationExceptionStatus status)
			: base(message)
		{
			this.status = status;
		}

		/// <summary>
		/// Instantiates FileOperationException.
		/// </summary>
		/// <param name="message">Exception message.</param>
		/// <param name="innerException">Inner exception.</param>
		public FileOperationException(string message, Exception innerException)
			: this(message, innerException, FileOperationExceptionStatus.UnknownError)
		{
		}

		/// <summary>
		/// Instantiates FileOperationException.
		/// </summary>
		/// <param name="message">Exception message.</param>
		/// <param name="innerException">Inner exception.</param>
		/// <param name="status">Exception status.</param>
		public FileOperationException(string message, Exception innerException, FileOperationExceptionStatus status)
			: base(message, innerException)
		{
			this.status = status;
		}

		/// <summary>
		/// Constructor for deserialization.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		protected FileOperationException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// base(info, context) has already run before this check, so a null info fails there
			// first.
			if (info == null)
				throw new ArgumentNullException("info");
			// Reads the key written by GetObjectData; both must use the same name or
			// deserialization fails.
			this.status = (FileOperationExceptionStatus)info.GetValue("status", typeof(FileOperationExceptionStatus));
		}

		/// <summary>
		/// Populate a System.Runtime.Serialization.SerializationInfo with the data needed
		/// to serialize the target object.
		/// </summary>
		/// <param name="info">The System.Runtime.Serialization.SerializationInfo to populate with data.</param>
		/// <param name="context">The destination (see System.Runtime.Serialization.StreamingContext) for this serialization.</param>
		/// <exception cref="System.Security.SecurityException">
		/// The caller does not have the required permission.
		/// </exception>
		[System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			if (info == null)
				throw new ArgumentNullException("info");
			// Base data goes in first, then status under the key the deserialization constructor
			// reads.
			base.GetObjectData(info, context);
			info.AddValue("status", this.status);
		}

		/// <summary>
		/// Gets file operation exception status.
		/// </summary>
		public FileOperationExceptionStatus Status
		{
			get { return status; }
		}
	}
}
