/*
 * Pairs a WibuLicenceInfo read through WUPI with the licence type that
 * WupiInterrogator.GetLicenceInfo got from its QI_Type query. Both values are fixed at
 * construction.
 */
namespace Alsator.Wibu
{
    /// <summary>
    /// Information on a single WUPI licence.
    /// </summary>
    class WupiLicenceInfo
    {
        WibuLicenceInfo wibuLicenceInfo;
        WupiEngine.LicenseType wupiLicenceType;

        public WupiLicenceInfo(WibuLicenceInfo wibuLicenceInfo,
            WupiEngine.LicenseType wupiLicenceType)
        {
            this.wibuLicenceInfo = wibuLicenceInfo;
            this.wupiLicenceType = wupiLicenceType;
        }

        public WibuLicenceInfo WibuLicenceInfo { get { return wibuLicenceInfo; } }
        public WupiEngine.LicenseType WupiLicenceType { get { return wupiLicenceType; } }
    }
}
