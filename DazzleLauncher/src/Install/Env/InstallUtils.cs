using Microsoft.Win32;

namespace Dazzle.Install.Env
{
    /// <summary>
    /// The placeholder file type association: a ProgId DazzleDefaultFTA&lt;ext&gt; in the user's
    /// classes, listed under the extension's OpenWithProgIds, that opens files with the client's
    /// shortcut. FTASwitch removes it while the Open With chooser is shown, so that only real
    /// handlers are offered, and then creates it again.
    /// </summary>
    public static class InstallUtils
    {
        private const string Classes = @"Software\Classes\";
        private const string PlaceholderProgId = "DazzleDefaultFTA";

        public static void CreateDefaultFileTypeAssociation(string extension, string shortcut)
        {
            string progId = PlaceholderProgId + extension;
            using (RegistryKey command = Registry.CurrentUser.CreateSubKey(Classes + progId + @"\shell\open\command"))
            {
                command.SetValue("", "\"" + shortcut + "\" \"%1\"");
            }
            using (RegistryKey openWith = Registry.CurrentUser.CreateSubKey(Classes + extension + @"\OpenWithProgIds"))
            {
                openWith.SetValue(progId, "");
            }
        }

        public static void RemoveDefaultFileTypeAssociation(string extension)
        {
            string progId = PlaceholderProgId + extension;
            Registry.CurrentUser.DeleteSubKeyTree(Classes + progId, false);
            using (RegistryKey openWith = Registry.CurrentUser.OpenSubKey(Classes + extension + @"\OpenWithProgIds", true))
            {
                if (openWith != null)
                {
                    openWith.DeleteValue(progId, false);
                }
            }
        }
    }
}
