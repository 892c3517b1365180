using System;
using System.Collections.Generic;

namespace Dazzle.Model
{
    /// <summary>
    /// This class is sent to a subscribeable component for installation, and serves as a description of
    /// how the person involved wants an item to be installed.
    /// </summary>
    public class InstallerJob
    {
        /// <summary>
        /// The final result of an installer job.
        /// </summary>
        public enum Status
        {
            /// <summary>
            /// The two Installed values match the downloadRequired flag of
            /// MarkSubscriptionSucceeded.
            /// </summary>
            Cancel, Error, Installed_NoDownload, Installed_DownloadRequired,
            LaunchNotInstall, NotApplicable
        }

        public bool IsInitialSubscribe;

        /// <summary>
        /// On by default; set false to skip the uninstall entry.
        /// </summary>
        public bool CreateUninstallEntry = true;

        /// <summary>
        /// null -> unknown to installer
        /// </summary>
        public string ProgramName;

        /// <summary>
        ///  null -> unknown to installer
        /// </summary>
        public string ProgramDescription;
        public IIcon ProgramIcon;
        public string CtxId;

        /// <summary>
        ///  null -> unknown to installer
        /// </summary>
        public string DisplayOrder;

        /// <summary>
        ///  null -> unknown to installer
        /// </summary>
        public string Publisher;

        /// <summary>
        ///  null -> unknown to installer
        /// </summary>
        public IList<string> ClientTypes;
        public string IDForICALaunch;
        public string IDForRadeLaunch;
        public string ContentAddress;
        public string ContentSSOAddress;

        /// <summary>
        ///  null -> no local resource
        /// </summary>
        public IResource Resource;

        /// <summary>
        ///  null -> no install registry key
        /// </summary>
        public string AddRemoveProgramsRegistryKey;

        /// <summary>
        /// Starts as an empty list, so callers can add without a null check.
        /// </summary>
        public IList<FileType> FileTypes = new List<FileType>();

        /// <summary>
        /// determines if the start menu
        /// entry and desktop entry exist and what they are called. 
        /// </summary>
        public StartMenuEntry StartMenuEntry = new StartMenuEntry();

        /// <summary>
        /// files to remove on uninstall.
        /// </summary>
        public IList<string> FilesToUninstall = new List<string>();

        /// <summary>
        /// key and value to create for the uninstall entry
        /// </summary>
        public IList<KeyValuePair<string, object>> RegPropertiesToAdd = new List<KeyValuePair<string, object>>();

        public bool StartVPN;

        public string StorefrontAddress;

        /// <summary>
        /// The preferance, when you launch, to use a native protocol
        /// </summary>
        public bool Vprefer;

        /// <summary>
        /// Name of the key of the launcher registry setting.
        /// </summary>
        public string regLauncherKey;

        /// <summary>
        /// Name of the value of the launcher registry setting.
        /// </summary>
        public string regLauncherValue;

        /// <summary>
        /// Name of the program we run when we get a file due to our file types
        /// </summary>
        public string LauncherProgram;

        /// <summary>
        /// Arguments passed to the launcher program
        /// </summary>
        public IList<string> LauncherProgramArgs = new List<string>();
        /// <summary>
        /// Optional callback; may be null.
        /// </summary>
        public Action OnComplete;

        /// <summary>
        /// Returns null when CtxId is not set.
        /// </summary>
        public override string ToString()
        {
            return CtxId;
        }
    }
}
