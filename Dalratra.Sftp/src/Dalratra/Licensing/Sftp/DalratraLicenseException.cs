/*
 * Reports license validation failures as an exception whose message is chosen from a status value,
 * and carries that status through serialization. The status-taking constructors turn a status into
 * a user-facing message through GetStatusMessage. GetObjectData and the serialization constructor
 * store and restore Status as an integer under the key "Status".
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Dalratra.Licensing.Sftp
{
    [Serializable]
    public class DalratraLicenseException : Exception, ISerializable
    {
        /// <summary>
        /// Used only in the expired-trial message.
        /// </summary>
        internal const string ProductName = "RennoTo";

        /// <summary>
        /// Each listed status gets its own message; any other value, including an integer cast to
        /// the enum that matches no case, falls to the generic cannot-be-validated text.
        /// </summary>
        private static string GetStatusMessage(DalratraLicenseExceptionStatus status) {
            switch (status) {
                case DalratraLicenseExceptionStatus.InvalidDate:
                    return "Invalid trial period. Please contact the Sales Team at sales@vendor.example.";
                case DalratraLicenseExceptionStatus.InvalidKey:
                    return "The license key is invalid or has been deactivated. Please contact the Sales Team at sales@vendor.example.";
                case DalratraLicenseExceptionStatus.LicenseExpired:
                    return "Your trial " + ProductName + " is expired. Please contact the Sales Team at sales@vendor.example.";
                case DalratraLicenseExceptionStatus.KeyNotSigned:
                    return "The license key is not signed. Please contact the Sales Team at sales@vendor.example.";
                case DalratraLicenseExceptionStatus.UnableToRead:
                    return "The license key cannot be read. Please contact the Sales Team at sales@vendor.example.";
                default:
                    return "The license key cannot be validated. Please contact the Sales Team at sales@vendor.example.";
            }
        }

        /// <summary>
        /// With no arguments, the message is the one for an invalid key.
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
        /// Reads back the integer written by GetObjectData, so both must keep the same "Status" key
        /// and int cast.
        /// </summary>
        protected DalratraLicenseException(SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }
            // If the stream has no "Status" entry, GetInt32 throws, so data written without that
            // entry cannot be read here.
            Status = (DalratraLicenseExceptionStatus)info.GetInt32("Status");
        }

        public DalratraLicenseException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        internal DalratraLicenseException(DalratraLicenseExceptionStatus stat)
            : base(GetStatusMessage(stat))
        {
        }

        internal DalratraLicenseException(DalratraLicenseExceptionStatus stat,
            Exception innerException)
            : base(GetStatusMessage(stat), innerException)
        {
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info,
            StreamingContext context)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }
            // Base data is written first so the message and inner exception round-trip along with
            // the status.
            base.GetObjectData(info, context);
            info.AddValue("Status", (int)Status);
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        void ISerializable.GetObjectData(SerializationInfo info,
            StreamingContext context)
        {
            // Forwards to the public override so both entry points write the same data.
            GetObjectData(info, context);
        }

        /// <summary>
        /// The status-taking constructors pass their status only to GetStatusMessage and leave this
        /// property at its default, so callers must set it themselves.
        /// </summary>
        public DalratraLicenseExceptionStatus Status { get; set; }
    }
}
