using System;
using System.Windows.Threading;
using Dazzle.Model;

namespace Dazzle.ResourceProvider
{
    public static class ResourceUtils
    {
        /// <summary>
        /// A RID is the provider's id and the id within that provider, joined by this separator.
        /// </summary>
        public const string RIDSeparator = "@@";

        /// <summary>
        /// The id within the provider: the part of the RID after the first separator, or the whole
        /// RID when it has none.
        /// </summary>
        public static string IdWithinProviderFromRID(string rid)
        {
            int index = rid.IndexOf(RIDSeparator, StringComparison.Ordinal);
            return index < 0 ? rid : rid.Substring(index + RIDSeparator.Length);
        }

        /// <summary>
        /// Clears the resource's IsLaunching once the delay has passed, on the given dispatcher.
        /// </summary>
        public static void ClearLaunchAfterDelay(IResource resource, Dispatcher dispatcher, TimeSpan delay)
        {
            DispatcherTimer timer = null;
            timer = new DispatcherTimer(delay, DispatcherPriority.Normal, (s, e) =>
            {
                timer.Stop();
                resource.IsLaunching = false;
            }, dispatcher);
        }
    }
}
