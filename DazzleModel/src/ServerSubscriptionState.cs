namespace Dazzle.Model
{
    /// <summary>
    /// Server subscription lifecycle. Pending, Approved and Denied come from approval workflows;
    /// Revoked drops the resource from syncable lists.
    /// </summary>
    public enum ServerSubscriptionState
    {
        // uninteresting state, probably an info.xml composite resource
        NotSpecified,

        // used when bridging server and local state
        NotSubscribed,
        RequiresApproval,
        Pending,
        Approved,
        Denied,

        Subscribed,
        Revoked,
        /// <summary>
        /// Still subscribed until the server finishes the unsubscribe.
        /// </summary>
        SubscribedPendingUnsubscribe,
        PendingUnsubscribe,
        Unknown,
        NotEntitled
    }
}
