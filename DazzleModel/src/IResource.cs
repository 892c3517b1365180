using System;
using System.Linq;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Collections.Generic;

namespace Dazzle.Model
{
    /// <summary>
    /// One app, desktop or document from a provider. Identity is RID plus provider id, so one RID
    /// can appear under several providers.
    /// </summary>
    public interface IResource : INotifyPropertyChanged, IResourceViewModel, IDbDump
    {
        // uniquely identifies the resource within this provider. optional
        string RID { get; }

        // our ID is RID+PID
        IProvider Provider { get; }

        /// <summary>
        /// Shown on tiles and shortcuts.
        /// </summary>
        string FriendlyName { get; }

        // extra info about this resource
        string Description { get; }               // optional

        // allow offline privileges?
        bool SupportsOfflineUse { get; set; }   // optional

        // allow this resource to fallback to online if there is no installation/package present for it?
        bool SupportsFallbackFromOffline { get; }   // optional

        // is there a suitable client for this?
        bool HaveSuitableClient { get; }         // must be in sparse requery

        /// <summary>
        /// Client types needed by extensions, read with HaveSuitableClient.
        /// </summary>
        string ExtensionClientTypes { get; }

        // some available image info
        string ImageFile16 { get; }            // optional
        /// <summary>
        /// Sizes of one icon at different resolutions; each may be missing.
        /// </summary>
        string ImageFile32 { get; }            // optional
        string ImageFile48 { get; }            // optional
        string ImageFile256 { get; }             // optional
        string LocalRegistryKey { get; set; }     // local store key specified in my PublishedApplications.xml, probably only for FTAs and D&Ds

        // save state to disk
        string GetThumbprint();
        /// <summary>
        /// Thumbprint saved on disk; a mismatch with GetThumbprint means the resource changed since
        /// the last save.
        /// </summary>
        string LocalThumbprint { get; set; }

        // order is weird but set after the others. if no value present, takes a default equal to the RID in the provider XML
        IComparable DisplayOrder { get; set; }  // weird but we use RID if they don't specify it - see below
      
        // command-line args to use when launching icons
        string LaunchCommandLine { get; set; }          // optional

        // folder under startmenu
        string StartmenuFolder { get; }     // optional.

        // flagged as pre-launch for push install
        bool IsPreLaunchResource { get; }

        /// <summary>
        /// whether this is an FTA, D&amp;D, or app.
        /// </summary>
        ResourceType ResourceType { get; }

        // some flags from the xml
        bool ShowOnDesktop { get; }
        /// <summary>
        /// Flags from the provider XML that decide where shortcuts go, together with the provider
        /// settings.
        /// </summary>
        bool ShowOnStartmenu { get; }
        
        /// <summary>
        /// Local launch data: path, arguments and working directory, plus whether the last local
        /// launch worked.
        /// </summary>
        bool VPrefer { get; set; }

        string AppLimit { get; set; }

        string Path { get; set; }
        
        string CommandLineArgument { get; set; }

        string WorkingDirectory { get; set; }

        /// <summary>
        /// Writable so the launch code can record each outcome.
        /// </summary>
        bool IsLocalLaunchSuccessfull { get; set; }

        // use observable collection for XAML binding
        ObservableCollection<string> PublishedCategories { get; }

        /// <summary>
        /// Required resources are treated as mandatory.
        /// </summary>
        RecommendedMode Recommended { get; }

        SubscriptionState State { get; set; }
        /// <summary>
        /// Server view of the subscription, kept apart from local State; the two are reconciled on
        /// refresh.
        /// </summary>
        ServerSubscriptionState ServerState { get; set; }

        string SubscriptionResponseReason { get; }

        /// <summary>
        /// Computed from state; check before calling Subscribe or Unsubscribe.
        /// </summary>
        bool CanSubscribe { get; }

        bool CanUnSubscribe { get; }

        // if non-null, they explicitly told us the display order on the server
        IComparable ServerSideDisplayOrder { get; set; }

        // progress indicator for GUI (only ProgressIndicator.SimpleInformation is possible for these)
        IProgressInfo Progress { get; set; }

        /// <summary>
        /// When false, subscriptions live only on the client.
        /// </summary>
        bool SupportsServerSideSubscription { get; }

        IEnumerable<string> FileExtensions { get; }

        /// <summary>
        /// Copies data from a newly fetched copy of the same resource into this one, keeping
        /// bindings to this object.
        /// </summary>
        void MergeFromNewerVersion(IResource newVersion);

        /// <summary>
        /// Returns the subscription data to keep; allowCredUi says whether the user may be
        /// prompted.
        /// </summary>
        ISubscriptionData Subscribe(ISubscriptionData subscriptionData, bool allowCredUi);

        void Unsubscribe(bool allowCredUi);

        // informs
        void SetServerDisplayOrder(bool allowCredUi);

        /// <summary>
        /// isInitialSubscribe tells a first install apart from a reinstall or update.
        /// </summary>
        InstallerJob.Status Install(bool isInitialSubscribe, bool allowCredUI);

        // during install on corporate clients, this is non-null
        ObrotroOnlinePromptMode? ObrotroOnlinePromptMode { get; }



        // used when launching an app that the user explicitly clicked for
        bool IsLaunching { get; set; }

        // tooltips, these need to be values so we can databind for updates when refresh occurs
        string StoreToolTip { get; }
        string MyAppToolTip { get; }

        // keywords for search
        string Keywords { get; }

        // API for programmatically reinstalling resource
        bool RequiresReinstall();

        // alternate URLs that the client can initiate a connection to. used for passthrough client, etc.
        List<string> WhiteListURL { get; set; }
    }

    // comes from GUI, used to draw red/blue lines on tiles
    public interface IResourceViewModel
    {
        // render red/blue border when we subscribe
        bool ShowBorder { get; set; }

        // currently not used, but should show an optional little +-, ?, !, wrench etc... to answer "will this cause a reboot to change", "is this app broken", or "has the author given us a reason why i should trust them as a vendor?"
        IMarker Marker { get; set; }
    }
}
