namespace Dazzle {
    using System;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class CommonResource {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal CommonResource() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Dazzle.CommonResource", typeof(CommonResource).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The app could not be started..
        /// </summary>
        public static string CouldNotStartApp {
            get {
                return ResourceManager.GetString("CouldNotStartApp", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Opening published content is turned off, so {0} was not opened..
        /// </summary>
        public static string DisabledPublishedContent {
            get {
                return ResourceManager.GetString("DisabledPublishedContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} could not be reached. Check your network connection and try again..
        /// </summary>
        public static string FarmUnReachable {
            get {
                return ResourceManager.GetString("FarmUnReachable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} can't be started from this desktop session..
        /// </summary>
        public static string LaunchCurrentDesktop {
            get {
                return ResourceManager.GetString("LaunchCurrentDesktop", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The app could not be started..
        /// </summary>
        public static string LaunchFailed {
            get {
                return ResourceManager.GetString("LaunchFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} is no longer available..
        /// </summary>
        public static string LaunchFailedAppUnavailable {
            get {
                return ResourceManager.GetString("LaunchFailedAppUnavailable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} is no longer available. Remove it from your apps?.
        /// </summary>
        public static string LaunchFailedAppUnavailableRemove {
            get {
                return ResourceManager.GetString("LaunchFailedAppUnavailableRemove", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The app could not be started because the server's certificate is not trusted..
        /// </summary>
        public static string LaunchFailedCertificate {
            get {
                return ResourceManager.GetString("LaunchFailedCertificate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The app could not be started because the launch request was not valid..
        /// </summary>
        public static string LaunchFailedInternalError {
            get {
                return ResourceManager.GetString("LaunchFailedInternalError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Your access to this app has been withdrawn..
        /// </summary>
        public static string Launch_AppIsRevoked {
            get {
                return ResourceManager.GetString("Launch_AppIsRevoked", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Could not tell which version of Windows this is; offline apps can't be matched to it..
        /// </summary>
        public static string LogMsgFailedToDetermineOS {
            get {
                return ResourceManager.GetString("LogMsgFailedToDetermineOS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Could not renew the offline licence of {0} ({1})..
        /// </summary>
        public static string LogMsgLicenseRenewFailure {
            get {
                return ResourceManager.GetString("LogMsgLicenseRenewFailure", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The download of {0} ({1}) made no progress for too long and was stopped..
        /// </summary>
        public static string LogMsgRadeStale {
            get {
                return ResourceManager.GetString("LogMsgRadeStale", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The download of {0} ({1}) is no longer known to the streaming client..
        /// </summary>
        public static string LogMsgRadeVanish {
            get {
                return ResourceManager.GetString("LogMsgRadeVanish", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Could not download {0} ({1}) for offline use (error {2})..
        /// </summary>
        public static string LogMsgStreamingAppDeployFailure {
            get {
                return ResourceManager.GetString("LogMsgStreamingAppDeployFailure", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Obrotro Receiver.
        /// </summary>
        public static string MessageBoxProvider_Show_Obrotro_Receiver {
            get {
                return ResourceManager.GetString("MessageBoxProvider_Show_Obrotro_Receiver", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Obrotro Receiver.
        /// </summary>
        public static string MessageBoxTitle {
            get {
                return ResourceManager.GetString("MessageBoxTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The software needed to start this app is not installed ({0})..
        /// </summary>
        public static string NoClientInstalled {
            get {
                return ResourceManager.GetString("NoClientInstalled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The app could not be started because no credentials were given..
        /// </summary>
        public static string NoCredentialsSupplied {
            get {
                return ResourceManager.GetString("NoCredentialsSupplied", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The app has not been downloaded yet. Try again when the download is complete..
        /// </summary>
        public static string NotDownloaded {
            get {
                return ResourceManager.GetString("NotDownloaded", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to You have reached the maximum number of sessions. Close one and try again..
        /// </summary>
        public static string SessionExceeded {
            get {
                return ResourceManager.GetString("SessionExceeded", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The store of this app could not be found..
        /// </summary>
        public static string StoreNotFound {
            get {
                return ResourceManager.GetString("StoreNotFound", resourceCulture);
            }
        }
    }
}
