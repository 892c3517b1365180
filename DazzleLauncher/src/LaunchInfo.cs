/*
 * Launches a published resource from command-line style arguments, trying one or more launch
 * methods in order and reporting a single status to the caller. Launch counts active launches and
 * calls LaunchImpl. LaunchImpl runs ProcessCommandLine to build an ordered list of LaunchInfo
 * objects and to collect the store, resource id, file argument and VPN hint. Before launching it
 * can send a file to the shell's Open With dialog (FTASwitch), rewrite a client-mapped drive path,
 * and start a VPN. It then calls each LaunchInfo.DoLaunch until one succeeds or is cancelled, and
 * shows one error dialog chosen from all the collected results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Dazzle.Model;
using Dazzle.ResourceProvider;
using System.Net;
using System.Text;
using Dazzle.Model.Authentication;
using Dazzle.DB;
using Dazzle.Install.Env;
using Microsoft.Win32;
using System.Windows;

namespace Dazzle.Launcher
{
    /// <summary>
    /// Static entry point for launching; the only state shared across calls is launchCount, which
    /// IsLaunching reads.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Name of the per-user registry value under the extension's class key that holds the file
        /// time when the Open With switcher was last started; FTASwitch writes it before starting
        /// the switcher and deletes it when it next reads it.
        /// </summary>
        private const string STR_DazzleFTAChoiceTime = "DazzleFTAChoice";
        /// <summary>
        /// Number of Launch calls now in progress, changed only through Interlocked so that
        /// concurrent launches on different threads are counted correctly.
        /// </summary>
        private static int launchCount;

        /// <summary>
        /// Win32 predefined handle value for HKEY_LOCAL_MACHINE, passed as the root key to
        /// RegOpenKeyEx.
        /// </summary>
        public static UIntPtr HKEY_LOCAL_MACHINE = new UIntPtr(0x80000002u);

        /// <summary>
        /// Returns 0 on success; the callers treat any other status as "key missing" and fall back
        /// to their defaults.
        /// </summary>
        [DllImport("Advapi32.dll", EntryPoint = "RegOpenKeyEx")]
        private static extern uint RegOpenKeyEx(UIntPtr hKey, string lpSubKey, uint ulOptions, int samDesired, out int phkResult);

        [DllImport("Advapi32.dll", EntryPoint = "RegCloseKey")]
        private static extern uint RegCloseKey(int hKey);

        /// <summary>
        /// No CharSet is given, so the StringBuilder is marshalled as ANSI text; used only to read
        /// the string value in IsNativeMappingEnabled.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "RegQueryValueEx")]
        public static extern int RegQueryValueStr(int hKey, string lpValueName, int lpReserved, ref uint lpType, StringBuilder lpData, ref uint lpcbData);

        /// <summary>
        /// Unicode byte-buffer variant; lpType reports the registry type so the caller can check it
        /// before decoding the bytes.
        /// </summary>
        [DllImport("Advapi32.dll", EntryPoint = "RegQueryValueExW", CharSet = CharSet.Unicode)]
        private static extern int RegQueryValueEx(int hKey, [In] string lpValueName, IntPtr lpReserved, out int lpType, [Out] byte[] lpData, ref int lpcbData);

        /// <summary>
        /// Used with a drive root such as "Z:" to tell whether the drive is a network drive before
        /// asking for its remote name.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetDriveType")]
        private static extern int GetDriveType(string lpRootPathName);

        /// <summary>
        /// Returns 0 on success and writes the UNC path that a mapped local drive points to into
        /// remoteName.
        /// </summary>
        [DllImport("mpr.dll", EntryPoint = "WNetGetConnection", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int WNetGetConnection([MarshalAs(UnmanagedType.LPTStr)] string localName, [MarshalAs(UnmanagedType.LPTStr)] StringBuilder remoteName, ref int length);

        /// <summary>
        /// Reads a DWORD flag from the 64-bit registry view and defaults to enabled, so a missing
        /// key or a non-DWORD value means UNC paths are left alone. Only when both this and native
        /// mapping are off does LaunchImpl rewrite client-mapped drive paths.
        /// </summary>
        private static bool ISUNCFetureEnabled()
        {
            bool enabled = true;
            int hKey = 0;
            try
            {
                // QueryValue combined with WOW64_64Key requests read access through the 64-bit
                // view even when this process runs as 32-bit.
                uint status = RegOpenKeyEx(HKEY_LOCAL_MACHINE, "Software\\Obrotro\\UncLinks", 0u, (int)(Reg.QueryValue | Reg.WOW64_64Key), out hKey);
                if (status != 0u)
                {
                    return enabled;
                }
                int valueType = 0;
                // Four bytes hold a DWORD; the fifth gives slack and is never read.
                int dataSize = 5;
                byte[] data = new byte[5];
                RegQueryValueEx(hKey, "UNCEnabled", IntPtr.Zero, out valueType, data, ref dataSize);
                if (valueType == (int)RegistryValueKind.DWord)
                {
                    // Assembles the DWORD from little-endian bytes: for example 01 00 00 00 gives
                    // 1, so the feature is enabled, and all zeros disables it.
                    enabled = (data[0] | data[1] << 8 | data[2] << 16 | data[3] << 24) != 0;
                }
            }
            finally
            {
                // hKey stays 0 when the open fails, so only a handle that was really opened is
                // closed.
                if (hKey != 0)
                {
                    RegCloseKey(hKey);
                }
            }
            Tracer.Launch.Trace("ISUNCFetureEnabled {0}", enabled);
            return enabled;
        }

        /// <summary>
        /// Reads a string flag from the 32-bit registry view and defaults to false; only the exact
        /// text "True", in any letter case, turns native drive mapping on.
        /// </summary>
        private static bool IsNativeMappingEnabled()
        {
            bool enabled = false;
            int hKey = 0;
            try
            {
                // Unlike the UNC flag, this key is opened through the 32-bit view (WOW64_32Key).
                uint status = RegOpenKeyEx(HKEY_LOCAL_MACHINE, "Software\\Obrotro\\ICA Client\\Engine\\Configuration\\Advanced\\Modules\\ClientDrive", 0u, (int)(Reg.QueryValue | Reg.WOW64_32Key), out hKey);
                if (status != 0u)
                {
                    return enabled;
                }
                uint valueType = 0u;
                uint dataSize = 1024u;
                // dataSize is passed in bytes and the StringBuilder capacity in characters; both
                // are 1024, which is enough for the short "True"/"False" text this check expects.
                StringBuilder data = new StringBuilder(1024);
                RegQueryValueStr(hKey, "NativeDriveMapping", 0, ref valueType, data, ref dataSize);
                // Any other content, including an empty builder when the value is absent, counts
                // as disabled.
                enabled = string.Equals(data.ToString(), "True", StringComparison.OrdinalIgnoreCase);
            }
            finally
            {
                if (hKey != 0)
                {
                    RegCloseKey(hKey);
                }
            }
            Tracer.Launch.Trace("IsNativeMappingEnabled {0}", enabled);
            return enabled;
        }

        /// <summary>
        /// Maps a local drive letter back to the client drive it stands for, returning '0' as the
        /// "no mapping" sentinel. For example, if Z: is a network drive connected to a share named
        /// "\\Client\C$", the result is 'C'.
        /// </summary>
        private static char CdmGetOriginalDrive(char DriveLetter)
        {
            const string clientPrefix = "\\\\Client\\";
            // '0' is not a drive letter, so callers can compare against it to detect "leave the
            // path unchanged".
            char originalDrive = '0';
            string drive = DriveLetter.ToString() + ":";
            // Only remote (network) drives can be client drive mappings
            if (GetDriveType(drive) != (int)DriveType.Network)
            {
                return originalDrive;
            }
            // 513 characters gives room for a maximum-length remote name plus its terminator;
            // length is updated in place by the call.
            StringBuilder remoteName = new StringBuilder(513);
            int length = remoteName.Capacity;
            if (WNetGetConnection(drive, remoteName, ref length) == 0)
            {
                string remote = remoteName.ToString();
                // The length check makes sure a character follows the prefix before it is indexed,
                // so a bare "\\Client\" is ignored.
                if (remote.Length > clientPrefix.Length && remote.StartsWith(clientPrefix, StringComparison.Ordinal))
                {
                    originalDrive = remote[clientPrefix.Length];
                }
            }
            return originalDrive;
        }

        /// <summary>
        /// Rewrites only the first character of the path, so the path must be non-empty and must
        /// start with a drive letter; LaunchImpl checks the length before calling.
        /// </summary>
        private static void CheckAndAdjustCDMPath(ref string filePath)
        {
            Tracer.Launch.Trace("CheckAndAdjustCDMPath  path {0} ", filePath);
            char originalDrive = CdmGetOriginalDrive(filePath[0]);
            if (originalDrive != '0')
            {
                // For example "Z:\docs\a.txt", with Z: mapped to the client's C drive, becomes
                // "C:\docs\a.txt"; everything after the first character is kept.
                filePath = originalDrive.ToString() + filePath.Substring(1);
            }
        }

        /// <summary>
        /// Forwards the cancel request for the progress box with this id; it does not touch
        /// launchCount or any resource flags.
        /// </summary>
        public static void CancelLaunch(uint launchBoxId)
        {
            LaunchProgressUI.Cancel(launchBoxId);
        }

        /// <summary>
        /// Decides whether to replace the launch with the Windows Open With dialog for the file's
        /// extension. It returns true only after it has started that dialog, and LaunchImpl then
        /// stops with a failed status. Every failure or "not needed" path returns false so that the
        /// normal launch goes ahead, including any exception, which is caught and logged.
        /// </summary>
        internal static bool FTASwitch(string file)
        {
            using (Tracer.FTA.Block("FTASwitch for {0}", file))
            {
                try
                {
                    // Only the first token of the command line is treated as the file; anything
                    // after it is dropped from both the extension check and the path handed to the
                    // shell.
                    file = Utils.Tokenize(file)[0];
                    string extension = "";
                    // The extension keeps its dot, for example "C:\work\report.docx" gives
                    // ".docx", matching the registry key names used below; a name with no dot
                    // cannot be switched.
                    int dotIndex = file.LastIndexOf('.');
                    if (dotIndex != -1)
                    {
                        extension = file.Substring(dotIndex);
                    }
                    else
                    {
                        return false;
                    }

                    // Opened writable because the loop-prevention timestamp is deleted and written
                    // on this key.
                    using (RegistryKey classKey = Registry.CurrentUser.OpenSubKey("Software\\Classes\\" + extension, true))
                    {
                        if (classKey == null)
                        {
                            Tracer.FTA.Trace("Cannot find HKCU\\...\\{0} abort fta switch", extension);
                            return false;
                        }

                        // A timestamp here means the switcher was started for this extension
                        // earlier; it is removed as soon as it is seen so that it applies to one
                        // following launch only.
                        string choiceTime = (string)classKey.GetValue(STR_DazzleFTAChoiceTime, null);
                        if (choiceTime != null)
                        {
                            Tracer.FTA.Trace("Found {0} = {1}", STR_DazzleFTAChoiceTime, choiceTime);
                            classKey.DeleteValue(STR_DazzleFTAChoiceTime, false);
                            // The value is a file time stored as decimal text; a value that does
                            // not parse throws, and the outer catch then lets the launch go ahead.
                            DateTime shownAt = DateTime.FromFileTime(long.Parse(choiceTime));
                            Tracer.FTA.Trace("FTA choice dialog shown at {0}", shownAt);
                            // If the switcher ran less than Config.FTALoopPreventionTime ago, this
                            // launch most likely came from the dialog itself, so the app runs
                            // instead of reopening the dialog in a loop.
                            if (DateTime.Now - shownAt < Config.FTALoopPreventionTime)
                            {
                                Tracer.FTA.Trace("Abort FTA choice (loop prevention)");
                                return false;
                            }
                        }

                        // The switcher is only offered when this launcher's own ProgID is the
                        // per-user default handler for the extension.
                        string progId = (string)classKey.GetValue("", null);
                        if (progId == null || !progId.StartsWith("Dazzle.", StringComparison.OrdinalIgnoreCase))
                        {
                            Tracer.FTA.Trace("Not default handler => don't show FTA switch");
                            return false;
                        }

                        // The next three checks look for any other registered handler; if none is
                        // found there is nothing to switch to and the app simply runs.
                        bool isSoleHandler = true;
                        using (RegistryKey openWithProgIds = Registry.ClassesRoot.OpenSubKey(extension + "\\OpenWithProgIds", false))
                        {
                            if (openWithProgIds != null)
                            {
                                // Subkeys named with the launcher's default-association prefix or
                                // equal to its own ProgID do not count as other handlers.
                                foreach (string subKeyName in openWithProgIds.GetSubKeyNames())
                                {
                                    if (!subKeyName.StartsWith("DazzleDefaultFTA") && !subKeyName.Equals(progId, StringComparison.OrdinalIgnoreCase))
                                    {
                                        Tracer.FTA.Trace("Not sole handler. Also found PROGID.Key {0}", subKeyName);
                                        isSoleHandler = false;
                                        break;
                                    }
                                }
                                // Same test on value names; the unnamed default value is skipped
                                // as well.
                                foreach (string valueName in openWithProgIds.GetValueNames())
                                {
                                    if (!valueName.StartsWith("DazzleDefaultFTA") && !valueName.Equals(progId, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(valueName))
                                    {
                                        Tracer.FTA.Trace("Not sole handler. Also found PROGID.Value {0}", valueName);
                                        isSoleHandler = false;
                                        break;
                                    }
                                }
                            }
                        }

                        if (isSoleHandler)
                        {
                            // Any subkey under OpenWithList means another application has been
                            // offered for this extension.
                            using (RegistryKey openWithList = Registry.ClassesRoot.OpenSubKey(extension + "\\OpenWithList", false))
                            {
                                if (openWithList != null && openWithList.SubKeyCount > 0)
                                {
                                    Tracer.FTA.Trace("Not sole handler. Also found entry under OpenWithList");
                                    isSoleHandler = false;
                                }
                            }
                        }

                        if (isSoleHandler)
                        {
                            // A machine-wide default ProgID counts as another handler only if it
                            // is not this launcher's and its own ProgID key actually exists.
                            using (RegistryKey extensionKey = Registry.ClassesRoot.OpenSubKey(extension, false))
                            {
                                if (extensionKey != null)
                                {
                                    string defaultProgId = extensionKey.GetValue(null) as string;
                                    // Reads the default value of the extension key under
                                    // HKEY_CLASSES_ROOT.
                                    if (defaultProgId != null && !defaultProgId.StartsWith("DazzleDefaultFTA") && !defaultProgId.Equals(progId, StringComparison.OrdinalIgnoreCase))
                                    {
                                        using (RegistryKey defaultProgIdKey = Registry.ClassesRoot.OpenSubKey(defaultProgId, false))
                                        {
                                            if (defaultProgIdKey != null)
                                            {
                                                Tracer.FTA.Trace("Not sole handler. Also found default value");
                                                isSoleHandler = false;
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Sole handler found: no alternative exists, so the app runs.
                        if (isSoleHandler)
                        {
                            return false;
                        }

                        // A UserChoice subkey or a ProgId value under Explorer's FileExts entry
                        // shows that the user has already picked a handler, so the app runs
                        // without asking.
                        bool userHasChosen = false;
                        using (RegistryKey fileExtsKey = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\FileExts\\" + extension, false))
                        {
                            if (fileExtsKey != null)
                            {
                                using (RegistryKey userChoiceKey = fileExtsKey.OpenSubKey("UserChoice"))
                                {
                                    if (userChoiceKey != null)
                                    {
                                        userHasChosen = true;
                                    }
                                }
                                // The ProgId value is checked only when no UserChoice subkey was
                                // found.
                                if (!userHasChosen && fileExtsKey.GetValue("ProgId", null) != null)
                                {
                                    userHasChosen = true;
                                }
                            }
                        }
                        Tracer.FTA.Trace("User choice from Explorer\\FileExt = {0}", userHasChosen);
                        if (userHasChosen)
                        {
                            Tracer.FTA.Trace("User has made choice -> run app");
                            return false;
                        }

                        Tracer.FTA.Trace("User has not made choice -> show switcher");
                        Tracer.FTA.Trace("Set {0} key to {1}", STR_DazzleFTAChoiceTime, DateTime.Now);
                        // Stored as a file time string so that the parse on the next launch can
                        // read it back.
                        classKey.SetValue(STR_DazzleFTAChoiceTime, DateTime.Now.ToFileTime().ToString());
                    }

                    // rundll32 runs the shell32 OpenAs_RunDLL entry point, which shows the Open
                    // With dialog for the file.
                    string arguments = "shell32.dll,OpenAs_RunDLL " + file;
                    Tracer.FTA.Trace("Reopen file using shell Arguments={0}", arguments);
                    // The launcher's default association is removed first so that it is not
                    // preselected while the dialog is open, and it is put back afterwards.
                    if (Config.EnabledDefaultFTAs)
                    {
                        InstallUtils.RemoveDefaultFileTypeAssociation(extension);
                    }
                    // Output and error are redirected and not read; UseShellExecute must be false
                    // for redirection to be allowed.
                    Process process = Process.Start(new ProcessStartInfo("rundll32.exe")
                    {
                        UseShellExecute = false,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true,
                        Arguments = arguments
                    });
                    if (Config.EnabledDefaultFTAs)
                    {
                        if (process != null)
                        {
                            // Waits at most five seconds before restoring the association; the
                            // dialog may still be open after that.
                            process.WaitForExit(5000);
                        }
                        // CreateSubKey opens the key, or creates it if missing; the association is
                        // recreated only when the FTAShortcut value is present.
                        using (RegistryKey dazzleKey = Registry.CurrentUser.CreateSubKey("Software\\Obrotro\\Dazzle"))
                        {
                            if (dazzleKey != null)
                            {
                                string shortcut = (string)dazzleKey.GetValue("FTAShortcut", null);
                                if (shortcut != null)
                                {
                                    InstallUtils.CreateDefaultFileTypeAssociation(extension, shortcut);
                                }
                            }
                        }
                    }
                    // Signals that the shell now handles the file, so LaunchImpl stops this
                    // launch.
                    return true;
                }
                catch (Exception ex)
                {
                    // Any registry or parse error is logged and treated as "no switch", so the
                    // normal launch continues.
                    Tracer.FTA.Error(ex, "Error on  FTA check");
                    return false;
                }
            }
        }

        /// <summary>
        /// Looks the resource up by id and sets IsLaunching; it returns null when state or id is
        /// null or no resource matches, so callers must check the result.
        /// </summary>
        private static IResource MarkResourceAsLaunching(IGlobalState state, string obrotroId)
        {
            if (state != null && obrotroId != null)
            {
                IResource resource = state.GetResourceById(obrotroId);
                if (resource != null)
                {
                    resource.IsLaunching = true;
                }
                return resource;
            }
            return null;
        }

        /// <summary>
        /// Public entry point: the counter is raised before LaunchImpl runs and lowered in finally,
        /// so IsLaunching stays accurate even when the launch throws.
        /// </summary>
        public static LaunchStatus Launch(IGlobalState state, IList<string> args, bool silent, IResource optResource, ReconnectAction icaReconnectAction, Action postLaunchAction, string strJasonLaunchParam = "")
        {
            try
            {
                Interlocked.Increment(ref launchCount);
                return LaunchImpl(state, args, silent, optResource, icaReconnectAction, postLaunchAction, strJasonLaunchParam);
            }
            finally
            {
                Interlocked.Decrement(ref launchCount);
            }
        }

        /// <summary>
        /// True while at least one Launch call is running on any thread; VolatileRead makes sure
        /// the current counter value is read.
        /// </summary>
        public static bool IsLaunching
        {
            get
            {
                return Thread.VolatileRead(ref launchCount) > 0;
            }
        }

        /// <summary>
        /// Returns all text after the "prelaunch?AD=" marker, or "" when the marker is absent. A
        /// URL ending in "prelaunch?AD=corp&amp;x=1" gives "corp&amp;x=1", because the rest of the
        /// string is kept unparsed.
        /// </summary>
        private static string GetAuthDomainValue(string url)
        {
            string marker = "prelaunch?AD=";
            string domainValue = "";
            int index = url.IndexOf(marker);
            if (index != -1)
            {
                domainValue = url.Substring(index + marker.Length);
            }
            return domainValue;
        }

        /// <summary>
        /// Picks the text encoding named by the charset parameter of a Content-Type header,
        /// defaulting to UTF-8. For "text/plain; charset=utf-16" the parts are "text/plain" and "
        /// charset=utf-16", and the second yields the UTF-16 encoding.
        /// </summary>
        private static Encoding GetEncodingFromContentType(string contentType)
        {
            Encoding encoding = Encoding.UTF8;
            foreach (string part in contentType.Split(';'))
            {
                string[] pair = part.Split('=');
                // Only a part with exactly one '=' counts; the parameter name is compared after
                // trimming and lower-casing, and the first charset found wins. An unknown charset
                // name makes Encoding.GetEncoding throw.
                if (pair.Length == 2 && pair[0].Trim().ToLower() == "charset")
                {
                    encoding = Encoding.GetEncoding(pair[1].Trim());
                    break;
                }
            }
            return encoding;
        }

        /// <summary>
        /// Core launch sequence: parse arguments, check revocation, run the optional
        /// file-association and drive-path steps, optionally start a VPN, then try each launch
        /// method in order. It clears the resource's IsLaunching flag on every failure path shown
        /// here, and on success clears it later through a delayed dispatcher call.
        /// </summary>
        private static LaunchStatus LaunchImpl(IGlobalState state, IList<string> args, bool silent, IResource optResource, ReconnectAction icaReconnectAction, Action postLaunchAction, string strJasonLaunchParam)
        {
            Tracer.Launch.Trace(TraceKind.Trace, "Launch args={0}, state={1} silent={2} res={3}", Utils.DumpList(args), state, silent, optResource);
            // Makes sure installed components are known before any launcher that depends on them
            // is chosen.
            Config.CheckForInstalledComponentsWhenNeeded();

            string appCommandLine;
            string obrotroId;
            IList<LaunchInfo> launchOrder;
            IProvider store;
            string vpnLaunchHint;
            // On a parse or usage failure nothing has been launched, so only the caller's resource
            // flag needs resetting.
            if (!ProcessCommandLine(state, args, silent, out appCommandLine, out launchOrder, out store, out obrotroId, out vpnLaunchHint))
            {
                if (optResource != null)
                {
                    optResource.IsLaunching = false;
                }
                return LaunchStatus.Failed;
            }
            // A resource passed in by the caller decides the store, overriding any store id given
            // with -s.
            if (optResource != null)
            {
                store = optResource.Provider;
            }
            // A revoked app shows its own message and stops here; the helper has already cleared
            // IsLaunching on the resource it found.
            if (CheckAndWarnForRevokedApp(state, optResource, obrotroId))
            {
                return LaunchStatus.Failed;
            }
            if (appCommandLine != null)
            {
                Tracer.Launch.Trace("CommandLine Aguments:{0}", appCommandLine);
            }
            // The Open With switch and the client drive rewrite only happen when the first-use
            // check is enabled and a file or command line was given.
            if (Config.EnableFTACheckOnFirstUse && !string.IsNullOrEmpty(appCommandLine))
            {
                if (FTASwitch(appCommandLine))
                {
                    if (optResource != null)
                    {
                        optResource.IsLaunching = false;
                    }
                    return LaunchStatus.Failed;
                }
                // Client-mapped paths are rewritten only when both the UNC feature and native
                // drive mapping are disabled.
                if (appCommandLine != null && !ISUNCFetureEnabled() && !IsNativeMappingEnabled() && appCommandLine.Length >= 1)
                {
                    CheckAndAdjustCDMPath(ref appCommandLine);
                    Tracer.Launch.Trace("New Path {0}", appCommandLine);
                }
            }
            // When the caller gave no resource, one is looked up by id so that its IsLaunching
            // flag can be shown and later cleared; it may still be null.
            if (optResource == null)
            {
                optResource = MarkResourceAsLaunching(state, obrotroId);
            }

            LaunchResult result = LaunchResult.Error;
            bool vpnFailed = false;
            // The VPN hint is a store URL; the network location for it decides whether a VPN must
            // be started before launching.
            if (!string.IsNullOrEmpty(vpnLaunchHint))
            {
                Tracer.Launch.Trace(TraceKind.Trace, "VPN Launch hint: URL=\"" + vpnLaunchHint + "\"");
                // Twenty attempts with a 2-second sleep after each "deciding" answer, so the wait
                // is at most about 40 seconds before giving up with the location still undecided.
                int retries = 20;
                NetworkLocation location = NetworkLocation.NetworkLocationDeciding;
                // Leaves the loop on the first decided location or on an exception; a failed call
                // keeps the previous location value.
                while (--retries >= 0)
                {
                    try
                    {
                        uint locationValue = 0u;
                        if (AppReceiverDLL.GetNetworkLocationForStore(vpnLaunchHint, ref locationValue))
                        {
                            location = (NetworkLocation)locationValue;
                        }
                        if (location == NetworkLocation.NetworkLocationDeciding)
                        {
                            Tracer.Launch.Trace(TraceKind.Trace, "Network location deciding. retry ({0} togo)", retries);
                            Thread.Sleep(2000);
                        }
                        else
                        {
                            Tracer.Launch.Trace(TraceKind.Trace, "VPN Launch hint: Current Network detected as {0}", location);
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        Tracer.Launch.Trace(TraceKind.Trace, "VPN Launch hint: GetNetworkLocationForStore exception");
                        Tracer.Launch.Error(ex, "VPN Launch hint: GetNetworkLocationForStore exception");
                        break;
                    }
                }

                // Locations treated as inside the network, or still undecided, skip the VPN;
                // location values not listed here fall through without any action.
                switch (location)
                {
                    case NetworkLocation.NetworkLocationDeciding:
                    case NetworkLocation.NetworkLocationLAN:
                    case NetworkLocation.NetworkLocationNone:
                    case NetworkLocation.NetworkLocationVPN:
                        Tracer.Launch.Trace(TraceKind.Trace, "VPN Launch hint: Skipping VPN Launch attempt");
                        break;
                    // Only outside and hotspot networks start a VPN, through
                    // ConnectivityCheck(true).
                    case NetworkLocation.NetworkLocationOutside:
                    case NetworkLocation.NetworkLocationHotspot:
                        Tracer.Launch.Trace(TraceKind.Trace, "VPN Launch hint: Attempting to start VPN");
                        try
                        {
                            // The raw status code is cast to VPNStatus; every success-like status
                            // lets the launch continue.
                            VPNStatus vpnStatus = (VPNStatus)AppReceiverDLL.ConnectivityCheck(true);
                            switch (vpnStatus)
                            {
                                case VPNStatus.AR_STATUS_SUCCESS:
                                case VPNStatus.AR_STATUS_VPN_STARTED:
                                case VPNStatus.AR_STATUS_VPN_CONNECTED:
                                case VPNStatus.AR_STATUS_VPN_LAUNCHED:
                                case VPNStatus.AR_STATUS_VPN_ALREADY_CONNECTED:
                                    Tracer.Launch.Trace(TraceKind.Trace, "VPN Launch hint: VPN Launch attempt successful");
                                    break;
                                // Missing credentials count as a user cancel, so LaunchImpl later
                                // shows no error dialog for it.
                                case VPNStatus.AR_STATUS_VPN_NO_CREDENTIALS:
                                    Tracer.Launch.Trace(TraceKind.Error, "VPN Launch hint: ConnectivityCheck() returned user aborted.");
                                    vpnFailed = true;
                                    result = LaunchResult.Cancelled;
                                    break;
                                default:
                                    Tracer.Launch.Trace(TraceKind.Error, "VPN Launch hint: ConnectivityCheck() returned failure.");
                                    vpnFailed = true;
                                    result = LaunchResult.Error;
                                    break;
                            }
                        }
                        catch (Exception ex)
                        {
                            // An exception marks the VPN as failed while result keeps its initial
                            // Error value.
                            vpnFailed = true;
                            Tracer.Launch.Trace(TraceKind.Trace, "VPN launch hint: AppReceiverDLL.ConnectivityCheck() exception");
                            Tracer.Launch.Error(ex, "VPN Launch hint: AppReceiverDLL.ConnectivityCheck() exception");
                        }
                        break;
                }
            }

            // results keeps one entry per attempt in launch order, and every dialog decision below
            // is made from its contents.
            List<LaunchResult> results = new List<LaunchResult>(launchOrder.Count);
            // When the VPN could not be started no launch method is tried, and results holds only
            // the VPN outcome.
            if (vpnFailed)
            {
                results.Insert(0, result);
                if (optResource != null)
                {
                    optResource.IsLaunching = false;
                }
            }
            else
            {
                // Fallback loop: each LaunchInfo built by ProcessCommandLine is tried in turn
                // until one succeeds or is cancelled. For "-ica A -onlinerade B", B is tried only
                // if A returns neither Success nor Cancelled.
                for (int index = 0; index < launchOrder.Count; index++)
                {
                    LaunchInfo launchInfo = launchOrder[index];
                    Tracer.Launch.Trace(TraceKind.Trace, "Try launch type {0} of {1} = {2}", index, launchOrder.Count, launchInfo.GetType().Name);
                    // Problem reporting is paused during each attempt and completed once after the
                    // whole loop, so a failed attempt followed by a successful one is reported as
                    // a single call.
                    ProblemReporter.SuppressCallComplete();
                    try
                    {
                        // vprefer is passed as true only when the resource prefers it and an
                        // earlier local launch of it succeeded.
                        bool vprefer = false;
                        if (optResource != null && optResource.VPrefer && optResource.IsLocalLaunchSuccessfull)
                        {
                            vprefer = true;
                        }
                        result = launchInfo.DoLaunch(store, state, obrotroId, appCommandLine, icaReconnectAction, optResource, strJasonLaunchParam, vprefer);
                    }
                    catch (Exception ex)
                    {
                        Tracer.Launch.Trace(TraceKind.Error, "Launch (sub)attempt failed {0}", ex.Message);
                        Tracer.Launch.Error(ex, "Exception detail");
                        result = LaunchResult.Error;
                    }
                    ProblemReporter.EnableCallComplete();
                    // Index equals the current list length here, so Insert appends.
                    results.Insert(index, result);
                    // Cancelled stops the loop as well as Success, so the user is not asked again
                    // by a fallback launcher.
                    if (result == LaunchResult.Success || result == LaunchResult.Cancelled)
                    {
                        break;
                    }
                }

                // result holds the last attempt, and the loop stops on Success, so this runs
                // exactly when some attempt succeeded.
                if (postLaunchAction != null && result == LaunchResult.Success)
                {
                    postLaunchAction();
                }
                if (optResource != null)
                {
                    // After a success the launching flag is cleared after a three-second delay on
                    // the state's dispatcher, which requires state to be non-null here; on failure
                    // it is cleared at once.
                    if (results.Contains(LaunchResult.Success))
                    {
                        ResourceUtils.ClearLaunchAfterDelay(optResource, state.Dispatcher.DispatcherObject, TimeSpan.FromSeconds(3d));
                    }
                    else
                    {
                        optResource.IsLaunching = false;
                    }
                }
            }

            // Note the error before CallComplete so that the completed call is reported as failed.
            if (!results.Contains(LaunchResult.Success))
            {
                ProblemReporter.NoteError();
            }
            ProblemReporter.CallComplete();

            // Only one dialog is shown, chosen in this fixed priority order, and none when silent,
            // when any attempt succeeded, or when any attempt was cancelled.
            if (!silent && !results.Contains(LaunchResult.Success) && !results.Contains(LaunchResult.Cancelled))
            {
                if (results.Contains(LaunchResult.NoCredentials))
                {
                    CustomMessageBox.MessageBoxProvider.ShowTopMost(CommonResource.NoCredentialsSupplied, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
                else if (results.Contains(LaunchResult.CouldNotContactStore) && store != null)
                {
                    CustomMessageBox.MessageBoxProvider.ShowTopMost(CommonResource.CouldNotStartApp, string.Format(CommonResource.FarmUnReachable, store.FriendlyName), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
                else if (results.Contains(LaunchResult.CouldNotFindStore))
                {
                    CustomMessageBox.MessageBoxProvider.ShowTopMost(CommonResource.StoreNotFound, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
                else if (results.Contains(LaunchResult.MissingSoftware))
                {
                    LaunchUtils.Extensions.WarnNoClient(false, optResource != null ? optResource.ExtensionClientTypes : null);
                }
                else if (results.Contains(LaunchResult.NotDownloaded) && results.Count == 1)
                {
                    // NotDownloaded gets its own message only when it is the sole result; mixed
                    // with other failures it falls through to the checks below.
                    CustomMessageBox.MessageBoxProvider.ShowTopMost(CommonResource.NotDownloaded, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
                else if (results.Contains(LaunchResult.CertificateError))
                {
                    CustomMessageBox.MessageBoxProvider.ShowTopMost(CommonResource.LaunchFailedCertificate, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
                else if (results.Contains(LaunchResult.PassthroughClientError))
                {
                    CustomMessageBox.MessageBoxProvider.ShowTopMost(string.Format(CommonResource.LaunchCurrentDesktop, optResource != null ? optResource.FriendlyName : obrotroId), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
                else if (results.Contains(LaunchResult.SessionLimitExceeded))
                {
                    MessageBox.Show(CommonResource.SessionExceeded, CommonResource.MessageBoxProvider_Show_Obrotro_Receiver, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
                else if ((optResource != null && SubscriptionStateUtils.IsRemovedFromProvider(optResource.State)) || results.Contains(LaunchResult.AppRemoved))
                {
                    // Depending on Config.AskToRemoveResourcesOnLaunch, the user is either asked
                    // whether to remove an unavailable app or only told; answering Yes returns
                    // FailedRemoveResource so the caller can remove it.
                    if (Config.AskToRemoveResourcesOnLaunch)
                    {
                        if (CustomMessageBox.MessageBoxProvider.Show(string.Format(CommonResource.LaunchFailedAppUnavailableRemove, optResource != null ? optResource.FriendlyName : obrotroId), MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
                        {
                            return LaunchStatus.FailedRemoveResource;
                        }
                    }
                    else
                    {
                        CustomMessageBox.MessageBoxProvider.Show(string.Format(CommonResource.LaunchFailedAppUnavailable, optResource != null ? optResource.FriendlyName : obrotroId), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                }
                else
                {
                    MessageBox.Show(CommonResource.LaunchFailed, CommonResource.MessageBoxProvider_Show_Obrotro_Receiver, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }

            // Any success among the attempts counts as success, even if earlier attempts failed.
            if (!results.Contains(LaunchResult.Success))
            {
                return LaunchStatus.Failed;
            }
            return LaunchStatus.Succeeded;
        }

        /// <summary>
        /// Returns true and shows a message when the app is revoked on the server; the message is
        /// shown even for silent launches. The lookup by id only changes the local parameter, so
        /// the caller's variable is not updated.
        /// </summary>
        private static bool CheckAndWarnForRevokedApp(IGlobalState state, IResource optResource, string obrotroId)
        {
            if (optResource == null && state != null && obrotroId != null)
            {
                optResource = state.GetResourceById(obrotroId);
            }
            // Clearing IsLaunching here means callers can return at once without further cleanup.
            if (optResource != null && optResource.ServerState == ServerSubscriptionState.Revoked)
            {
                optResource.IsLaunching = false;
                CustomMessageBox.MessageBoxProvider.ShowTopMost(CommonResource.Launch_AppIsRevoked, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Parses launch flags into out values. Each method flag adds one LaunchInfo, in the order
        /// given, and that order becomes the fallback order. Flags that take a value consume the
        /// next argument. Returns false on an unknown flag when not silent, or when no launch
        /// method was given, showing a usage error unless silent.
        /// </summary>
        private static bool ProcessCommandLine(IGlobalState state, IList<string> args, bool silent, out string appCommandLine, out IList<LaunchInfo> launchOrder, out IProvider store, out string obrotroId, out string vpnLaunchHint)
        {
            string storeId = null;
            launchOrder = new List<LaunchInfo>();
            appCommandLine = null;
            store = null;
            obrotroId = null;
            vpnLaunchHint = null;
            ContentLaunchInfo contentInfo = null;

            // For example "-s S1 -ica -preLaunch App1 -onlinerade R1" gives store id S1 and the
            // launch order [IcaLaunchInfo(App1, prelaunch), RadeOnlineLaunchInfo(R1)].
            for (int index = 0; index < args.Count; index++)
            {
                // The store id is only recorded here and resolved after the loop, so the position
                // of -s among the flags does not matter.
                if (args[index] == "-s")
                {
                    index++;
                    storeId = args[index];
                }
                else if (args[index] == "-g2m")
                {
                    launchOrder.Add(new GotoMeetingLaunchInfo());
                }
                else if (args[index] == "-ica")
                {
                    // An optional "-preLaunch" between -ica and its id marks the session as a
                    // pre-launch; the id is then the argument after it.
                    index++;
                    bool isPreLaunch = false;
                    if (args[index] == "-preLaunch")
                    {
                        Tracer.Launch.Trace("ProcessCommandLine: Commandline has prelaunch tag");
                        isPreLaunch = true;
                        index++;
                    }
                    // IsPreLaunch is passed on to the ICA runner by IcaLaunchInfo.DoLaunch.
                    launchOrder.Add(new IcaLaunchInfo { Id = args[index], IsPreLaunch = isPreLaunch });
                }
                else if (args[index] == "-content")
                {
                    index++;
                    contentInfo = new ContentLaunchInfo { Url = args[index] };
                    launchOrder.Add(contentInfo);
                }
                else if (args[index] == "-ssoUrl")
                {
                    // -ssoUrl attaches to the most recent -content entry and then forgets it, so a
                    // second -ssoUrl without a new -content is consumed and ignored.
                    index++;
                    if (contentInfo != null)
                    {
                        contentInfo.SSOUrl = args[index];
                        contentInfo = null;
                    }
                }
                else if (args[index] == "-offlinerade")
                {
                    index++;
                    launchOrder.Add(new RadeOfflineLaunchInfo { Id = args[index] });
                }
                else if (args[index] == "-onlinerade")
                {
                    index++;
                    launchOrder.Add(new RadeOnlineLaunchInfo { Id = args[index] });
                }
                else if (args[index] == "-file")
                {
                    index++;
                    appCommandLine = args[index];
                }
                else if (args[index] == "-ObrotroID")
                {
                    index++;
                    obrotroId = args[index];
                }
                else if (args[index] == "-cmdline")
                {
                    // Everything after -cmdline becomes the application command line, and parsing
                    // stops, so later arguments are never read as flags.
                    if (index + 1 < args.Count)
                    {
                        appCommandLine = Utils.ToArgList(args, index + 1);
                    }
                    break;
                }
                else if (args[index] == "-vpn")
                {
                    index++;
                    vpnLaunchHint = args[index];
                }
                else if (!silent)
                {
                    // In silent mode unknown arguments are skipped instead of aborting.
                    ShowUsageErrorMessage(args[index]);
                    return false;
                }
            }

            // Resolved through state; an id with no matching provider leaves store null, and
            // store-based launchers then return CouldNotFindStore.
            if (storeId != null)
            {
                store = state.GetProviderById(storeId);
            }
            // A command line with no launch method is a usage error even when every flag in it was
            // valid.
            if (launchOrder.Count == 0)
            {
                if (!silent)
                {
                    ShowUsageErrorMessage(null);
                }
                return false;
            }
            return true;
        }

        private static void ShowUsageErrorMessage(string parameter)
        {
            Tracer.Launch.Error("A usage error occured when launching this app. The issue was with parameter {0}", parameter);
            CustomMessageBox.MessageBoxProvider.ShowTopMost(CommonResource.LaunchFailedInternalError, MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        /// <summary>
        /// One launch method in the fallback list. LaunchImpl always calls the overload that takes
        /// a reconnect action; the default implementation drops the reconnect action and vprefer
        /// and forwards to the abstract overload, which every subclass implements.
        /// </summary>
        public abstract class LaunchInfo
        {
            internal abstract LaunchResult DoLaunch(IProvider store, IGlobalState state, string obrotroId, string appCommandLine, IResource optResource, string strJasonLaunchParam, bool vprefer = false);
            /// <summary>
            /// Calls the short overload without vprefer, so that overload sees its default of
            /// false.
            /// </summary>
            internal virtual LaunchResult DoLaunch(IProvider store, IGlobalState state, string obrotroId, string appCommandLine, ReconnectAction icaReconnectAction, IResource optResource, string strJasonLaunchParam, bool vprefer = false)
            {
                return DoLaunch(store, state, obrotroId, appCommandLine, optResource, strJasonLaunchParam);
            }
        }

        /// <summary>
        /// Launches through GoToMeetingLaunch with the application command line only; store, state
        /// and ids are not used.
        /// </summary>
        public class GotoMeetingLaunchInfo : LaunchInfo
        {
            internal override LaunchResult DoLaunch(IProvider store, IGlobalState state, string obrotroId, string appCommandLine, IResource optResource, string strJasonLaunchParam, bool vprefer = false)
            {
                return GoToMeetingLaunch.Launch(appCommandLine);
            }
        }

        /// <summary>
        /// Session launch that needs a store; Id is the published app id from the -ica flag.
        /// </summary>
        public class IcaLaunchInfo : LaunchInfo
        {
            public string Id { get; set; }
            public bool IsPreLaunch { get; set; }

            /// <summary>
            /// Forwards to the full overload with a null reconnect action and keeps vprefer, unlike
            /// the base class.
            /// </summary>
            internal override LaunchResult DoLaunch(IProvider store, IGlobalState state, string obrotroId, string appCommandLine, IResource optResource, string strJasonLaunchParam, bool vprefer=false)
            {
                return DoLaunch(store, state, obrotroId, appCommandLine, null, optResource, strJasonLaunchParam, vprefer);
            }

            internal override LaunchResult DoLaunch(IProvider store, IGlobalState state, string obrotroId, string appCommandLine, Program.ReconnectAction icaReconnectAction, IResource optResource, string strJasonLaunchParam, bool vprefer=false)
            {
                // Without a resolved store nothing is launched and CouldNotFindStore is returned,
                // which can select the "store not found" dialog.
                if (store != null)
                {
                    return ICARunner.Launch(store, state, Id, obrotroId, appCommandLine, icaReconnectAction, IsPreLaunch, strJasonLaunchParam,vprefer);
                }
                return LaunchResult.CouldNotFindStore;
            }
        }

        /// <summary>
        /// Online launch of the app named by Id through its store; it fails with CouldNotFindStore
        /// when no store was resolved.
        /// </summary>
        public class RadeOnlineLaunchInfo : LaunchInfo
        {
            public string Id { get; set; }

            internal override LaunchResult DoLaunch(IProvider store, IGlobalState state, string obrotroId, string appCommandLine, IResource optResource, string strJasonLaunchParam, bool vprefer = false)
            {
                var internalName = Id;
                if (store != null)
                {
                    return RadeLaunch.LaunchOnline(store, internalName, obrotroId, appCommandLine);
                }
                return LaunchResult.CouldNotFindStore;
            }
        }

        /// <summary>
        /// Offline launch by Id; it does not need a store unless configuration turns it into an
        /// online launch.
        /// </summary>
        public class RadeOfflineLaunchInfo : LaunchInfo
        {
            public string Id { get; set; }

            internal override LaunchResult DoLaunch(IProvider store, IGlobalState state, string obrotroId, string appCommandLine, IResource optResource, string strJasonLaunchParam, bool vprefer = false)
            {
                var internalName = Id;
                // With TreatOfflineAppsAsOnline set, the resource id is converted to its id within
                // the provider and launched online, which then requires a store.
                if (Config.TreatOfflineAppsAsOnline)
                {
                    Tracer.Launch.Trace("Downgrade OfflineRade to OnlineRade");
                    var internalId = ResourceUtils.IdWithinProviderFromRID(internalName);
                    if (store != null)
                    {
                        return RadeLaunch.LaunchOnline(store, internalId, obrotroId, appCommandLine);
                    }
                    return LaunchResult.CouldNotFindStore;
                }
                // Default path: launches the offline app directly by its Id with no store.
                return RadeLaunch.LaunchOffline(internalName, appCommandLine);
            }
        }

        /// <summary>
        /// Opens published content by URL. An optional SSO request can replace the URL, resources
        /// marked by keyword get user and machine details appended, and the final URL is opened
        /// only if configuration allows its scheme.
        /// </summary>
        public class ContentLaunchInfo : LaunchInfo
        {
            public string Url { get; set; }
            public string SSOUrl { get; set; }
            internal override LaunchResult DoLaunch(IProvider store, IGlobalState state, string obrotroId, string appCommandLine, IResource optResource, string strJasonLaunchParam, bool vprefer = false)
            {
                string url = Url;
                IEnumerable<string> headers = null;
                string domainValue = "";
                
                // The SSO step asks the server, through an authenticating connection, for a
                // replacement URL for the content; any failure in this step aborts the launch.
                if (!String.IsNullOrEmpty(SSOUrl))
                {
                    Tracer.Launch.Trace(TraceKind.Trace, "Content SSO URL provided: " + SSOUrl);

                    try
                    {
                        // The authenticating service wraps the basic web service and uses the auth
                        // connection to authenticate its requests.
                        IAuthManagerConnection con = AuthManager.CreateConnection();
                        DeliveryServicesClient.DeliveryServices.BasicDeliveryWebService basicWebService = new DeliveryServicesClient.DeliveryServices.BasicDeliveryWebService();
                        DeliveryServicesClient.DeliveryServices.AuthenticatingDeliveryWebService authDelService = new DeliveryServicesClient.DeliveryServices.AuthenticatingDeliveryWebService(con, basicWebService);

                        domainValue = GetAuthDomainValue(SSOUrl);

                        // GET to the SSO URL with the content URL as the request content and a
                        // header listing client capabilities.
                        DeliveryServicesClient.DeliveryServices.Requests.DSWebRequest mySsoRequest = new DeliveryServicesClient.DeliveryServices.Requests.DSWebRequest(new Uri(SSOUrl));
                        mySsoRequest.Method = DeliveryServicesClient.DeliveryServices.HttpMethod.Get;
                        mySsoRequest.Content = url;
                        mySsoRequest.Headers.Add("X-Obrotro-CWA-Caps", "clipboard_v1,printing_v1,toolbar_v1,download_v1,watermark_v1,proxytraffic_v1");
                        // store.ConfigURL needs a resolved store; a null store throws here and is
                        // reported by the outer catch as CouldNotContactStore.
                        DeliveryServicesClient.DeliveryServices.Responses.DSWebResponse response = authDelService.SendAndReceive(mySsoRequest, true, "Content SSO", store.ConfigURL);

                        // On 200 the response body, decoded with the charset from its
                        // Content-Type, becomes the URL to open, and its headers are kept for the
                        // browser decision below.
                        if (response.Status == HttpStatusCode.OK)
                        {
                            headers = response.GetAllHeaders();
                            Tracer.Launch.Trace(TraceKind.Dump, "All headers :  {0}",headers );

                            Encoding encoding = GetEncodingFromContentType(response.ContentType);
                            // A charset name that Encoding does not know throws, and the outer
                            // catch reports CouldNotContactStore.
                            url = new StreamReader(new MemoryStream(response.Content), encoding).ReadToEnd();
                            Tracer.Launch.Trace(TraceKind.Trace, "Content SSO replacement url is: " + url);
                        }
                        else
                        {
                            // A cancelled request returns Cancelled so that LaunchImpl stops
                            // trying other methods and shows no error.
                            if (response.WasCancelled)
                            {
                                Tracer.Launch.Trace(TraceKind.Error, "Launch cancelled " + response.Status);
                                return LaunchResult.Cancelled;
                            }
                            else
                            {
                                Tracer.Launch.Trace(TraceKind.Error, "Content SSO failed server returned " + response.Status);
                                return LaunchResult.CouldNotContactStore;
                            }
                        }

                        // The trampoline URL is optional: if the call throws, the SSO URL from the
                        // response is kept and the launch goes on.
                        try
                        {
                            string newUrl = url;
                            authDelService.GenerateTrampolineUrlForAuth(url, true, store.ConfigURL, ref newUrl);
                            url = newUrl;
                            Tracer.Launch.Trace(TraceKind.Trace, "Trampoline url from AuthMan: " + newUrl);
                        }
                        catch (Exception ex)
                        {
                            Tracer.Launch.Trace(TraceKind.Trace, "Call to GenerateTrampolineUrlForAuth returned exception, api may not be supported Error:" + ex.Message);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any other failure in the SSO step aborts with CouldNotContactStore,
                        // which can select the "farm unreachable" dialog.
                        Tracer.Launch.Error(ex, "Content SSO failed, abort");
                        return LaunchResult.CouldNotContactStore;
                    }
                }                
                //If it's a Goto Assist resource add the arguments needed to launch it automatically.
                if (state != null)
                {
                    var resource = state.Resources.FirstOrDefault(rr => rr.RID == obrotroId);
                    if (resource != null && resource.Keywords != null && resource.Keywords.Contains("IsGotoAssist;"))
                    {
                        //Add information from users subscription
                        try
                        {
                            // User details come from the first provider only.
                            if (state.Providers != null && state.Providers.Count > 0)
                            {
                                var user = state.Providers[0].GetUserInfo(true);
                                if (user != null)
                                {
                                    if (!string.IsNullOrEmpty(user.DisplayName))
                                    {
                                        string firstName;
                                        string lastName;
                                        // The display name is split at the first space: "A B C"
                                        // gives first name "A" and last name "B C", and a name
                                        // with no space becomes the last name with an empty first
                                        // name.
                                        int ixspace = user.DisplayName.IndexOf(' ');
                                        if (ixspace == -1)
                                        {
                                            firstName = "";
                                            lastName = user.DisplayName;
                                        }
                                        else
                                        {
                                            firstName = user.DisplayName.Substring(0, ixspace);
                                            lastName = user.DisplayName.Substring(ixspace + 1);
                                        }
                                        url = addArg(url, "first_name", firstName);
                                        url = addArg(url, "last_name", lastName);
                                    }

                                    if (!string.IsNullOrEmpty(user.EmailAddress))
                                    {
                                        url = addArg(url, "email", user.EmailAddress);
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Tracer.Launch.Error(e, "Error getting user info");
                        }

                        //Send information about the OS and Receiver as well
                        var asmName = Assembly.GetEntryAssembly().GetName();
                        // OS version, machine name and entry assembly version are appended as
                        // source[...] query arguments after any user details.
                        url = addArg(url, "source[OS]", Environment.OSVersion.VersionString);
                        url = addArg(url, "source[Computer Name]", Environment.MachineName);
                        url = addArg(url, "source[Receiver]", asmName.Version.ToString());
                    }
                }                

                // Any URL whose trimmed text starts with "http" takes this branch, which covers
                // https as well.
                if (url.Trim().StartsWith("http") || url.Trim().StartsWith("https"))
                {
                    Tracer.Launch.Trace(TraceKind.Trace, "URL is http or https.");
                    if (Config.PublishSafeContent)
                    {
                        Tracer.Launch.Trace(TraceKind.Trace, "PublishSafeContent is set.");
                        // headers is null when no SSO was done; the helper decides from them
                        // whether to use the built-in browser or the system default handler.
                        if (CtxBrowserHelper.IsBrowserLaunchAllowed(headers))
                        {
                            Tracer.Launch.Trace(TraceKind.Trace, "Launch browser with passed URL.");                            
                            CtxBrowserHelper.LaunchBrowser(optResource, store, url,obrotroId,domainValue);
                        }
                        else
                        {
                            Tracer.Launch.Trace(TraceKind.Trace, "New process is started with URL.");
                            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
                        }
                    }
                    else
                    {
                        Tracer.Launch.Trace(TraceKind.Trace, "PublishSafeContent is not set.");
                        MessageBox.Show(String.Format(CommonResource.DisabledPublishedContent,url), CommonResource.MessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        // Disabled content returns Cancelled rather than an error, so LaunchImpl
                        // shows no second dialog after this message.
                        return LaunchResult.Cancelled;
                    }
                }
                else
                {
                    Tracer.Launch.Trace(TraceKind.Trace, "URL is not http or https.");
                    // Non-HTTP targets, such as file paths, are opened through the shell only when
                    // unsafe content is enabled.
                    if (Config.PublishUnsafeContent)
                    {
                        Tracer.Launch.Trace(TraceKind.Trace, "PublishUnSafeContent is set. New process is started with URL.");
                        Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
                    }
                    else
                    {
                        Tracer.Launch.Trace(TraceKind.Trace, "PublishUnSafeContent is not set.");
                        MessageBox.Show(String.Format(CommonResource.DisabledPublishedContent, url), CommonResource.MessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return LaunchResult.Cancelled;
                    }
                }
                // Success here means the browser or shell was started, not that the content
                // opened.
                return LaunchResult.Success;
            }

            /// <summary>
            /// URL-encodes name and value and appends them as a query argument, using '?' if the
            /// URL has none yet and '&amp;' otherwise. For example, ("a/b", "source[OS]", "Win 10")
            /// gives "a/b?source%5bOS%5d=Win+10".
            /// </summary>
            private static string addArg(string url, string name, string value)
            {
                name = System.Web.HttpUtility.UrlEncode(name);
                value = System.Web.HttpUtility.UrlEncode(value);
                // Only the presence of '?' is checked, so a URL with a fragment gets the argument
                // added after the fragment.
                if (url.IndexOf('?') == -1)
                {
                    url += "?";
                }
                else
                {
                    url += "&";
                }
                return url + name + "=" + value;
            }
        }

        /// <summary>
        /// Overall launch outcome returned by Launch; FailedRemoveResource is returned only when
        /// the user agreed to remove an unavailable app.
        /// </summary>
        public enum LaunchStatus
        {
            Failed = 0,
            Succeeded = 1,
            FailedRemoveResource = 2,
        }

        /// <summary>
        /// Callback handed to the ICA runner through IcaLaunchInfo; other launch methods ignore it.
        /// </summary>
        public delegate ReconnectStatus ReconnectAction(IProvider store, string internalName);

        /// <summary>
        /// Flag values matching the Win32 registry access rights; the registry helpers above
        /// combine QueryValue with a WOW64 flag to choose the 64-bit or 32-bit registry view.
        /// </summary>
        public enum Reg
        {
            QueryValue = 1,
            SetValue = 2,
            CreateSubKey = 4,
            EnumerateSubKeys = 8,
            Notify = 16,
            CreateLink = 32,
            WOW64_32Key = 512,
            WOW64_64Key = 256,
            WOW64_Res = 768,
            Read = 131097,
            Write = 131078,
            Execute = 131097,
            AllAccess = 983103,
        }
    }
}
