namespace SSOnChecker
{
    /// <summary>
    /// Outcome of one check; StatusToCode maps it to the tool's result code.
    /// </summary>
    public enum SSOnTestStatus
    {
        NotRun,
        Blocked,
        Passed,
        PassedWithIssues,
        Failed,
    }
}
