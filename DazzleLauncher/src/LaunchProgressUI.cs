using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Dazzle.Launcher
{
    /// <summary>
    /// Launches in progress, each under an id the app's launch box shows; Cancel ends the launch
    /// with that id as Cancelled at its next wait.
    /// </summary>
    public static class LaunchProgressUI
    {
        private static readonly Dictionary<uint, ManualResetEvent> launches = new Dictionary<uint, ManualResetEvent>();
        private static uint lastId;

        /// <summary>
        /// The ids of the launches in progress.
        /// </summary>
        public static IList<uint> InProgress
        {
            get
            {
                lock (launches)
                {
                    return launches.Keys.ToList();
                }
            }
        }

        internal static uint Begin()
        {
            lock (launches)
            {
                launches[++lastId] = new ManualResetEvent(false);
                return lastId;
            }
        }

        internal static void End(uint id)
        {
            lock (launches)
            {
                ManualResetEvent cancelled;
                if (launches.TryGetValue(id, out cancelled))
                {
                    launches.Remove(id);
                    cancelled.Close();
                }
            }
        }

        /// <summary>
        /// An id that is no longer in progress is ignored.
        /// </summary>
        public static void Cancel(uint id)
        {
            lock (launches)
            {
                ManualResetEvent cancelled;
                if (launches.TryGetValue(id, out cancelled))
                {
                    cancelled.Set();
                }
            }
        }

        /// <summary>
        /// Waits up to delay; true when the launch was cancelled.
        /// </summary>
        internal static bool WaitForCancel(uint id, TimeSpan delay)
        {
            ManualResetEvent cancelled;
            lock (launches)
            {
                cancelled = launches[id];
            }
            return cancelled.WaitOne(delay);
        }
    }
}
