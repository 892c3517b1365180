/*
 * Drives RadeDeployDownloader through deploy, failure and retry, refresh, and uninstall on
 * packages written into a temporary folder made for each run, and checks how RadeUtils reads
 * profile versions. Each app is a subscribed resource marked offline, and its provider maps its
 * RID to a .profile path. Register starts the work, and the tests poll with WaitFor until the
 * status, state or error they expect appears. Results are read from RadeUtils' offline status and
 * data, from the store folder's app.meta, and from per-app values under HKEY_CURRENT_USER, whose
 * keys Dispose deletes for each RID the test created.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using Dazzle.Install.Env;
using Dazzle.Model;
using Dazzle.Streaming;
using Examples;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The downloader on the stand-in streaming library, which deploys into a store folder of this
    /// class's own.
    /// </summary>
    public class StreamingTests : IDisposable
    {
        /// <summary>
        /// The Guid suffix gives each run its own folders, so packages and store contents from
        /// another run are never seen.
        /// </summary>
        internal static readonly string Root = Path.Combine(Path.GetTempPath(), "dazzle-streaming-tests-" + Guid.NewGuid().ToString("N"));
        private readonly List<string> rids = new List<string>();

        static StreamingTests()
        {
            // The static constructor runs before any test here, so the downloader deploys under
            // Root\store for the whole process; the refresh test edits app.meta in that folder.
            Environment.SetEnvironmentVariable("RADEPNA_STORE", Path.Combine(Root, "store"));
        }

        public void Dispose()
        {
            // Passing false skips RIDs whose registry key was never written or was already removed
            // by a test.
            foreach (string rid in rids)
            {
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Obrotro\Dazzle\Apps\" + rid, false);
            }
        }

        /// <summary>
        /// A package folder holding a .profile of the given version and one more file.
        /// </summary>
        internal static string MakePackage(string name, int version)
        {
            // Each package is written under share\name, so writing a package again with the same
            // name overwrites its app.txt and profile.
            string folder = Path.Combine(Root, "share", name);
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "app.txt"), "app " + version);
            return WriteProfile(Path.Combine(folder, name + ".profile"), version);
        }

        private static string WriteProfile(string path, int version)
        {
            // One OS entry is written for each enum from 1 to 12 with the same service pack field,
            // so the single target matches the OS the test runs on.
            string oses = string.Concat(Enumerable.Range(1, 12).Select(i => "<OS><Enum>" + i + "</Enum><ServicePacks>FFFFFFFF</ServicePacks></OS>"));
            File.WriteAllText(path, "<Profile><Target><OSes>" + oses + "</OSes><Ver>" + version + "</Ver></Target></Profile>");
            return path;
        }

        private AppResource OfflineApp(AppState state, string name, string profile)
        {
            // The first AppProvider is reused, so every app in one AppState shares a provider.
            var provider = state.Providers.OfType<AppProvider>().FirstOrDefault();
            if (provider == null)
            {
                provider = new AppProvider("Store", "http://127.0.0.1/Store/");
                state.Providers.Add(provider);
            }
            // A random six-character suffix keeps RIDs distinct between tests and runs that use
            // the same name.
            var resource = new AppResource
            {
                RID = "Store@@" + name + Guid.NewGuid().ToString("N").Substring(0, 6),
                FriendlyName = name,
                Provider = provider,
                ServerState = ServerSubscriptionState.Subscribed,
                State = TestSubscriptionState.SubscribedAndUpdateSelected,
            };
            resource.LocalRegistryKey = resource.RID;
            // The RID is recorded here so that Dispose removes its registry key even if the test
            // fails.
            rids.Add(resource.RID);
            // The provider hands this profile path to the downloader as the package location for
            // the RID.
            provider.Packages[resource.RID] = profile;
            Program.MarkOffline(resource);
            state.Resources.Add(resource);
            return resource;
        }

        internal static void WaitFor(Func<bool> done, int seconds = 30)
        {
            // Polls every 100 ms, so the default of 30 allows about 300 checks, or 30 seconds,
            // before the final assert.
            for (int i = 0; i < seconds * 10 && !done(); i++)
            {
                Thread.Sleep(100);
            }
            // Checks once more after the loop so that a timeout fails the test rather than passing
            // silently.
            Assert.True(done());
        }

        private static object AppValue(IResource r, string name)
        {
            // Returns null when the key or value is missing, since null is the default passed.
            return Registry.GetValue(@"HKEY_CURRENT_USER\Software\Obrotro\Dazzle\Apps\" + r.LocalRegistryKey, name, null);
        }

        [Fact]
        public void RegisterDeploysASelectedUpdate()
        {
            var state = new AppState();
            var resource = OfflineApp(state, "Deploy", MakePackage("Deploy", 3));
            var overall = new List<double>();
            // Each state change adds a handler to whatever GlobalProgress is current at that time,
            // so percentages are recorded from the overall progress object once it is set.
            state.PropertyChanged += (s, e) => state.GlobalProgress.PropertyChanged += (s2, e2) =>
            {
                // The list is locked because progress events arrive while the test thread is
                // polling.
                if (e2.PropertyName == "Percentage") lock (overall) overall.Add(state.GlobalProgress.Percentage);
            };
            IPackageDownloader downloader = new RadeDeployDownloader();
            downloader.Register(state);

            WaitFor(() => downloader.GetPackageStatusForLaunch(resource) == PackageStatus.GotLocalPackage);
            // Deploying the package leaves the resource no longer waiting for its selected update.
            WaitFor(() => !resource.State.ReadyToUpdate());
            var local = RadeUtils.GetOfflineAppData()[new ustring(resource.RID)];
            Assert.Equal(100, local.Percentage);
            Assert.Equal("app 3", File.ReadAllText(Path.Combine(local.LocalPackageFolder, "app.txt")));
            Assert.Equal(3, RadeUtils.GetLocalVersion(resource));
            Assert.Equal(1, AppValue(resource, "RadeDeployComplete"));
            Assert.Equal(0, AppValue(resource, "UpdatePackage"));
            Assert.Null(AppValue(resource, "DownloadError"));
            Assert.Equal(SubscriptionState.LogicallyGot, resource.State);
            Assert.IsType<OverallRadeProgress>(state.GlobalProgress);
            // The percentages recorded on the overall progress must include 50.0 before it
            // finishes.
            lock (overall) Assert.Contains(50.0, overall);
            Assert.False(state.GlobalProgress.InProgress);
        }

        [Fact]
        public void AFailedDeployIsKeptAndRetried()
        {
            var state = new AppState();
            string profile = Path.Combine(Root, "share", "Later", "Later.profile");
            // Only the folder exists, so deploying fails with the package-missing error.
            Directory.CreateDirectory(Path.GetDirectoryName(profile));  // the folder is there, its .profile not yet
            var resource = OfflineApp(state, "Later", profile);
            var downloader = new RadeDeployDownloader();
            ((IPackageDownloader)downloader).Register(state);

            WaitFor(() => resource.Progress.ErrorType != ProgressErrorType.None);
            Assert.Equal(ProgressErrorType.PackageMissingOrUnableToDeploy, resource.Progress.ErrorType);
            // The error is also stored by name in the app's registry values.
            Assert.Equal("PackageMissingOrUnableToDeploy", AppValue(resource, "DownloadError"));
            Assert.Equal(PackageStatus.Error, ((IPackageDownloader)downloader).GetPackageStatusForLaunch(resource));

            var progress = resource.Progress;
            // A new progress object sharing only the registry key reads the same error back, so
            // the error outlives the in-memory object.
            var loaded = new RadeProgress(new AppResource { LocalRegistryKey = resource.LocalRegistryKey }, downloader);
            loaded.LoadErrorFromRegistry();
            Assert.Equal(ProgressErrorType.PackageMissingOrUnableToDeploy, loaded.ErrorType);

            MakePackage("Later", 1);
            // Retry works on the progress object kept after the failure and, once the package
            // exists, clears the error.
            progress.Retry();
            WaitFor(() => ((IPackageDownloader)downloader).GetPackageStatusForLaunch(resource) == PackageStatus.GotLocalPackage);
            Assert.Equal(ProgressErrorType.None, progress.ErrorType);
        }

        [Fact]
        public void RefreshRenewsLicencesAndFlagsUpdates()
        {
            var state = new AppState();
            string profile = MakePackage("Refresh", 1);
            var resource = OfflineApp(state, "Refresh", profile);
            IPackageDownloader downloader = new RadeDeployDownloader();
            downloader.Register(state);
            WaitFor(() => downloader.GetPackageStatusForLaunch(resource) == PackageStatus.GotLocalPackage && resource.State == SubscriptionState.LogicallyGot);

            // the licence was last renewed three days ago
            string meta = Path.Combine(Root, "store", resource.RID.ToLowerInvariant(), "app.meta");
            long old = DateTimeOffset.UtcNow.AddDays(-3).ToUnixTimeSeconds();
            // Only the Renewed line is changed, to a Unix time three days back.
            File.WriteAllLines(meta, File.ReadAllLines(meta).Select(l => l.StartsWith("Renewed=") ? "Renewed=" + old : l));
            // The days left fall from 30 to 27 after three days.
            Assert.Equal(27, RadeUtils.GetOfflineStatus()[new ustring(resource.RID)].LicenseDaysLeft);

            // A network refresh with the same profile version renews the licence back to 30 days
            // and flags no update.
            downloader.Refresh(RefreshMode.Network, false, null);
            Assert.False(resource.State.UpdateAvailable());
            WaitFor(() => RadeUtils.GetOfflineStatus()[new ustring(resource.RID)].LicenseDaysLeft == 30);

            // Raising the profile to version 2 makes the next network refresh flag an update.
            WriteProfile(profile, 2);
            downloader.Refresh(RefreshMode.Network, false, null);
            Assert.True(resource.State.UpdateAvailable());

            WriteProfile(profile, 1);
            // Versions are not checked again by either of the next two refreshes, so the update
            // flag from version 2 stays.
            downloader.Refresh(RefreshMode.NetworkIfNeverDone, false, null);
            Assert.True(resource.State.UpdateAvailable());  // refreshed before: no check
            downloader.Refresh(RefreshMode.Network, false, new List<IProvider>());
            Assert.True(resource.State.UpdateAvailable());  // provider not on the list
            // A null provider list checks every provider, sees version 1 again, and clears the
            // flag.
            downloader.Refresh(RefreshMode.Network, false, null);
            Assert.False(resource.State.UpdateAvailable());
        }

        [Fact]
        public void GetVersionMatchesOsLanguageAndValues()
        {
            string dir = Path.Combine(Root, "profiles");
            Directory.CreateDirectory(dir);
            string allOses = string.Concat(Enumerable.Range(1, 12).Select(i => "<OS><Enum>" + i + "</Enum><ServicePacks>0x0</ServicePacks></OS>"));
            Func<string, string, int> version = (name, targets) =>
            {
                string path = Path.Combine(dir, name + ".profile");
                File.WriteAllText(path, "<Profile>" + targets + "</Profile>");
                // The profile is read without the cache, though the cache test below shows that
                // the result is still stored.
                return RadeUtils.GetVersion(path, false);
            };
            Func<string, string, string, string> target = (oses, languages, ver) =>
                "<Target><OSes>" + oses + "</OSes>" + (languages == null ? "" : "<Languages>" + languages + "</Languages>") + (ver == null ? "" : "<Ver>" + ver + "</Ver>") + "</Target>";

            var culture = CultureInfo.CurrentCulture;
            // The language cases depend on the current culture, so it is fixed to en-US and
            // restored in finally.
            CultureInfo.CurrentCulture = new CultureInfo("en-US");
            try
            {
                Assert.Equal(4, version("any", target(allOses, null, "4")));
                // An OS list with no entry for the running OS, an unreadable service pack field,
                // or no OSes at all gives -1.
                Assert.Equal(-1, version("no-os", target("<OS><Enum>0</Enum><ServicePacks>FF</ServicePacks></OS>", null, "4")));
                Assert.Equal(-1, version("bad-sp", target(allOses.Replace("0x0", "zz"), null, "4")));
                Assert.Equal(-1, version("no-oses", "<Target><Ver>4</Ver></Target>"));
                // Under en-US, a list holding 9 matches; in "exact", the later target with 0409
                // gives 6 instead of the earlier one's 1; and 809,407 matches neither.
                Assert.Equal(5, version("primary", target(allOses, "407,9", "5")));
                Assert.Equal(6, version("exact", target(allOses, "809", "1") + target(allOses, "0409", "6")));
                Assert.Equal(-1, version("other", target(allOses, "809,407", "7")));
                // A matching target still gives -1 when its Ver is missing or not a number.
                Assert.Equal(-1, version("no-ver", target(allOses, "", null)));
                Assert.Equal(-1, version("bad-ver", target(allOses, "", "x")));
                Assert.Equal(-1, version("broken", "<Profile"));
                Assert.Equal(-1, RadeUtils.GetVersion(Path.Combine(dir, "missing.profile"), false));
                // A missing or malformed file gives -1, but a null path gives 0.
                Assert.Equal(0, RadeUtils.GetVersion(null, false));

                string cached = Path.Combine(dir, "any.profile");
                File.Delete(cached);
                // The file is gone, so the 4 can only come from the cache filled by the earlier
                // uncached read; after ClearVersionCache the same call gives -1.
                Assert.Equal(4, RadeUtils.GetVersion(cached, true));
                RadeUtils.ClearVersionCache();
                Assert.Equal(-1, RadeUtils.GetVersion(cached, true));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void StatusChecksCleanupErrorsAndDump()
        {
            var state = new AppState();
            string profile = MakePackage("Status", 2);
            var resource = OfflineApp(state, "Status", profile);
            var online = new AppResource { RID = "Store@@Online", LocalRegistryKey = "Store@@Online", Provider = resource.Provider };
            var downloader = new RadeDeployDownloader();
            IPackageDownloader asDownloader = downloader;
            // An app not marked offline is not applicable; an offline one gives NoLocalPackage
            // before Register deploys it.
            Assert.Equal(PackageStatus.NotApplicable, asDownloader.GetPackageStatusForLaunch(online));
            Assert.Equal(PackageStatus.NoLocalPackage, asDownloader.GetPackageStatusForLaunch(resource));

            // The text is searched for a PackageLocation line, and true is returned only when the
            // file it names exists.
            Assert.True(downloader.CheckPackageAvailableForOnlineLaunch("[Application]\r\nPackageLocation=" + profile + "\r\n"));
            Assert.False(downloader.CheckPackageAvailableForOnlineLaunch("PackageLocation=" + Path.Combine(Root, "none.profile")));
            Assert.False(downloader.CheckPackageAvailableForOnlineLaunch("BrowserName=x"));

            asDownloader.Register(state);
            WaitFor(() => asDownloader.GetPackageStatusForLaunch(resource) == PackageStatus.GotLocalPackage && resource.State == SubscriptionState.LogicallyGot);
            var doc = new XmlDocument();
            var root = (XmlElement)doc.AppendChild(doc.CreateElement("Dump"));
            asDownloader.DbDump(root, "");
            // The dump has one RadeProgress entry per job, holding the resource's RID and its
            // error type.
            var job = (XmlElement)root.SelectSingleNode("RadeDownloader/JobList/RadeProgress");
            Assert.Equal(resource.RID, job.SelectSingleNode("Resource/@RID").Value);
            Assert.Equal("None", job.SelectSingleNode("ErrorType").InnerText);

            // Cleanup with a different registry key leaves the app's offline status in place; only
            // its own key removes it.
            RadeDeployDownloader.RadeCleanupOnUninstall(online.LocalRegistryKey, resource.RID);
            Assert.True(RadeUtils.GetOfflineStatus().ContainsKey(new ustring(resource.RID)));
            RadeDeployDownloader.RadeCleanupOnUninstall(resource.LocalRegistryKey, resource.RID);
            Assert.False(RadeUtils.GetOfflineStatus().ContainsKey(new ustring(resource.RID)));

            resource.Progress.CancelAllErrors();
            // After the cleanup and CancelAllErrors, the app no longer supports offline use, is
            // not applicable for launch, and its job is gone from the dump.
            Assert.False(resource.SupportsOfflineUse);
            Assert.False(Installer.GetRadeDeployApp_ByReg(resource.LocalRegistryKey));
            Assert.Equal(PackageStatus.NotApplicable, asDownloader.GetPackageStatusForLaunch(resource));
            root.RemoveAll();
            asDownloader.DbDump(root, "");
            Assert.Null(root.SelectSingleNode("RadeDownloader/JobList/RadeProgress"));
        }
    }
}
