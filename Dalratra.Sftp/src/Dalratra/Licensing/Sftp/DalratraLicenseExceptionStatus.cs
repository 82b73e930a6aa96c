namespace Dalratra.Licensing.Sftp {
    /// <summary>
    /// Enumeration that lists the causes for an DalratraLicenseException.
    /// </summary>
    public enum DalratraLicenseExceptionStatus : int {
        /// <summary>
        /// Unableto validate the license key.
        /// </summary>
        UnableToValidate = 0,

        /// <summary>
        /// The license key is not signed.
        /// </summary>
        KeyNotSigned = 1,

        /// <summary>
        /// Invalid license key.
        /// </summary>
        InvalidKey = 2,

        /// <summary>
        /// Unable to read the license key properties.
        /// </summary>
        UnableToRead = 3,

        /// <summary>
        /// The expiration date is invalid.
        /// </summary>
        InvalidDate = 4,

        /// <summary>
        /// The license key has expired.
        /// </summary>
        LicenseExpired = 5,
    }
}
