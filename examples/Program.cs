/*
 * Runs one example picked by the first argument, each one driving a single part on its own: the
 * subscription model's state rules, a round trip of the launch parameters DTO through
 * XmlSerializer, the sign-on checker plug-in's tests, and a download of one offline package. The
 * streaming example builds an AppState holding an AppProvider and an AppResource. It flags the
 * resource as offline in the registry, registers the state with the downloader, polls progress and
 * then asks for the package status. Main's return value is the exit code: 0 on success, 1 for bad
 * arguments or a package that did not arrive.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Dazzle.Streaming;
using Microsoft.Win32;
using System.Xml.Serialization;
using Config;
using Dazzle.Model;
using SSOnChecker;
using ReceiverLaunchParametersDto;
using Dto = ReceiverLaunchParametersDto.ReceiverLaunchParametersDto;

namespace Examples
{
    /// <summary>
    /// One short example per part: Examples.exe &lt;name&gt; [args].
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // With no arguments the empty string falls through to the usage message; "streaming"
            // without a folder fails the guard below and lands there too.
            switch (args.Length > 0 ? args[0] : "")
            {
                case "model": Model(); return 0;
                case "dto": DtoExample(); return 0;
                case "sson": Sson(); return 0;
                case "streaming" when args.Length > 1: return Streaming(args[1]);
                default:
                    Console.WriteLine("usage: Examples.exe model|dto|sson|streaming <package folder>");
                    return 1;
            }
        }

        private static void Model()
        {
            var resource = new AppResource { RID = "notepad", State = SubscriptionState.LogicallyGot };
            resource.ServerState = ServerSubscriptionState.NotSubscribed;
            Console.WriteLine("local {0}, server {1}: sync {2}, out of sync {3}",
                resource.State, resource.ServerState,
                SyncLogic.ResolveRequiredSync(resource.State, resource.ServerState), resource.IsStateOutOfSync());

            resource.MarkRequestedUnsubscription();
            Console.WriteLine("after unsubscribe request: {0}, transition {1}, can unsubscribe {2}, sync {3}",
                resource.State, resource.State.IsATranssitionState(), resource.State.CanUnsubscribe(),
                SyncLogic.ResolveRequiredSync(resource.State, resource.ServerState));

            // Sets the same state that the streaming example gives its resource, to show what
            // ReadyToUpdate and InstalledAndNoUpdate report for it.
            resource.State = TestSubscriptionState.SubscribedAndUpdateSelected;
            Console.WriteLine("{0}: ready to update {1}, installed and no update {2}",
                resource.State, resource.State.ReadyToUpdate(), resource.State.InstalledAndNoUpdate());

            foreach (ServerSubscriptionState s in new[] { ServerSubscriptionState.Pending, ServerSubscriptionState.Subscribed, ServerSubscriptionState.Revoked })
            {
                Console.WriteLine("server {0}: subscribed or pending {1}, launchable {2}, subscribable {3}, unsubscribable {4}",
                    s, s.IsSubscribedOrPending(), s.IsLaunchable(), s.IsSubscribable(), s.IsUnsubscribable());
            }

            Console.WriteLine("playlists: {0}", string.Join(", ",
                SyncLogic.ResolvePlaylists(new[] { "a", "b", "c" }, new[] { "b", "d", "e" }, new[] { "c", "e" })));
        }

        /// <summary>
        /// The app's part: a state holding one offline app, subscribed with its update selected,
        /// whose store's .rad file names the package's .profile. The downloader deploys it.
        /// </summary>
        private static int Streaming(string packageFolder)
        {
            // Uses the first *.profile file found. If there is none, First throws
            // InvalidOperationException; if the folder is missing, GetFiles throws.
            string profile = Directory.GetFiles(packageFolder, "*.profile").First();
            var provider = new AppProvider("Store", "http://127.0.0.1/Store/");
            var resource = new AppResource
            {
                RID = "Store@@SamplePackage",
                FriendlyName = "Sample package",
                Provider = provider,
                ServerState = ServerSubscriptionState.Subscribed,
                State = TestSubscriptionState.SubscribedAndUpdateSelected,
            };
            // Using the RID as the registry key makes MarkOffline write under
            // Apps\Store@@SamplePackage.
            resource.LocalRegistryKey = resource.RID;
            // Keyed by RID so that GetRadFile(resource) finds it; the full path keeps a relative
            // folder argument valid whatever the working directory.
            provider.Packages[resource.RID] = Path.GetFullPath(profile);
            MarkOffline(resource);
            var state = new AppState();
            state.Providers.Add(provider);
            state.Resources.Add(resource);

            IPackageDownloader downloader = RadeDeployDownloader.Instance;
            downloader.Register(state);
            // -1 matches no percentage, so the first reading is printed even when it is 0.
            double shown = -1;
            // Runs at most 600 rounds of 100 ms, about a minute. The loop ends earlier once the
            // state is no longer ReadyToUpdate or the progress reports an error, and it prints
            // only when the percentage changes.
            for (int i = 0; i < 600 && resource.State.ReadyToUpdate() && !resource.Progress.ErrorType.IsError(); i++)
            {
                if (state.GlobalProgress.Percentage != shown)
                {
                    shown = state.GlobalProgress.Percentage;
                    Console.WriteLine("downloading: {0:0}%", shown);
                }
                Thread.Sleep(100);
            }
            string folder, initialApp, friendlyName;
            RadeUtils.GetOfflineAppData(resource.RID, out folder, out initialApp, out friendlyName);
            PackageStatus status = downloader.GetPackageStatusForLaunch(resource);
            Console.WriteLine("last progress seen: {0:0}%, package status {1}, error {2}, state {3}",
                shown, status, resource.Progress.ErrorType, resource.State);
            Console.WriteLine("local profile: {0}", folder);

            downloader.Refresh(RefreshMode.Network, true, null);
            Console.WriteLine("after refresh: state {0}, update available {1}", resource.State, resource.State.UpdateAvailable());
            // Exit code 0 only when the downloader reports GotLocalPackage; any other status gives
            // 1.
            return status == PackageStatus.GotLocalPackage ? 0 : 1;
        }

        /// <summary>
        /// The app marks an app as offline in that app's own registry key.
        /// </summary>
        public static void MarkOffline(IResource resource)
        {
            // CreateSubKey opens the key when it exists and creates it otherwise; the using block
            // closes it after the write.
            using (var key = Registry.CurrentUser.CreateSubKey(@"Software\Obrotro\Dazzle\Apps\" + resource.LocalRegistryKey))
            {
                // An int value is stored in the registry as a DWORD.
                key.SetValue("RadeDeployApp", 1);
            }
        }

        /// <summary>
        /// The diagnostics tool's part: list the plug-in's tests and run each.
        /// </summary>
        private static void Sson()
        {
            IChecker checker = new SSOnCheckerPlugin();
            foreach (TestInfo test in checker.GetTestsInfo())
            {
                TestResult result = checker.RunTest(test.Name);
                Console.WriteLine("[{0}] {1}: {2}: {3}", test.Suite, test.Name, result.Code, result.Message);
            }
        }

        private static void DtoExample()
        {
            var dto = new Dto
            {
                DeviceId = "device-1",
                ClientName = "desk42",
                AudioType = AudioTypeDto.Medium,
                ColorDepth = ColorDepthTypeDto.Colors256,
                Display = DisplayTypeDto.Absolute,
                DisplayAbsolute = new Size2DDto { Width = 1024, Height = 768 },
                ClientPrinter = true,
            };
            var serializer = new XmlSerializer(typeof(Dto));
            var writer = new StringWriter();
            serializer.Serialize(writer, dto);
            Console.WriteLine(writer);

            // Deserializes the text just written to check the round trip. Title was never set, so
            // the ?? below covers its null.
            var back = (Dto)serializer.Deserialize(new StringReader(writer.ToString()));
            Console.WriteLine("read back: device {0}, audio {1}, colour depth {2}, display {3} {4}x{5}, printer {6}, title {7}",
                back.DeviceId, back.AudioType, back.ColorDepth, back.Display,
                back.DisplayAbsolute.Width, back.DisplayAbsolute.Height, back.ClientPrinter, back.Title ?? "(not set)");
        }
    }
}
