using System;
using System.Runtime.InteropServices;
using Dazzle.DB;

namespace Dazzle.Streaming
{
	/// <summary>
	/// This class is used to interface to the rade dll (radepna.dll). 
	/// Calling the rade dll functions is required. the class is statically bound with radepna.dll
	/// </summary>
	static class RadePnaDLL
	{
		/// <summary>
		/// LoadLibrary is used only to probe for the native library; the returned module handle is
		/// never freed, so the library stays loaded for the life of the process.
		/// </summary>
		[DllImport("kernel32.dll", CharSet = CharSet.Auto)]
		private static extern IntPtr LoadLibrary(string lpFileName);

		/// <summary>
		/// Becomes true only after one successful load and never goes back to false, so a failed
		/// load is retried on every read of IsInstalled.
		/// </summary>
		internal static bool _IsInstalled;

		// since we run with a lot of threads, use this lock to coordinate access to our "global" variables
        public static bool IsInstalled
        {
            get
            {
				// Locking on the type object serialises the load check across all threads that
				// read IsInstalled.
				lock (typeof(RadePnaDLL))
				{
					if (!_IsInstalled)
					{
						// We know there's a better way to do this but this code is called so infrequently
						// we don't mind the extra overhead - plus it makes our service more resilliant in cases
						// where RadePNA.dll gets unloaded
						if (LoadLibrary(Utils.ExpandEnvironmentVariables(Config.ObrotroRadePnaDll)) == IntPtr.Zero)
						{
                            Tracer.Rade.Trace("Failed to load RadePNA.dll");
						}
						else
						{
							_IsInstalled = true;
						}
					}

					return _IsInstalled;
                }
			}
		}

		/// <summary>
		/// Field order and types must match the native struct exactly, because the layout is
		/// sequential and the string fields are raw pointers.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public class RADE_OFFLINE_APP
		{
			public IntPtr pszBrowserName;
			public IntPtr pszFriendlyName;
			public IntPtr pszInitialApp;
			public IntPtr pszFarm;
			public IntPtr pszPkgLocation;
			public IntPtr hIcon;
			public UInt32 dwLicenseDaysLeft;
			public UInt32 dwLicensePeriod;
			public UInt32 dwDownloadPercent;
		}

		/// <summary>
		/// fIsRadFile is marshalled as a 4-byte Win32 BOOL rather than a one-byte bool.
		/// </summary>
		[DllImport("radepna.dll")]
		internal static extern UInt32 RadePNA_DeployStart([MarshalAs(UnmanagedType.LPWStr)] string radFileName, out System.IntPtr handle, [MarshalAs(UnmanagedType.Bool)] bool fIsRadFile);

		[DllImport("radepna.dll")]
		internal static extern UInt32 RadePNA_DeployStatus(System.IntPtr handle, out UInt32 percentage);

		[DllImport("radepna.dll")]
		internal static extern UInt32 RadePNA_DeployClose(System.IntPtr handle);

		/// <summary>
		/// Memory returned here must be released with RadePNA_OfflineAppsFree, passing the same
		/// count.
		/// </summary>
		[DllImport("radepna.dll")]
		internal static extern UInt32 RadePNA_OfflineAppsEnum(out IntPtr offlineAppData, out UInt32 count);

		[DllImport("radepna.dll")]
		internal static extern void RadePNA_OfflineAppsFree(IntPtr offlineAppData, UInt32 count);

		[DllImport("radepna.dll")]
		internal static extern UInt32 RadePNA_RenewOfflineLicense([MarshalAs(UnmanagedType.LPWStr)] string radFileName);

		[DllImport("radepna.dll")]
		internal static extern UInt32 RadePNA_OfflineAppDelete([MarshalAs(UnmanagedType.LPWStr)] string appName);

		[DllImport("radepna.dll")]
		internal static extern UInt32 Anthem_DeployStart([MarshalAs(UnmanagedType.LPWStr)] string radFileName, out IntPtr handle);
	}
}
