using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace Dazzle.Install.Env
{
    /// <summary>
    /// Facts about this machine and user, from managed APIs.
    /// </summary>
    public static class OsUtils
    {
        /// <summary>
        /// The user's language id (the low 16 bits of the current culture's LCID).
        /// </summary>
        public static uint GetUserDefaultLangID()
        {
            return (uint)CultureInfo.CurrentCulture.LCID & 0xFFFF;
        }

        /// <summary>
        /// A server's product type is kept in the registry; where it is missing the machine counts as
        /// a workstation. The service pack number comes from the OS version (0 when none).
        /// </summary>
        public static void GetExtendedOSInfo(out bool isWorkstation, out int servicePack)
        {
            var productType = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\ProductOptions", "ProductType", null) as string;
            isWorkstation = productType == null || productType == "WinNT";
            Match number = Regex.Match(Environment.OSVersion.ServicePack ?? "", @"\d+");
            servicePack = number.Success ? int.Parse(number.Value) : 0;
        }

        public static bool Is64BitMachine()
        {
            return Environment.Is64BitOperatingSystem;
        }

        /// <summary>
        /// Creates an empty temporary file and returns its path; the caller deletes it.
        /// </summary>
        public static string GenTempFile()
        {
            return Path.GetTempFileName();
        }
    }
}
