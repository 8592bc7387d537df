using System;
using System.Diagnostics;

namespace Alsator.Wibu
{
    static class Globals
    {
        public static DateTime ToDateTime(CodeMeter.CmTime time)
        {
            return new DateTime(time.Year, time.Month, time.Day, time.Hours, time.Minutes, time.Seconds);
        }

        /// <summary>
        /// True when a process named CodeMeter runs on this machine.
        /// </summary>
        public static bool IsCodeMeterServiceRunning()
        {
            return Process.GetProcessesByName("CodeMeter").Length > 0;
        }
    }
}
