/*
 * A read-only record of one licence entry: box mask and serial, firm and product codes, feature
 * map, an optional expiry date and four data flags. The two constructors differ only in the expiry
 * date. The one taking a DateTime sets HasExpiryDate to true; the other leaves it false and
 * ExpiryDate at its default, so readers must test HasExpiryDate before using ExpiryDate.
 */
using System;

namespace Alsator.Wibu
{
    /// <summary>
    /// Information maintained by the WIBU CodeMeter system for a single licence.
    /// </summary>
    class WibuLicenceInfo
    {
        UInt16 boxMask;
        UInt32 boxSerialNumber;
        string text;        // e.g. dongle name
        UInt32 firmCode;
        UInt32 productCode;
        UInt32 featureMap;
        bool hasExpiryDate;
        DateTime expiryDate;
        bool hasProtectedData;
        bool hasExtProtectedData;
        bool hasHiddenData;
        bool hasUserData;

        /// <summary>
        /// HasExpiryDate becomes true for any date passed in, even DateTime.MinValue. The four data
        /// flags default to false, which WupiInterrogator relies on by omitting them.
        /// </summary>
        public WibuLicenceInfo(UInt16 boxMask, UInt32 boxSerialNumber,
            UInt32 firmCode, UInt32 productCode, UInt32 featureMap,
            System.DateTime expiryDate, bool hasProtectedData = false,
            bool hasExtProtectedData = false, bool hasHiddenData = false,
            bool hasUserData = false)
        {
            this.boxMask = boxMask;
            this.boxSerialNumber = boxSerialNumber;

            this.firmCode = firmCode;
            this.productCode = productCode;
            this.featureMap = featureMap;

            // Set unconditionally: this constructor is the only way to record an expiry date.
            this.hasExpiryDate = true;
            this.expiryDate = expiryDate;

            this.hasProtectedData = hasProtectedData;
            this.hasExtProtectedData = hasExtProtectedData;
            this.hasHiddenData = hasHiddenData;
            this.hasUserData = hasUserData;
        }
        public WibuLicenceInfo(UInt16 boxMask, UInt32 boxSerialNumber,
            UInt32 firmCode, UInt32 productCode, UInt32 featureMap,
            bool hasProtectedData = false,
            bool hasExtProtectedData = false, bool hasHiddenData = false,
            bool hasUserData = false)
        {
            this.boxMask = boxMask;
            this.boxSerialNumber = boxSerialNumber;

            this.firmCode = firmCode;
            this.productCode = productCode;
            this.featureMap = featureMap;

            // expiryDate keeps default(DateTime), equal to DateTime.MinValue, which has no meaning
            // while this flag is false.
            this.hasExpiryDate = false;
   
            this.hasProtectedData = hasProtectedData;
            this.hasExtProtectedData = hasExtProtectedData;
            this.hasHiddenData = hasHiddenData;
            this.hasUserData = hasUserData;
        }

        public UInt16 BoxMask { get { return boxMask; } }
        public UInt32 BoxSerialNumber { get { return boxSerialNumber; } }
        public UInt32 FirmCode { get { return firmCode; } }
        public UInt32 ProductCode { get { return productCode; } }
        public UInt32 FeatureMap { get { return featureMap; } }
        public bool HasExpiryDate { get { return hasExpiryDate; } }
        public DateTime ExpiryDate { get { return expiryDate; } }
        public bool HasProtectedData { get { return hasProtectedData; } }
        public bool HasExtProtectedData { get { return hasExtProtectedData; } }
        public bool HasHiddenData { get { return hasHiddenData; } }
        public bool HasUserData { get { return hasUserData; } }
    }
}
