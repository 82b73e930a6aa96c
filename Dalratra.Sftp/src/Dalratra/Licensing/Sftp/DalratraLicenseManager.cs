using System;

namespace Dalratra.Licensing.Sftp
{
    public static class DalratraLicenseManager
    {
        #region Fields

        const int keySize = 8;
        static int keyCheckedResult;
        static int remainingDays;
        static readonly byte[] realKey;
        static readonly byte[] correctKey;

        #endregion

        #region Properties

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

        /// <summary>
        /// Checks the key once and caches the result; a failed check throws LicenseExpired on
        /// every call.
        /// </summary>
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

        /// <summary>
        /// Every 16-bit word pair of the two keys must give the same day offset from 1 January
        /// 2000; that day is the end of the trial.
        /// </summary>
        static bool CheckKey()
        {
            int key = (realKey[0] << 8) ^ realKey[1];
            int correctKeyFlag = (correctKey[0] << 8) ^ correctKey[1];
            int byValue = correctKeyFlag ^ (key - keySize);
            for (int i = 2; i < keySize * 4; i += 2)
            {
                key = (realKey[i] << 8) ^ realKey[i + 1];
                correctKeyFlag = (correctKey[i] << 8) ^ correctKey[i + 1];
                if (((correctKeyFlag ^ (key - keySize)) != byValue))
                    throw new DalratraLicenseException(DalratraLicenseExceptionStatus.InvalidKey);
            }
            DateTime dt = new DateTime(2000, 1, 1).AddDays(byValue);
            DateTime currentDate = DateTime.Now;
            remainingDays = (dt - currentDate).Days;
            if (remainingDays > 32)
                throw new DalratraLicenseException(DalratraLicenseExceptionStatus.InvalidDate);
            return currentDate < dt;
        }
        #endregion
    }
}
