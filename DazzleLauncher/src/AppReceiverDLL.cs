using System.Runtime.InteropServices;

namespace Dazzle.Launcher
{
    /// <summary>
    /// This class is used to interface to the AppReceiver library (AppReceiver.dll), which knows
    /// the network location and starts a VPN when one is needed.
    /// </summary>
    static class AppReceiverDLL
    {
        /// <summary>
        /// location receives a NetworkLocation value; false when the library could not tell.
        /// </summary>
        [DllImport("AppReceiver.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetNetworkLocationForStore(string storeUrl, ref uint location);

        /// <summary>
        /// Returns a VPNStatus value; startVpn lets the check start the VPN.
        /// </summary>
        [DllImport("AppReceiver.dll")]
        internal static extern int ConnectivityCheck([MarshalAs(UnmanagedType.Bool)] bool startVpn);
    }
}
