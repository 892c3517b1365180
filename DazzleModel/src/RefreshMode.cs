namespace Dazzle.Model
{
    /// <summary>
    /// Sets how far a refresh may go to the network, from local only to a forced fetch.
    /// </summary>
    public enum RefreshMode
    {
        LocalOnly,              // we never query this time. always use current local catalog

        CachedOnly,             // if the provider is already populated during this session, don't recontact the net.

        CachedOrNetwork,        // both provider and app level

        Network,                // explicitly want net ignoring cache

        /// <summary>
        /// Contacts the network only when this provider was never fetched.
        /// </summary>
        NetworkIfNeverDone,

        PeriodicNetwork // only used by background refresh
    }
}
