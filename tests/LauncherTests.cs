/*
 * Runs each launch path of the launcher and checks what the launched program wrote, by polling a
 * shared log file for its command line. The constructor makes a fresh GUID-named folder of
 * symbolic links, points the registry values the launcher reads at those links, and sets up an
 * AppState holding one store. Tests then call DoLaunch, FTASwitch, the browser helper or
 * CancelLaunch, and assert on both the LaunchResult and the log. xUnit creates a new instance for
 * each test, so each test gets its own folder and log. The registry and
 * LaunchProgressUI.InProgress are process-wide, so these tests share them.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Dazzle.Launcher;
using Dazzle.Model;
using Dazzle.Model.Authentication;
using Dazzle.Streaming;
using DeliveryServicesClient.DeliveryServices;
using DeliveryServicesClient.DeliveryServices.Requests;
using Examples;
using Microsoft.Win32;
using Xunit;
using Program = Dazzle.Launcher.Program;

namespace Tests
{
    /// <summary>
    /// Each launch method on the stand-in programs, which Config points at links named after the
    /// programs; what they print is collected in STANDIN_LOG.
    /// </summary>
    public class LauncherTests : IDisposable
    {
        /// <summary>
        /// Each program name under this key maps to the path that gets launched.
        /// GoToMeetingLaunchStartsItsProgram points one value at a missing file to get
        /// MissingSoftware.
        /// </summary>
        private const string DazzleKey = @"HKEY_CURRENT_USER\Software\Obrotro\Dazzle";
        /// <summary>
        /// These values are deleted in Dispose. LocalApp is added separately in the constructor
        /// because it is launched through resource.Path, not by name.
        /// </summary>
        private static readonly string[] Programs = { "IcaEngine", "StreamingClient", "GoToMeeting", "Browser" };
        /// <summary>
        /// A GUID in the folder name keeps the links and the log of each test instance apart.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "dazzle-launcher-tests-" + Guid.NewGuid().ToString("N"));
        private readonly string log;
        /// <summary>
        /// Its base URL is what the browser launch is expected to pass after /store, and what the
        /// SSO request passes as ConfigURL.
        /// </summary>
        private readonly AppProvider store = new AppProvider("Store", "http://127.0.0.1/Store/");
        private readonly AppState state = new AppState();

        public LauncherTests()
        {
            Directory.CreateDirectory(dir);
            log = Path.Combine(dir, "standin.log");
            // Environment variables are process-wide, so the host program started by any launch in
            // this process writes to this instance's log.
            Environment.SetEnvironmentVariable("STANDIN_LOG", log);
            // The path is resolved from the test output directory, four levels up, so it depends
            // on the build output layout.
            string hostProgram = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/programs/hostprogram"));
            foreach (string program in Programs.Concat(new[] { "LocalApp" }))
            {
                // ln -s makes each program name a symbolic link to the same host program.
                // WaitForExit makes sure the link exists before anything can launch it.
                System.Diagnostics.Process.Start("ln", "-s " + hostProgram + " " + Path.Combine(dir, program)).WaitForExit();
                Registry.SetValue(DazzleKey, program, Path.Combine(dir, program));
            }
            state.Providers.Add(store);
        }

        public void Dispose()
        {
            using (var key = Registry.CurrentUser.OpenSubKey(@"Software\Obrotro\Dazzle", true))
            {
                foreach (string program in Programs)
                {
                    // Passing false means a value that is already gone doesn't throw, so cleanup
                    // still finishes.
                    key.DeleteValue(program, false);
                }
            }
        }

        /// <summary>
        /// Polls until the log exists and contains text, then returns the whole log, so callers can
        /// assert on other lines written by the same launch.
        /// </summary>
        private string WaitForLog(string text)
        {
            StreamingTests.WaitFor(() => File.Exists(log) && File.ReadAllText(log).Contains(text), 10);
            return File.ReadAllText(log);
        }

        /// <summary>
        /// A store that asks to retry once, and can fail with a given CommsError.
        /// </summary>
        private class TestStore : AppProvider
        {
            /// <summary>
            /// When set, every GetICAFile call throws it, which lets a test map each CommsError
            /// kind to its LaunchResult.
            /// </summary>
            public CommsError Failure;
            /// <summary>
            /// A positive span makes a call without a retry key throw RetryException with this
            /// span.
            /// </summary>
            public TimeSpan RetrySpan;
            /// <summary>
            /// Records the retry key of the call that got through, so a test can check that the
            /// launcher resent the key it was given.
            /// </summary>
            public string RetryKeySeen;

            public TestStore() : base("TestStore", "http://127.0.0.1/TestStore/")
            {
            }

            /// <summary>
            /// Failure is checked first, so a failing store never asks for a retry. A call that
            /// carries any retry key skips the retry and goes on to the base lookup.
            /// </summary>
            public override string GetICAFile(string privateid, string retryKey, bool allowCredUi, out string url, bool isRequestForPreLaunch)
            {
                if (Failure != null)
                {
                    throw Failure;
                }
                // Example: with RetrySpan 50 ms and privateid Notepad, the first call throws with
                // key key-Notepad. The launcher's next call passes that key, skips this branch,
                // and sets RetryKeySeen to key-Notepad.
                if (retryKey == null && RetrySpan > TimeSpan.Zero)
                {
                    throw new RetryException { retrySpan = RetrySpan, retryKey = "key-" + privateid };
                }
                RetryKeySeen = retryKey;
                return base.GetICAFile(privateid, retryKey, allowCredUi, out url, isRequestForPreLaunch);
            }
        }

        [Fact]
        public void IcaLaunchStartsTheEngineWithTheSavedFile()
        {
            // The store must list the app id, otherwise the launch reports AppRemoved, as the
            // Other launch below does.
            store.Apps.Add("Notepad");
            var resource = new AppResource { RID = "Store@@Notepad", FriendlyName = "Notepad", Provider = store };
            state.Resources.Add(resource);
            var ica = new Program.IcaLaunchInfo { Id = "Notepad", IsPreLaunch = true };

            // The engine gets the saved .ica file followed by /file.txt; the JSON string arrives
            // as LaunchParams and IsPreLaunch as PreLaunch=True.
            Assert.Equal(LaunchResult.Success, ica.DoLaunch(store, state, resource.RID, "/file.txt", resource, "{\"audio\":1}"));
            // Waiting for InitialProgram makes sure the engine has written the lines that the next
            // asserts read.
            string output = WaitForLog("InitialProgram=#Notepad");
            Assert.Contains("IcaEngine started with: /", output);
            Assert.Contains(".ica /file.txt", output);
            Assert.Contains("LaunchParams={\"audio\":1}", output);
            Assert.Contains("PreLaunch=True", output);

            // An id the store lacks gives AppRemoved, and a null store gives CouldNotFindStore.
            Assert.Equal(LaunchResult.AppRemoved, new Program.IcaLaunchInfo { Id = "Other" }.DoLaunch(store, state, null, null, null, ""));
            Assert.Equal(LaunchResult.CouldNotFindStore, ica.DoLaunch(null, state, resource.RID, null, resource, ""));
            // A reconnect callback that reports the app found turns the same unknown id into
            // Success.
            Program.ReconnectAction reconnected = (s, id) => ReconnectStatus.Success_AppFound;
            Assert.Equal(LaunchResult.Success, new Program.IcaLaunchInfo { Id = "Other" }.DoLaunch(store, state, null, null, reconnected, null, ""));

            // Each CommsError kind maps to its own result: BadCredentials to NoCredentials, the
            // certificate flag (true third argument) to CertificateError, and a plain error to
            // CouldNotContactStore.
            var failing = new TestStore { Failure = new CommsError(null, "denied", CredentialsFailure.BadCredentials) };
            Assert.Equal(LaunchResult.NoCredentials, ica.DoLaunch(failing, state, null, null, null, ""));
            failing.Failure = new CommsError(null, "cert", true);
            Assert.Equal(LaunchResult.CertificateError, ica.DoLaunch(failing, state, null, null, null, ""));
            failing.Failure = new CommsError(null, "down");
            Assert.Equal(LaunchResult.CouldNotContactStore, ica.DoLaunch(failing, state, null, null, null, ""));

            // A 50 ms span keeps the wait short while still going through the retry path.
            var retrying = new TestStore { RetrySpan = TimeSpan.FromMilliseconds(50) };
            retrying.Apps.Add("Notepad");
            Assert.Equal(LaunchResult.Success, ica.DoLaunch(retrying, state, null, null, null, ""));
            Assert.Equal("key-Notepad", retrying.RetryKeySeen);

            // With VPrefer set and a trailing true argument, the launch runs resource.Path with
            // CommandLineArgument and records whether that worked in IsLocalLaunchSuccessfull.
            resource.VPrefer = true;
            resource.Path = Path.Combine(dir, "LocalApp");
            resource.CommandLineArgument = "--local";
            Assert.Equal(LaunchResult.Success, ica.DoLaunch(store, state, resource.RID, null, resource, "", true));
            Assert.True(resource.IsLocalLaunchSuccessfull);
            WaitForLog("LocalApp started with: --local");
            // A missing local program still returns Success but leaves IsLocalLaunchSuccessfull
            // false, so the flag, not the result, tells whether the local program started.
            resource.Path = Path.Combine(dir, "missing");
            Assert.Equal(LaunchResult.Success, ica.DoLaunch(store, state, resource.RID, null, resource, "", true));
            Assert.False(resource.IsLocalLaunchSuccessfull);
        }

        [Fact]
        public void StreamingLaunchesOnlineAndOffline()
        {
            // The random suffix keeps package names apart across runs. The 1 passed here is
            // checked later as <Ver>1</Ver> in the offline launch output.
            string profile = StreamingTests.MakePackage("Launch" + Guid.NewGuid().ToString("N").Substring(0, 6), 1);
            store.Packages["Player"] = profile;
            // The online launch passes the stored profile path to the streaming client as
            // PackageLocation.
            var online = new Program.RadeOnlineLaunchInfo { Id = "Player" };
            Assert.Equal(LaunchResult.Success, online.DoLaunch(store, state, null, "--online", null, ""));
            Assert.Contains("PackageLocation=" + profile, WaitForLog("StreamingClient started with"));
            // A profile path that does not exist gives Error, while an id with no package entry
            // gives AppRemoved.
            store.Packages["Gone"] = Path.Combine(dir, "none", "none.profile");
            Assert.Equal(LaunchResult.Error, new Program.RadeOnlineLaunchInfo { Id = "Gone" }.DoLaunch(store, state, null, null, null, ""));
            Assert.Equal(LaunchResult.AppRemoved, new Program.RadeOnlineLaunchInfo { Id = "Unknown" }.DoLaunch(store, state, null, null, null, ""));

            // The resource is subscribed both on the server and locally, and its LocalRegistryKey
            // equals its RID, so its registry subkey is unique per run.
            var resource = new AppResource
            {
                RID = "Store@@Player" + Guid.NewGuid().ToString("N").Substring(0, 6),
                Provider = store,
                ServerState = ServerSubscriptionState.Subscribed,
                State = TestSubscriptionState.SubscribedAndUpdateSelected,
            };
            resource.LocalRegistryKey = resource.RID;
            store.Packages[resource.RID] = profile;
            var offline = new Program.RadeOfflineLaunchInfo { Id = resource.RID };
            // Before any download has happened, the offline launch reports NotDownloaded.
            Assert.Equal(LaunchResult.NotDownloaded, offline.DoLaunch(store, state, resource.RID, null, resource, ""));

            // After MarkOffline and adding the resource to the state, the registered downloader
            // fetches the package. WaitFor blocks until the downloader reports GotLocalPackage, so
            // the launch does not race the download.
            Examples.Program.MarkOffline(resource);
            state.Resources.Add(resource);
            IPackageDownloader downloader = new RadeDeployDownloader();
            downloader.Register(state);
            StreamingTests.WaitFor(() => downloader.GetPackageStatusForLaunch(resource) == PackageStatus.GotLocalPackage);
            Assert.Equal(LaunchResult.Success, offline.DoLaunch(store, state, resource.RID, "--offline", resource, ""));
            string output = WaitForLog("--offline");
            Assert.Contains("/app " + resource.RID, output);
            // Searching only after the last /profile keeps the earlier online launch, which wrote
            // to the same log, from matching.
            Assert.Contains("<Ver>1</Ver>", output.Substring(output.LastIndexOf("/profile")));
            // Removes the per-app subkey named after the RID; false avoids an exception if it is
            // absent.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Obrotro\Dazzle\Apps\" + resource.RID, false);
        }

        [Fact]
        public void GoToMeetingLaunchStartsItsProgram()
        {
            var meeting = new Program.GotoMeetingLaunchInfo();
            // With a null store, the meeting launch only needs the registered program path, and
            // the argument string reaches the program unchanged.
            Assert.Equal(LaunchResult.Success, meeting.DoLaunch(null, state, null, "join 123", null, ""));
            WaitForLog("GoToMeeting started with: join 123");
            // Pointing the value at a nonexistent file makes the same launch report
            // MissingSoftware.
            Registry.SetValue(DazzleKey, "GoToMeeting", Path.Combine(dir, "none"));
            Assert.Equal(LaunchResult.MissingSoftware, meeting.DoLaunch(null, state, null, "join 123", null, ""));
        }

        [Fact]
        public void FTASwitchOffersTheChooserOnlyWhenItShould()
        {
            // Uses a made-up extension and removes every key it touches in finally, because
            // registry changes outlive the test.
            const string ext = ".dazzletest";
            string classes = @"Software\Classes\" + ext;
            string fileExts = @"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts\" + ext;
            // The argument quotes a path that contains a space and adds a trailing option, so the
            // extension has to be taken from the quoted path, not from the end of the string.
            string file = "\"/tmp/a b" + ext + "\" -more";
            // DazzleFTAChoice under the extension's class key is the marker that FTASwitch writes
            // when it offers the chooser.
            Func<object> marker = () => Registry.GetValue(@"HKEY_CURRENT_USER\" + classes, "DazzleFTAChoice", null);
            try
            {
                Assert.False(Program.FTASwitch(file));  // no class key
                Registry.SetValue(@"HKEY_CURRENT_USER\" + classes, "", "Other.Handler");
                Assert.False(Program.FTASwitch(file));  // not the default handler
                Registry.SetValue(@"HKEY_CURRENT_USER\" + classes, "", "Dazzle.Store.Doc");
                Assert.False(Program.FTASwitch(file));  // sole handler
                Assert.Null(marker());

                // Registering a second ProgId under OpenWithProgIds gives the user another handler
                // to choose.
                Registry.SetValue(@"HKEY_CLASSES_ROOT\" + ext + @"\OpenWithProgIds", "Writer.Doc", "");
                // An existing UserChoice subkey means a handler was already picked, so no chooser
                // is offered and no marker is written.
                Registry.CurrentUser.CreateSubKey(fileExts + @"\UserChoice").Close();
                Assert.False(Program.FTASwitch(file));  // user already chose
                Assert.Null(marker());

                // Deleting FileExts removes UserChoice again, leaving the state in which the
                // chooser is offered.
                Registry.CurrentUser.DeleteSubKeyTree(fileExts);
                Program.FTASwitch(file);  // offers the chooser: the marker is written first
                Assert.NotNull(marker());
                Assert.False(Program.FTASwitch(file));  // loop prevention uses the marker up
                Assert.Null(marker());

                // The marker holds a FILETIME as text. One written an hour ago is treated as
                // stale, so the chooser is offered again and a new marker is written.
                Registry.SetValue(@"HKEY_CURRENT_USER\" + classes, "DazzleFTAChoice", DateTime.Now.AddHours(-1).ToFileTime().ToString());
                Program.FTASwitch(file);  // an old marker doesn't stop the chooser
                Assert.NotNull(marker());
            }
            finally
            {
                // Passing false lets cleanup skip keys that a failing assert left uncreated.
                Registry.CurrentUser.DeleteSubKeyTree(classes, false);
                Registry.CurrentUser.DeleteSubKeyTree(fileExts, false);
                Registry.ClassesRoot.DeleteSubKeyTree(ext, false);
            }
        }

        [Fact]
        public void ContentSsoSendsThroughTheConnectionAndOpensTheBrowser()
        {
            // Binding to port 0 and stopping the listener gives a free loopback port number for
            // HttpListener.
            var tcp = new TcpListener(IPAddress.Loopback, 0);
            tcp.Start();
            int port = ((IPEndPoint)tcp.LocalEndpoint).Port;
            tcp.Stop();
            string capsSeen = null;
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                listener.Start();
                // The background thread answers exactly two requests. /sso gets 200 with a UTF-16
                // URL body; any other path gets 404 with an empty body. Both responses carry the
                // launch header, and each request's caps header is recorded.
                new Thread(() =>
                {
                    for (int i = 0; i < 2; i++)
                    {
                        var context = listener.GetContext();
                        capsSeen = context.Request.Headers["X-Obrotro-CWA-Caps"];
                        bool found = context.Request.Url.AbsolutePath == "/sso";
                        context.Response.StatusCode = found ? 200 : 404;
                        context.Response.ContentType = "text/plain; charset=utf-16";
                        context.Response.AddHeader("X-Obrotro-CWA-Launch", "true");
                        // Encoding.Unicode matches the declared charset=utf-16, and the test
                        // decodes the body with the same encoding below.
                        byte[] body = Encoding.Unicode.GetBytes(found ? "http://127.0.0.1/content?id=7" : "");
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                }) { IsBackground = true }.Start();

                // The authenticating service wraps the basic one, and the caps header added to the
                // request has to reach the server unchanged.
                var service = new AuthenticatingDeliveryWebService(AuthManager.CreateConnection(), new BasicDeliveryWebService());
                var request = new DSWebRequest(new Uri("http://127.0.0.1:" + port + "/sso"));
                request.Headers.Add("X-Obrotro-CWA-Caps", "clipboard_v1");
                var response = service.SendAndReceive(request, true, "Content SSO", store.ConfigURL);
                Assert.Equal(HttpStatusCode.OK, response.Status);
                Assert.Equal("clipboard_v1", capsSeen);
                Assert.Equal("http://127.0.0.1/content?id=7", Encoding.Unicode.GetString(response.Content));
                // The launch header set to true in the response allows opening the browser; a null
                // header list or a header set to false refuses it.
                Assert.True(CtxBrowserHelper.IsBrowserLaunchAllowed(response.GetAllHeaders()));
                Assert.False(CtxBrowserHelper.IsBrowserLaunchAllowed(null));
                Assert.False(CtxBrowserHelper.IsBrowserLaunchAllowed(new[] { "X-Obrotro-CWA-Launch: false" }));

                // A 404 comes back as a response with NotFound status, not as an exception or a
                // cancellation.
                var missing = service.SendAndReceive(new DSWebRequest(new Uri("http://127.0.0.1:" + port + "/other")), true, "Content SSO", store.ConfigURL);
                Assert.Equal(HttpStatusCode.NotFound, missing.Status);
                Assert.False(missing.WasCancelled);
            }

            string url = "http://127.0.0.1/content?id=7";

            var resource = new AppResource { RID = "Store@@Docs", FriendlyName = "Docs" };
            // The browser is started with /title and /id from the resource, /store from the
            // store's URL, and /domain from the last argument.
            CtxBrowserHelper.LaunchBrowser(resource, store, url, resource.RID, "corp");
            Assert.Contains("/title Docs /id Store@@Docs /store http://127.0.0.1/Store/ /domain corp", WaitForLog("Browser started with"));
        }

        [Fact]
        public void CancelLaunchEndsAWaitingLaunch()
        {
            // A 60 second retry span keeps the launch waiting long enough to cancel it.
            var slow = new TestStore { RetrySpan = TimeSpan.FromSeconds(60) };
            slow.Apps.Add("Slow");
            LaunchResult result = LaunchResult.Error;
            // DoLaunch blocks during the retry wait, so it runs on its own thread while the test
            // thread cancels it.
            var launch = new Thread(() => result = new Program.IcaLaunchInfo { Id = "Slow" }.DoLaunch(slow, state, null, null, null, ""));
            launch.Start();
            // The waiting launch shows up in the static InProgress list; this expects no other
            // launch to be listed at the same time.
            StreamingTests.WaitFor(() => LaunchProgressUI.InProgress.Count == 1, 10);
            // Cancelling ends the wait well before 60 seconds: Join has to succeed within 5000 ms,
            // the result is Cancelled, and the entry leaves the list.
            Program.CancelLaunch(LaunchProgressUI.InProgress[0]);
            Assert.True(launch.Join(5000));
            Assert.Equal(LaunchResult.Cancelled, result);
            Assert.Empty(LaunchProgressUI.InProgress);
        }
    }
}
