/*
 * Helpers that read and change a resource's SubscriptionState flags and sort SyncAction values.
 * Each Mark or flag helper reads State, clears and sets flags in one expression and assigns State
 * once. IsStateOutOfSync hands the local and server states to SyncLogic and compares its answer
 * with NoChange.
 */
namespace Dazzle.Model
{
    public static class IResourceExtensions
    {
        public static bool IsStateOutOfSync(this IResource resource)
        {
            // Out of sync whenever SyncLogic finds any action other than NoChange for the local
            // and server states.
            return SyncLogic.ResolveRequiredSync(resource.State, resource.ServerState) != SyncAction.NoChange;
        }
    }

    public static class ResourceSubscriptionStateUtils
    {
        public static void SetFlag(this IResource resource, SubscriptionState state)
        {
            resource.State |= state;
        }

        public static void ClearFlag(this IResource resource, SubscriptionState state)
        {
            resource.State &= ~state;
        }

        public static void AdjustFlags(this IResource resource, SubscriptionState setFlags, SubscriptionState clearFlags)
        {
            // Clearing happens before setting, so a flag named in both setFlags and clearFlags
            // ends up set.
            resource.State = (resource.State & ~clearFlags) | setFlags;
        }

        public static void MarkRequestedSubscription(this IResource resource)
        {
            var state = resource.State;
            // Since & binds tighter than |, LogicallyGot and RemovedFromProvider are cleared first
            // and Adding is set last. Removing and RequestUpdate are left as they were.
            state = (state & ~SubscriptionState.LogicallyGot) & ~SubscriptionState.RemovedFromProvider | SubscriptionState.Adding;
            resource.State = state;
        }

        public static void MarkRequestedSubscriptionWithPlugin(this IResource resource)
        {
            var state = resource.State;
            // Same as MarkRequestedSubscription, except that RequestUpdate is also cleared.
            state = (state & ~SubscriptionState.LogicallyGot) & ~SubscriptionState.RemovedFromProvider & ~SubscriptionState.RequestUpdate | SubscriptionState.Adding;
            resource.State = state;
        }

        public static void MarkRequestedCancel(this IResource resource)
        {
            resource.State |= SubscriptionState.RequestCancel;
        }

        public static void MarkRequestedUnsubscription(this IResource resource)
        {
            var state = resource.State;

            // Adding is not cleared here, so a resource can carry both Adding and Removing until
            // MarkNotAddingOrRemoving or MarkSubscriptionFailed runs.
            state |= SubscriptionState.Removing;

            state &= ~SubscriptionState.RemovedFromProvider;

            resource.State = state;
        }

        public static void MarkNotSubscribed(this IResource resource)
        {
            var state = resource.State;

            // Only the subscribed-side flags go; Adding, Removing and DisabledProvider stay as
            // they were.
            state = state &
                ~SubscriptionState.LogicallyGot &
                ~SubscriptionState.UpdateSelected &
                ~SubscriptionState.RemovedFromProvider;

            resource.State = state;
        }

        public static void MarkSubscriptionSucceeded(this IResource resource, bool downloadRequired)
        {
            if (downloadRequired)
            {
                // Also sets UpdateSelected
                resource.State = (resource.State | SubscriptionState.LogicallyGot | SubscriptionState.UpdateAvailable | SubscriptionState.UpdateSelected) & ~SubscriptionState.DisabledProvider;
            }
            else
            {
                // Both branches clear DisabledProvider. Only a download adds UpdateAvailable and
                // UpdateSelected.
                resource.State = (resource.State | SubscriptionState.LogicallyGot) & ~SubscriptionState.DisabledProvider;
            }
        }

        public static void MarkSubscriptionSucceededWithNoPlugin(this IResource resource)
        {
            // Also sets NoPlugin
            resource.State = (resource.State | SubscriptionState.LogicallyGot | SubscriptionState.NoPlugin) & ~SubscriptionState.DisabledProvider;
        }

        public static void MarkSubscriptionFailed(this IResource resource)
        {
            // LogicallyGot is untouched, so a failed add or remove leaves the resource as
            // subscribed or unsubscribed as it was before the request.
            resource.State &= ~(SubscriptionState.Adding | SubscriptionState.Removing | SubscriptionState.RemovedFromProvider);
        }

        public static void MarkNotAddingOrRemoving(this IResource resource)
        {
            // Unlike MarkSubscriptionFailed, this clears DisabledApp and keeps
            // RemovedFromProvider.
            resource.State &= ~(SubscriptionState.Adding | SubscriptionState.Removing | SubscriptionState.DisabledApp);
        }
    }

    public static class SyncActionExtensions
    {
        /// <summary>
        /// AddToHost and RemoveFromHost are local changes and the two helpers never overlap;
        /// NoChange is neither.
        /// </summary>
        public static bool IsServerChange(this SyncAction action)
        {
            // The two helpers test disjoint pairs of values, so at most one of them is true for
            // any action.
            return action == SyncAction.AddToServer || action == SyncAction.RemoveFromServer;
        }

        public static bool IsLocalChange(this SyncAction action)
        {
            return action == SyncAction.AddToHost || action == SyncAction.RemoveFromHost;
        }
    }
}
