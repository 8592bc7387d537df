/*
 * Tests the Alsator.Wibu classes with CodeMeter and WUPI runtimes that hold no dongle and no
 * licence, so each lookup fails and the tests check how that failure is reported.
 */
using Alsator.Utils;
using Alsator.Wibu;
using CodeMeter;
using Xunit;

namespace Security.Tests
{
    public class WibuTests
    {
        [Fact]
        public void LoadLicencesFindsNoLicenceAndGetLicencesInfoThrowsBeforeALoad()
        {
            WibuSystemInterrogator interrogator = new WibuSystemInterrogator(CmAccessOption.Local, 10, 1);

            Assert.Throws<WibuException>(() => interrogator.GetLicencesInfo());
            Assert.False(interrogator.LoadLicences());
        }

        [Fact]
        public void AccessPointWithoutDongleListsNoUsersAndRefusesUpdates()
        {
            WibuAccessPoint accessPoint = new WibuAccessPoint();
            Assert.Equal(0, accessPoint.Open(CmAccessOption.Local, 0));

            Assert.Empty(accessPoint.InvestigateLicenceUsers());

            ProgProv outOfRange = new ProgProv();
            // With no CmDongle found, box index 0 is already out of range, while index -1 reaches
            // the runtime and fails with its no-dongle text.
            Assert.False(accessPoint.UpdateProductItem(10, 1, 0, outOfRange));
            Assert.Contains("BoxIndex not in range", outOfRange.Text);

            ProgProv noDongle = new ProgProv();
            Assert.False(accessPoint.UpdateProductItem(10, 1, -1, noDongle));
            Assert.Contains("No CmDongle found", noDongle.Text);

            accessPoint.Close();
        }

        [Fact]
        public void WupiAccessIsRefusedAndNeedsOpening()
        {
            WupiInterrogator interrogator = new WupiInterrogator(7);

            WibuException ex = Assert.Throws<WibuException>(() => interrogator.OpenAccess());
            Assert.Contains("licence list ID 7", ex.Message);
            // After the failed open, closing and querying also throw.
            Assert.Throws<WibuException>(() => interrogator.CloseAccess());
            Assert.Throws<WibuException>(() => interrogator.GetLicenceInfo());
        }
    }
}
