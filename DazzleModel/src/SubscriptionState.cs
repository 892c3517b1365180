using System;

namespace Dazzle.Model
{
    /// <summary>
    /// Flags combine by bitwise OR, so each new member needs its own unused power of two; 4096 is
    /// the next free one. Test with HasFlag or a mask, because an equality test fails once any
    /// other bit is set.
    /// </summary>
    [Flags]
    public enum SubscriptionState
    {
        /// <summary>
        /// Being zero, Null cannot be tested with HasFlag, which is always true for a zero value;
        /// compare the whole value to it instead.
        /// </summary>
        Null = 0,           // Unknown, or "Not Subscribed, and the user has never tried to subscribe to this resource"
        LogicallyGot = 1,   // State tells which provider (if more than one) the user got this resource from
        Adding = 2,   // Transient
        NoPlugin = 4,       // This resource can't be launched on any plugin
        DisabledApp = 8,       // This resource won't show for any reason
        DisabledProvider = 16, // If this bit is 1, but one or more of the other four bits are 0, then the provider that offered this resource is disabled, and there's no way to launch it until the provider is re-enabled
        RemovedFromProvider = 32, // This resource is flagged by the server as not available from at least one provider

        // The Update bits are used to distinguish subscriptions to older versions from the latest version
        UpdateAvailable = 64,  // This resource can be replaced by an UPDATE REGISTRY KEY
        UpdateSelected = 128,  // This resource has been replaced by an UPDATE REGISTRY KEY
        RequestCancel = 256,   // User doesn't want this resource, but subscription process maintains an in-memory copy until the resource is officially removed from the server feed
        Impossible = 512,   // Can't subscribe until the admin fixes an error
        Removing = 1024,
        RequestUpdate = 2048,
    }        

    /// <summary>
    /// Named combinations of the flags. A state matches one only if every other bit is clear, so a
    /// state holding an extra bit matches none of them.
    /// </summary>
    public static class TestSubscriptionState
    {
        public const SubscriptionState NotSubscribed = SubscriptionState.Null;
        public const SubscriptionState RequestedSubscription = SubscriptionState.Adding;
        public const SubscriptionState Subscribed = SubscriptionState.LogicallyGot;
        public const SubscriptionState SubscribedButRemoveFromProvider = SubscriptionState.LogicallyGot | SubscriptionState.RemovedFromProvider;
        public const SubscriptionState SubscribedAndUpdateAvailable = SubscriptionState.LogicallyGot | SubscriptionState.UpdateAvailable;
        /// <summary>
        /// UpdateSelected is always joined with UpdateAvailable here, so a selected update is still
        /// counted as available.
        /// </summary>
        public const SubscriptionState SubscribedAndUpdateSelected = SubscriptionState.LogicallyGot | SubscriptionState.UpdateAvailable | SubscriptionState.UpdateSelected;
        /// <summary>
        /// This and SubscribedButNotOnThisHost have the same value, so a switch cannot treat them
        /// differently and cannot list both as cases.
        /// </summary>
        public const SubscriptionState SubscribedButExcludeFromThisHost = SubscriptionState.LogicallyGot | SubscriptionState.NoPlugin;
        public const SubscriptionState SubscribedButNotOnThisHost = SubscriptionState.LogicallyGot | SubscriptionState.NoPlugin;
        public const SubscriptionState RequestedUnsubscription = SubscriptionState.LogicallyGot | SubscriptionState.Removing;
        public const SubscriptionState RequestedCancellation = SubscriptionState.RequestCancel;
        public const SubscriptionState SubscribedButDisabled = SubscriptionState.LogicallyGot | SubscriptionState.DisabledProvider;
        public const SubscriptionState Impossible = SubscriptionState.Impossible;  // For example, it's possible in theory to subscribe on a workgroup machine, but the Store can't do it, so admins want to hide the Subscribe button
    }

    /// <summary>
    /// One step to bring the host copy and the server copy into line; NoChange means they already
    /// agree.
    /// </summary>
    public enum SyncAction
    {
        NoChange,
        AddToHost,
        AddToServer,
        RemoveFromHost,
        RemoveFromServer,
    }
}
