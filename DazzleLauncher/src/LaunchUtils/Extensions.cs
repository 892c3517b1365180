using System.Windows;
using Dazzle.Launcher.CustomMessageBox;

namespace Dazzle.Launcher.LaunchUtils
{
    public static class Extensions
    {
        /// <summary>
        /// Tells the user that the software the app needs (clientTypes, when known) is missing.
        /// </summary>
        public static void WarnNoClient(bool silent, string clientTypes)
        {
            if (!silent)
            {
                MessageBoxProvider.ShowTopMost(string.Format(CommonResource.NoClientInstalled, clientTypes ?? ""), MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }
    }
}
