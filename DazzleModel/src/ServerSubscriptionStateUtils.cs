/*
 * Groups ServerSubscriptionState values into the categories the rest of the code asks about, each
 * method comparing the value against a fixed set of states.
 */
namespace Dazzle.Model
{
    /// <summary>
    /// Extension functions for querying a ServerSubscriptionState value.
    /// </summary>
    public static class ServerSubscriptionStateUtils
    {
        public static bool IsSubscribed(this ServerSubscriptionState s)
        {
            return s == ServerSubscriptionState.Subscribed;
        }

        public static bool IsSubscribedOrPending(this ServerSubscriptionState state)
        {
            // Pending passes this check but not IsSubscribed or IsLaunchable, so a pending
            // resource counts here yet cannot be launched.
            return state.IsSubscribed() || state == ServerSubscriptionState.Pending;
        }

        public static bool IsApproved(this ServerSubscriptionState s)
        {
            return s == ServerSubscriptionState.Approved;
        }

        public static bool IsApprovedOrPending(this ServerSubscriptionState state)
        {
            return state == ServerSubscriptionState.Approved || state == ServerSubscriptionState.Pending;
        }

        public static bool IsDeniedOrRevoked(this ServerSubscriptionState state)
        {
            return state == ServerSubscriptionState.Denied || state == ServerSubscriptionState.Revoked;
        }

        public static bool IsApprovedPendingDeniedOrRevoked(this ServerSubscriptionState state)
        {
            return state == ServerSubscriptionState.Approved ||
                state == ServerSubscriptionState.Denied || state == ServerSubscriptionState.Revoked || state == ServerSubscriptionState.Pending;
        }

        public static bool IsLaunchable(this ServerSubscriptionState state)
        {
            // Only the Subscribed state is launchable.
            return state.IsSubscribed();
        }

        public static bool IsSubscribable(this ServerSubscriptionState state)
        {
            // Approved is in both this set and IsUnsubscribable's, so an approved resource can be
            // subscribed or unsubscribed; Pending, Denied, Revoked and Subscribed are not
            // subscribable.
            return state == ServerSubscriptionState.Unknown || state == ServerSubscriptionState.NotSubscribed || state == ServerSubscriptionState.RequiresApproval || state == ServerSubscriptionState.Approved;
        }

        public static bool IsUnsubscribable(this ServerSubscriptionState state)
        {
            // Accepts every state from IsApprovedPendingDeniedOrRevoked plus Subscribed; states
            // outside that set, such as Unknown, NotSubscribed and RequiresApproval, are rejected.
            return state == ServerSubscriptionState.Subscribed || state == ServerSubscriptionState.Pending || state == ServerSubscriptionState.Approved ||
                state == ServerSubscriptionState.Denied || state == ServerSubscriptionState.Revoked;
        }
    }
}
