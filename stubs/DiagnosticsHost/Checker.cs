// Stand-in for the diagnostics tool's plug-in contract: the tool creates a checker, lists its tests
// with GetTestsInfo and runs each with RunTest, showing each result's code and message.
using System.Collections.Generic;

namespace Config
{
    /// <summary>
    /// A plug-in of the diagnostics tool.
    /// </summary>
    public interface IChecker
    {
        List<TestInfo> GetTestsInfo();

        TestResult RunTest(string testName);
    }

    /// <summary>
    /// One test as the tool lists it; the shares of one checker add up to 100.
    /// </summary>
    public class TestInfo
    {
        public string Name { get; set; }
        public string Suite { get; set; }
        public int PercentOfTotalTime { get; set; }
    }

    public class TestResult
    {
        public ResultCode Code { get; set; }
        public string Message { get; set; }
    }

    public enum ResultCode
    {
        Success,
        Warning,
        Fault,
    }
}
