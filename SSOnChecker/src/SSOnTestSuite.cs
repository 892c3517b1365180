/*
 * Named group of test cases; the params array keeps their order, and that order is the listing
 * order.
 */
using System.Collections.Generic;

namespace SSOnChecker
{
    internal class SSOnTestSuite
    {
        public string Name;
        public IEnumerable<SSOnTestCase> Tests;

        public SSOnTestSuite(string name, params SSOnTestCase[] tests)
        {
            this.Name = name;
            Tests = tests;
        }
    }
}
