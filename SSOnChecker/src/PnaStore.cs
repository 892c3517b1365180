/*
 * Represents a store reached through a config URL and answers two passthrough questions about it.
 * The server-side answer fetches the config document once, keeps the values under
 * PNAgent_Configuration/Logon/LogonMethod, and looks for "sson" among them. The local answer asks
 * Utils.IsIwaEnabled about the URL and sends no request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SSOnChecker.Http;

namespace SSOnChecker
{
    public class PnaStore : IStore
    {
        private string name;
        string IStore.Name { get { return name; } set { name = value; } }

        private Uri url;
        Uri IStore.Url { get { return url; } }

        private bool hasDiscoveryRun;
        private List<string> discoveredMethods = new List<string>();

        public PnaStore(string url, string name)
        {
            this.name = name;
            // new Uri throws on a null or malformed URL, and StoreDiscovery catches that and skips
            // the store.
            this.url = new Uri(url);
        }

        public override string ToString()
        {
            return string.Format("PNA name: '{0}', url: '{1}'. Auth methods: '{2}'", name, url, string.Join(", ", discoveredMethods.ToArray()));
        }

        public bool IsPassthroughEnabledOnServer()
        {
            DiscoverAvailableAuthMethods();
            // This is an exact, case-sensitive match, so "SSON" would not count.
            return this.discoveredMethods.Contains("sson");
        }

        public List<string> GetAvailableAuthMethods()
        {
            DiscoverAvailableAuthMethods();
            // Returns the store's own list, not a copy.
            return discoveredMethods;
        }

        public bool IsPassthroughAllowed()
        {
            return Utils.IsIwaEnabled(this.url);
        }

        private void DiscoverAvailableAuthMethods()
        {
            if (hasDiscoveryRun)
            {
                return;
            }

            // Set before the request, so a failed fetch is never retried: later calls return the
            // empty initial list instead of throwing.
            hasDiscoveryRun = true;

            IHttpRequest request = Dependencies.Http.BuildRequest();
            request.Url = this.url;
            var response = request.GetResponse();

            if (response.HttpCode != System.Net.HttpStatusCode.OK)
            {
                throw new CheckerException("Returned unexpected Http code: {0}", response.HttpCode);
            }

            try
            {
                discoveredMethods = Utils.GetNodesFromXml(response.Body,
                                                          "//PNAgent_Configuration/Logon/LogonMethod");
            }
            catch (Exception)
            {
                throw new CheckerException("Could not parse config.xml");
            }
        }
    }
}
