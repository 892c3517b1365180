/*
 * Runs single-sign-on readiness checks as named tests grouped into suites. The constructor builds
 * the suites once: a fixed set of installation and policy checks, plus two checks for each store
 * found by StoreDiscovery. It then indexes every test by name. GetTestsInfo lists the tests with
 * each one's share of the estimated time and clears the result cache. RunTest(name) then executes
 * a test, runs its prerequisite first, and caches every outcome until the next listing. The checks
 * read the registry through Dependencies.Registry, query stores over HTTP, or enumerate named
 * pipes through kernel32.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Config;

namespace SSOnChecker
{
    public class SSOnCheckerPlugin : IChecker
    {
        #region DLL imports

        /// <summary>
        /// Native 64-bit time value split into low and high 32-bit halves, laid out in order for
        /// marshaling.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct FILETIME
        {
            public uint dwLowDateTime;
            public uint dwHighDateTime;
        };

        /// <summary>
        /// Mirrors the native find-data record field by field; the Unicode charset and the fixed
        /// 260- and 14-character buffers must match the native layout for cFileName to be filled
        /// correctly.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WIN32_FIND_DATA
        {
            public uint dwFileAttributes;
            public FILETIME ftCreationTime;
            public FILETIME ftLastAccessTime;
            public FILETIME ftLastWriteTime;
            public uint nFileSizeHigh;
            public uint nFileSizeLow;
            public uint dwReserved0;
            public uint dwReserved1;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string cFileName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
            public string cAlternateFileName;
        }

        /// <summary>
        /// Returns a search handle, or -1 when nothing matches or the search fails; a valid handle
        /// must be released with FindClose.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindFirstFile(string lpFileName,
                                                   out WIN32_FIND_DATA lpFindFileData);

        /// <summary>
        /// Returns nonzero while it has written another entry into lpFindFileData.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern int FindNextFile(IntPtr hFindFile,
                                               out WIN32_FIND_DATA lpFindFileData);

        [DllImport("kernel32.dll")]
        private static extern bool FindClose(IntPtr hFindFile);

        #endregion
        private readonly List<SSOnTestSuite> testSuites;
        /// <summary>
        /// Maps test name to test case; a later test with the same name replaces an earlier one.
        /// </summary>
        private readonly Dictionary<string, SSOnTestCase> nameToTestDict = new Dictionary<string, SSOnTestCase>();
        /// <summary>
        /// Outcomes by test name, filled by RunTest and emptied by GetTestsInfo.
        /// </summary>
        private readonly Dictionary<string, SSOnTestResult> resultCache = new Dictionary<string, SSOnTestResult>(); 

        public SSOnCheckerPlugin()
        {
            testSuites = ListTestSuites();
            foreach (var suite in testSuites)
            {
                foreach (var test in suite.Tests)
                {
                    nameToTestDict[test.Name] = test;
                }
            }
        }

        private static List<SSOnTestSuite> TestSuitesList(params SSOnTestSuite[] suites)
        {
            return new List<SSOnTestSuite>(suites);
        }

        private static List<SSOnTestSuite> ListTestSuites()
        {
            // Kept in a variable because the network-provider check and the running check both
            // name it as their prerequisite.
            var installTestName = Strings.Test_InstalledWithSSOn;
            var coreSuites = TestSuitesList(new SSOnTestSuite(Strings.Suite_SSOnInstall,
                        new SSOnTestCase(installTestName, CheckSSOnInstalled, TimeSpan.FromMilliseconds(100)),
                        new SSOnTestCase(Strings.Test_LogonCredentialCapture, CheckCredentialCapture, TimeSpan.FromMilliseconds(100)),
                        new SSOnTestCase(Strings.Test_NetworkProviderRegistration, installTestName,
                                         CheckPnSSOnRegistered, TimeSpan.FromMilliseconds(100)),
                        new SSOnTestCase(Strings.Test_SSOnRunning, installTestName, CheckIsSSOnRunning, TimeSpan.FromMilliseconds(100))),
                        new SSOnTestSuite(Strings.Suite_Policy,
                            new SSOnTestCase(Strings.Test_GroupPolicy, CheckSSOnGPO, TimeSpan.FromMilliseconds(100))));

            // Store objects are only built here; no request is sent until a store test runs.
            var allStores = StoreDiscovery.GetStoresWithUniqueNames();

            var storeSpecificSuites = new List<SSOnTestSuite>();
            foreach (var currentStore in allStores)
            {
                // Copies the loop variable so each lambda captures its own store; under the older
                // C# foreach rule, a shared variable would make every lambda see the last store.
                var store = currentStore;
                var storeAndUrl = String.Format("{0} ({1})",store.Name, store.Url.ToString());
                // The server auth test is weighted at 1000 ms against 100 ms for the others; it is
                // the only per-store test that sends HTTP requests.
                storeSpecificSuites.Add(new SSOnTestSuite(
                                            String.Format(Strings.Suite_StoreConfig_0, store.Name), new SSOnTestCase(String.Format(Strings.Test_StoreInternetSettings_0, storeAndUrl), () => CheckLocalInternetAutomaticLogonSettingsForStore(store), TimeSpan.FromMilliseconds(100)),
                                            new SSOnTestCase(String.Format(Strings.Test_StoreAuthMethod_0, storeAndUrl), () => CheckServerDomainPassthroughSettingsForStore(store), TimeSpan.FromMilliseconds(1000))));
            }

            var allSuites = new List<SSOnTestSuite>();
            allSuites.AddRange(coreSuites);
            allSuites.AddRange(storeSpecificSuites);
            return allSuites;
        }

        public List<TestInfo> GetTestsInfo()
        {
            // A new listing starts a new run: cached outcomes from earlier RunTest calls are
            // dropped, so each test executes again.
            resultCache.Clear();
            TimeSpan totalTime = TimeSpan.Zero;
            foreach (var suite in testSuites)
            {
                foreach (var test in suite.Tests)
                {
                    totalTime += test.EstimatedDuration;
                }
            }

            var tests = new List<TestInfo>();
            foreach (var suite in testSuites)
            {
                foreach (var test in suite.Tests)
                {
                    var testInfo = new TestInfo();
                    testInfo.Name = test.Name;
                    testInfo.Suite = suite.Name;
                    // Each share is truncated to an integer. For example, with one store the total
                    // is 1600 ms, so each 100 ms test gets 6 and the 1000 ms test gets 62.
                    testInfo.PercentOfTotalTime = (int)(test.EstimatedDuration.TotalMilliseconds * 100 / totalTime.TotalMilliseconds);
                    tests.Add(testInfo);
                }
            }

            if (tests.Count > 0) // fix to ensure total is 100 due to integer rounding
            {
                int total = 0;
                foreach (var test in tests)
                {
                    total += test.PercentOfTotalTime;
                }
                int first = tests[0].PercentOfTotalTime;
                // Continuing the example, the shares sum to 6*6+62 = 98, so the first test becomes
                // 100 - 98 + 6 = 8 and the column totals exactly 100.
                tests[0].PercentOfTotalTime = 100 - total + first;
            }

            return tests;
        }

        public TestResult RunTest(string testName)
        {
            // An unknown name produces a Fault result instead of an exception.
            var test = Utils.GetValueOrDefault(nameToTestDict, testName);
            if (test == null)
                return new TestResult() { Message = string.Format(Strings.Error_UnknownTest_0, testName), Code = ResultCode.Fault };

            var result = RunTest(test);

            // Maps the internal status onto the host's result code; for example, Blocked and
            // PassedWithIssues both become Warning.
            return new TestResult() { Code = SSOnTestResult.StatusToCode(result.Status), Message = result.Message };
        }

        private SSOnTestResult RunTest(SSOnTestCase test)
        {
            // Each test runs at most once per listing; a cached result, including a Blocked one,
            // is returned as it is.
            SSOnTestResult cachedResult = Utils.GetValueOrDefault(resultCache, test.Name);
            if (cachedResult != null)
            {
                return cachedResult;
            }

            if (test.PrerequisiteTestCase != null)
            {
                var prerequisite = Utils.GetValueOrDefault(nameToTestDict, test.PrerequisiteTestCase);
                // Recursive, so prerequisites chain and share the cache: the install check, once
                // run as a prerequisite, is not run again when it is requested directly.
                var prereqResult = RunTest(prerequisite);
                // PassedWithIssues does not block. Only a Failed or Blocked prerequisite does, and
                // in that case the dependent test's own check is never invoked.
                if (prereqResult.Status == SSOnTestStatus.Failed || prereqResult.Status == SSOnTestStatus.Blocked)
                {
                    var result = SSOnTestResult.Blocked(String.Format(Strings.Detail_ResolveBlocker_0, prerequisite.Name));
                    resultCache[test.Name] = result;
                    return result;
                }
            }

            SSOnTestResult executeResult = test.Execute.Invoke();
            resultCache[test.Name] = executeResult;
            return executeResult;
        }

        /// <summary>
        /// Any exception from the store, such as an unreachable server, an unexpected status or an
        /// unparsable reply, is reported as Failed with the unreachable message.
        /// </summary>
        private static SSOnTestResult CheckServerDomainPassthroughSettingsForStore(IStore store)
        {
            try
            {
                if (!store.IsPassthroughEnabledOnServer())
                {
                    return SSOnTestResult.Failed(Strings.Detail_StoreAuthPassthroughRequired);
                }
                return SSOnTestResult.Passed(Strings.Detail_StoreAuthAllowsPassthrough);
            }
            catch
            {
                return SSOnTestResult.Failed(Strings.Detail_StoreUnreachable);
            }
        }

        /// <summary>
        /// Unlike the server check, an error here becomes PassedWithIssues instead of a failure.
        /// </summary>
        private static SSOnTestResult CheckLocalInternetAutomaticLogonSettingsForStore(IStore store)
        {
            try
            {
                if (!store.IsPassthroughAllowed())
                {
                    return SSOnTestResult.Failed(Strings.Detail_InternetSettingsAutoLogonDisabled);
                }
                return SSOnTestResult.Passed(Strings.Detail_InternetSettingsAutoLogonEnabled);
            }
            catch
            {
                // we don't really know enough to not let login work
                return SSOnTestResult.PassedWithIssues(Strings.Detail_InternetSettingsAutoLogonWarning);
            }
        }

        /// <summary>
        /// Needs both an install folder value and an Enable policy of "true". Enable defaults to
        /// false, so a missing or non-text value fails with the same not-installed message.
        /// </summary>
        private static SSOnTestResult CheckSSOnInstalled()
        {
            var installFolder = Dependencies.Registry.GetValueOrEmptyString(@"HKEY_LOCAL_MACHINE\SOFTWARE\Citrix\Install\SSON\", "InstallFolder");
            if (string.IsNullOrEmpty(installFolder))
            {
                // we're going to go with the presumption that SSOn is not installed if there's no value in the install folder
                return SSOnTestResult.Failed(Strings.Detail_SSOnNotInstalled);
            }

            if (!Dependencies.Registry.ReadPolicy(@"HKEY_LOCAL_MACHINE\Software\Citrix\ICA Client\SSON\", "Enable",
                defaultValue: false))
            {
                return SSOnTestResult.Failed(Strings.Detail_SSOnNotInstalled);
            }

            return SSOnTestResult.Passed(Strings.Detail_SSOnInstalled);
        }

        private static SSOnTestResult CheckCredentialCapture()
        {
            // Defaults to true, so only an explicit "false", in any case, fails this check.
            if (!Dependencies.Registry.ReadPolicy(@"HKEY_LOCAL_MACHINE\SOFTWARE\Citrix\Install\SSON\", "CredentialInjectionEnabled", true))
            {
                return SSOnTestResult.Failed(Strings.Detail_CredCaptureDisabled);
            }
            return SSOnTestResult.Passed(Strings.Detail_CredCaptureEnabled);
        }

        /// <summary>
        /// Reads two policies in order, each defaulting to true; the first explicit "false" decides
        /// which failure message is shown.
        /// </summary>
        private static SSOnTestResult CheckSSOnGPO()
        {
            if (!Dependencies.Registry.ReadPolicy(@"HKEY_LOCAL_MACHINE\Software\Policies\Citrix\ICA Client\SSON\", "Enable", true))
            {
                return SSOnTestResult.Failed(Strings.Detail_GroupPolicyDisabled);
            }

            if (!Dependencies.Registry.ReadPolicy(
                @"HKEY_LOCAL_MACHINE\SOFTWARE\Policies\Citrix\ICA Client\Engine\Lockdown Profiles\All Regions\Lockdown\Logon\Local Credentials\", "UseLocalUserAndPassword", true))
            {
                return SSOnTestResult.Failed(Strings.Detail_LockdownPolicyDisabled);
            }

            return SSOnTestResult.Passed(Strings.Detail_GroupPolicyEnabled);
        }

        private static SSOnTestResult CheckPnSSOnRegistered()
        {
            // <value name="ProviderOrder" type="REG_SZ" data="PNSSON, RDPNP, lanmanworkstation, webclient"/>
            var rawVal = 
                Dependencies.Registry.GetValueOrEmptyString(
                    @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\NetworkProvider\Order\", "ProviderOrder");

            // Splitting on commas, then trimming and lowercasing, makes the match ignore spaces
            // and case. For example, "RDPNP, PNSSON" becomes [rdpnp, pnsson], which passes with
            // issues because pnsson is not first. A missing value gives an empty list and fails.
            var values = rawVal.Split(new[]{","}, StringSplitOptions.RemoveEmptyEntries);
            var valueList = new List<string>();
            foreach (var value in values)
            {
                valueList.Add(value.Trim().ToLowerInvariant());
            }

            if (!valueList.Contains("pnsson"))
            {
                return SSOnTestResult.Failed(Strings.Detail_NetworkProviderNotRegistered);
            }

            if ((valueList.Count > 0) && (valueList[0] != "pnsson"))
            {
                return SSOnTestResult.PassedWithIssues(Strings.Detail_NetworkProviderLateRegistered);
            }

            return SSOnTestResult.Passed(Strings.Detail_NetworkProviderFirstRegistered);
        }

        private static SSOnTestResult CheckIsSSOnRunning()
        {
            // The expected pipe name is SSON followed by this process's session id as eight
            // uppercase hex digits; for example, session 26 gives SSON0000001A.
            var sessionId = Process.GetCurrentProcess().SessionId;
            var expectName = "SSON" + sessionId.ToString("X8");
            List<string> found = new List<string>();
            try
            {
                WIN32_FIND_DATA findData;
                // Lists every named pipe on the local machine with a wildcard search.
                var findHandle = FindFirstFile(@"\\.\pipe\*", out findData);

                // -1 is the invalid-handle value; in that case no names are collected and the
                // check fails.
                if (findHandle != new IntPtr(-1))
                {
                    do
                    {
                        found.Add(findData.cFileName);
                        Trace.WriteLine(findData.cFileName);
                    }
                    while (FindNextFile(findHandle, out findData) != 0);

                    FindClose(findHandle);
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Exception thrown: " + e.ToString());
            }

            // Uses an exact, case-sensitive comparison. Exceptions above were only traced, so they
            // also end here as a failure.
            if (!found.Contains(expectName))
            {
                return SSOnTestResult.Failed(Strings.Detail_SSonSvrNotRunning);
            }
            return SSOnTestResult.Passed(Strings.Detail_SSonSvrRunning);
        }
    }
}
