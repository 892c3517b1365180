/*
 * Decides how to reconcile local subscription and playlist data with the server's copy, using only
 * static methods that hold no state. ResolveRequiredSync gives one action for a subscription by
 * comparing its local and server states. The generic list helpers use a backup list, the
 * previously synced contents, to tell new local items from items deleted elsewhere.
 */
namespace Dazzle.Model
{
    #region Using Statements

    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Dazzle.BaseClassLibrary.Collections.Generic;

    #endregion

    public class SyncLogic
    {
        /// <summary>
        /// A local transition state, an agreeing pair of states, or a Revoked server state all
        /// return NoChange. Any other mismatch takes the server's side: server not subscribed gives
        /// RemoveFromHost, otherwise AddToHost.
        /// </summary>
        public static SyncAction ResolveRequiredSync(
            SubscriptionState localState, ServerSubscriptionState serverState)
        {
            if (localState.IsATranssitionState())
            {
                return SyncAction.NoChange;
            }

            bool isLocallySubscribed = localState.IsLogicallySubscribed();
            bool isServerSubscribed = serverState.IsSubscribed();

            if (isLocallySubscribed == isServerSubscribed)
            {
                return SyncAction.NoChange;
            }

            if (serverState == ServerSubscriptionState.Revoked)
            {
                return SyncAction.NoChange;
            }

            return MatchServerState(serverState);
        }

        private static SyncAction MatchLocalState(SubscriptionState localState)
        {
            if (!localState.IsLogicallySubscribed())
            {
                return SyncAction.RemoveFromServer;
            }

            return SyncAction.AddToServer;
        }

        private static SyncAction MatchServerState(ServerSubscriptionState serverState)
        {
            if (!serverState.IsSubscribed())
            {
                return SyncAction.RemoveFromHost;
            }

            return SyncAction.AddToHost;
        }

        /// <summary>
        /// Local items that neither the server nor the backup holds are new locally and get pushed.
        /// A local item in the backup but not on the server is not pushed. The query runs lazily,
        /// and each Contains scans its list.
        /// </summary>
        public static IEnumerable<T> GetItemsToAddToServer<T>(IEnumerable<T> localList, IEnumerable<T> serverList, IEnumerable<T> backupList) where T : IEquatable<T>
        {
            return localList
            .Where(item => !serverList.Contains(item))
            .Where(item => !backupList.Contains(item));
        }

        /// <summary>
        /// Only server items that are missing locally but present in the backup are removed, so
        /// items added on the server since the backup are kept.
        /// </summary>
        public static IEnumerable<T> GetItemsToRemoveFromServer<T>(IEnumerable<T> localList, IEnumerable<T> serverList, IEnumerable<T> backupList) where T : IEquatable<T>
        {
            return serverList
            .Where(item => !localList.Contains(item))
            .Where(item => backupList.Contains(item));
        }

        public static IEnumerable<T> GetItemsToAddLocally<T>(IEnumerable<T> localList, IEnumerable<T> serverList) where T : IEquatable<T>
        {
            return serverList
            .Where(item => !localList.Contains(item));
        }

        public static IEnumerable<T> GetItemsToRemoveLocally<T>(IEnumerable<T> localList, IEnumerable<T> serverList) where T : IEquatable<T>
        {
            return localList
            .Where(item => !serverList.Contains(item));
        }

        public static IEnumerable<string> ResolvePlaylists(
            IEnumerable<string> local,
            IEnumerable<string> server,
            IEnumerable<string> lastKnown)
        {
            // Intersect and Except drop duplicates. For example, local {a,b}, server {a,c} and
            // lastKnown {b} give shared {a}, no local-only items since b is in lastKnown, and
            // server-only {c}, so the result is [a,c].
            var sharedContent = server.Intersect(local);
            var localOnlyContents = local.Except(server).Except(lastKnown);
            var serverOnlyContents = server.Except(local).Except(lastKnown);
            return sharedContent.Concat(localOnlyContents).Concat(serverOnlyContents).ToArray();
        }

        /// <summary>
        /// Without a last-known list the server list wins outright, and a null server list gives an
        /// empty result.
        /// </summary>
        public static IEnumerable<string> ResolvePlaylists(IEnumerable<string> local, IEnumerable<string> server)
        {
            if (server == null)
            {
                return Enumerable.Empty<string>();
            }

            return server.CopyShallow();
        }
    }
}
