/*
 * Exception for license failures that turns a status value into a fixed user-facing message and
 * carries a Status value through runtime serialization. GetObjectData writes the status as an int
 * under the "Status" key, and the protected constructor reads that key back when the exception is
 * rebuilt.
 */
namespace Dalratra.Licensing.Scp
{
    using System;
    using System.Security.Permissions;
    using System.Runtime.Serialization;

    /// <summary>
    /// The Serializable attribute, the protected deserializing constructor and the GetObjectData
    /// override must stay in step, because both sides use the same "Status" key.
    /// </summary>
    [Serializable]
    public class DalratraLicenseException : Exception, ISerializable
    {
        internal const string ProductName = "DalveZa";

        private DalratraLicenseExceptionStatus status;
        /// <summary>
        /// Builds its message from the InvalidKey case of ExceptionMessage.
        /// </summary>
        public DalratraLicenseException()
            : this(DalratraLicenseExceptionStatus.InvalidKey)
        {
        }
        public DalratraLicenseException(string message)
            : base(message)
        {
        }
        /// <summary>
        /// Restores base state first, then casts the stored int back to the status enum; GetInt32
        /// throws if the "Status" entry is absent.
        /// </summary>
        protected DalratraLicenseException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            if (info == null)
                throw new ArgumentNullException("info");

            this.status = (DalratraLicenseExceptionStatus)info.GetInt32("Status");
        }
        public DalratraLicenseException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
        /// <summary>
        /// The message is chosen by ExceptionMessage, so callers supply only a status.
        /// </summary>
        internal DalratraLicenseException(DalratraLicenseExceptionStatus status)
            : base(ExceptionMessage(status))
        {
        }
        internal DalratraLicenseException(DalratraLicenseExceptionStatus status, Exception innerException)
            : base(ExceptionMessage(status), innerException)
        {
        }
        /// <summary>
        /// Each named status has its own text; any other value, including an int cast to the enum
        /// that matches no member, gets the generic "cannot be validated" message.
        /// </summary>
        static string ExceptionMessage(DalratraLicenseExceptionStatus status)
        {
            switch (status)
            {
                case DalratraLicenseExceptionStatus.InvalidDate:
                    return "Invalid trial period. Please contact Contoso Software Sales Team at sales@contoso.example.";
                case DalratraLicenseExceptionStatus.InvalidKey:
                    return "The license key is invalid or has been deactivated. Please contact Contoso Software Sales Team at sales@contoso.example.";
                case DalratraLicenseExceptionStatus.KeyNotSigned:
                    return "The license key is not signed. Please contact Contoso Software Sales Team at sales@contoso.example.";
                case DalratraLicenseExceptionStatus.LicenseExpired:
                    return "Your trial DalveZa is expired. Please contact Contoso Software Sales Team at sales@contoso.example.";
                case DalratraLicenseExceptionStatus.UnableToRead:
                    return "The license key cannot be read. Please contact Contoso Software Sales Team at sales@contoso.example.";
                default:
                    return "The license key cannot be validated. Please contact Contoso Software Sales Team at sales@contoso.example.";
            }
        }
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
                throw new ArgumentNullException("info");

            // The base call stores the message, inner exception and stack data before the status
            // is appended.
            base.GetObjectData(info, context);
            info.AddValue("Status", (int)this.status, typeof(int));
        }
        /// <summary>
        /// The explicit interface member forwards to the public override so both entry points write
        /// identical data.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            this.GetObjectData(info, context);
        }
        /// <summary>
        /// Settable after construction; whatever value it holds is what GetObjectData serializes.
        /// </summary>
        public DalratraLicenseExceptionStatus Status
        {
            get
            {
                return this.status;
            }
            set
            {
                this.status = value;
            }
        }
    }
}
