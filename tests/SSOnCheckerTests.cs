/*
 * Tests the checker plugin against a fake registry reader that serves named values and store lists
 * from in-memory collections, and tests the real reader against a scratch key under
 * HKEY_CURRENT_USER. Most tests first set up stores or values, then call GetTestsInfo to build the
 * test list and drop earlier results, then call RunTest with the localised test name. The store
 * test also runs a local store server on a free loopback port. It also edits the real intranet
 * zone and zone map keys under HKEY_CURRENT_USER and removes them in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Config;
using Microsoft.Win32;
using SSOnChecker;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Swaps Dependencies.Registry for a reader of the test's own, so one class: its tests never run
    /// side by side.
    /// </summary>
    public class SSOnCheckerTests : IDisposable
    {
        /// <summary>
        /// Answers each value by its name alone, whatever the key; stores come from Sites.
        /// </summary>
        private class NamedValues : IRegistryReader
        {
            public Dictionary<string, string> Values = new Dictionary<string, string>();
            public List<Dictionary<string, string>> UserSites = new List<Dictionary<string, string>>();
            public List<Dictionary<string, string>> MachineSites = new List<Dictionary<string, string>>();

            /// <summary>
            /// Returns one pair per site in the hive's list, named key plus a backslash and the
            /// list index, so ReadAllValues can find the site again. Any hive other than
            /// CurrentUser counts as the machine list.
            /// </summary>
            public List<RegistryPair> ReadSubkeys(RegistryKey hive, string key)
            {
                var sites = hive == Registry.CurrentUser ? UserSites : MachineSites;
                return sites.Select((s, i) => new RegistryPair(hive, key + "\\" + i)).ToList();
            }

            /// <summary>
            /// Reads the index after the last backslash of a key made by ReadSubkeys, e.g. "...\1"
            /// gives the second site of that hive. A key not ending in a number makes int.Parse
            /// throw.
            /// </summary>
            public Dictionary<string, string> ReadAllValues(RegistryKey hive, string key)
            {
                var sites = hive == Registry.CurrentUser ? UserSites : MachineSites;
                return sites[int.Parse(key.Substring(key.LastIndexOf('\\') + 1))];
            }

            /// <summary>
            /// Ignores the key, so the same value name answers for every key the plugin reads, and
            /// an unset name gives "".
            /// </summary>
            public string GetValueOrEmptyString(string key, string valueName)
            {
                string value;
                return Values.TryGetValue(valueName, out value) ? value : "";
            }

            /// <summary>
            /// Passes policy reads to a real RegistryReader, so these tests see whatever the
            /// machine's registry holds for them.
            /// </summary>
            public bool ReadPolicy(string key, string valueName, bool defaultValue)
            {
                return new RegistryReader().ReadPolicy(key, valueName, defaultValue);
            }
        }

        /// <summary>
        /// Both keys are written under HKEY_CURRENT_USER by the store test and deleted in its
        /// finally block.
        /// </summary>
        private const string ZoneMap = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings\ZoneMap\Domains\127.0.0.1";
        private const string IntranetZone = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings\Zones\1";
        private readonly NamedValues registry = new NamedValues();

        /// <summary>
        /// xUnit makes a new instance for each test, so each test starts with empty value and site
        /// lists; Dispose puts the default registry reader back.
        /// </summary>
        public SSOnCheckerTests()
        {
            Dependencies.Registry = registry;
        }

        public void Dispose()
        {
            Dependencies.ResetToDefaults();
        }

        /// <summary>
        /// Builds one store's values; urlName chooses which URL value is set, so a store can be
        /// given the wrong one on purpose.
        /// </summary>
        private static Dictionary<string, string> Site(string name, string type, string urlName, string url)
        {
            return new Dictionary<string, string> { { "name", name }, { "type", type }, { urlName, url } };
        }

        /// <summary>
        /// Binding to port 0 lets the system pick an unused port, which is read back before the
        /// listener is stopped and the port handed on.
        /// </summary>
        private static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        [Fact]
        public void GetTestsInfoListsCoreSuitesAndOneSuitePerStore()
        {
            // The type "DS" is accepted beside "ds", and the machine store reuses the name "Main".
            registry.UserSites.Add(Site("Main", "pna", "configUrl", "http://127.0.0.1:1/pna/config.xml"));
            registry.UserSites.Add(Site("Apps", "DS", "resourcesUrl", "http://127.0.0.1:1/store/resources"));
            registry.MachineSites.Add(Site("Main", "pna", "configUrl", "http://127.0.0.1:2/pna/config.xml"));
            // Neither machine entry gets a suite: "other" is not a store type the plugin accepts,
            // and a ds store set with configUrl has no resourcesUrl.
            registry.MachineSites.Add(Site("Broken", "other", "configUrl", "http://127.0.0.1:2/"));
            registry.MachineSites.Add(Site("NoUrl", "ds", "configUrl", "http://127.0.0.1:2/"));

            var tests = new SSOnCheckerPlugin().GetTestsInfo();
            // Five core tests plus two tests for each of the three kept stores gives 11, and their
            // time shares add up to 100.
            Assert.Equal(5 + 3 * 2, tests.Count);
            Assert.Equal(100, tests.Sum(t => t.PercentOfTotalTime));
            var suites = tests.Select(t => t.Suite).Distinct().ToList();
            Assert.Equal(5, suites.Count);
            Assert.Equal(Strings.Suite_SSOnInstall, suites[0]);
            Assert.Equal(Strings.Suite_Policy, suites[1]);
            Assert.Equal(string.Format(Strings.Suite_StoreConfig_0, "Main"), suites[2]);
            Assert.Equal(string.Format(Strings.Suite_StoreConfig_0, "Apps"), suites[3]);
            // The second store named "Main" is shown as "Main (1)", so suite names stay distinct.
            Assert.Equal(string.Format(Strings.Suite_StoreConfig_0, "Main (1)"), suites[4]);
            // Store test names take the store's shown name followed by its URL in parentheses.
            Assert.Contains(tests, t => t.Name == string.Format(Strings.Test_StoreAuthMethod_0, "Main (1) (http://127.0.0.1:2/pna/config.xml)"));
        }

        [Fact]
        public void RunTestChecksTheRegistryWithBlockersAndCache()
        {
            registry.Values["InstallFolder"] = @"C:\sson";
            registry.Values["Enable"] = "TRUE";
            registry.Values["CredentialInjectionEnabled"] = "false";
            // PnSson is second in this list, after spaces round each entry are trimmed, which is
            // why the order check below gives a warning rather than a fault.
            registry.Values["ProviderOrder"] = "RDPNP, PnSson ,lanmanworkstation";
            registry.Values["UseLocalUserAndPassword"] = "false";
            var plugin = new SSOnCheckerPlugin();
            plugin.GetTestsInfo();

            Assert.Equal(ResultCode.Success, plugin.RunTest(Strings.Test_InstalledWithSSOn).Code);
            var capture = plugin.RunTest(Strings.Test_LogonCredentialCapture);
            Assert.Equal(ResultCode.Fault, capture.Code);
            Assert.Equal(Strings.Detail_CredCaptureDisabled, capture.Message);
            var order = plugin.RunTest(Strings.Test_NetworkProviderRegistration);
            Assert.Equal(ResultCode.Warning, order.Code);
            Assert.Equal(Strings.Detail_NetworkProviderLateRegistered, order.Message);
            // No SSOn server runs in the test process, so this check reports it as not running.
            Assert.Equal(Strings.Detail_SSonSvrNotRunning, plugin.RunTest(Strings.Test_SSOnRunning).Message);
            Assert.Equal(Strings.Detail_LockdownPolicyDisabled, plugin.RunTest(Strings.Test_GroupPolicy).Message);

            // results stay until the next GetTestsInfo
            registry.Values["InstallFolder"] = "";
            registry.Values["UseLocalUserAndPassword"] = "true";
            // The cached Fault from the lockdown check is returned even though the policy value
            // has changed.
            Assert.Equal(ResultCode.Fault, plugin.RunTest(Strings.Test_GroupPolicy).Code);
            plugin.GetTestsInfo();
            // After GetTestsInfo the lockdown check reads the registry again and passes with
            // UseLocalUserAndPassword now "true".
            Assert.Equal(ResultCode.Success, plugin.RunTest(Strings.Test_GroupPolicy).Code);

            // With InstallFolder empty the install check fails, so checks that depend on it report
            // a warning naming that test rather than running.
            var blocked = plugin.RunTest(Strings.Test_NetworkProviderRegistration);
            Assert.Equal(ResultCode.Warning, blocked.Code);
            Assert.Equal(string.Format(Strings.Detail_ResolveBlocker_0, Strings.Test_InstalledWithSSOn), blocked.Message);
            Assert.Equal(Strings.Detail_SSOnNotInstalled, plugin.RunTest(Strings.Test_InstalledWithSSOn).Message);

            // A name not in the list gives a Fault whose message quotes that name.
            var unknown = plugin.RunTest("no such test");
            Assert.Equal(ResultCode.Fault, unknown.Code);
            Assert.Equal(string.Format(Strings.Error_UnknownTest_0, "no such test"), unknown.Message);
        }

        [Fact]
        public void StoreChecksAskTheServerAndTheInternetSettings()
        {
            int port = FreePort();
            string root = "http://127.0.0.1:" + port;
            registry.UserSites.Add(Site("Pna", "pna", "configUrl", root + "/pna/config.xml"));
            registry.UserSites.Add(Site("Store", "ds", "resourcesUrl", root + "/store/resources"));
            registry.UserSites.Add(Site("Forms", "pna", "configUrl", root + "/forms/config.xml"));
            registry.UserSites.Add(Site("Gone", "ds", "resourcesUrl", "http://127.0.0.1:" + FreePort() + "/store/resources"));
            var plugin = new SSOnCheckerPlugin();
            // Builds the full test name for a store, taking its URL as the last entry Site added
            // to its values.
            Func<string, string, TestResult> run = (format, store) =>
                plugin.RunTest(string.Format(format, store + " (" + registry.UserSites.First(s => s["name"] == store).Values.Last() + ")"));

            // The server gets triples of store type, path and the auth methods it announces.
            using (var server = new StoreServer.Server(port, new[] { "pna", "/pna/config.xml", "prompt,sson", "ds", "/store/resources", "explicitforms,integratedwindows", "pna", "/forms/config.xml", "prompt" }))
            {
                server.Start();
                plugin.GetTestsInfo();
                // Announcing "prompt,sson" gives the allows-passthrough detail, while "prompt"
                // alone gives the passthrough-required detail two lines below.
                Assert.Equal(Strings.Detail_StoreAuthAllowsPassthrough, run(Strings.Test_StoreAuthMethod_0, "Pna").Message);
                Assert.Equal(ResultCode.Success, run(Strings.Test_StoreAuthMethod_0, "Store").Code);
                Assert.Equal(Strings.Detail_StoreAuthPassthroughRequired, run(Strings.Test_StoreAuthMethod_0, "Forms").Message);
                // Nothing listens on the second free port, so this store cannot be reached.
                Assert.Equal(Strings.Detail_StoreUnreachable, run(Strings.Test_StoreAuthMethod_0, "Gone").Message);
            }

            try
            {
                // With the intranet zone key removed, the store's internet settings check gives a
                // warning.
                Registry.CurrentUser.DeleteSubKeyTree(IntranetZone, false);
                Assert.Equal(ResultCode.Warning, run(Strings.Test_StoreInternetSettings_0, "Store").Code);
                using (var zone = Registry.CurrentUser.CreateSubKey(IntranetZone))
                using (var domain = Registry.CurrentUser.CreateSubKey(ZoneMap))
                {
                    zone.SetValue("1A00", 0x20000, RegistryValueKind.DWord);
                    domain.SetValue("http", 1, RegistryValueKind.DWord);
                }
                // The cached internet settings results are cleared so that the new zone values are
                // read.
                plugin.GetTestsInfo();
                Assert.Equal(Strings.Detail_InternetSettingsAutoLogonEnabled, run(Strings.Test_StoreInternetSettings_0, "Store").Message);
                // A host name without dots is taken as allowing integrated Windows authentication
                // with these zone values.
                Assert.True(SSOnChecker.Utils.IsIwaEnabled(new Uri("http://intranethost/")));
                Registry.CurrentUser.DeleteSubKeyTree(ZoneMap);
                plugin.GetTestsInfo();
                // With the zone map entry gone, the loopback address throws a CheckerException
                // from IsIwaEnabled, and the store check turns this into a warning.
                Assert.Throws<CheckerException>(() => SSOnChecker.Utils.IsIwaEnabled(new Uri("http://127.0.0.1/")));
                Assert.Equal(ResultCode.Warning, run(Strings.Test_StoreInternetSettings_0, "Pna").Code);
            }
            finally
            {
                // Passing false lets the cleanup run even when the keys were never created or have
                // already been deleted.
                Registry.CurrentUser.DeleteSubKeyTree(ZoneMap, false);
                Registry.CurrentUser.DeleteSubKeyTree(IntranetZone, false);
            }
        }

        [Fact]
        public void RegistryReaderReadsAKeyOfItsOwn()
        {
            // Puts the real reader back so that this test reads the machine registry, not the
            // in-memory fake.
            Dependencies.ResetToDefaults();
            const string key = @"Software\DazzleTests\Reader";
            try
            {
                using (var k = Registry.CurrentUser.CreateSubKey(key))
                {
                    k.SetValue("name", "Main");
                    k.SetValue("count", 3, RegistryValueKind.DWord);
                    k.SetValue("policy", "False");
                    k.CreateSubKey("one").Close();
                    k.CreateSubKey("two").Close();
                }
                var reader = new RegistryReader();
                var subkeys = reader.ReadSubkeys(Registry.CurrentUser, key);
                // Subkeys come back as full key paths, and the order is not relied on.
                Assert.Equal(new[] { key + @"\one", key + @"\two" }, subkeys.Select(p => p.Key).OrderBy(k => k));
                Assert.Empty(reader.ReadSubkeys(Registry.CurrentUser, key + @"\missing"));
                var values = reader.ReadAllValues(Registry.CurrentUser, key);
                Assert.Equal("Main", values["name"]);
                // Only string values come back from ReadAllValues; a DWORD value is present but
                // null.
                Assert.Null(values["count"]);
                string full = @"HKEY_CURRENT_USER\" + key;
                // These calls take the full path with its hive name; a DWORD read as a string
                // gives "", while GetValueOrDefault returns its number.
                Assert.Equal("", reader.GetValueOrEmptyString(full, "count"));
                Assert.Equal(3, reader.GetValueOrDefault(full, "count", 0));
                Assert.False(reader.ReadPolicy(full, "policy", defaultValue: true));
                // "False" is read as false, while text that is not a boolean, such as "Main",
                // falls back to the default.
                Assert.True(reader.ReadPolicy(full, "name", defaultValue: true));
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\DazzleTests", false);
            }
        }
    }
}
