/*
 * Runs an external licensor executable and reads its outcome back through a preferences XML file.
 * The constructor checks that both files exist and creates the preferences reader. RunLicensor
 * starts the executable with a fresh GUID, waits for it to exit and reloads the preferences. It
 * counts the run as successful only if the exit code is 0 and the preferences hold the same GUID,
 * and it collects messages into the caller's list. The other members pass straight through to the
 * preferences or to a CodeMeter service check.
 */
using System;
using System.Collections.Generic;
using Alsator.Wibu;

namespace EvleVan
{
    public class Commander
    {
        const int processExitCodeSuccess = 0;

        string licensorExeFilename;
        InpefaPluginLicensor.InpefaPluginLicensorPrefs licensorPrefs;

        public Commander(string licensorExeFilename,
            string licensorPrefsFilename, string licensorPrefsRootXnodeName)
        {
            if (!System.IO.File.Exists(licensorExeFilename))
            {
                throw new Exception(string.Format("Licensor executable file \"{0}\" not found.",
                    licensorExeFilename));
            }
            if (!System.IO.File.Exists(licensorPrefsFilename))
            {
                throw new Exception(string.Format("Licensor preferences file \"{0}\" not found.",
                    licensorPrefsFilename));
            }
            // Only the empty string is rejected here; a null name passes this check.
            if (licensorPrefsRootXnodeName == "")
            {
                throw new Exception(string.Format("Licensor preferences file root XML node name cannot be empty.",
                    licensorPrefsRootXnodeName));
            }

            this.licensorExeFilename = licensorExeFilename;
            this.licensorPrefs = new InpefaPluginLicensor.InpefaPluginLicensorPrefs(
                licensorPrefsFilename, licensorPrefsRootXnodeName, true);
        }

        public bool IsCodeMeterServiceRunning()
        {
            return Alsator.Wibu.Globals.IsCodeMeterServiceRunning();
        }

        public int GetMaxDaysBetweenGatewayUpdates()
        {
            return licensorPrefs.ReadMaxDaysBetweenGatewayUpdates();
        }

        public DateTime? GetLastGatewayUpdateDate()
        {
            return licensorPrefs.ReadLastGatewayUpdateDate();
        }

        /// <summary>
        /// messages is cleared first, so it holds only this run's output. Failures to start the
        /// licensor or read its results come back as false plus a message, not as exceptions.
        /// </summary>
        public bool RunLicensor(bool hidden, List<string> messages)
        {
            messages.Clear();

            // The GUID ties this run to what the licensor writes back. A preferences file left
            // from an earlier run holds a different value and fails the check.
            System.Guid runUuid = System.Guid.NewGuid();

            System.Diagnostics.Process process = new System.Diagnostics.Process();
            try
            {
                process.StartInfo.FileName = licensorExeFilename;
                process.StartInfo.Arguments = "/started_by_commander:" + runUuid.ToString();
                if (hidden)
                    process.StartInfo.Arguments += " /run_hidden";

                process.Start();
                // Blocks the calling thread, with no timeout, until the licensor exits.
                process.WaitForExit();
            }
            catch (Exception ex)
            {
                messages.Add(String.Format("ERROR: Error starting up the licensor: {0}",
                    ex.Message));
                return false;
            }

            try
            {
                bool success = false;

                // Load licensing service preferences from the XML file
                this.licensorPrefs.Load();

                // Check we appear to have been able to properly access the preferences
                if (process.ExitCode == processExitCodeSuccess)
                {
                    // A null GUID from the preferences never equals runUuid, so a run that
                    // recorded none counts as failed.
                    Guid? preferencesRunUuid = this.licensorPrefs.ReadSessionStartedByCommanderUuid();
                    if (preferencesRunUuid == runUuid)
                    {
                        success = true;
                    }
                }

                // Hidden-session messages are returned whenever hidden is set, including on
                // success.
                if (hidden)
                {
                    foreach (string message in this.licensorPrefs.ReadHiddenSessionMessages())
                    {
                        messages.Add(message);
                    }
                }

                if (!success)
                {
                    // Error messages from the preferences are added only when the run is judged a
                    // failure.
                    foreach (string message in this.licensorPrefs.ReadSessionStartedByCommanderErrors())
                    {
                        messages.Add(message);
                    }
                }

                return success;
            }
            catch (Exception ex)
            {
                messages.Add(String.Format("ERROR: Error retrieving licensor run results: {0}",
                    ex.Message));
                return false;
            }
        }
    }
}
