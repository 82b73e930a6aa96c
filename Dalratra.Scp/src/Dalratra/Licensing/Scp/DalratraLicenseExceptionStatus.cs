/*
 * Categories of failure reported when a license key cannot be accepted.
 */
namespace Dalratra.Licensing.Scp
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
