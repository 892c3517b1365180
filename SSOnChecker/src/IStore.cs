using System;

namespace SSOnChecker
{
    /// <summary>
    /// A store configured on this machine, asked which sign-in methods it offers.
    /// </summary>
    public interface IStore
    {
        /// <summary>
        /// Settable so discovery can number repeated names.
        /// </summary>
        string Name { get; set; }

        Uri Url { get; }

        /// <summary>
        /// Asks the server; throws when it can't be reached or its reply can't be read.
        /// </summary>
        bool IsPassthroughEnabledOnServer();

        /// <summary>
        /// Whether the local Internet settings let the browser log on automatically at Url.
        /// </summary>
        bool IsPassthroughAllowed();
    }
}
