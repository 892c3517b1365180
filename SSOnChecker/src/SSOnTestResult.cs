/*
 * Outcome of one check, a status plus a message. It is created only through the four named
 * factories, and StatusToCode converts the status into the host's ResultCode.
 */
using Config;

namespace SSOnChecker
{
    internal class SSOnTestResult
    {
        public SSOnTestStatus Status;
        public string Message;

        /// <summary>
        /// Private, so results come only from the factories, and none of the factories produces
        /// NotRun.
        /// </summary>
        private SSOnTestResult(SSOnTestStatus status, string message)
        {
            Status = status;
            Message = message;
        }

        public static SSOnTestResult Blocked(string message)
        {
            return new SSOnTestResult(SSOnTestStatus.Blocked, message);
        }
        public static SSOnTestResult Passed(string message)
        {
            return new SSOnTestResult(SSOnTestStatus.Passed, message);
        }

        public static SSOnTestResult PassedWithIssues(string message)
        {
            return new SSOnTestResult(SSOnTestStatus.PassedWithIssues, message);
        }

        public static SSOnTestResult Failed(string message)
        {
            return new SSOnTestResult(SSOnTestStatus.Failed, message);
        }

        /// <summary>
        /// Only Passed maps to Success and only Failed maps to Fault; NotRun, Blocked,
        /// PassedWithIssues and any unlisted value become Warning.
        /// </summary>
        public static ResultCode StatusToCode(SSOnTestStatus status)
        {
            switch (status)
            {
                case SSOnTestStatus.NotRun:
                    return ResultCode.Warning;
                case SSOnTestStatus.Blocked:
                    return ResultCode.Warning;
                case SSOnTestStatus.Passed:
                    return ResultCode.Success;
                case SSOnTestStatus.PassedWithIssues:
                    return ResultCode.Warning;
                case SSOnTestStatus.Failed:
                    return ResultCode.Fault;
            }

            return ResultCode.Warning;
        }
    }
}
