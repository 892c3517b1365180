using System;
using Microsoft.Win32;

namespace Dazzle
{
    /// <summary>
    /// Settings of the client. Each is read from the registry under HKCU\Software\Obrotro\Dazzle,
    /// by its own name, whenever it is asked for; a missing value gives the default written here.
    /// </summary>
    public static class Config
    {
        const string Key = @"HKEY_CURRENT_USER\Software\Obrotro\Dazzle";

        /// <summary>
        /// Offline apps are launched online, and nothing is deployed for them.
        /// </summary>
        public static bool TreatOfflineAppsAsOnline
        {
            get { return ReadBool("TreatOfflineAppsAsOnline", false); }
        }

        public static bool DontDownloadOrUpdatePackages
        {
            get { return ReadBool("DontDownloadOrUpdatePackages", false); }
        }

        /// <summary>
        /// Below this many licence days left, a renewal may prompt the user even in the background.
        /// </summary>
        public static int StreamingLicenseInteractiveRefreshLwmDays
        {
            get { return ReadInt("StreamingLicenseInteractiveRefreshLwmDays", 7); }
        }

        /// <summary>
        /// How long a deploy may show no progress before it counts as failed (value in seconds).
        /// </summary>
        public static TimeSpan RadeStaleDelayBeforeError
        {
            get { return TimeSpan.FromSeconds(ReadInt("RadeStaleDelayBeforeError", 600)); }
        }

        /// <summary>
        /// When set, download jobs fail on purpose: "t" as a timeout, anything else as a network
        /// error. Null when not set.
        /// </summary>
        public static string FakeStreamingErrors
        {
            get { return Registry.GetValue(Key, "FakeStreamingErrors", null) as string; }
        }

        /// <summary>
        /// The streaming client's library; environment variables in it are expanded.
        /// </summary>
        public static string ObrotroRadePnaDll
        {
            get { return Registry.GetValue(Key, "ObrotroRadePnaDll", null) as string ?? "radepna.dll"; }
        }

        static int ReadInt(string name, int defaultValue)
        {
            object value = Registry.GetValue(Key, name, null);
            int parsed;
            if (value is int)
            {
                return (int)value;
            }
            return value is string && int.TryParse((string)value, out parsed) ? parsed : defaultValue;
        }

        /// <summary>
        /// A DWORD counts as true when it isn't 0; a string when it is "true" or "1".
        /// </summary>
        static bool ReadBool(string name, bool defaultValue)
        {
            object value = Registry.GetValue(Key, name, null);
            if (value is int)
            {
                return (int)value != 0;
            }
            if (value is string)
            {
                return (string)value == "1" || string.Equals((string)value, "true", StringComparison.OrdinalIgnoreCase);
            }
            return defaultValue;
        }
    }
}
