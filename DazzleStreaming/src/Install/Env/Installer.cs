using Microsoft.Win32;

namespace Dazzle.Install.Env
{
    /// <summary>
    /// Keeps each app's install values under one registry key per app,
    /// HKCU\Software\Obrotro\Dazzle\Apps\&lt;key&gt;, where key is the resource's LocalRegistryKey.
    /// The app names that key after the resource's RID, so GetRadePackage(rid) reads the same key
    /// that SetRadePackage_ByReg(resource.LocalRegistryKey, ...) wrote. A null key reads as unset and
    /// is never written.
    /// </summary>
    public static class Installer
    {
        private const string AppsKey = @"Software\Obrotro\Dazzle\Apps\";

        /// <summary>
        /// Set by the app when the resource is delivered as an offline (streamed) app.
        /// </summary>
        public static bool GetRadeDeployApp_ByReg(string key)
        {
            return GetBool(key, "RadeDeployApp");
        }

        public static void ClearRadeDeployAppFlag_ByReg(string key)
        {
            Set(key, "RadeDeployApp", null);
        }

        public static bool GetRadeDeployComplete_ByReg(string key)
        {
            return GetBool(key, "RadeDeployComplete");
        }

        public static void SetRadeDeployComplete_ByReg(string key, bool complete)
        {
            Set(key, "RadeDeployComplete", complete ? 1 : 0);
        }

        /// <summary>
        /// Whether an update of the package is still to be deployed.
        /// </summary>
        public static void SetUpdatePackage_ByReg(string key, bool update)
        {
            Set(key, "UpdatePackage", update ? 1 : 0);
        }

        /// <summary>
        /// The name of the download's ProgressErrorType; null removes it.
        /// </summary>
        public static void SetDownloadError_ByReg(string key, string error)
        {
            Set(key, "DownloadError", error);
        }

        public static string GetDownloadError_ByReg(string key)
        {
            return Get(key, "DownloadError") as string;
        }

        /// <summary>
        /// The package location (its .profile) named in the app's .rad file.
        /// </summary>
        public static void SetRadePackage_ByReg(string key, string location)
        {
            Set(key, "RadePackage", location);
        }

        public static string GetRadePackage(string rid)
        {
            return Get(rid, "RadePackage") as string;
        }

        private static bool GetBool(string key, string name)
        {
            object value = Get(key, name);
            return value is int && (int)value != 0;
        }

        private static object Get(string key, string name)
        {
            if (key == null)
            {
                return null;
            }
            using (RegistryKey appKey = Registry.CurrentUser.OpenSubKey(AppsKey + key))
            {
                return appKey == null ? null : appKey.GetValue(name);
            }
        }

        /// <summary>
        /// A null value deletes it.
        /// </summary>
        private static void Set(string key, string name, object value)
        {
            if (key == null)
            {
                return;
            }
            using (RegistryKey appKey = Registry.CurrentUser.CreateSubKey(AppsKey + key))
            {
                if (value == null)
                {
                    appKey.DeleteValue(name, false);
                }
                else
                {
                    appKey.SetValue(name, value);
                }
            }
        }
    }
}
