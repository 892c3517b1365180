/*
 * Describes one check: its display name, an optional prerequisite given by test name, the function
 * that produces its result, and an estimated duration used only to weight the progress
 * percentages.
 */
using System;

namespace SSOnChecker
{
    internal class SSOnTestCase
    {
        public string Name;
        public string PrerequisiteTestCase;
        public Func<SSOnTestResult> Execute;
        public TimeSpan EstimatedDuration;

        /// <summary>
        /// Builds a test with no prerequisite; PrerequisiteTestCase stays null.
        /// </summary>
        public SSOnTestCase(string name, Func<SSOnTestResult> execute, TimeSpan estimatedDuration)
            : this(name, null, execute, estimatedDuration)
        {
        }

        public SSOnTestCase(string name, string prerequisiteTestCase, Func<SSOnTestResult> execute,
                                TimeSpan estimatedDuration)
        {
            Name = name;
            PrerequisiteTestCase = prerequisiteTestCase;
            Execute = execute;
            EstimatedDuration = estimatedDuration;
        }
    }
}
