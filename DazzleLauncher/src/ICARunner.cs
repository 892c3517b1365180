/*
 * Starts an app as an ICA session, but tries other routes first: with vprefer it runs a local copy
 * of the resource, then a reconnect action may resume an existing session, and a passthrough
 * client is checked against the resource and the app's name. Only after these does the store,
 * which must be an IICAProvider, supply the ICA file text. The file is fetched in a retry loop
 * that is registered with LaunchProgressUI, so the user can cancel while the store keeps asking to
 * retry. The text then goes to ProgramStarter.StartWithFile, which writes a temporary .ica file
 * for Config.IcaEngine.
 */
using System;
using System.Diagnostics;
using Dazzle.DB;
using Dazzle.Model;

namespace Dazzle.Launcher
{
    /// <summary>
    /// Starts an app in an ICA session: the store's ICA file is saved to a temporary .ica file and
    /// the ICA engine (Config.IcaEngine) is started with it.
    /// </summary>
    static class ICARunner
    {
        internal static LaunchResult Launch(IProvider store, IGlobalState state, string id, string obrotroId, string appCommandLine, Program.ReconnectAction reconnectAction, bool isPreLaunch, string strJasonLaunchParam, bool vprefer)
        {
            using (Tracer.Launch.Block("ICARunner.Launch id={0} rid={1} prelaunch={2}", id, obrotroId, isPreLaunch))
            {
                // The resource is looked up only when both state and obrotroId are present; a null
                // resource skips the local launch and the resource-level passthrough check.
                IResource resource = state != null && obrotroId != null ? state.GetResourceById(obrotroId) : null;
                // A failed local launch does not end the call; it falls through to the session
                // launch.
                if (vprefer && resource != null && LaunchLocalApp(resource))
                {
                    return LaunchResult.Success;
                }

                // Any reconnect status other than these two continues to a new launch.
                if (reconnectAction != null)
                {
                    ReconnectStatus reconnect = reconnectAction(store, id);
                    Tracer.Launch.Trace("Reconnect: {0}", reconnect);
                    if (reconnect == ReconnectStatus.Success_AppFound)
                    {
                        return LaunchResult.Success;
                    }
                    if (reconnect == ReconnectStatus.Cancel)
                    {
                        return LaunchResult.Cancelled;
                    }
                }

                IPassthroughClientHelper passthrough = state != null ? state.PassthroughHelper : null;
                // Blocked when the resource's connection is refused, or when the app launch is
                // refused for the resource's FriendlyName, or for id when there is no resource.
                if (passthrough != null && passthrough.IsPassthroughClient &&
                    ((resource != null && !passthrough.IsConnectionToResourceAllowed(resource)) ||
                     !passthrough.IsAppLaunchAllowed(resource != null ? resource.FriendlyName : id)))
                {
                    Tracer.Launch.Trace("Passthrough client may not launch {0}", id);
                    return LaunchResult.PassthroughClientError;
                }

                IICAProvider icaProvider = store as IICAProvider;
                if (icaProvider == null)
                {
                    Tracer.Launch.Trace("Store {0} gives no ICA files", store.FriendlyName);
                    return LaunchResult.Error;
                }
                // A null or empty parameter leaves the provider untouched; otherwise it is set
                // before the ICA file is requested.
                if (!string.IsNullOrEmpty(strJasonLaunchParam))
                {
                    icaProvider.SetLaunchParam(strJasonLaunchParam);
                }

                string icaFile;
                // The finally block calls End on every exit, including the Cancelled and
                // CommsError returns inside the loop; WaitForCancel indexes the id directly, so it
                // must still be registered while the loop runs.
                uint launchId = LaunchProgressUI.Begin();
                try
                {
                    // The first request has no retry key; each RetryException supplies the key for
                    // the next request.
                    string retryKey = null;
                    while (true)
                    {
                        try
                        {
                            string url;
                            icaFile = icaProvider.GetICAFile(id, retryKey, true, out url, isPreLaunch);
                            break;
                        }
                        catch (RetryException e)
                        {
                            Tracer.Launch.Trace("Store asks to retry: {0}", e.Message);
                            retryKey = e.retryKey;
                            // Waits for the store's retrySpan; a cancel during the wait ends the
                            // launch, otherwise the loop asks again for as long as the store keeps
                            // asking.
                            if (LaunchProgressUI.WaitForCancel(launchId, e.retrySpan))
                            {
                                return LaunchResult.Cancelled;
                            }
                        }
                        catch (CommsError e)
                        {
                            return ProgramStarter.FromCommsError(e);
                        }
                    }
                }
                finally
                {
                    LaunchProgressUI.End(launchId);
                }

                // A null file means the store no longer has the app.
                if (icaFile == null)
                {
                    Tracer.Launch.Trace("Store has no ICA file for {0}", id);
                    return LaunchResult.AppRemoved;
                }
                return ProgramStarter.StartWithFile(Config.IcaEngine, ".ica", icaFile, appCommandLine);
            }
        }

        /// <summary>
        /// Starts the resource's local copy and records whether that worked.
        /// </summary>
        private static bool LaunchLocalApp(IResource resource)
        {
            try
            {
                // The outcome is stored on the resource as well as returned, so a throwing
                // Process.Start leaves IsLocalLaunchSuccessfull false.
                Process.Start(new ProcessStartInfo(resource.Path, resource.CommandLineArgument ?? "")
                {
                    UseShellExecute = false,
                    WorkingDirectory = resource.WorkingDirectory ?? "",
                });
                resource.IsLocalLaunchSuccessfull = true;
            }
            catch (Exception e)
            {
                Tracer.Launch.Error(e, "Local launch of {0} failed", resource.Path);
                resource.IsLocalLaunchSuccessfull = false;
            }
            return resource.IsLocalLaunchSuccessfull;
        }
    }
}
