using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Xml;
using Dazzle.Model;

namespace Examples
{
    /// <summary>
    /// The app's part: the smallest resource the model, the downloader and the launcher can work on.
    /// </summary>
    public class AppResource : IResource
    {
        SubscriptionState state;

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
        public bool CanSubscribe { get { return State.CanSubscribe(); } }
        public bool CanUnSubscribe { get { return State.CanUnsubscribe(); } }
        public IComparable ServerSideDisplayOrder { get; set; }
        public IProgressInfo Progress { get; set; } = NullProgressInfo.Singleton;
        public bool SupportsServerSideSubscription { get; set; }
        public IEnumerable<string> FileExtensions { get; set; } = new string[0];
        public CitrixOnlinePromptMode? CitrixOnlinePromptMode { get; set; }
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
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(pIResource.State));
            }
        }

        public string GetThumbprint() { return RID; }
        public void MergeFromNewerVersion(IResource newVersion) { }
        public ISubscriptionData Subscribe(ISubscriptionData subscriptionData, bool allowCredUi) { return subscriptionData; }
        public void Unsubscribe(bool allowCredUi) { }
        public void SetServerDisplayOrder(bool allowCredUi) { }
        public InstallerJob.Status Install(bool isInitialSubscribe, bool allowCredUI) { return InstallerJob.Status.NotApplicable; }
        public bool RequiresReinstall() { return false; }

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
}

namespace Examples
{
    /// <summary>
    /// The app's part: a store provider the user has added.
    /// </summary>
    public class AppProvider : IProvider
    {
        public AppProvider(string friendlyName, string configUrl)
        {
            FriendlyName = friendlyName;
            ConfigURL = configUrl;
        }

        public string ConfigURL { get; private set; }
        public string FriendlyName { get; private set; }
        public UserInfo User = new UserInfo();

        public UserInfo GetUserInfo(bool allowCredUi)
        {
            return User;
        }
    }
}
