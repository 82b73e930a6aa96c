/*
 * Decides whether a license key pair is valid and unexpired, and caches the answer in a static
 * state field so later calls reuse it. VerifyLicense is the entry point. On its first call it runs
 * VerifyExpirationDate, which derives a day count from the two byte arrays, checks that every byte
 * pair agrees on it, and records the days left until that date. RemainingDays then exposes that
 * count.
 */
using System;
using Dalratra.Licensing.Scp;


namespace Dalratra.Licensing.Scp {
    public static class DalratraLicenseManager {
        /// <summary>
        /// Three states: -1 means not yet checked, 1 valid, 0 expired. If VerifyExpirationDate
        /// throws, the state stays -1, so the next call checks again.
        /// </summary>
        private static int state = -1;
        private const int mult = 27;

        /// <summary>
        /// Read as 16 big-endian 16-bit words, each paired by index with the matching word in skey;
        /// both arrays must hold 32 bytes because the loop reads up to index 31.
        /// </summary>
        private static readonly byte[] key = new byte[32];

        private static readonly byte[] skey = new byte[32];

        /// <summary>
        /// Holds int.MaxValue until VerifyExpirationDate has run, so RemainingDays reports that
        /// value before any check.
        /// </summary>
        private static int expireDate = int.MaxValue;

        public static int RemainingDays {
            get {
                return expireDate;
            }
        }

        private static bool VerifyExpirationDate() {
            int dateHi = (key[0] << 8) | key[1];
            int dateLo = (skey[0] << 8) | skey[1];

            // Each word pair yields a value by subtracting mult from the key word and XOR-ing the
            // result with the skey word; the first pair sets the value all the others must match.
            int date = (dateLo ^ (dateHi - mult));

            // The remaining 15 word pairs must all produce that same value, otherwise the key is
            // rejected as invalid.
            for (int i = 2; i < 32; i += 2) {
                dateHi = (key[i] << 8) | key[i + 1];
                dateLo = (skey[i] << 8) | skey[i + 1];
            
                if ((dateLo ^ (dateHi - mult)) != date)
                    throw new DalratraLicenseException(DalratraLicenseExceptionStatus.InvalidKey);
            }

            // The shared value counts days from 1 January 2000; for example 10 gives 11 January
            // 2000.
            DateTime dt = (new DateTime(2000, 1, 1)).AddDays(date);
            DateTime now = DateTime.Now;
            // TimeSpan.Days truncates toward zero: a date 1.5 days ahead gives 1, and one 0.5 days
            // past gives 0.
            expireDate = (dt - now).Days;

            // A date more than 32 whole days ahead is rejected, so an accepted key always expires
            // within about a month of now.
            if (expireDate > 32)
                throw new DalratraLicenseException(DalratraLicenseExceptionStatus.InvalidDate);

            // Valid only while the current local time is before the derived date; reaching it
            // counts as expired.
            return (now < dt);
        }

        internal static void VerifyLicense() {
            if (state == -1)
                state = VerifyExpirationDate() ? 1 : 0;

            if (state == 0)
                throw new DalratraLicenseException(DalratraLicenseExceptionStatus.LicenseExpired);
        }
    }
}
