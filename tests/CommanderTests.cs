/*
 * Tests EvleVan.Commander against a Licensor.exe in the test output folder and against the system
 * programs /bin/true and /bin/false. Each test writes a fresh preferences file through WritePrefs,
 * which also points LICENSOR_PREFS at it. The licensor program started by RunLicensor inherits
 * that variable and so edits the same file that the Commander reads back. The checks cover
 * RunLicensor's result and the messages it fills, the constructor's argument checks, and settings
 * read from the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EvleVan;
using Xunit;

namespace Security.Tests
{
    public class CommanderTests
    {
        const string rootName = "InpefaPluginLicensorPrefs";
        static readonly string licensorStandIn = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Licensor.exe");

        static string WritePrefs(string settings)
        {
            string filename = Path.GetTempFileName();
            File.WriteAllText(filename, string.Format("<{0}>{1}</{0}>", rootName, settings));
            // The variable is process-wide, so the most recently written file is the one the next
            // started licensor uses.
            Environment.SetEnvironmentVariable("LICENSOR_PREFS", filename);
            return filename;
        }

        [Fact]
        public void HiddenRunOfTheLicensorSucceedsWithItsMessage()
        {
            Commander commander = new Commander(licensorStandIn, WritePrefs(""), rootName);
            List<string> messages = new List<string>();

            Assert.True(commander.RunLicensor(true, messages));
            Assert.Contains("ran hidden", Assert.Single(messages));
        }

        [Fact]
        public void ShownRunReturnsNoHiddenMessages()
        {
            Commander commander = new Commander(licensorStandIn,
                WritePrefs("<HiddenSessionMessages><Message>earlier</Message></HiddenSessionMessages>"), rootName);
            // Prefilled with a stale entry to show that RunLicensor clears the list; the file
            // keeps an earlier hidden message, yet a shown run returns none.
            List<string> messages = new List<string> { "stale" };

            Assert.True(commander.RunLicensor(false, messages));
            Assert.Empty(messages);
        }

        [Fact]
        public void RunIsJudgedByExitCodeAndRunUuid()
        {
            // The stored UUID is random, so no run started now can match it. /bin/false fails by
            // its exit code, and /bin/true, which exits 0 but writes nothing, fails by the UUID
            // check. Both still return the stored error, and the reused list still holds one
            // entry, so messages are replaced rather than appended.
            string prefs = WritePrefs("<SessionStartedByCommanderUuid>" + Guid.NewGuid() + "</SessionStartedByCommanderUuid>" +
                "<SessionStartedByCommanderErrors><Error>No gateway.</Error></SessionStartedByCommanderErrors>");
            List<string> messages = new List<string>();

            Assert.False(new Commander("/bin/false", prefs, rootName).RunLicensor(false, messages));
            Assert.Equal(new[] { "No gateway." }, messages);

            Assert.False(new Commander("/bin/true", prefs, rootName).RunLicensor(false, messages));
            Assert.Equal(new[] { "No gateway." }, messages);
        }

        [Fact]
        public void PreferencesWithAnotherRootGiveAnError()
        {
            string prefs = WritePrefs("");
            // The root is renamed only after construction, so the constructor accepts the file and
            // the failure shows up when the run results are read.
            Commander commander = new Commander(licensorStandIn, prefs, rootName);
            File.WriteAllText(prefs, "<OtherPrefs />");
            List<string> messages = new List<string>();

            Assert.False(commander.RunLicensor(true, messages));
            Assert.StartsWith("ERROR: Error retrieving licensor run results", Assert.Single(messages));
        }

        [Fact]
        public void ConstructorRejectsMissingFilesAndEmptyRootName()
        {
            string prefs = WritePrefs("");

            Assert.Contains("executable", Assert.ThrowsAny<Exception>(() => new Commander("/no/licensor.exe", prefs, rootName)).Message);
            Assert.Contains("preferences file", Assert.ThrowsAny<Exception>(() => new Commander(licensorStandIn, "/no/prefs.xml", rootName)).Message);
            Assert.Contains("cannot be empty", Assert.ThrowsAny<Exception>(() => new Commander(licensorStandIn, prefs, "")).Message);
        }

        [Fact]
        public void GatewayUpdateSettingsReadBackAndNoCodeMeterServiceRuns()
        {
            Commander commander = new Commander(licensorStandIn, WritePrefs(
                "<MaxDaysBetweenGatewayUpdates>30</MaxDaysBetweenGatewayUpdates><LastGatewayUpdateDate>2026-12-01</LastGatewayUpdateDate>"),
                rootName);

            Assert.Equal(30, commander.GetMaxDaysBetweenGatewayUpdates());
            Assert.Equal(new DateTime(2026, 12, 1), commander.GetLastGatewayUpdateDate());
            // Holds only on a machine where no process named CodeMeter runs.
            Assert.False(commander.IsCodeMeterServiceRunning());
        }
    }
}
