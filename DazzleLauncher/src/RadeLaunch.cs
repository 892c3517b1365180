/*
 * Starts apps in the streaming client in two ways. LaunchOnline needs a store that is an
 * IRADProvider. It fetches the app's .rad file, maps a CommsError to a LaunchResult, and confirms
 * with RadeDeployDownloader that the package can be used. It then writes the file to a temporary
 * .rad file for Config.StreamingClient. LaunchOffline needs no store: it reads the offline data
 * deployed on this machine and passes the profile and initial app as switches.
 */
using Dazzle.DB;
using Dazzle.Model;
using Dazzle.Streaming;

namespace Dazzle.Launcher
{
    /// <summary>
    /// Starts an app in the streaming client (Config.StreamingClient): online from the store's .rad
    /// file, offline from the package deployed on this machine.
    /// </summary>
    static class RadeLaunch
    {
        internal static LaunchResult LaunchOnline(IProvider store, string internalName, string obrotroId, string appCommandLine)
        {
            using (Tracer.Launch.Block("RadeLaunch.LaunchOnline {0} rid={1}", internalName, obrotroId))
            {
                IRADProvider radProvider = store as IRADProvider;
                if (radProvider == null)
                {
                    return LaunchResult.Error;
                }
                string radFile;
                try
                {
                    radFile = radProvider.GetRadFile(internalName, true);
                }
                catch (CommsError e)
                {
                    return ProgramStarter.FromCommsError(e);
                }
                // As with ICA files, a null file means the store no longer has the app.
                if (radFile == null)
                {
                    return LaunchResult.AppRemoved;
                }
                // The package is checked only after the .rad file arrives, because the check takes
                // the file's text.
                if (!RadeDeployDownloader.Instance.CheckPackageAvailableForOnlineLaunch(radFile))
                {
                    Tracer.Launch.Trace("Package of {0} is not available", internalName);
                    return LaunchResult.Error;
                }
                return ProgramStarter.StartWithFile(Config.StreamingClient, ".rad", radFile, appCommandLine);
            }
        }

        internal static LaunchResult LaunchOffline(string internalName, string appCommandLine)
        {
            using (Tracer.Launch.Block("RadeLaunch.LaunchOffline {0}", internalName))
            {
                string profile, initialApp, friendlyName;
                // A failed lookup and a found entry with no profile both count as not downloaded.
                if (!RadeUtils.GetOfflineAppData(internalName, out profile, out initialApp, out friendlyName) || profile == null)
                {
                    return LaunchResult.NotDownloaded;
                }
                Tracer.Launch.Trace("Offline package of {0}: {1}", friendlyName, profile);
                // A null initialApp is passed as an empty quoted value, so the /app switch is
                // always present.
                return ProgramStarter.Start(Config.StreamingClient,
                    "/profile " + ProgramStarter.Quote(profile) + " /app " + ProgramStarter.Quote(initialApp ?? "") + ProgramStarter.Arguments(appCommandLine));
            }
        }
    }
}
