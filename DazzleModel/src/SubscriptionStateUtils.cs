/*
 * Interprets the SubscriptionState flag set for the UI and update logic: each public query is a
 * bit test on one or more flags, built on helpers that check whether all, none or any of a mask
 * are set, or a mix of required and forbidden flags.
 */
namespace Dazzle.Model
{
    /// <summary>
    /// Extension functions for querying a SubscriptionState value.
    /// </summary>
    public static class SubscriptionStateUtils
    {
        #region Utils
        private static bool HasAllFlags(this SubscriptionState state, SubscriptionState flags)
        {
            // True when every bit of flags is set; an empty mask is always true.
            return (state & flags) == flags;
        }

        private static bool HasNoFlags(this SubscriptionState state, SubscriptionState flags)
        {
            // True when no bit of flags is set; an empty mask is always true.
            return (state & flags) == 0;
        }

        public static bool HasAnyFlag(this SubscriptionState state, SubscriptionState flags)
        {
            return (state & flags) != 0;
        }

        private static bool HasSelectedFlags(this SubscriptionState state, SubscriptionState hasAll, SubscriptionState hasNone)
        {
            // Masks the state down to the flags of interest, then requires the result to equal
            // hasAll: every hasAll flag set, every hasNone flag clear, any other flag ignored. For
            // CanUnsubscribe, LogicallyGot|UpdateAvailable masks to LogicallyGot and passes, while
            // LogicallyGot|Removing masks to both and fails.
            return (state & (hasAll | hasNone)) == hasAll;
        }
        #endregion

        public static bool IsLogicallySubscribed(this SubscriptionState s)
        {
            return s.HasAllFlags(SubscriptionState.LogicallyGot); 
        }

        public static bool UpdateIsSelected(this SubscriptionState s)
        {
            return s.HasAllFlags(SubscriptionState.UpdateSelected);
        }

        public static bool HasRequestCancel(this SubscriptionState s)
        {
            return s.HasAllFlags(SubscriptionState.RequestCancel);
        }

        public static bool HasNoPlugin(this SubscriptionState s)
        {
            return s.HasAllFlags(SubscriptionState.NoPlugin);
        }
        #region SubsciptionState stuff for resource for UI uses.
        public static bool CanSubscribe(this SubscriptionState state)
        {
            // Subscribing is allowed only when the resource is not already logically got, the
            // provider is not disabled, the resource is not removed from the provider, and no add
            // or remove is under way; DisabledApp and NoPlugin do not block it.
            return state.HasNoFlags(
                SubscriptionState.LogicallyGot | 
                SubscriptionState.DisabledProvider |
                SubscriptionState.RemovedFromProvider |
                SubscriptionState.Adding | 
                SubscriptionState.Removing);
        }

        public static bool CanUnsubscribe(this SubscriptionState state)
        {
            return state.HasSelectedFlags(
                SubscriptionState.LogicallyGot, 
                SubscriptionState.Removing);
        }

        public static bool IsATranssitionState(this SubscriptionState state)
        {
            return state.HasAnyFlag(
                SubscriptionState.Adding | 
                SubscriptionState.Removing);
        }

        public static bool IsUnSubscribing(this SubscriptionState state)
        {
            return state.HasAllFlags(SubscriptionState.Removing);
        }

        public static bool IsLogicallySubscribedOrSubscribing(this SubscriptionState state)
        {
            // Covers a resource that has the LogicallyGot flag as well as one still being added.
            return IsLogicallySubscribed(state) || IsSubscribing(state);
        }

        public static bool IsSubscribing(this SubscriptionState state)
        {
            return state.HasAllFlags(SubscriptionState.Adding);
        }

        public static bool ReadyToUpdate(this SubscriptionState state)
        {
            // All three of LogicallyGot, UpdateAvailable and UpdateSelected must be set, and none
            // of the six blocking flags, so an available update the user has not selected does not
            // qualify.
            return state.HasSelectedFlags(
                SubscriptionState.LogicallyGot |
                SubscriptionState.UpdateAvailable | 
                SubscriptionState.UpdateSelected, 
                SubscriptionState.NoPlugin | 
                SubscriptionState.DisabledApp | 
                SubscriptionState.DisabledProvider |
                SubscriptionState.RemovedFromProvider |
                SubscriptionState.Adding | 
                SubscriptionState.Removing);
        }

        public static bool InstalledAndNoUpdate(this SubscriptionState state)
        {
            // The complement case for updating: logically got with no update flag, no pending add
            // or remove, and nothing disabled or missing.
            return state.HasSelectedFlags(
                SubscriptionState.LogicallyGot,
                SubscriptionState.NoPlugin | 
                SubscriptionState.DisabledApp | 
                SubscriptionState.DisabledProvider |
                SubscriptionState.RemovedFromProvider |
                SubscriptionState.UpdateAvailable | 
                SubscriptionState.UpdateSelected | 
                SubscriptionState.Adding |
                SubscriptionState.Removing);
        }

        public static bool IsDisabled(this SubscriptionState state)
        {
            // Either the app or its provider being disabled is enough.
            return state.HasAnyFlag(SubscriptionState.DisabledApp | SubscriptionState.DisabledProvider);
        }

        public static bool LocallyInstalled(this SubscriptionState state)
        {
            // Only NoPlugin is forbidden here; LocallyInstalledAndEnabled also rules out disabled
            // and removed states.
            return state.HasSelectedFlags(SubscriptionState.LogicallyGot, SubscriptionState.NoPlugin);
        }

        public static bool LocallyInstalledAndEnabled(this SubscriptionState state)
        {
            return state.HasSelectedFlags(SubscriptionState.LogicallyGot, SubscriptionState.NoPlugin | SubscriptionState.DisabledApp | SubscriptionState.DisabledProvider | SubscriptionState.RemovedFromProvider);
        }

        public static bool UpdateAvailable(this SubscriptionState state)
        {
            // Unlike ReadyToUpdate, this ignores UpdateSelected and the blocking flags.
            return state.HasAllFlags(SubscriptionState.LogicallyGot | SubscriptionState.UpdateAvailable);
        }

        public static bool IsSubscribedButNoPlugin(this SubscriptionState state)
        {
            return state.HasAllFlags(SubscriptionState.LogicallyGot | SubscriptionState.NoPlugin);
        }

        /// <summary>
        /// True when the resource is logically subscribed but has been removed from its provider.
        /// </summary>
        public static bool IsLogicallySubscribedAndRemovedFromProvider(this SubscriptionState state)
        {
            return state.HasAllFlags(SubscriptionState.LogicallyGot | SubscriptionState.RemovedFromProvider);
        }

        public static bool IsRemovedFromProvider(this SubscriptionState state)
        {
            return state.HasAllFlags(SubscriptionState.RemovedFromProvider);
        }
        #endregion
    }
}
