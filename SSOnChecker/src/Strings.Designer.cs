namespace SSOnChecker {
    using System;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Strings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Strings() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SSOnChecker.Strings", typeof(Strings).Assembly);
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
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Capturing logon credentials is turned off..
        /// </summary>
        internal static string Detail_CredCaptureDisabled {
            get {
                return ResourceManager.GetString("Detail_CredCaptureDisabled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Logon credentials are captured at Windows logon..
        /// </summary>
        internal static string Detail_CredCaptureEnabled {
            get {
                return ResourceManager.GetString("Detail_CredCaptureEnabled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Group policy turns single sign-on off..
        /// </summary>
        internal static string Detail_GroupPolicyDisabled {
            get {
                return ResourceManager.GetString("Detail_GroupPolicyDisabled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Group policy allows single sign-on..
        /// </summary>
        internal static string Detail_GroupPolicyEnabled {
            get {
                return ResourceManager.GetString("Detail_GroupPolicyEnabled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Internet settings do not let the browser log on automatically with the Windows account at this store..
        /// </summary>
        internal static string Detail_InternetSettingsAutoLogonDisabled {
            get {
                return ResourceManager.GetString("Detail_InternetSettingsAutoLogonDisabled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Internet settings let the browser log on automatically with the Windows account at this store..
        /// </summary>
        internal static string Detail_InternetSettingsAutoLogonEnabled {
            get {
                return ResourceManager.GetString("Detail_InternetSettingsAutoLogonEnabled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Could not tell from the Internet settings whether automatic logon is allowed at this store..
        /// </summary>
        internal static string Detail_InternetSettingsAutoLogonWarning {
            get {
                return ResourceManager.GetString("Detail_InternetSettingsAutoLogonWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The lockdown policy does not allow local user name and password..
        /// </summary>
        internal static string Detail_LockdownPolicyDisabled {
            get {
                return ResourceManager.GetString("Detail_LockdownPolicyDisabled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The single sign-on network provider is registered first in the provider order..
        /// </summary>
        internal static string Detail_NetworkProviderFirstRegistered {
            get {
                return ResourceManager.GetString("Detail_NetworkProviderFirstRegistered", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The single sign-on network provider is registered, but not first in the provider order; another provider may take the logon first..
        /// </summary>
        internal static string Detail_NetworkProviderLateRegistered {
            get {
                return ResourceManager.GetString("Detail_NetworkProviderLateRegistered", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The single sign-on network provider is not in the provider order..
        /// </summary>
        internal static string Detail_NetworkProviderNotRegistered {
            get {
                return ResourceManager.GetString("Detail_NetworkProviderNotRegistered", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Not run: first resolve the problem found by '{0}'..
        /// </summary>
        internal static string Detail_ResolveBlocker_0 {
            get {
                return ResourceManager.GetString("Detail_ResolveBlocker_0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Single sign-on is installed and enabled..
        /// </summary>
        internal static string Detail_SSOnInstalled {
            get {
                return ResourceManager.GetString("Detail_SSOnInstalled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Single sign-on is not installed, or was installed without being enabled..
        /// </summary>
        internal static string Detail_SSOnNotInstalled {
            get {
                return ResourceManager.GetString("Detail_SSOnNotInstalled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The single sign-on service is not running in this session..
        /// </summary>
        internal static string Detail_SSonSvrNotRunning {
            get {
                return ResourceManager.GetString("Detail_SSonSvrNotRunning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The single sign-on service is running in this session..
        /// </summary>
        internal static string Detail_SSonSvrRunning {
            get {
                return ResourceManager.GetString("Detail_SSonSvrRunning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The store accepts the Windows logon (pass-through)..
        /// </summary>
        internal static string Detail_StoreAuthAllowsPassthrough {
            get {
                return ResourceManager.GetString("Detail_StoreAuthAllowsPassthrough", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The store does not offer pass-through sign-in; turn it on at the server..
        /// </summary>
        internal static string Detail_StoreAuthPassthroughRequired {
            get {
                return ResourceManager.GetString("Detail_StoreAuthPassthroughRequired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The store could not be reached, or its reply could not be read..
        /// </summary>
        internal static string Detail_StoreUnreachable {
            get {
                return ResourceManager.GetString("Detail_StoreUnreachable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to There is no test named '{0}'..
        /// </summary>
        internal static string Error_UnknownTest_0 {
            get {
                return ResourceManager.GetString("Error_UnknownTest_0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Single sign-on policy.
        /// </summary>
        internal static string Suite_Policy {
            get {
                return ResourceManager.GetString("Suite_Policy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Single sign-on installation.
        /// </summary>
        internal static string Suite_SSOnInstall {
            get {
                return ResourceManager.GetString("Suite_SSOnInstall", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Store configuration: {0}.
        /// </summary>
        internal static string Suite_StoreConfig_0 {
            get {
                return ResourceManager.GetString("Suite_StoreConfig_0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Group policy.
        /// </summary>
        internal static string Test_GroupPolicy {
            get {
                return ResourceManager.GetString("Test_GroupPolicy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Installed with single sign-on.
        /// </summary>
        internal static string Test_InstalledWithSSOn {
            get {
                return ResourceManager.GetString("Test_InstalledWithSSOn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Logon credential capture.
        /// </summary>
        internal static string Test_LogonCredentialCapture {
            get {
                return ResourceManager.GetString("Test_LogonCredentialCapture", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Network provider order.
        /// </summary>
        internal static string Test_NetworkProviderRegistration {
            get {
                return ResourceManager.GetString("Test_NetworkProviderRegistration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Single sign-on service running.
        /// </summary>
        internal static string Test_SSOnRunning {
            get {
                return ResourceManager.GetString("Test_SSOnRunning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sign-in methods of {0}.
        /// </summary>
        internal static string Test_StoreAuthMethod_0 {
            get {
                return ResourceManager.GetString("Test_StoreAuthMethod_0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Internet settings for {0}.
        /// </summary>
        internal static string Test_StoreInternetSettings_0 {
            get {
                return ResourceManager.GetString("Test_StoreInternetSettings_0", resourceCulture);
            }
        }
    }
}
