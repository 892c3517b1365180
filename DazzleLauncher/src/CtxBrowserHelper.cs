using System;
using System.Collections.Generic;
using System.Linq;
using Dazzle.DB;
using Dazzle.Model;

namespace Dazzle.Launcher
{
    /// <summary>
    /// Opens published content in the built-in browser (Config.Browser) when the content SSO
    /// response allows it.
    /// </summary>
    static class CtxBrowserHelper
    {
        /// <summary>
        /// The response header by which the server lets the built-in browser open the content.
        /// </summary>
        private const string LaunchHeader = "X-Obrotro-CWA-Launch";

        /// <summary>
        /// Allowed only when the SSO response's headers ("Name: value") hold LaunchHeader with the
        /// value true; with no headers (no SSO step) it is not allowed.
        /// </summary>
        internal static bool IsBrowserLaunchAllowed(IEnumerable<string> headers)
        {
            return headers != null && headers.Any(h =>
            {
                int colon = h.IndexOf(':');
                return colon > 0 &&
                    string.Equals(h.Substring(0, colon).Trim(), LaunchHeader, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(h.Substring(colon + 1).Trim(), "true", StringComparison.OrdinalIgnoreCase);
            });
        }

        /// <summary>
        /// Starts the browser with the URL, the app's name and id, its store and the sign-in domain;
        /// a failed start is traced.
        /// </summary>
        internal static void LaunchBrowser(IResource optResource, IProvider store, string url, string obrotroId, string domainValue)
        {
            Tracer.Launch.Trace("Launch browser for {0}", url);
            string arguments = ProgramStarter.Quote(url);
            if (optResource != null)
            {
                arguments += " /title " + ProgramStarter.Quote(optResource.FriendlyName ?? "");
            }
            if (!string.IsNullOrEmpty(obrotroId))
            {
                arguments += " /id " + ProgramStarter.Quote(obrotroId);
            }
            if (store != null)
            {
                arguments += " /store " + ProgramStarter.Quote(store.ConfigURL);
            }
            if (!string.IsNullOrEmpty(domainValue))
            {
                arguments += " /domain " + ProgramStarter.Quote(domainValue);
            }
            ProgramStarter.Start(Config.Browser, arguments);
        }
    }
}
