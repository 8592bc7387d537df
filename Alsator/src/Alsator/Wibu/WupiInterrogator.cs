/*
 * Claims and queries one WUPI licence identified by a licence list id. OpenAccess claims it
 * through Wupi.CheckLicense, GetLicenceInfo reads box, code, feature map, expiry and type values
 * with one QueryInfo call each, and CloseAccess frees it. isAccessOpen enforces that order:
 * GetLicenceInfo and CloseAccess throw before OpenAccess, and the finalizer frees a licence still
 * held. A QueryInfo failure shows as -1 plus a non-zero last error, which CheckWupiResult turns
 * into a WibuException named through GetErrorDescr.
 */
using System;

namespace Alsator.Wibu
{
    class WupiInterrogator
    {
        public const int AX_PROTECTOR_LICENCE_LIST_ID = 0;

        int licenceListId;
        /// <summary>
        /// True only between a successful OpenAccess and a successful CloseAccess.
        /// </summary>
        bool isAccessOpen = false;

        public WupiInterrogator(int licenceListId)
        {
            this.licenceListId = licenceListId;
        }

        /// <summary>
        /// Runs on the finalizer thread only while the licence is still held. Exceptions are
        /// swallowed because one escaping a finalizer ends the process.
        /// </summary>
        ~WupiInterrogator()
        {
            if (isAccessOpen)
            {
                try
                {
                    CloseAccess();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// isAccessOpen is set only after CheckLicense succeeds, so a failed open leaves the object
        /// closed.
        /// </summary>
        public void OpenAccess()
        {
            if (!WupiEngine.Wupi.CheckLicense(this.licenceListId))
            {
                throw new WibuException("Failed to open WUPI access with licence list ID {0}.", this.licenceListId);
            }

            this.isAccessOpen = true;
        }

        /// <summary>
        /// If FreeLicense fails, isAccessOpen stays true, so the finalizer tries to free the
        /// licence again.
        /// </summary>
        public void CloseAccess()
        {
            if (!this.isAccessOpen)
                throw new WibuException("WUPI access has not been opened by this object.");

            if (!WupiEngine.Wupi.FreeLicense(this.licenceListId))
            {
                throw new WibuException("Failed to close WUPI access with licence list ID {0}.", this.licenceListId);
            }

            this.isAccessOpen = false;
        }

        public WupiLicenceInfo GetLicenceInfo()
        {
            if (!this.isAccessOpen)
                throw new WibuException("WUPI access has not been opened by this object.");

            // Each QueryInfo result is checked before the next query runs.
            int boxMask = WupiEngine.Wupi.QueryInfo(this.licenceListId,
                WupiEngine.QueryInfoOption.QI_BoxMask);
            CheckWupiResult(boxMask, String.Format("Wupi.QueryInfo({0}, QueryInfoOption.BoxMask)", this.licenceListId));

            int boxSerialNumber = WupiEngine.Wupi.QueryInfo(this.licenceListId,
                WupiEngine.QueryInfoOption.QI_BoxSerial);
            CheckWupiResult(boxSerialNumber, String.Format("Wupi.QueryInfo({0}, QueryInfoOption.BoxSerial)", this.licenceListId));
 
            int firmCode = WupiEngine.Wupi.QueryInfo(this.licenceListId,
                WupiEngine.QueryInfoOption.QI_FirmCode);
            CheckWupiResult(firmCode, String.Format("Wupi.QueryInfo({0}, QueryInfoOption.FirmCode)", this.licenceListId));

            int productCode = WupiEngine.Wupi.QueryInfo(this.licenceListId,
                WupiEngine.QueryInfoOption.QI_ProductCode);
            CheckWupiResult(productCode, String.Format("Wupi.QueryInfo({0}, QueryInfoOption.ProductCode)", this.licenceListId));

            int featureMap = WupiEngine.Wupi.QueryInfo(this.licenceListId,
                WupiEngine.QueryInfoOption.QI_FeatureMap);
            // A feature map of -1 with last error 0 is kept as a real value and later becomes
            // 0xFFFFFFFF through the UInt32 cast. CheckWupiResult would also let it pass.
            if (featureMap == -1 && WupiEngine.Wupi.GetLastError() != 0)
                CheckWupiResult(featureMap, String.Format("Wupi.QueryInfo({0}, QueryInfoOption.FeatureMap)", this.licenceListId));

            bool hasExpiryDate = true;
            int expirationTime = WupiEngine.Wupi.QueryInfo(this.licenceListId,
                WupiEngine.QueryInfoOption.QI_ExpirationTime);
            // Error -7, which GetErrorDescr names InfoNotAvailable, is taken to mean no expiry
            // date. Any other -1 with a non-zero error throws through CheckWupiResult.
            if (expirationTime == -1 && WupiEngine.Wupi.GetLastError() == -7 /* InfoNotAvailable */)
                hasExpiryDate = false;
            else
                CheckWupiResult(expirationTime, String.Format("Wupi.QueryInfo({0}, QueryInfoOption.ExpirationTime)", this.licenceListId));
            
            int copyProtectionSystem = WupiEngine.Wupi.QueryInfo(this.licenceListId,
                WupiEngine.QueryInfoOption.QI_Type);
            CheckWupiResult(copyProtectionSystem, String.Format("Wupi.QueryInfo({0}, QueryInfoOption.CopyProtectionSystem)", this.licenceListId));

            WibuLicenceInfo wibuLicenceInfo = null;
            // The four data flags keep their default false in both branches. The expiration value
            // goes to ConvertSecondsSince2000 as returned.
            if (hasExpiryDate)
                wibuLicenceInfo = new WibuLicenceInfo((UInt16)boxMask, (UInt32)boxSerialNumber, 
                    (UInt32)firmCode, (UInt32)productCode, (UInt32)featureMap,
                    Alsator.Utils.Globals.ConvertSecondsSince2000(expirationTime));
            else
                wibuLicenceInfo = new WibuLicenceInfo((UInt16)boxMask, (UInt32)boxSerialNumber,
                    (UInt32)firmCode, (UInt32)productCode, (UInt32)featureMap);

            // The QI_Type value is cast straight to LicenseType with no range check.
            return new WupiLicenceInfo(wibuLicenceInfo,
                (WupiEngine.LicenseType)copyProtectionSystem);
        }

        private void ReadHiddenData()
        {
        }

        /// <summary>
        /// Maps WUPI error numbers to names. Any number not listed, such as -9, gets the fallback
        /// text.
        /// </summary>
        public static string GetErrorDescr(int errorNo)
        {
            switch (errorNo)
            {
                case Int32.MinValue: return "ReadDataError";
                case 1 << 30: return "ReadDataMoreDataAvailable";
                case -7: return "InfoNotAvailable";
                case -2: return "InvalidLicenseList"; 
                case -5: return "InvalidParameter"; 
                case -3: return "LicenseNotAllocated"; 
                case -4: return "LicenseNotFound"; 
                case -1: return "NoDefaultLicense"; 
                case 0: return "NoError"; 
                case -6: return "NotEnoughUnits"; 
                case -8: return "NotImplementedYet"; 
                default: return "Unrecognized error number!";
            }
        }

        /// <summary>
        /// Only a result of exactly -1 leads to a last-error lookup, and only a non-zero last error
        /// throws. Any other result, negative or not, passes.
        /// </summary>
        private void CheckWupiResult(int result, string funcName)
        {
            if (result == -1)
            {
                int errorNum = WupiEngine.Wupi.GetLastError();
                if (errorNum != 0)
                {
                    throw new WibuException("The WUPI call {0} failed with error number {1} : \"{2}\".",
                        funcName, errorNum, GetErrorDescr(errorNum));
                }
            }
        }
    }
}
