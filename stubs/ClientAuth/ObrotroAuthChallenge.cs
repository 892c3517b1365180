// Stand-in for the maker's auth-challenge parser (ClientAuth). It reads the challenge that
// stubs/StoreServer sends, in a plain format of this project's own:
//   WWW-Authenticate: ObrotroAuth realm="...", locations="url1 url2", serviceroothint="..."
// Locations may be relative; they are resolved against the store URL.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Obrotro.DeliveryServices.ClientAuth
{
    public class ObrotroAuthChallenge
    {
        private const string Scheme = "ObrotroAuth";

        public List<string> Locations { get; private set; }
        public string Realm { get; private set; }
        public string ServiceRootHint { get; private set; }

        public static bool IsObrotroAuthChallenge(string header)
        {
            return header != null && header.TrimStart().StartsWith(Scheme + " ", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Throws when the header is not such a challenge or names no location.
        /// </summary>
        public static ObrotroAuthChallenge Parse(string header, Uri url)
        {
            if (!IsObrotroAuthChallenge(header))
            {
                throw new FormatException("Not an auth challenge: " + header);
            }
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (Match m in Regex.Matches(header, "(\\w+)=\"([^\"]*)\""))
            {
                values[m.Groups[1].Value] = m.Groups[2].Value;
            }
            var challenge = new ObrotroAuthChallenge { Locations = new List<string>() };
            string locations, realm, hint;
            values.TryGetValue("locations", out locations);
            foreach (string location in (locations ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                challenge.Locations.Add(new Uri(url, location).AbsoluteUri);
            }
            if (challenge.Locations.Count == 0)
            {
                throw new FormatException("The auth challenge names no location: " + header);
            }
            values.TryGetValue("realm", out realm);
            values.TryGetValue("serviceroothint", out hint);
            challenge.Realm = realm;
            challenge.ServiceRootHint = hint;
            return challenge;
        }
    }
}
