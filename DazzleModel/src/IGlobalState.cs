using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

namespace Dazzle.Model
{
    /// <summary>
    /// Session-wide state: provider and resource lists, status bar flags, account info and
    /// passthrough limits. Raises PropertyChanged and must be disposed.
    /// </summary>
    public interface IGlobalState : INotifyPropertyChanged, IDisposable
    {
        // lists of the providers and resources
        System.Collections.ObjectModel.ObservableCollection<IProvider> Providers { get; }

        /// <summary>
        /// ObservableCollection for XAML binding, so changes belong on the dispatcher thread.
        /// </summary>
        System.Collections.ObjectModel.ObservableCollection<IResource> Resources { get; }



        // status bar support
        bool DownloadPaused { get; }

        bool HasDownloads { get; }

        /// <summary>
        /// Says whether a refresh is running and whether it reads local data or the network.
        /// </summary>
        RefreshInProgress IsRefreshInProgress { get; }

        bool Busy { get; }

        bool Initializing { get; }

        bool SecondaryDialogOpen { get; set; }

        UIState CurrentUiState { get; }

        /// <summary>
        /// Use this to marshal changes to the bound collections and properties.
        /// </summary>
        IDispatcher Dispatcher { get; }

        IProgressInfo GlobalProgress { get; set; }

        string InitialSearch { get; }

        bool StartInStore { get; }

        bool AllowUIPrompts { get; }

        // provider info
        IProvider GetProviderById(string pid);

        // sure, it's indexed, but as a public API we hide that for now
        IResource GetResourceById(string rid);

        /// <summary>
        /// Subscribed resources the provider no longer lists; candidates for the removed-resource
        /// warning or silent uninstall.
        /// </summary>
        IList<IResource> GetResourcesSubscribedButRemovedFromProvider();
        IList<IResource> GetResourcesWithUpdatesAvailable();

        // for all the below Informed* methods, there should only ever be at most one IResource for a given RID. these explicitly clone them to give you an independent list that doesn't change over time (innheritly thread-unsafe)
        IEnumerable<IResource> GetSyncableResourcesExceptRevoked();  // note that this will filter out RESOURCE duplicates so it's the LIST of available/subscribed resources.

        /// <summary>
        /// Lists split by server approval outcome. The Informed lists below are cloned snapshots,
        /// so later changes don't show up in them.
        /// </summary>
        IList<IResource> GetApprovedResources();
        IList<IResource> GetDeniedResources();
        IList<IResource> GetRevokedResources();

        IList<IResource> InformedUpdates { get; }
        IList<IResource> InformedApprovals { get; }
        IList<IResource> InformedDenied { get; }
        IList<IResource> InformedDeletedOrRevoked { get; }

        // primary account info
        bool HasPrimaryAccount { get; set; }
        bool IsPrimaryAccountLoggedOn { get; set; }
        bool IsAtLeastOneAccountLoggedOn { get; set; }
        string PrimaryStoreName { get; set; }
        string LoggedOnUser { get; set; }

        // passthrough AGEE support
        IPassthroughClientHelper PassthroughHelper { get; set; }

        /// <summary>
        /// if set, then the provider for which the user clicked EDIT (or used a 
        /// URI to make the EDIT STORE dialog open automatically) this is
        /// independent from the resource list logc.
        /// </summary>
        IProvider CurrentProvider { get; }
        /// <summary>
        /// Pairs with CurrentProvider to follow the edit store dialog apart from the resource list
        /// logic.
        /// </summary>
        bool EditStoreDialogClosed { get; }

    }
}
