/*
 * Gives the model three plain in-memory implementations: a resource made mostly of settable
 * properties, a provider that builds .rad and ICA launch text from its own lists, and a global
 * state that holds observable collections of both. Program wires them together. A resource points
 * at its provider through Provider, and the state's Providers and Resources hold both. Lookups in
 * the state match resources by RID and providers by FriendlyName. Only the resource's State and
 * the state's GlobalProgress raise PropertyChanged, and every other setter changes its value
 * silently, so a listener sees no other change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using Dazzle.Model;

namespace Examples
{
    /// <summary>
    /// The app's part: the smallest resource the model, the downloader and the launcher can work on.
    /// </summary>
    public class AppResource : IResource
    {
        private SubscriptionState state;

        /// <summary>
        /// Raised only by the State setter, with the name pIResource.State; no other property of
        /// this class raises it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public string RID { get; set; }
        public IProvider Provider { get; set; }
        public string FriendlyName { get; set; }
        public string Description { get; set; }
        public bool SupportsOfflineUse { get; set; }
        public bool SupportsFallbackFromOffline { get; set; }
        public bool HaveSuitableClient { get; set; }
        public string ExtensionClientTypes { get; set; }
        public string ImageFile16 { get; set; }
        public string ImageFile32 { get; set; }
        public string ImageFile48 { get; set; }
        public string ImageFile256 { get; set; }
        public string LocalRegistryKey { get; set; }
        public string LocalThumbprint { get; set; }
        public IComparable DisplayOrder { get; set; }
        public string LaunchCommandLine { get; set; }
        public string StartmenuFolder { get; set; }
        public bool IsPreLaunchResource { get; set; }
        public ResourceType ResourceType { get; set; }
        public bool ShowOnDesktop { get; set; }
        public bool ShowOnStartmenu { get; set; }
        public bool VPrefer { get; set; }
        public string AppLimit { get; set; }
        public string Path { get; set; }
        public string CommandLineArgument { get; set; }
        public string WorkingDirectory { get; set; }
        public bool IsLocalLaunchSuccessfull { get; set; }
        public ObservableCollection<string> PublishedCategories { get; } = new ObservableCollection<string>();
        public RecommendedMode Recommended { get; set; }
        public ServerSubscriptionState ServerState { get; set; }
        public string SubscriptionResponseReason { get; set; }
        /// <summary>
        /// Both are worked out from State on every read, so they follow any change of State;
        /// neither has a setter or raises a change notice of its own.
        /// </summary>
        public bool CanSubscribe { get { return State.CanSubscribe(); } }
        public bool CanUnSubscribe { get { return State.CanUnsubscribe(); } }
        public IComparable ServerSideDisplayOrder { get; set; }
        /// <summary>
        /// Starts as the shared NullProgressInfo.Singleton rather than null, so code such as
        /// Program's download loop can read Progress.ErrorType before any real progress is set.
        /// </summary>
        public IProgressInfo Progress { get; set; } = NullProgressInfo.Singleton;
        public bool SupportsServerSideSubscription { get; set; }
        public IEnumerable<string> FileExtensions { get; set; } = new string[0];
        public ObrotroOnlinePromptMode? ObrotroOnlinePromptMode { get; set; }
        public bool IsLaunching { get; set; }
        public string StoreToolTip { get; set; }
        public string MyAppToolTip { get; set; }
        public string Keywords { get; set; }
        public List<string> WhiteListURL { get; set; }
        public bool ShowBorder { get; set; }
        public IMarker Marker { get; set; }

        public SubscriptionState State
        {
            get { return state; }
            set
            {
                state = value;
                // The notice comes after the field is stored, so a handler that reads State sees
                // the new value; it is raised even when the same value is assigned again.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(pIResource.State));
            }
        }

        /// <summary>
        /// The thumbprint is the RID itself, not LocalThumbprint, so two resources with the same
        /// RID give the same thumbprint.
        /// </summary>
        public string GetThumbprint() { return RID; }
        public void MergeFromNewerVersion(IResource newVersion) { }
        public ISubscriptionData Subscribe(ISubscriptionData subscriptionData, bool allowCredUi) { return subscriptionData; }
        public void Unsubscribe(bool allowCredUi) { }
        public void SetServerDisplayOrder(bool allowCredUi) { }
        public InstallerJob.Status Install(bool isInitialSubscribe, bool allowCredUI) { return InstallerJob.Status.NotApplicable; }
        public bool RequiresReinstall() { return false; }

        /// <summary>
        /// The element must come from parent's OwnerDocument, because XmlNode.AppendChild throws
        /// for a node created by a different document. For RID "notepad", a parent
        /// &lt;Resources/&gt; becomes &lt;Resources&gt;&lt;Resource
        /// RID="notepad"/&gt;&lt;/Resources&gt;; options is passed on but not used.
        /// </summary>
        public void DbDumpChild(XmlElement parent, string options)
        {
            XmlElement e = parent.OwnerDocument.CreateElement("Resource");
            parent.AppendChild(e);
            DbDumpSelf(e, options);
        }

        public void DbDumpSelf(XmlElement self, string options)
        {
            self.SetAttribute("RID", RID);
        }

        public override string ToString()
        {
            return RID;
        }
    }

    /// <summary>
    /// The app's part: a store provider the user has added.
    /// </summary>
    public class AppProvider : IProvider, IRADProvider, IICAProvider
    {
        /// <summary>
        /// The ids of the apps the store publishes for ICA launch.
        /// </summary>
        public readonly List<string> Apps = new List<string>();
        /// <summary>
        /// Holds the text from the latest SetLaunchParam call. Until the first call it is null,
        /// which the concatenation in GetICAFile writes as nothing after LaunchParams=.
        /// </summary>
        private string launchParam;

        /// <summary>
        /// The .profile of each offline app's package, by RID; GetRadFile names it.
        /// </summary>
        public readonly Dictionary<string, string> Packages = new Dictionary<string, string>();

        /// <summary>
        /// FriendlyName doubles as the provider's id: AppState.GetProviderById compares against it,
        /// and GetRadFile writes it as Farm.
        /// </summary>
        public AppProvider(string friendlyName, string configUrl)
        {
            FriendlyName = friendlyName;
            ConfigURL = configUrl;
        }

        public string ConfigURL { get; private set; }
        public string FriendlyName { get; private set; }
        /// <summary>
        /// A public field, not a property. GetUserInfo returns this same instance on every call,
        /// whatever allowCredUi is, so changes made to it show up in later calls.
        /// </summary>
        public UserInfo User = new UserInfo();

        public UserInfo GetUserInfo(bool allowCredUi)
        {
            return User;
        }

        public string GetRadFile(string privateid, bool allowCredUi)
        {
            string profile;
            // An RID with no registered package gives null rather than a file, so only resources
            // added to Packages get .rad text.
            if (!Packages.TryGetValue(privateid, out profile))
            {
                return null;
            }
            // Example: privateid "Store@@SamplePackage", FriendlyName "Store" and profile
            // C:\pkg\a.profile give [Application], then BrowserName, FriendlyName and InitialApp
            // each set to Store@@SamplePackage, then Farm=Store and
            // PackageLocation=C:\pkg\a.profile. Each line ends with CRLF, the last one included.
            return "[Application]\r\nBrowserName=" + privateid + "\r\nFriendlyName=" + privateid +
                "\r\nInitialApp=" + privateid + "\r\nFarm=" + FriendlyName + "\r\nPackageLocation=" + profile + "\r\n";
        }

        public string GetRadFile(IResource r, bool allowCredUi)
        {
            return GetRadFile(r.RID, allowCredUi);
        }

        /// <summary>
        /// An ICA file for a published app, with the launch parameters last handed in; an app the
        /// store doesn't publish is a CommsError with WasAppRemoved.
        /// </summary>
        public virtual string GetICAFile(string privateid, string retryKey, bool allowCredUi, out string url, bool isRequestForPreLaunch)
        {
            url = null;
            if (!Apps.Contains(privateid))
            {
                // The check runs before any text is built, so an id missing from Apps never yields
                // a file; List.Contains uses default string equality, so the match is exact and
                // case-sensitive.
                throw new CommsError(this, "No such app: " + privateid) { WasAppRemoved = true };
            }
            // For id "calc", no pre-launch and no launch parameters, this gives
            // [ApplicationServers], calc=, a blank line, [calc], InitialProgram=#calc,
            // PreLaunch=False and an empty LaunchParams=, since a bool formats as True or False.
            // retryKey is not used.
            return "[ApplicationServers]\r\n" + privateid + "=\r\n\r\n[" + privateid + "]\r\nInitialProgram=#" + privateid +
                "\r\nPreLaunch=" + isRequestForPreLaunch + "\r\nLaunchParams=" + launchParam + "\r\n";
        }

        /// <summary>
        /// Each call replaces the stored text, so only the latest value reaches ICA files built
        /// afterwards; the result is true for every input, null included.
        /// </summary>
        public bool SetLaunchParam(string strJasonLaunchParam)
        {
            launchParam = strJasonLaunchParam;
            return true;
        }
    }

    /// <summary>
    /// The app's part: its global state with its providers and resources.
    /// </summary>
    public class AppState : IGlobalState
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<IProvider> Providers { get; } = new ObservableCollection<IProvider>();
        public ObservableCollection<IResource> Resources { get; } = new ObservableCollection<IResource>();
        public bool DownloadPaused { get; set; }
        public bool HasDownloads { get; set; }
        public RefreshInProgress IsRefreshInProgress { get; set; }
        public bool Busy { get; set; }
        public bool Initializing { get; set; }
        public bool SecondaryDialogOpen { get; set; }
        public UIState CurrentUiState { get; set; }
        public IDispatcher Dispatcher { get { return CurrentDispatcherWrapper.Instance; } }
        public string InitialSearch { get; set; }
        public bool StartInStore { get; set; }
        public bool AllowUIPrompts { get; set; }
        public IList<IResource> InformedUpdates { get; } = new List<IResource>();
        public IList<IResource> InformedApprovals { get; } = new List<IResource>();
        public IList<IResource> InformedDenied { get; } = new List<IResource>();
        public IList<IResource> InformedDeletedOrRevoked { get; } = new List<IResource>();
        public bool HasPrimaryAccount { get; set; }
        public bool IsPrimaryAccountLoggedOn { get; set; }
        public bool IsAtLeastOneAccountLoggedOn { get; set; }
        public string PrimaryStoreName { get; set; }
        public string LoggedOnUser { get; set; }
        public IPassthroughClientHelper PassthroughHelper { get; set; }
        public IProvider CurrentProvider { get; set; }
        public bool EditStoreDialogClosed { get; set; }

        private IProgressInfo globalProgress = NullProgressInfo.Singleton;

        public IProgressInfo GlobalProgress
        {
            get { return globalProgress; }
            set
            {
                globalProgress = value;
                // The only change notice this class raises. GlobalProgress starts as the shared
                // null progress object, so it is non-null before any download reports, and Program
                // polls its Percentage.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("GlobalProgress"));
            }
        }

        public IProvider GetProviderById(string pid)
        {
            // Providers are found by FriendlyName with an exact, case-sensitive match. With
            // duplicates the first one added wins, and no match gives null; GetResourceById works
            // the same way by RID.
            return Providers.FirstOrDefault(p => p.FriendlyName == pid);
        }

        public IResource GetResourceById(string rid)
        {
            return Resources.FirstOrDefault(r => r.RID == rid);
        }

        public IList<IResource> GetResourcesSubscribedButRemovedFromProvider()
        {
            // Each query below copies its matches into a new list, so the result stays the same
            // when Resources later changes, and it can be iterated while Resources is being
            // edited.
            return Resources.Where(r => r.State.IsLogicallySubscribedAndRemovedFromProvider()).ToList();
        }

        public IList<IResource> GetResourcesWithUpdatesAvailable()
        {
            return Resources.Where(r => r.State.UpdateAvailable()).ToList();
        }

        public IEnumerable<IResource> GetSyncableResourcesExceptRevoked()
        {
            // Returns a materialized list although the declared type is IEnumerable. Every
            // ServerState except Revoked counts, Denied included.
            return Resources.Where(r => r.ServerState != ServerSubscriptionState.Revoked).ToList();
        }

        public IList<IResource> GetApprovedResources()
        {
            return Resources.Where(r => r.ServerState.IsApproved()).ToList();
        }

        public IList<IResource> GetDeniedResources()
        {
            return Resources.Where(r => r.ServerState == ServerSubscriptionState.Denied).ToList();
        }

        public IList<IResource> GetRevokedResources()
        {
            return Resources.Where(r => r.ServerState == ServerSubscriptionState.Revoked).ToList();
        }

        public void Dispose()
        {
        }
    }
}
