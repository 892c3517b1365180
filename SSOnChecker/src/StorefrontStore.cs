/*
 * Represents a store reached through its resources URL and works out which authentication
 * protocols the server offers. Discovery runs once: a GET returns either the resources document,
 * meaning anonymous access, or a 401 challenge. A recognized challenge is answered with a
 * request-token POST, and the resulting choices document lists the protocols.
 * IsPassthroughEnabledOnServer looks for integratedwindows among them, while IsPassthroughAllowed
 * only asks Utils.IsIwaEnabled about the URL locally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obrotro.DeliveryServices.ClientAuth;
using SSOnChecker.Http;

namespace SSOnChecker
{
    public class StorefrontStore : IStore
    {
        private string name;
        string IStore.Name { get { return name; } set { name = value; } }

        private Uri url;
        Uri IStore.Url { get { return url; } }

        private bool hasDiscoveryRun;
        private List<string> discoveredMethods = new List<string>();

        public StorefrontStore(string url, string name)
        {
            this.name = name;
            this.url = new Uri(url);
        }

        public bool IsPassthroughEnabledOnServer()
        {
            DiscoverAvailableAuthMethods();
            // Exact, case-sensitive match against the parsed protocol names; an anonymous store
            // always yields false.
            return discoveredMethods.Contains("integratedwindows");
        }

        public override string ToString()
        {
            return string.Format("Store: '{0}', Url: '{1}'. Auth methods: '{2}'", this.name, this.url,
                                 string.Join(", ", this.discoveredMethods.ToArray()));
        }

        public List<string> GetAvailableAuthMethods()
        {
            DiscoverAvailableAuthMethods();
            // Returns the store's own list, not a copy.
            return discoveredMethods;
        }

        private void DiscoverAvailableAuthMethods()
        {
            if (hasDiscoveryRun)
            {
                return;
            }

            // Set before any request, so a failure is thrown only on the first call; later calls
            // see the empty initial list, because the list is assigned only just before a
            // successful return.
            hasDiscoveryRun = true;

            IHttpRequest request = Dependencies.Http.BuildRequest();
            request.Method = "GET";
            request.Url = this.url;
            request.Accept = "*/*";
            var response = request.GetResponse();

            // Each pass dispatches on the latest response; only the 401 branch loops again, after
            // replacing response with the reply to the token request.
            while (true)
            {
                switch (response.HttpCode)
                {
                    case System.Net.HttpStatusCode.OK:
                        // then we didn't get challenged, so resources must be available
                        if (response.Body.Contains(@"resources xmlns=""http://citrix.com/delivery-services/2-0/resources"""))
                        {
                            discoveredMethods = new List<string>{"anonymous"};
                            return;
                        }

                        throw new CheckerException("Unexpected http code: " + response.HttpCode);
                    case System.Net.HttpStatusCode.MultipleChoices:
                        // if we got a 300 back (for whatever reason) then we're straightaway going to evaluate based on
                        // the response body. There's no reason that this should happen
                        discoveredMethods = this.ParseAuthMethodsFromChoicesResponse(response);
                        return;
                    case System.Net.HttpStatusCode.Unauthorized:
                        // nice, this is the right response code, auth is required. Now we need to discover what it supports
                        var authChallenge = Utils.GetValueOrDefault(response.Headers, "WWW-Authenticate");
                        if (!ObrotroAuthChallenge.IsObrotroAuthChallenge(authChallenge))
                        {
                            throw new CheckerException("Citrix auth challenge not found. Store misconfigured?");
                        }

                        // The POST reply goes back through the switch, so a 300 choices reply ends
                        // discovery through the branch above.
                        response = HandleAuthChallenge(authChallenge, request.Url);
                        continue;
                    default:
                        throw new CheckerException("Unexpected http code: " + response.HttpCode);
                }
            }
        }

        private List<string> ParseAuthMethodsFromChoicesResponse(HttpResponse response)
        {
            return Utils.GetNodesFromXml(response.Body,
                                         "//ns:requesttokenchoices/ns:choices/ns:choice/ns:protocol");
        }

        private HttpResponse HandleAuthChallenge(string authHeader, Uri url)
        {
            // The challenge is parsed against the original URL, and only its first location is
            // used as the POST target.
            var challenge = ObrotroAuthChallenge.Parse(authHeader, url);
            IHttpRequest authRequest = Dependencies.Http.BuildRequest();
            authRequest.Method = "POST";
            authRequest.Url = new Uri(challenge.Locations[0]);
            authRequest.ContentType = "application/vnd.citrix.requesttoken+xml";
            authRequest.Accept = "application/vnd.citrix.requesttokenresponse+xml, application/vnd.citrix.requesttokenchoices+xml";
            // The body names the challenge's realm and service root hint, and asks for a lifetime
            // written as 0.01:00:00, which is one hour in days.hours:minutes:seconds form.
            authRequest.Body = string.Format(@"<?xml version=""1.0"" encoding=""UTF-8"" standalone=""no"" ?>
<requesttoken xmlns=""http://citrix.com/delivery-services/1-0/auth/requesttoken"">
  <for-service>{0}</for-service>
  <for-service-url>{1}</for-service-url>
  <reqtokentemplate></reqtokentemplate>
  <requested-lifetime>0.01:00:00</requested-lifetime>
</requesttoken>", challenge.Realm, challenge.ServiceRootHint);
            return authRequest.GetResponse();
        }

        public bool IsPassthroughAllowed()
        {
            return Utils.IsIwaEnabled(url);
        }
    }
}
