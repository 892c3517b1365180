/*
 * Holds the shared registry reader and HTTP factory, which the checks read at call time. Assigning
 * a field swaps the implementation for every caller, and ResetToDefaults restores the real ones.
 */
using SSOnChecker.Http;

namespace SSOnChecker
{
    public static class Dependencies
    {
        public static IHttpRequestFactory Http;
        public static IRegistryReader Registry;

        static Dependencies()
        {
            ResetToDefaults();
        }

        public static void ResetToDefaults()
        {
            Registry = new RegistryReader();
            Http = new HttpRequestFactory();
        }
    }
}
