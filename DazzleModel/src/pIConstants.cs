/*
 * String keys for attributes of resources, providers and progress records, and for global-state
 * entries; each constant's value spells its own identifier, and the classes only name keys,
 * holding no data or behavior. Keys from different classes can share a value, so a key is
 * unambiguous only within the class it comes from. These are const fields, so their strings are
 * copied into every referencing assembly at compile time, and a changed value reaches those
 * assemblies only after they are rebuilt.
 */
namespace Dazzle.Model
{
    /// <summary>
    /// Changing a value here changes the key that every lookup uses, while renaming a field leaves
    /// the key unchanged.
    /// </summary>
    public static class pIResource    // AppInfo attributes
    {
        public const string IdWithinFarm = "IdWithinFarm";
        public const string RID = "RID";
        /// <summary>
        /// This is a resource attribute key; the attributes of a provider itself use the keys in
        /// pIProvider.
        /// </summary>
        public const string Provider = "Provider";
        public const string FriendlyName = "FriendlyName";
        public const string Description = "Description";
        public const string DisplayOrder = "DisplayOrder";
        public const string ServerSideDisplayOrder = "ServerSideDisplayOrder";
        public const string SupportsOfflineUse = "SupportsOfflineUse";
        public const string SupportsFallbackFromOffline = "SupportsFallbackFromOffline";
        public const string ImageFile16 = "ImageFile16";
        public const string ImageFile32 = "ImageFile32";
        public const string ImageFile48 = "ImageFile48";
        public const string ImageFile256 = "ImageFile256";
        public const string Progress = "Progress";
        public const string PublishedCategories = "PublishedCategories";
        public const string Playlists = "Playlists";
        public const string Recommended = "Recommended";
        public const string State = "State";
        public const string ServerState = "ServerState";
        public const string SubscriptionWorkflowURL = "SubscriptionWorkflowURL";
        public const string CanSubscribe = "CanSubscribe";
        public const string CanUnSubscribe = "CanUnSubscribe";
        public const string ShowBorder = "ShowBorder";
        public const string IsLaunching = "IsLaunching";
        public const string Marker = "Marker";      // Marker for user's custom method to identify the resource
        public const string SubscriptionResponseReason = "SubscriptionResponseReason"; // Reason for subscription/unsubscription operation failed or successful.
        public const string LocalRegistryKey = "LocalRegistryKey";  // local registry 
        public const string StoreToolTip = "StoreToolTip";
        public const string MyAppToolTip = "MyAppToolTip";
        public const string Keywords = "Keywords"; // store search metadata
        public const string ResourceType = "ResourceType";
        public const string LocalThumbprint = "LocalThumbprint";
        public const string ShowOnDesktop = "ShowOnDesktop";
        public const string ShowOnStartmenu = "ShowOnStartmenu";
        public const string StartmenuFolder = "StartmenuFolder";
        public const string PreLaunchSuccess = "PreLaunchSuccess";
        public const string VPrefer = "VPrefer";
        public const string AppLimit = "AppLimit";

        public const string Path = "Path";
        public const string CommandLineArgument = "CommandLineArgument";
        public const string WorkingDirectory = "WorkingDirectory";

        public const string IsLocalLaunchSuccessfull = "IsLocalLaunchSuccessfull";

        /// <summary>
        /// A new key added to this class must not reuse a value that another key here already
        /// holds, or both fields would address the same attribute.
        /// </summary>
        public const string WhiteListURL = "WhiteListURL";
    }

    public static class pIProvider
    {
        // Provider Attributes
        public const string Enabled                     = "Enabled";
        /// <summary>
        /// FriendlyName and Description have the same values as the pIResource keys of the same
        /// names, so the two sets overlap on exactly these two keys.
        /// </summary>
        public const string FriendlyName                = "FriendlyName";
        public const string ConfigURL                   = "ConfigURL";
        public const string LastRefreshStatus           = "LastRefreshStatus";
        public const string Description                 = "Description";
        public const string ServiceRecordID             = "ServiceRecordID";
        public const string HasLegacyStore              = "HasLegacyStore";
        public const string AutoRemoveUnsubscribedApps  = "AutoRemoveUnsubscribedApps";
        public const string AutoInstallSubscribedApps   = "AutoInstallSubscribedApps";
        public const string UnsubscribeOnUninstall      = "UnsubscribeOnUninstall";
    }

    /// <summary>
    /// None of these values collides with a key in the other classes, so progress keys can sit in
    /// the same lookup as resource or provider keys without clashing.
    /// </summary>
    public static class pIProgressInfo
    {
        public const string Job = "Job";                                // The Job property may be a string, or it may be a LongRunningJob
        public const string Percentage = "Percentage";                  // 0...100 int, for a progress ring or bar display
        public const string ErrorType = "ErrorType";                    // Our ErrorType enum provides a more specific reason for failure
        public const string HasError = "HasError";                      // Current state is failed, ErrorType indicates the reason
        public const string InProgress = "InProgress";                  // Job is currently in progress
    }

    /// <summary>
    /// PlayLists differs from pIResource.Playlists only in letter case, so the two are the same key
    /// only under a case-insensitive comparison.
    /// </summary>
    public static class pGlobalState
    {
        public const string Providers = "Providers";
        public const string Resources = "Resources";
        public const string PlayLists = "PlayLists";
        public const string DownloadPaused = "DownloadPaused";
    }
}
