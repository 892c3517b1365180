using System;
using System.Linq;

namespace Dazzle.Model
{
    public interface IProviderSettings
    {
        // derived from XMLs
        bool UseCategoryAsStartMenuPath { get; }
        /// <summary>
        /// From the provider XML; paths shape shortcut placement when categories are used.
        /// </summary>
        bool UseCategoryAsDesktopPath { get; }
        bool UseDifferentPathsforStartmenuAndDesktop { get; }
        bool UseLegacyIconForFTA { get; }
        string StartMenuRootUnderPrograms { get; }  // optional
        string DesktopRoot { get; }             // optional
        bool PutShortcutsInStartMenu { get; }
        bool PutShortcutsOnDesktop { get; }
        string DesktopNameFormatString { get; }
        string StartMenuNameFormatString { get; }


        // registry settings
        bool SilentlyUninstallRemovedResources { get; }
        /// <summary>
        /// Per-provider registry policy flags that decide install, reinstall and removal behaviour.
        /// </summary>
        bool AutoInstallSubscribedApps { get; }
        bool DontWarnOfRemovedResources { get; }
        bool DontCreateAddRemoveEntry { get; }
        bool AutoReinstallModifiedApps { get; }
        bool AutoRemoveUnsubscribedApps { get; }
        bool TreatAsMandatory { get; }
        bool UnsubscribeOnUninstall { get; }  // should we always call the unsub on uninstall?
        
        // BX store vs. legacy
        bool UseLegacyStore { get; }

        /// <summary>
        /// Only settable member here; it can change at run time, unlike the fixed XML and registry
        /// values.
        /// </summary>
        bool IsMandatory { get; set; }        // dynamic

        // start menu folder
        bool EnableStartMenuFolder { get; }
        
        // calculate timeout for launching of resources
        TimeSpan LaunchTimeout { get; }
    }
}
