/*
 * Works out which version of each streamed package is installed locally or offered remotely, and
 * removes local packages that resources no longer need. The installed-package list comes from the
 * native RadePnaDLL enumeration as OfflineAppData keyed by case-insensitive ustring RIDs. The
 * package folder is resolved to a .profile file, loaded from disk or over HTTP. Its Target
 * elements are matched against the local OS code and service pack, computed once in the static
 * constructor, and the user's language ID. Versions are cached per profile path until
 * ClearVersionCache is called. A result of 0 means not present or not reachable; -1 means the
 * profile failed to load or no Target matched.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;
using Dazzle.Install.Env;
using System.Diagnostics;
using System.Net;
using Dazzle.DB;
using Dazzle.Model;



namespace Dazzle.Streaming {
    // Rade Utilities

    public static class RadeUtils {
        #region default args

        /// <summary>
        /// Runs once at type initialisation, so the OS code and service-pack bit are fixed for the
        /// process. The service pack becomes a single bit: SP 3 gives 1u &lt;&lt; 2 = 4, and SP 0
        /// gives 0.
        /// </summary>
        static RadeUtils() {
            int servicePack;
            LocalOSID = GetLocalOSCode(out servicePack);
            if (servicePack > 0) {
                // A service-pack value above 32 would shift past the width of uint, so servicePack
                // is expected to stay small.
                LocalOSServicePack_Encoded = 1u << (servicePack - 1);
            } else {
                LocalOSServicePack_Encoded = 0;
            }
            Tracer.Rade.Trace("Local OS ServicePack encoded={0}",  LocalOSServicePack_Encoded);

        }
        #endregion


        #region Categories
        /// <summary>
        /// Convenience overload that takes a fresh snapshot of the offline packages and always
        /// rereads the profile rather than using the version cache.
        /// </summary>
        internal static int GetLocalVersion(IResource resource) {
            Dictionary<ustring, OfflineAppData> offlineInfo = GetOfflineAppData();
            return GetLocalVersion(resource, offlineInfo, false);

        }
        
        /// <summary>
        /// Returns 0 when the snapshot is null or the RID is not installed. Otherwise it returns
        /// the version parsed from the package's local profile, which can be -1 when no Target
        /// matches. The caller can pass one snapshot for many resources to avoid repeated native
        /// enumeration.
        /// </summary>
        internal static int GetLocalVersion(IResource resource, Dictionary<ustring, OfflineAppData> offlineInfo, bool fromCache) {
            if (offlineInfo == null) {
                return 0;
            }

            using (Tracer.Rade.Block("GetLocalVersion {0}", resource)) {


                string RID = resource.RID;

                // Lookup is case-insensitive because the key is wrapped in ustring, whose hash and
                // equality use the lowercased text.
                if (!offlineInfo.ContainsKey(new ustring(RID))) {
                    Tracer.Rade.Trace("could not read version. Treat as not present (v=0)");
                    return 0;
                }

                // GetProfilePath may return null, and GetVersion turns that into 0.
                int ver = GetVersion(GetProfilePath(offlineInfo[new ustring(RID)].LocalPackageFolder), fromCache);
                Tracer.Rade.Trace("return {0}", ver);
                
                return ver;
            }
        }

        /// <summary>
        /// For a folder such as C:\pkgs\App, this first tries C:\pkgs\App\App.profile. If that file
        /// is absent, it takes the first file in the directory listing whose name ends in
        /// ".profile". It returns null when none exists or the listing throws.
        /// </summary>
        private static string GetProfilePath(string packageFolder) {
            string local = Path.Combine(packageFolder, Path.GetFileName(packageFolder)+".profile");
            if (File.Exists(local)) {
                return local;

            } else {
                string pfile=null;
                try {
                    string[] files = Directory.GetFiles(packageFolder);
                    foreach (string file in files) {
                        // The suffix test is case-sensitive, and which file wins among several
                        // depends on the order Directory.GetFiles returns.
                        if (file.EndsWith(".profile")) {
                            pfile = file;
                            break;
                        }
                    }
                } catch (Exception e) {
                    Tracer.Rade.Error(e, "GetProfilePath");
                }
                return pfile;
            }
        }

        /// <summary>
        /// Determines if a package points to a web location, as opposed to a network location.
        /// </summary>
        internal static bool IsWebPackage(string remotePackageLocation) {
            // Any location with the "http" prefix counts as web, so "https" locations are
            // included; everything else is treated as a file or share path.
            return remotePackageLocation.StartsWith("http");
        }
        

        /// <summary>
        /// A null path yields 0. With fromCache false the profile is always reloaded and the cache
        /// entry overwritten. With fromCache true a previously stored value, including -1, is
        /// returned without reloading. Keys are the exact path strings, so two spellings of the
        /// same path cache separately.
        /// </summary>
        internal static int GetVersion(string profilePath, bool fromCache) {
            using (Tracer.Rade.Block("GetVersion {0}", profilePath)) {
                if (profilePath == null) {
                    return 0;
                }
                int ver;
                if (!fromCache || !versionCache.TryGetValue(profilePath, out ver)) {
                    ver = GetVersionUncached(profilePath);
                    versionCache[profilePath] = ver;
                }
                return ver;

            }
        }

        

        /// <summary>
        /// Loads the profile XML from an HTTP response or a file path. Targets are tried in
        /// document order and the first one that matches the local OS, service pack and language
        /// supplies the version. Every failure is logged and returns -1.
        /// </summary>
        private static int GetVersionUncached(string profilePath) {
            // The language ID is refreshed here, before any Target is matched, because
            // GetVersionIfTargetMatches reads it; cached lookups do not refresh it.
            UserLocalLanguageID = OsUtils.GetUserDefaultLangID();

            try {

                XmlDocument doc = new XmlDocument();
                // With no resolver, the XmlDocument does not fetch external resources such as DTDs
                // referenced by the profile.
                doc.XmlResolver=null;
                try {
                    if (IsWebPackage(profilePath)) {
                        HttpWebRequest request = (HttpWebRequest) WebRequest.Create(profilePath);
                        Utils.UpdateUserAgent(request, false);
                        HttpWebResponse resp = (HttpWebResponse) request.GetResponse();
                        try {
                            // Any status other than 200 is thrown and caught just below, so the
                            // caller sees -1, the same as an unreadable file.
                            if (resp.StatusCode != HttpStatusCode.OK) {
                                throw new Exception("GetVersion: HTTP error: " + resp.StatusCode);
                            }

                            doc.Load(resp.GetResponseStream());
                        } finally {
                            resp.Close();
                        }
                    } else {
                        doc.Load(profilePath);
                    }
                } catch (Exception ex) {
                    Tracer.Rade.Error(ex, "Profile load failed for {0}", profilePath);
                    return -1;
                }

                // An unknown local OS can match no Target, so the document is loaded but not
                // searched.
                if (LocalOSID == RadeOSCode.TGTOS_UNKNOWN) {
                    return -1;
                }
                // We want to parse the xml nodes
                foreach (XmlNode targetNode in doc.GetElementsByTagName("Target")) {
                    // -1 from a Target means "not this one", so the loop moves on to the next
                    // Target.
                    int ver = GetVersionIfTargetMatches((XmlElement) targetNode);
                    if (ver != -1) {
                        return ver;
                    }
                }
            } catch (Exception ex) {
                Tracer.Rade.Error(ex, "GetVersion failed: Path: {0}", profilePath);
            }
            return -1;
        }

        /// <summary>
        /// A Target applies only if two tests pass. First, the first OS entry whose Enum equals the
        /// local code must have the local service-pack bit set in its ServicePacks mask. Second,
        /// Languages must be empty or contain a matching language ID. Only then is Ver parsed; any
        /// exception, such as a missing OSes element or a non-numeric Ver, gives -1.
        /// </summary>
        private static int GetVersionIfTargetMatches(XmlElement targetEl) {
            try {
                // check os
                XmlElement osesEl = GetChildByName(targetEl, "OSes");
                bool found = false;
                // GetElementsByTagName searches all descendants of OSes, not only its direct
                // children.
                foreach (XmlNode node in osesEl.GetElementsByTagName("OS")) {
                    string os = GetValueFromElement((XmlElement) node, new string[] { "Enum" });
                    string spstr = GetValueFromElement((XmlElement) node, new string[] { "ServicePacks" });

                    try {
                        // A missing Enum or ServicePacks value makes Parse or Trim throw, and the
                        // inner catch skips that OS entry.
                        int val = int.Parse(os);
                        spstr = spstr.Trim();

                        // HexNumber parsing does not accept a "0x" prefix, so it is removed first;
                        // "0x0C" and "0C" both give 12.
                        if (spstr.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) {
                            spstr = spstr.Substring(2); // skip hex encoding
                        }
                        uint sp = uint.Parse(spstr,
                            System.Globalization.NumberStyles.HexNumber);


                        if (val == ((int) LocalOSID)) {
                            // With local SP 3 (bit 4), a mask of 0x0C (12) passes because 12 & 4
                            // == 4, while 0x03 fails. With SP 0 the encoded bit is 0, so any mask
                            // passes.
                            if ((sp & LocalOSServicePack_Encoded) == LocalOSServicePack_Encoded) {
                                
                                Tracer.Rade.Trace(TraceKind.Debug,"Found matching OS entry {0} sp {1}", os, spstr);
                                found = true;
                            }
                            // The first entry with the local OS code decides the outcome: a
                            // service-pack mismatch here still ends the search, and later entries
                            // with the same code are not examined.
                            break;
                        }
                    } catch (Exception) {
                        // probably bad version value. skip to the next.
                        Tracer.Rade.Trace("failed to parse OSEnum value: {0} skip", os);

                    }

                }
                
                if (!found) {
                    return -1;
                }

                string langsStr = GetValueFromElement(targetEl, "Languages");

                if (langsStr == null || langsStr == "") {
                    Tracer.Rade.Trace(TraceKind.Debug,"single entry for all languages");
                    // nothing to do .. keep going.
                } else {

                    // Entries are bare hex language IDs with no prefix stripping. An entry that
                    // fails to parse is logged and skipped rather than failing the Target.
                    string[] bits = langsStr.Split(',');
                    bool langFound = false;

                    foreach (string lang in bits) {
                        try {
                            uint val = uint.Parse(lang, System.Globalization.NumberStyles.HexNumber);
                            // For user ID 0x409, primary is 0x409 & 0x3FF = 0x09 and sub is 0x409
                            // >> 10 = 1. An entry of "9" has sub 0 and matches on primary alone.
                            // An entry of "409" must equal the user ID exactly.
                            if (SUBLANGID(val) == 0) {
                                // this entry is language only (no sublanguage).
                                if (PRIMARYLANGID(val) != PRIMARYLANGID(UserLocalLanguageID)) {
                                    // language does not match the user's language
                                    continue;
                                }
                                langFound = true;
                                Tracer.Rade.Trace(TraceKind.Debug,"Found matching lang entry {0}",  val);
                                break;
                                // we found our entry.
                            } else {
                                if (val == UserLocalLanguageID) {
                                    Tracer.Rade.Trace(TraceKind.Debug,"Found matching lang entry {0}",  val);
                                    langFound = true;
                                    break;
                                }

                            }
                        } catch (Exception ex) {
                            Tracer.Rade.Error(ex, "Error matching lang {0}", lang);
                        }





                    }
                    if (!langFound) {
                        return -1;
                    }
                }

                // A Target with no Ver element is treated as non-matching, and the search
                // continues with the next Target.
                string vstr = GetValueFromElement(targetEl, "Ver");
                if (vstr != null) {
                    int ver = int.Parse(vstr);
                    Tracer.Rade.Trace(TraceKind.Debug, "Version is {0}", ver);
                    return ver;
                } else {
                    return -1;
                }
            } catch (Exception ex) {
                Tracer.Rade.Error(ex, "Error parsing rade target");
                return -1;
            }
        }


        /// <summary>
        /// Low 10 bits of a language ID.
        /// </summary>
        private static uint PRIMARYLANGID(uint langcode) {
            return langcode & 0x3FF;
        }

        /// <summary>
        /// Bits above the low 10 of a language ID.
        /// </summary>
        private static uint SUBLANGID(uint langcode) {
            return langcode >> 10;

        }
        #endregion



        /// <summary>
        /// Maps the reported major/minor version, workstation flag and bitness onto a RadeOSCode.
        /// For example, 6.1 workstation 64-bit gives WIN7_64, and 5.2 32-bit gives 2003. It also
        /// hands the raw service-pack number back through the out parameter.
        /// </summary>
        private static RadeOSCode GetLocalOSCode(out int servicePack) {
            bool isWorkstation;
            OsUtils.GetExtendedOSInfo(out isWorkstation, out servicePack);
            bool is64Bit = OsUtils.Is64BitMachine();


            Tracer.Rade.Trace("LocalOS (Raw) OS = {0}:{1} isWS={2} sp={3} 64bit={4}", Environment.OSVersion.Version.Major, Environment.OSVersion.Version.Minor, isWorkstation, servicePack, is64Bit);

            RadeOSCode curOS;
            // For major 5, minor 0 is 2000, minor 2 is 2003, and every other minor value is
            // treated as XP.
            if (Environment.OSVersion.Version.Major == 5) {
                if (Environment.OSVersion.Version.Minor == 0) {
                    curOS = RadeOSCode.TGTOS_WINDOWS_2000_PRO;
                } else if (Environment.OSVersion.Version.Minor == 2) {
                    if (is64Bit) {
                        curOS = RadeOSCode.TGTOS_WINDOWS_2003_64;
                    } else {
                        curOS = RadeOSCode.TGTOS_WINDOWS_2003;
                    }
                } else {
                    if (is64Bit) {
                        curOS = RadeOSCode.TGTOS_WINDOWS_XP_PRO_64;
                    } else {
                        curOS = RadeOSCode.TGTOS_WINDOWS_XP_PRO;
                    }
                }
            } else if (Environment.OSVersion.Version.Major == 6) {
                // Minor 1 is Win7 on workstations and 2008 R2 on servers. Any other 6.x minor
                // value falls to the Vista/2008 branch below.
                if (Environment.OSVersion.Version.Minor == 1) {
                    if (isWorkstation) {
                        if (is64Bit) {
                            curOS = RadeOSCode.TGTOS_WINDOWS_WIN7_64;

                        } else {
                            curOS = RadeOSCode.TGTOS_WINDOWS_WIN7;

                        }
                    } else {
                        if (is64Bit) {
                            curOS = RadeOSCode.TGTOS_WINDOWS_2008_64_R2;
                        } else {
                            // A 32-bit server reporting 6.1 has no code of its own, so it is
                            // mapped to the 32-bit Win7 code.
                            Tracer.Rade.Error("Error determining OS version. Found 2008 R2 32bit. Treat as Win7");
                            curOS = RadeOSCode.TGTOS_WINDOWS_WIN7;
                        }

                    }
                } else {
                    if (isWorkstation) {
                        if (is64Bit) {
                            curOS = RadeOSCode.TGTOS_WINDOWS_VISTA_64;

                        } else {
                            curOS = RadeOSCode.TGTOS_WINDOWS_VISTA;

                        }
                    } else {
                        if (is64Bit) {
                            curOS = RadeOSCode.TGTOS_WINDOWS_2008_64;
                        } else {
                            curOS = RadeOSCode.TGTOS_WINDOWS_2008;

                        }

                    }
                }
            } else if (Environment.OSVersion.Version.Major > 6) {
                // Win7 Workstation's version is 6.1 though.
                if (isWorkstation) {
                    if (is64Bit) {
                        curOS = RadeOSCode.TGTOS_WINDOWS_VISTA_64;

                    } else {
                        curOS = RadeOSCode.TGTOS_WINDOWS_VISTA;

                    }
                } else {
                    if (is64Bit) {
                        curOS = RadeOSCode.TGTOS_WINDOWS_2008_64;
                    } else {
                        curOS = RadeOSCode.TGTOS_WINDOWS_2008;

                    }
                }

            } else {
                // Only major versions below 5 reach this branch. The resulting UNKNOWN code makes
                // every profile lookup return -1.
                Log.Write(EventLogEntryType.Warning, CommonResource.LogMsgFailedToDetermineOS);
                Tracer.Rade.Error("Failed to determine OS");
                curOS = RadeOSCode.TGTOS_UNKNOWN;
            }


            Tracer.Rade.Trace("LocalOS (Processed) OSCode = {0}",
                curOS);
            return curOS;

        }

        /// <summary>
        /// Follows a path of element names one level at a time, each step taking the first direct
        /// child element with that name. It returns null as soon as a step finds nothing, and
        /// returns e itself when no names are given.
        /// </summary>
        private static XmlElement GetChildByName(XmlElement e, params string[] names) {
            for (int i = 0; i < names.Length; i++) {
                bool found = false;
                for (XmlNode node = e.FirstChild; node != null; node = node.NextSibling) {
                    if (node is XmlElement && ((XmlElement)node).Name == names[i]) {
                        e = (XmlElement)node;
                        found = true;
                        break;
                    }
                }
                if (!found) {
                    return null;
                }
            }
            return e;
        }

        /// <summary>
        /// Returns the InnerText of the element at the given child path, or null when the path does
        /// not exist.
        /// </summary>
        private static string GetValueFromElement(XmlElement e, params String[] names) {
            e = GetChildByName(e, names);
            if (e == null) {
                return null;
            }
            return e.InnerText;
        }




        #region rade offline plugin wrapper

        /// <summary>
        /// Managed copy of one native offline-package record. Rid is the dictionary key in every
        /// snapshot, and LocalPackageFolder is where GetProfilePath looks for the .profile.
        /// </summary>
        internal class OfflineAppData {
            public ustring Rid;
            public int Percentage;
            public string LocalPackageFolder;
            public int LicenseDaysLeft;
            public int LicensePeriod;
            public string InitialApp;
            public string FriendlyName;
        }

        /// <summary>
        /// Returns all packages and their status.
        /// Keys are the RIDs of the packages.
        /// </summary>
        internal static Dictionary<ustring, OfflineAppData> GetOfflineStatus() {

            IntPtr arr;
            uint dwCount;
            Dictionary<ustring, OfflineAppData> list = new Dictionary<ustring, OfflineAppData>();
            // A nonzero result returns an empty dictionary. On success the native array of dwCount
            // records must be handed back to RadePNA_OfflineAppsFree once every record has been
            // copied.
            uint hr = RadePnaDLL.RadePNA_OfflineAppsEnum(out arr, out dwCount);
            if (hr == 0) {
                IntPtr cur = arr;
                for (int i = 0; i < dwCount; i++) {
                    RadePnaDLL.RADE_OFFLINE_APP app = new RadePnaDLL.RADE_OFFLINE_APP();
                    // Strings are copied out with PtrToStringUni before the native array is freed,
                    // so the OfflineAppData objects do not point into native memory.
                    Marshal.PtrToStructure(cur, app);
                    OfflineAppData d = new OfflineAppData();

                    d.Percentage = (int) app.dwDownloadPercent;
                    d.Rid = new ustring(Marshal.PtrToStringUni(app.pszBrowserName));
                    d.LocalPackageFolder = Marshal.PtrToStringUni(app.pszPkgLocation);
                    d.LicenseDaysLeft = (int) app.dwLicenseDaysLeft;
                    d.LicensePeriod = (int) app.dwLicensePeriod;
                    d.InitialApp = Marshal.PtrToStringUni(app.pszInitialApp);
                    d.FriendlyName = Marshal.PtrToStringUni(app.pszFriendlyName);
                    // Add throws on a duplicate key. Because keys are ustring, two RIDs that
                    // differ only in case collide, and the exception reaches the caller.
                    list.Add(d.Rid, d);
                    // The native array is walked by the managed size of one struct. ToInt64
                    // keeps the whole pointer in a 64-bit process.
                    cur = new IntPtr(cur.ToInt64() + Marshal.SizeOf(typeof(RadePnaDLL.RADE_OFFLINE_APP)));
                }
                RadePnaDLL.RadePNA_OfflineAppsFree(arr, dwCount);
            }
            return list;

        }

        /// <summary>
        /// returns the remote network location of the .profile for a rade packagerid.
        /// </summary>
        public static string GetRemotePackageLocation(string RID) {
            // Resolves the remote .profile location through the installer; it may be a share path,
            // an http location, or null/empty when the RID is unknown.
            return Installer.GetRadePackage(RID);

        }

        /// <summary>
        /// Gets Offline application package data for a given RID.
        /// </summary>
        public static bool GetOfflineAppData(string RID, out string profleLocation, out string initialApp, out string friendlyName) {
            // Enumerates the native list afresh on every call and does not catch its exceptions. A
            // true result can still carry a null profile path when no .profile file exists in the
            // folder.
            OfflineAppData data;
            if (GetOfflineStatus().TryGetValue(new ustring(RID), out data)) {
                profleLocation = GetProfilePath(data.LocalPackageFolder);
                initialApp = data.InitialApp;
                friendlyName = data.FriendlyName;
                return true;
            } else {
                profleLocation = null;
                initialApp = null;
                friendlyName = null;
                return false;
            }
        }


        /// <summary>
        /// Wraps GetOfflineStatus so that any failure is logged and reported as null rather than
        /// thrown; callers such as GetLocalVersion treat null as "nothing installed".
        /// </summary>
        internal static Dictionary<ustring, OfflineAppData> GetOfflineAppData() {
            Dictionary<ustring, OfflineAppData> offlineData = null;
            try {
                offlineData = GetOfflineStatus();
            } catch  {
                Tracer.Rade.Error("GetOfflineStatus failed");
            }
            return offlineData;
        }


        /// <summary>
        /// Only entries whose RID contains "@@" are considered. Such an entry is deleted only when
        /// a resource with the same RID, compared case-insensitively, is in resourcesToKeep and is
        /// not both a registry-flagged offline app and logically subscribed. Entries no resource
        /// refers to are left alone, and a null resourcesToKeep deletes nothing.
        /// </summary>
        internal static void CleanupUnreferencedPackages(IEnumerable<IResource> resourcesToKeep, Dictionary<ustring,OfflineAppData> offlineData) {
            try {

                // Delete the ones i don't need

                foreach (OfflineAppData d in offlineData.Values) {
                    // security check first
                    if (DazzleRadeEntry(d)) {
                        bool found = false;
                        bool keep = false;

                        if (resourcesToKeep != null) {
                            foreach (IResource r in resourcesToKeep) {
                                if (d.Rid.Equals(r.RID)) {
                                    found = true;
                                    // The first resource with a matching RID decides keep or
                                    // delete, and the loop stops there.
                                    if (IsOfflineRadeApp(r) && SubscriptionStateUtils.IsLogicallySubscribed(r.State)) {
                                        keep = true;
                                        break;
                                    } else {
                                        keep = false;
                                        break;
                                    }

                                }
                            }
                        }

                        if (!keep) {
                            if (found) {
                                Tracer.Rade.Trace(TraceKind.Debug,"RadeDeploy entry {0} safe to remove", d.Rid);
                                DeleteRadeApplication(d);
                            }
                        }

                    }
                }


                
                
            } catch {
                // Any exception during the sweep, including a null offlineData, stops the
                // remaining deletions and is only logged.
                Tracer.Rade.Error("UpdateJobs: Failed to talk to the streaming service");
            }
            

        }

        /// <summary>
        /// The test runs on the lowercased RID, so it is a plain substring check for "@@".
        /// </summary>
        private static bool DazzleRadeEntry(OfflineAppData d) {
            return d.Rid.ToString().Contains("@@");
        }

        /// <summary>
        /// Looks up the offline-app flag through the resource's local registry key.
        /// </summary>
        internal static bool IsOfflineRadeApp(IResource r) {
            return Installer.GetRadeDeployApp_ByReg(r.LocalRegistryKey);
        }

        internal static bool IsOfflineRadeApp_ByReg(string reg) {
            return Installer.GetRadeDeployApp_ByReg(reg);
        }

        
        private static void DeleteRadeApplication(OfflineAppData d) {
            try {
                // The native delete receives the lowercased form of the RID, since ustring stores
                // only that.
                RadePnaDLL.RadePNA_OfflineAppDelete(d.Rid.ToString());
            } catch (Exception e) {
                Tracer.Rade.NetworkError(e, "Remove Rade app failed");
            }
        }
       
        

        #endregion

        #region network version

        /// <summary>
        /// Returns 0 when the package location cannot be reached. Otherwise it reads the remote
        /// profile through the version cache, so later calls return the stored value until
        /// ClearVersionCache runs.
        /// </summary>
        internal static int GetNetworkVersion(string rid, bool foreground) {
            using (Tracer.Rade.Block("GetNetworkVersion {0}", rid)) {
                if (!ConnectToPackageShare(rid, foreground, false)) {
                    return 0;
                }

                int ver = GetVersion(GetRemotePackageLocation(rid), true);
                Tracer.Rade.Trace("return version={0}", ver);
                return ver;
            }
        }

        /// <summary>
        /// Returns false for an unknown RID. Web locations need no share connection and succeed at
        /// once; share paths are connected with the foreground and force flags passed through.
        /// </summary>
        internal static bool ConnectToPackageShare(string rid, bool foreground, bool force) {
            string remoteLocation = GetRemotePackageLocation(rid);
            if (string.IsNullOrEmpty(remoteLocation)) {
                return false;
            }
            if (IsWebPackage(remoteLocation)) {
                return true; // no need to connect to share for web
            }
            return NetworkShare.Connect(remoteLocation, foreground, force);
        }
        #endregion

        /// <summary>
        /// Forces the next cached GetVersion call for every path to reload its profile.
        /// </summary>
        internal static void ClearVersionCache() {
            versionCache.Clear();
        }

        #region privates

        /// <summary>
        /// Not readonly: it is reassigned at the start of each uncached profile load and read
        /// during Target matching.
        /// </summary>
        private static uint UserLocalLanguageID;
        /// <summary>
        /// One bit for the local service pack, or 0 when there is none; it is compared against each
        /// OS entry's ServicePacks mask.
        /// </summary>
        private static readonly uint LocalOSServicePack_Encoded;
        /// <summary>
        /// Set once by GetLocalOSCode; UNKNOWN disables all profile matching.
        /// </summary>
        private static readonly RadeOSCode LocalOSID;
        /// <summary>
        /// Maps a profile path or URL to its last parsed version, including -1 results.
        /// </summary>
        private static readonly IDictionary<string, int> versionCache = new Dictionary<string,int>();

        /// See the sdk mshelp RadePnaGetKey for info on the numbers
        private enum RadeOSCode : int {
            /// <summary>
            /// Values are numbered from 0 in declaration order and compared with the integer Enum
            /// in profiles, so the order and numbering must stay as they are.
            /// </summary>
            TGTOS_UNKNOWN = 0,
            TGTOS_WINDOWS_2000_PRO,
            TGTOS_WINDOWS_XP_PRO,
            TGTOS_WINDOWS_XP_PRO_64,
            TGTOS_WINDOWS_2003,
            TGTOS_WINDOWS_2003_64,
            TGTOS_WINDOWS_VISTA,
            TGTOS_WINDOWS_VISTA_64,
            TGTOS_WINDOWS_2008,
            TGTOS_WINDOWS_2008_64,
            TGTOS_WINDOWS_WIN7,
            TGTOS_WINDOWS_WIN7_64,
            TGTOS_WINDOWS_2008_64_R2
        }
        #endregion


    }
    /// <summary>
    /// Represents a case insensitive string.
    /// </summary>
    internal class ustring {
        /// <summary>
        /// Holds only the lowercased text; the original casing is not kept.
        /// </summary>
        private readonly string s;

        /// <summary>
        /// Lowercases with the invariant culture, so equality and hashing do not depend on the
        /// current culture; a null argument throws.
        /// </summary>
        internal ustring(string s) {
            this.s = s.ToLowerInvariant();
        }

        public override bool Equals(object obj) {
            // Compares equal to another ustring or to a plain string with the same lowercased
            // text.
            return ((obj is ustring) && Equals(obj as ustring) || ((obj is string) && Equals(obj as string)));
        }

        public bool Equals(string other) {
            return other != null && other.ToLowerInvariant().Equals(s);
        }

        public bool Equals(ustring other) {
            return other != null && other.s == s;
        }

        /// <summary>
        /// The hash comes from the lowercased text, so "ABC" and "abc" land on the same dictionary
        /// key.
        /// </summary>
        public override int GetHashCode() {
            return s.GetHashCode();
        }

        public override string ToString() {
            return s;
        }
    }
}
