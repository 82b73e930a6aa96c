/*
 * Decides once per process whether the license key is valid and unexpired, and caches that
 * outcome. Validate runs CheckKey only while no result is cached. An expired key then makes every
 * later Validate call throw. A malformed key, or an expiry more than 32 days ahead, throws from
 * CheckKey before anything is cached, so the check runs again on the next call.
 */
using System;

namespace Dalratra.Licensing.Ftp
{
    public static class DalratraLicenseManager
    {
        #region Fields

        const int keySize = 8;
        /// <summary>
        /// -1 means not yet checked, 1 valid, 0 expired.
        /// </summary>
        static int keyCheckedResult;
        static int remainingDays;
        static readonly byte[] realKey;
        static readonly byte[] correctKey;

        #endregion

        #region Properties

        /// <summary>
        /// Stays int.MaxValue until CheckKey reaches its date step.
        /// </summary>
        public static int RemainingDays { get { return remainingDays; } }

        #endregion

        #region Methods

        static DalratraLicenseManager()
        {
            keyCheckedResult = -1;
            remainingDays = int.MaxValue;
            realKey = new byte[32];
            correctKey = new byte[32];
        }
        internal static void Validate()
        {
            if (keyCheckedResult == -1)
            {
                if (CheckKey())
                    keyCheckedResult = 1;
                else
                    keyCheckedResult = 0;
            }
            if (keyCheckedResult == 0)
                throw new DalratraLicenseException(DalratraLicenseExceptionStatus.LicenseExpired);
        }
        static bool CheckKey()
        {
            // The high byte fills bits 8 to 15 and the low byte bits 0 to 7, so XOR here acts as
            // concatenation: bytes 0x12, 0x34 give 0x1234.
            int key = (realKey[0] << 8) ^ realKey[1];
            int correctKeyFlag = (correctKey[0] << 8) ^ correctKey[1];
            int byValue = correctKeyFlag ^ (key - keySize);
            // The loop visits i = 2, 4, …, 30, so all sixteen word pairs must decode to the same
            // byValue as pair 0.
            for (int i = 2; i < keySize * 4; i += 2)
            {
                key = (realKey[i] << 8) ^ realKey[i + 1];
                correctKeyFlag = (correctKey[i] << 8) ^ correctKey[i + 1];
                if (((correctKeyFlag ^ (key - keySize)) != byValue))
                    throw new DalratraLicenseException(DalratraLicenseExceptionStatus.InvalidKey);
            }
            DateTime dt = new DateTime(2000, 1, 1).AddDays(byValue);
            DateTime currentDate = DateTime.Now;
            // TimeSpan.Days truncates toward zero, so 10.5 days left gives 10.
            remainingDays = (dt - currentDate).Days;
            if (remainingDays > 32)
                throw new DalratraLicenseException(DalratraLicenseExceptionStatus.InvalidDate);
            return currentDate < dt;
        }
        #endregion
    }
}
