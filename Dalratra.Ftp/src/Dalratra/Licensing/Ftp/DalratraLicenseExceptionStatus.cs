/*
 * Lists the reasons a license check can fail, from an unreadable or unsigned key to an expired
 * license.
 */
using System.Security.Permissions;

namespace Dalratra.Licensing.Ftp
{
    public enum DalratraLicenseExceptionStatus
    {
        UnableToValidate,
        KeyNotSigned,
        InvalidKey,
        UnableToRead,
        InvalidDate,
        LicenseExpired
    }
}
