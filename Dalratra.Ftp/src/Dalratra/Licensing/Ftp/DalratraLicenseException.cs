/*
 * Defines the exception thrown when a license key fails validation, carrying a status value that
 * says why. Constructors that take a status derive the message from it through GetMessage, while
 * the string-based constructors keep the caller's message and leave the status unset. The status
 * survives serialization because GetObjectData stores it under "Status" and the protected
 * constructor reads it back.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Dalratra.Licensing.Ftp
{
    [Serializable]
    public class DalratraLicenseException : Exception, ISerializable
    {
        internal const string ProductName = "BelroRo";

        /// <summary>
        /// Reason for the failure; stays at the enum's zero value when a string-based constructor
        /// is used.
        /// </summary>
        private DalratraLicenseExceptionStatus status;

        /// <summary>
        /// Chains to the status constructor, so Message is the invalid-key text and Status is
        /// InvalidKey.
        /// </summary>
        public DalratraLicenseException() : this(DalratraLicenseExceptionStatus.InvalidKey)
        {
        }

        public DalratraLicenseException(string message) : base(message)
        {
        }

        /// <summary>
        /// Serialization constructor; it expects the "Status" entry that GetObjectData writes and
        /// reads it back as an int.
        /// </summary>
        protected DalratraLicenseException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }
            this.status = (DalratraLicenseExceptionStatus) info.GetInt32("Status");
        }

        public DalratraLicenseException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Message is computed from the status before the body runs, so the two always agree at
        /// construction.
        /// </summary>
        internal DalratraLicenseException(DalratraLicenseExceptionStatus status) : base(GetMessage(status))
        {
            this.status = status;
        }

        internal DalratraLicenseException(DalratraLicenseExceptionStatus status, Exception innerException) : base(GetMessage(status), innerException)
        {
            this.status = status;
        }

        /// <summary>
        /// Maps each known status to its user-facing text.
        /// </summary>
        private static string GetMessage(DalratraLicenseExceptionStatus status)
        {
            switch (status)
            {
                case DalratraLicenseExceptionStatus.InvalidKey:
                    return "The license key is invalid or has been deactivated. Please contact Vendor Sales Team at sales@vendor.example.";

                case DalratraLicenseExceptionStatus.KeyNotSigned:
                    return "The license key is not signed. Please contact Vendor Sales Team at sales@vendor.example.";

                case DalratraLicenseExceptionStatus.UnableToRead:
                    return "The license key cannot be read. Please contact Vendor Sales Team at sales@vendor.example.";

                case DalratraLicenseExceptionStatus.InvalidDate:
                    return "Invalid trial period. Please contact Vendor Sales Team at sales@vendor.example.";

                case DalratraLicenseExceptionStatus.LicenseExpired:
                    return "Your trial BelroRo is expired. Please contact Vendor Sales Team at sales@vendor.example.";
            }
            // Any status not listed above, including an unrecognized integer cast to the enum,
            // gets this generic text.
            return "The license key cannot be validated. Please contact Vendor Sales Team at sales@vendor.example.";
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags=SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }
            base.GetObjectData(info, context);
            // Stored as an int so that the cast in the serialization constructor can restore it.
            info.AddValue("Status", (int) this.status, typeof(int));
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags=SecurityPermissionFlag.SerializationFormatter)]
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            this.GetObjectData(info, context);
        }

        public DalratraLicenseExceptionStatus Status
        {
            get
            {
                return this.status;
            }
            // Changing Status after construction does not update Message.
            set
            {
                this.status = value;
            }
        }
    }
}
