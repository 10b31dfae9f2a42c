/*
 * Static logging entry points for debug, info and error levels, plus a helper that formats an
 * entry as a local time stamp, the level in brackets and the text.
 */
using System;
using System.Globalization;

namespace TaltaTra.Logic
{
    internal static class Logger
    {
        internal static void LogDebug(string content)
        {
        }

        internal static void LogInfo(string content)
        {
        }

        /// <summary>
        /// Log some exceptions
        /// </summary>
        internal static void LogError(Exception except)
        {
        }

        private static string FormatLogEntry(string level, string content)
        {
            // Invariant culture keeps the time and layout independent of the device locale, giving
            // for example "14:03:07.045 [INFO] started".
            return string.Format(CultureInfo.InvariantCulture, "{0} [{1}] {2}", DateTime.Now.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture), level, content);
        }
    }
}
