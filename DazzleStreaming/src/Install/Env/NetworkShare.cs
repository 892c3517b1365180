using System;
using System.IO;

namespace Dazzle.Install.Env
{
    /// <summary>
    /// Access to the share that holds the packages. An authentication failure is remembered, so
    /// later connections fail at once, until ClearAuthFailure or a forced connection.
    /// </summary>
    public static class NetworkShare
    {
        private static volatile bool authFailed;

        /// <summary>
        /// Whether the folder of the package location (a .profile path) can be listed with the
        /// user's own rights.
        /// </summary>
        public static bool Connect(string packageLocation, bool foreground, bool force)
        {
            if (authFailed && !force)
            {
                return false;
            }
            try
            {
                Directory.GetFiles(Path.GetDirectoryName(packageLocation));
                authFailed = false;
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                authFailed = true;
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static void ClearAuthFailure()
        {
            authFailed = false;
        }
    }
}
