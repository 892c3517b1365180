using System;
using System.IO;
using Dazzle.DB;
using Microsoft.Win32;

namespace Dazzle
{
    /// <summary>
    /// Settings of the client. Each is read from the registry under HKCU\Software\Obrotro\Dazzle,
    /// by its own name, whenever it is asked for; a missing value gives the default written here.
    /// </summary>
    public static class Config
    {
        private const string Key = @"HKEY_CURRENT_USER\Software\Obrotro\Dazzle";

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

        /// <summary>
        /// On the first launch of a file, offer the chooser when another program could open it.
        /// </summary>
        public static bool EnableFTACheckOnFirstUse
        {
            get { return ReadBool("EnableFTACheckOnFirstUse", true); }
        }

        /// <summary>
        /// The placeholder file type associations (DazzleDefaultFTA) are in use.
        /// </summary>
        public static bool EnabledDefaultFTAs
        {
            get { return ReadBool("EnabledDefaultFTAs", false); }
        }

        /// <summary>
        /// A launch this soon after the chooser was shown comes from the chooser (value in seconds).
        /// </summary>
        public static TimeSpan FTALoopPreventionTime
        {
            get { return TimeSpan.FromSeconds(ReadInt("FTALoopPreventionTime", 60)); }
        }

        public static bool AskToRemoveResourcesOnLaunch
        {
            get { return ReadBool("AskToRemoveResourcesOnLaunch", true); }
        }

        /// <summary>
        /// Published content at http(s) addresses may be opened.
        /// </summary>
        public static bool PublishSafeContent
        {
            get { return ReadBool("PublishSafeContent", true); }
        }

        /// <summary>
        /// Published content at any other address (files, shares) may be opened.
        /// </summary>
        public static bool PublishUnsafeContent
        {
            get { return ReadBool("PublishUnsafeContent", false); }
        }

        /// <summary>
        /// The programs the launcher starts; environment variables in them are expanded.
        /// </summary>
        public static string IcaEngine
        {
            get { return ReadPath("IcaEngine", @"%ProgramFiles%\Obrotro\ICA Client\IcaEngine.exe"); }
        }

        public static string StreamingClient
        {
            get { return ReadPath("StreamingClient", @"%ProgramFiles%\Obrotro\Streaming Client\StreamingClient.exe"); }
        }

        public static string GoToMeeting
        {
            get { return ReadPath("GoToMeeting", @"%ProgramFiles%\GoToMeeting\GoToMeeting.exe"); }
        }

        public static string Browser
        {
            get { return ReadPath("Browser", @"%ProgramFiles%\Obrotro\Browser\Browser.exe"); }
        }

        /// <summary>
        /// Traces which of the programs the launcher starts are there, before a launch needs them.
        /// </summary>
        public static void CheckForInstalledComponentsWhenNeeded()
        {
            foreach (string program in new[] { IcaEngine, StreamingClient, GoToMeeting, Browser })
            {
                Tracer.Launch.Trace(File.Exists(program) ? "{0} is installed" : "{0} is missing", program);
            }
        }

        private static string ReadPath(string name, string defaultValue)
        {
            return Environment.ExpandEnvironmentVariables(Registry.GetValue(Key, name, null) as string ?? defaultValue);
        }

        private static int ReadInt(string name, int defaultValue)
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
        private static bool ReadBool(string name, bool defaultValue)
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
