using System;

namespace Dazzle.Model
{
    /// <summary>
    /// if IsPassthroughClient is true, then this interface is present as GlobalState.PassthroughHelper.
    /// downloader calls these methods at different phases to enforce different access limits
    /// </summary>
    public interface IPassthroughClientHelper
    {
        /// <summary>
        /// When false the other members put no limit on anything.
        /// </summary>
        bool IsPassthroughClient { get; }

        String PublishedAppName { get; }

        /// <summary>
        /// Called before connecting to a resource; false blocks the connection.
        /// </summary>
        bool IsConnectionToResourceAllowed(IResource resource);
        bool IsAppLaunchAllowed(String appName);
    }
}
