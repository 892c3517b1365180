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
    }
}
