// Stand-in for WIBU's WUPI licence runtime, which no registry serves here: only the members that
// Alsator.Wibu calls. It holds no dongle and no licence, so every call refuses and GetLastError
// gives the code of that refusal; nothing can make it hold a licence.
namespace WupiEngine
{
    public enum QueryInfoOption
    {
        QI_BoxMask,
        QI_BoxSerial,
        QI_FirmCode,
        QI_ProductCode,
        QI_FeatureMap,
        QI_ExpirationTime,
        QI_Type,
    }

    /// <summary>
    /// The copy protection system that holds a licence, as QueryInfo(QI_Type) gives it.
    /// </summary>
    public enum LicenseType
    {
    }

    public static class Wupi
    {
        const int LicenseNotAllocated = -3;
        const int LicenseNotFound = -4;

        static int lastError = 0;

        public static bool CheckLicense(int licenseListId)
        {
            lastError = LicenseNotFound;
            return false;
        }

        public static bool FreeLicense(int licenseListId)
        {
            lastError = LicenseNotAllocated;
            return false;
        }

        public static int QueryInfo(int licenseListId, QueryInfoOption option)
        {
            lastError = LicenseNotAllocated;
            return -1;
        }

        public static int GetLastError()
        {
            return lastError;
        }
    }
}
