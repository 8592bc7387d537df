using System;
using System.Collections.Generic;

namespace Alsator.Utils
{
    /// <summary>
    /// Helpers shared by the Alsator library and the programs that use it.
    /// </summary>
    public static class Globals
    {
        static readonly DateTime year2000 = new DateTime(2000, 1, 1, 0, 0, 0);

        /// <summary>
        /// Converts a count of seconds since 2000-01-01 00:00:00, as WIBU gives times, to a DateTime.
        /// </summary>
        public static DateTime ConvertSecondsSince2000(long seconds)
        {
            return year2000.AddSeconds(seconds);
        }

        /// <summary>
        /// The message of the exception and of each inner exception, joined by the separator.
        /// </summary>
        public static string GetMessage(Exception ex, string separator)
        {
            List<string> messages = new List<string>();
            for (Exception e = ex; e != null; e = e.InnerException)
                messages.Add(e.Message);

            return string.Join(separator, messages);
        }
    }
}
