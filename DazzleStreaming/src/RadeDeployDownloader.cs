#region Using directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Xml;
using Dazzle.Model;
using Dazzle.DB;
using Dazzle.Install.Env;
using Dazzle.Enumeration;

#endregion
namespace Dazzle.Streaming
{
    /// <summary>
    /// The purpose of the RadeDeployDownloader class is to perform package installations
    /// on behalf of other parts in the program. Callers fill out a panel with
    /// resources for which it wants to perform installations and the 
    /// RadeDeployDownloader class automatically starts doing the work in the
    /// background. If there is some progress to report, the
    /// RadeProgress instances will be updated and can be monitored.
    /// </summary>
    public class RadeDeployDownloader: IPackageDownloader
    {
        /// <summary>
        /// Guarded by locking the list itself. Readers copy it before doing slow work.
        /// </summary>
        private readonly IList<RadeProgress> _subscribedOfflineRadeApps = new List<RadeProgress>();
        private static RadeDeployDownloader _instance;
        private bool _radeIsInstalled;
        private bool triedToRefreshAtLeastOnce;
        private IGlobalState _state;
        private bool _hasWork;
        /// <summary>
        /// Return codes from RadePNA_DeployStart in this inclusive range count as permanent. The
        /// deploy loop stops retrying on them, and the job is marked SiteMisconfiguration instead
        /// of PackageMissingOrUnableToDeploy.
        /// </summary>
        private const uint MINPERMANENTERROR = 234881425u;
        private const uint MAXPERMANENTERROR = 234881430u;
        private readonly BackgroundJobList licQueue = new BackgroundJobList("NorsavanLicQ");
        /// <summary>
        /// The constructor starts the background thread that deals with deployment of packages 
        /// </summary>
        public RadeDeployDownloader()
        {
            // Reading the property has a side effect. The first read that finds the library
            // installed starts the worker thread, unless offline apps are treated as online.
            bool x = RadeIsInstalled; // kick the thread if already installed
        }

        /// <summary>
        /// The singleton instance
        /// </summary>
        public static RadeDeployDownloader Instance
        {
            get
            {
                if (_instance == null) _instance = new RadeDeployDownloader();
                return _instance;
            }
        }

        /// <summary>
        /// Do RadePNA.dll package deployment stuff
        /// </summary>
        private bool RadeIsInstalled
        {
            get
            {
                if (!_radeIsInstalled)
                {
                    // Once true, the value is cached and this block is skipped for good, so each
                    // instance starts the worker thread at most once. While false, the check is
                    // repeated on every read, so a later install is still picked up.
                    _radeIsInstalled = RadePnaDLL.IsInstalled;
                // If offline apps are treated as online here, the flag still becomes true and no
                // worker thread is ever started for this instance.
                if (_radeIsInstalled && !Config.TreatOfflineAppsAsOnline)
                {
                    ThreadStart ts = new ThreadStart(this.DoWork_ThreadStartWrapper);
                    new Thread(ts) { Name = "RadeWk", IsBackground = true }.Start();
                }
                }
                return _radeIsInstalled;
            }
        }

        /// <summary>
        /// The elem variable is reassigned, so an exception raised while listing jobs is recorded
        /// under JobList instead of under RadeDownloader.
        /// </summary>
        public void DbDump(XmlElement parent, String options)
        {
            XmlElement elem = Utils.AppendChild(parent, "RadeDownloader");
            try
            {
                elem.SetAttribute("hasWork", _hasWork.ToString());
                lock (_subscribedOfflineRadeApps)
                {
                    elem = Utils.AppendChild(elem, "JobList");
                    foreach (RadeProgress progress in _subscribedOfflineRadeApps)
                        progress.DbDumpChild(elem, options);
                }
            }
            catch (Exception e)
            {
                Utils.AppendChild(elem, "Exception").InnerText = e.Message;
            }
        }

        public PackageStatus GetPackageStatusForLaunch(IResource resource)
        {
            if (RadeUtils.IsOfflineRadeApp(resource))
            {
                PackageStatus ps = GetPackageStatusForLaunch(resource.RID);
                // The order matters. A stale Pending is first turned into NoLocalPackage, and
                // that in turn becomes Error when the resource carries an error.
                if (ps == PackageStatus.Pending && !(resource.Progress.InProgress))
                {
                    // Still shows progress after progress is complete
                    ps = PackageStatus.NoLocalPackage;
                }
                if (ps == PackageStatus.NoLocalPackage && resource.Progress.ErrorType != ProgressErrorType.None)
                {
                    ps = PackageStatus.Error;
                }
                return ps;
            }
            else
            {
                return PackageStatus.NotApplicable;
            }
        }

        /// <summary>
        /// Returns a package status that can be used to determine if the package is installed.
        /// </summary>
        /// <returns>A package status</returns>
        public PackageStatus GetPackageStatusForLaunch(string RID)
        {
            // Without the library, the result is Error, never NoLocalPackage. Only
            // exactly 100 percent counts as installed, and a missing or null dictionary gives
            // NoLocalPackage.
            if (RadePnaDLL.IsInstalled)
            {
                // Can only check package status if Rade.dll was installed. If it wasn't installed, we do a normal launch
                ustring rid = new ustring(RID);
                Dictionary<ustring, RadeUtils.OfflineAppData> appDictionary = RadeUtils.GetOfflineAppData();
                
                if (appDictionary != null && appDictionary.ContainsKey(rid))
                {
                    // The app has been found among the installed packages
                    if (appDictionary[rid].Percentage == 100)
                        return PackageStatus.GotLocalPackage;
                    else
                        return PackageStatus.Pending;
                }
                else
                {
                    // The app is not present among installed offline applications
                    return PackageStatus.NoLocalPackage;
                }
            }
            else
            {
                // Rade wasn't installed - do normal launch
                return PackageStatus.Error;
            }
        }

        /// <summary>
        /// Determines whether a package is available for launching online, i.e. whether the package
        /// location named in the .rad content reports a version greater than zero.
        /// </summary>
        public bool CheckPackageAvailableForOnlineLaunch(string radeFileContent)
        {
            // Check whether the package is available, by getting the version of the remotely installed package
            ClearNetworkLoginFailure();
            // Only the first PackageLocation= line is used. A version of 0 or -1 reports the
            // package as unavailable, and so does content with no such line.
            StringReader readRadeFile = new StringReader(radeFileContent);
            string cLine;
            while ((cLine = readRadeFile.ReadLine()) != null)
            {
                const string PkgKey = "PackageLocation=";
                // find the package location
                if (cLine.StartsWith(PkgKey))
                {
                    return RadeUtils.GetVersion(cLine.Substring(PkgKey.Length), true) > 0;
                }
            }
            return false;
        }

        void IPackageDownloader.Refresh(RefreshMode mode, bool foreground, IList<IProvider> providersToRefresh)
        {
            using (Tracer.Rade.Block("Refresh mode={0} fg={1}", mode, foreground))
            {
                if (!RadeIsInstalled)
                {
                    Tracer.Rade.Trace("Not installed");
                    return;
                }
            if (Config.TreatOfflineAppsAsOnline) {
                Tracer.Rade.Trace("Offline Rade disabled - abort");
                return;
            }
                // Only a user-driven refresh clears a recorded network login failure before trying
                // again.
                if (foreground) ClearNetworkLoginFailure();
                // The list is copied under the lock so that jobs can be added or removed while
                // slow network calls run.
                IList<RadeProgress> progresses;
                lock (_subscribedOfflineRadeApps)
                    progresses = new List<RadeProgress>(_subscribedOfflineRadeApps);

                if (progresses.Count > 0)
                {
                    var appDic = RadeUtils.GetOfflineAppData();

                    // The version cache is cleared on every pass with jobs, so the network
                    // versions read below are fresh.
                    RadeUtils.ClearVersionCache();

                    if (appDic != null)
                    {
                        foreach (RadeProgress progress in progresses)
                        {
                            using (Tracer.Rade.Block("Refresh {0}", progress))
                            {
                                // A null provider list means jobs from every provider are
                                // refreshed.
                                if (providersToRefresh != null && !providersToRefresh.Contains(progress.Resource.Provider))
                                {
                                    Tracer.Rade.Trace("Skip refresh as provider not on list");
                                    continue;
                                }
                                if (progress.InProgress || progress.ErrorType != ProgressErrorType.None)
                                {
                                    Tracer.Rade.Trace("in progress/error -> ignore");
                                    continue;
                                }
                                if (progress.Resource.State.LocallyInstalledAndEnabled())
                                {
                                    // License renewal and the version check run only on a global
                                    // refresh, or on the first refresh-if-not-recent. The test on
                                    // the next line is the exact complement and skips everything
                                    // else for installed apps.
                                    if (mode == RefreshMode.Network
                                        || (mode == RefreshMode.NetworkIfNeverDone && !triedToRefreshAtLeastOnce))
                                    {
                                        RefreshLicenseIfNecessary(progress.Resource, foreground);
                                    }
                                    if (mode != RefreshMode.Network
                                        && (mode != RefreshMode.NetworkIfNeverDone || triedToRefreshAtLeastOnce))
                                    {
                                        continue;
                                    }
                                    int localVersion = RadeUtils.GetLocalVersion(progress.Resource, appDic, true);
                                    int networkVersion = RadeUtils.GetNetworkVersion(progress.Resource.RID, foreground);
                                    // A local version of -1 means it could not be read, so no
                                    // update is ever flagged in that case.
                                    if (networkVersion > localVersion && localVersion != -1)
                                    {
                                        Tracer.Rade.Trace("Mark as update available l={0} r={1}", localVersion, networkVersion);
                                        progress.Resource.SetFlag(SubscriptionState.UpdateAvailable);
                                    }
                                    else
                                    {
                                        Tracer.Rade.Trace("no update available");
                                        progress.Resource.ClearFlag(SubscriptionState.UpdateAvailable);
                                    }

                                    continue;
                                }
                                // Resources that are not locally installed but carry the update
                                // flag get UpdateAvailable cleared, and nothing else
                                // happens to them.
                                if (progress.Resource.State.UpdateAvailable())
                                {
                                    progress.Resource.ClearFlag(SubscriptionState.UpdateAvailable);
                                    continue;
                                }
                                Tracer.Rade.Trace("not subscribed -> ignore");
                            }
                        }
                        // Cleanup runs only when there were jobs and the offline app data could be
                        // read.
                        RadeUtils.CleanupUnreferencedPackages(_state.Resources, appDic);
                    }
                }
                // This is set even when no job was refreshed, so later refresh-if-not-recent calls
                // skip the license and version checks.
                triedToRefreshAtLeastOnce = true;
            }
        }
        
        /// <summary>
        /// Reacts to a state change of a resource by starting, updating or clearing
        /// the deployment job that belongs to it
        /// </summary>
        private void OnResourceStatusChange(IResource r)
        {
            if (Config.DontDownloadOrUpdatePackages)
            {
                return;
            }
            using (Tracer.Rade.Block(TraceKind.Verbose, "OnResourceStatusChange r={0} r.State={1}", r, Enum.GetName(typeof(SubscriptionState), r.State)))
            {
                IProgressInfo resourceProgress = r.Progress;
                RadeProgress progress = resourceProgress as RadeProgress;
                // Resources whose progress belongs to another downloader are left alone. A null,
                // NullProgressInfo or DummyProgressInfo progress means no job exists yet.
                if (progress == null && resourceProgress != null && !(resourceProgress is NullProgressInfo) && !(resourceProgress is DummyProgressInfo))
                {
                    Tracer.Rade.Trace(TraceKind.Verbose, "Non rade progress - ignore");
                    return;
                }

                if (r.State.ReadyToUpdate() && RadeUtils.IsOfflineRadeApp(r) && r.ServerState != ServerSubscriptionState.NotEntitled)
                {
                    ClearNetworkLoginFailure();
                    // When the registry says deployment already completed, an UpdateDownload job is
                    // started. DeployApp then reads a target version for it.
                    if (Installer.GetRadeDeployComplete_ByReg(r.LocalRegistryKey))
                    {
                        // An existing job of the same type is not restarted, so repeated state
                        // changes do not start a second deployment.
                        if (progress == null)
                        {
                            r.Progress = AddJob(r, JobType.UpdateDownload, IsMainWindowOpen());
                            _hasWork = true;
                        }
                        else if (progress.Job != JobType.UpdateDownload)
                        {
                            BeginDeployApp(progress, JobType.UpdateDownload, IsMainWindowOpen());
                            _hasWork = true;

                        }
                    }
                    else
                    {
                        if (progress == null)
                        {
                            r.Progress = AddJob(r, JobType.InitialDownload, IsMainWindowOpen());
                            _hasWork = true;
                        }
                        else if (progress.Job != JobType.InitialDownload)
                        {
                            BeginDeployApp(progress, JobType.InitialDownload, IsMainWindowOpen());
                            _hasWork = true;
                        }
                    }
                }
                else if (r.State.IsUnSubscribing())
                {
                    if (progress != null)
                    {
                        // The progress object stays in the job list; only its job is cleared.
                        progress.Job = JobType.None;
                    }
                }
                else if (r.State.LocallyInstalledAndEnabled() && RadeUtils.IsOfflineRadeApp(r))
                {
                    if (progress == null)
                    {
                        // hook up Rade progress display  
                        progress = AddJob(r, JobType.None, IsMainWindowOpen());

                        r.Progress = progress;

                        // See if any enforcement was converted to a human readable message when the app was
                        // subscribed (not during background-refresh). If so, mark it now
                        progress.LoadErrorFromRegistry();
                        // An error loaded from the registry sets the job to Subscribe, so a retry
                        // redeploys the package.
                        if (progress.ErrorType != ProgressErrorType.None)
                        {
                            progress.Job = JobType.InitialDownload;
                        }
                        _hasWork = true;
                    }
                    // Check the status of the package, as it might have changed
                    switch (GetPackageStatusForLaunch(r))
                    {
                        case PackageStatus.NotApplicable:
                            break;
                        case PackageStatus.Error:
                            // An existing error is kept; this sets the generic error only when
                            // none is recorded.
                            if (!(r.Progress is RadeProgress)) break;
                            RadeProgress radeProgress = (RadeProgress) r.Progress;
                            if (radeProgress.ErrorType != ProgressErrorType.None) break;
                            radeProgress.ErrorType = ProgressErrorType.PackageMissingOrUnableToDeploy;
                            break;
                        case PackageStatus.Pending:
                            break;
                        case PackageStatus.NoLocalPackage:
                            // A package missing from the offline store while the app is installed
                            // is flagged as an update.
                            r.SetFlag(SubscriptionState.UpdateAvailable);
                            break;
                    }
                }
                // _hasWork may still be true from an earlier change, in which case the worker is
                // woken again.
                if (_hasWork) KickMonitorThread();
            }
        }

        private bool IsMainWindowOpen()
        {
            if(_state == null)
            {
                return false;
            }
            return _state.AllowUIPrompts;
        }

        private void KickMonitorThread()
        {
            _hasWork = true;
            // The worker checks _hasWork and calls Wait while holding this same lock. So a kick
            // either lands before that check and the worker skips the wait, or it lands while the
            // worker is waiting and the pulse wakes it. Either way the kick is not lost.
            lock (this) Monitor.PulseAll(this);
        }

        internal void ClearNetworkLoginFailure()
        {
            NetworkShare.ClearAuthFailure();
        }

        /// <summary>
        /// Queues a license renewal for a resource if its offline license is due for renewal
        /// </summary>
        /// <param name="resource">The resource</param>
        /// <param name="foreground">Whether the renewal may prompt the user</param>
        private void RefreshLicenseIfNecessary(IResource resource, bool foreground)
        {
            using (Tracer.Rade.Block("License Refresh {0}", resource))
            {
                Dictionary<ustring, RadeUtils.OfflineAppData> appDic = null;
                try
                {
                    appDic = RadeUtils.GetOfflineStatus();

                }
                catch
                {
                    // If the offline status cannot be read, no renewal is queued for this
                    // resource.
                    return;
                }

                // See if the license has expired
                string rid = resource.RID;
                RadeUtils.OfflineAppData app;
                if (appDic.TryGetValue(new ustring(rid), out app))
                {
                    // Renewal is queued as soon as fewer days remain than the full license period.
                    // For example, with period=30, daysleft=29 renews and daysleft=30 does not.
                    // Below the configured low-water mark the renewal is forced and may prompt the
                    // user even from a background refresh.
                    bool force = app.LicenseDaysLeft < Config.StreamingLicenseInteractiveRefreshLwmDays;
                    if (app.LicenseDaysLeft < app.LicensePeriod || force)
                    {
                        Tracer.Rade.Trace("Renew license for {0}. period={1} daysleft={2}", rid, app.LicensePeriod, app.LicenseDaysLeft);
                        // Queue the license renewal at low priority
                        licQueue.AddToLowPriorityQueueOrReorder(rid, () => this.RenewOfflineLicense(resource, foreground || force));
                    }
                }
            }
        }
        
        /// <summary>
        /// _state is stored before the disabled check, so IsMainWindowOpen works even when offline
        /// use is off.
        /// </summary>
        void IPackageDownloader.Register(IGlobalState state)
        {
            _state = state;

            #region initialise RADE stuff if it is installed

            if (Config.TreatOfflineAppsAsOnline)
            {
                Tracer.Rade.Trace("Offline Rade disabled - abort");
                return;
            }
            _state.Resources.CollectionChanged += Resources_CollectionChanged;

            // Collections that report member changes themselves get a single handler. Otherwise
            // each resource is hooked on its own, and the collection handler below must keep the
            // two schemes apart.
            if (_state.Resources is IMemberPropertyCollectionChanged)
            {
                ((IMemberPropertyCollectionChanged)_state.Resources).MonitorMemberPropertyChanges = true;
                ((IMemberPropertyCollectionChanged)_state.Resources).MemberPropertyChanged += Resource_PropertyChanged;
            }
            else
            {
                foreach (IResource r in _state.Resources)
                {
                    // track state change of resources
                    r.PropertyChanged += Resource_PropertyChanged;
                }
            }
            // Existing resources are evaluated once so that jobs start for packages already
            // pending.
            foreach (IResource r in _state.Resources)
            {
                OnResourceStatusChange(r);
            }
            #endregion
        }

        private void Resource_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A null or empty property name means all properties changed, so it is treated as a
            // State change.
            if (sender is IResource && (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == "State"))
            {
                OnResourceStatusChange((IResource)sender);
            }
        }

        private void Resources_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            bool resourcesMonitorPopMembers = sender is IMemberPropertyCollectionChanged;

            // find resources that left the list
            if (e.Action == NotifyCollectionChangedAction.Remove || e.Action == NotifyCollectionChangedAction.Replace)
            {
                // Only unhook here if the collection does not track member changes itself
                if (!resourcesMonitorPopMembers)
                {
                    foreach (IResource r in e.OldItems)
                    {
                        // stop tracking state
                        r.PropertyChanged -= Resource_PropertyChanged;
                    }
                }
                // stop monitoring progress for this resource
                lock (_subscribedOfflineRadeApps)
                {
                    foreach (IResource resource in e.OldItems)
                    {
                        // Only the first progress whose resource is the same instance is removed.
                        RadeProgress remove = _subscribedOfflineRadeApps.Where(p => { return p.Resource == resource; }).FirstOrDefault();
                        if (remove != null) _subscribedOfflineRadeApps.Remove(remove);
                    }
                }
            }

            // hook up status changes for new resources
            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
            {
                foreach (IResource r in e.NewItems)
                {
                    if (!resourcesMonitorPopMembers)
                    {
                        // track state change of resources
                        r.PropertyChanged += Resource_PropertyChanged;
                    }
                    OnResourceStatusChange(r);

                }
            }
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                foreach (IResource r in _state.Resources)
                {
                    if (!resourcesMonitorPopMembers)
                    {
                        // Unhooking first keeps exactly one subscription per resource after a
                        // reset.
                        try
                        {
                            // avoid hooking the handler twice
                            r.PropertyChanged -= Resource_PropertyChanged;
                        }
                        catch (Exception) { } //ignore
                        // track state change of resources
                        r.PropertyChanged += Resource_PropertyChanged;
                    }
                    OnResourceStatusChange(r);
                }
            }
        }

        /// <summary>
        /// Adds a job to work on
        /// </summary>
        /// <param name="resource">The resource the progress object for the job belongs to</param>
        private RadeProgress AddJob(IResource resource, JobType type, bool isForeground)
        {
            Tracer.Rade.Trace("AddJob rid={0} type={1}", resource.RID, type);
            // The job is listed before deployment starts, so UpdateJobs sees it. A None type only
            // registers progress.
            RadeProgress p = new RadeProgress(resource, this);
            lock (_subscribedOfflineRadeApps)
                _subscribedOfflineRadeApps.Add(p);
            if (type == JobType.UpdateDownload || type == JobType.InitialDownload)
            {
                BeginDeployApp(p, type, isForeground);
            }
            return p;
        }
        
        /// <summary>
        /// Renews the offline license for an offline app, if needed.
        /// </summary>
        private void RenewOfflineLicense(IResource resource, bool foreground)
        {
            using (Tracer.Rade.Block("RenewOfflineLicense {0}", resource))
            {
                string radFile = null;
                // If GetRadFile throws, rc stays 0 and the log shows err=0.
                uint rc = 0;
                try
                {
                    // Renew the license      
                    radFile = GetRadFile(resource, foreground);
                    rc = RadePnaDLL.RadePNA_RenewOfflineLicense(radFile);

                    if (rc != 0)
                    {
                        throw new Exception("Call to RadePNA_RenewOfflineLicense failed");
                    }
                }
                catch (Exception e)
                {
                    Log.Write(EventLogEntryType.Warning, CommonResource.LogMsgLicenseRenewFailure, resource.FriendlyName, resource.RID);
                    Tracer.Rade.Error(e, "Failed to renewed the license for: {0} err={1}", resource.RID, rc);
                }
                finally
                {
                    try
                    {
                        // The temporary .rad file is deleted in every case. Delete errors are
                        // ignored so they cannot hide the renewal result.
                        if (radFile != null) File.Delete(radFile);
                    }
                    catch (Exception) { }
                }
            }
        }

        /// <summary>
        /// Performs updates on each of the in progress jobs
        /// </summary>
        private void UpdateJobs()
        {
            using (Tracer.Rade.Block("UpdateJobs"))
            {
                try
                {
                    // This is cleared before the pass so that a kick arriving mid-pass sets it
                    // again. Any job still in progress, or any exception, also sets it, and the
                    // loop then polls again.
                    _hasWork = false;
                    IList<RadeProgress> iterate;
                    lock (_subscribedOfflineRadeApps)
                    {
                        iterate = new List<RadeProgress>(_subscribedOfflineRadeApps);
                    }
                    // An existing OverallRadeProgress is reused; otherwise a new one is created
                    // and published to the global state.
                    OverallRadeProgress progress = _state != null ? _state.GlobalProgress as OverallRadeProgress : null;
                    if (progress == null)
                    {
                        progress = new OverallRadeProgress();
                        if (_state != null) _state.GlobalProgress = progress;
                    }
                    progress.StartBatchUpdate();
                    foreach (RadeProgress job in iterate)
                    {
                        using (Tracer.Rade.Block(TraceKind.Verbose, "Update job {0}", job))
                        {
                            job.Refresh();

                            progress.NoteJob(job);
                            if (job.InProgress)
                            {
                                Tracer.Rade.Trace(TraceKind.Verbose, "Job {0} in progress", job.Rid);
                                _hasWork = true;
                            }
                        }
                    }
                    progress.EndBatchUpdate();
                }
                catch (Exception e)
                {
                    Tracer.Rade.Error(e, "Exception in UpdateJobs");
                    // Any error here makes the worker run another pass after the next sleep.
                    this._hasWork = true;
                }
            }
        }
        
        /// <summary>
        /// Cleans up after an uninstalled app.
        /// </summary>
        /// <param name="reg">The local registry key of the app</param>
        /// <param name="rid">The resource id of the app</param>
        public static void RadeCleanupOnUninstall(string reg, string rid)
        {
            try
            {
                // The package is deleted only when the registry marks the app as offline. Failures
                // are traced and never thrown.
                if (RadeUtils.IsOfflineRadeApp_ByReg(reg))
                {
                    // Remove the app in the local machine to free up space
                    RadePnaDLL.RadePNA_OfflineAppDelete(rid);
                }
            }
            catch (Exception e)
            {
                Tracer.Rade.NetworkError(e, "Remove Rade app failed");
            }
        }

        private void DoWork_ThreadStartWrapper()
        {
            try
            {
                DoWork();
            }
            catch (Exception ex)
            {
                Tracer.Rade.Error(ex, "Exception bubbled to ThreadStart");
                // Rethrowing leaves the exception unhandled on this background thread.
                throw;
            }
        }
        
        private void DoWork()
        {
            while (true)
            {
                if (_hasWork)
                {
                    Tracer.Rade.Trace("RadeDeployDownloader: UpdateJobs");
                    UpdateJobs();
                }
                // UpdateJobs may set this when there is more to do..
                Thread.Sleep(1000 /* msec */);
                lock (this)
                {
                    if (!_hasWork)
                    {
                        // wait till something changes - because 
                        // there is no progress pending
                        Tracer.Rade.Trace("RadeDeployDownloader: no work");
                        // There is no timeout, so only KickMonitorThread wakes the worker once the
                        // job list is idle.
                        Monitor.Wait(this);
                        Tracer.Rade.Trace("RadeDeployDownloader: wake");

                    }
                }
            }
        }

        internal void ForceAppToNonRade(IResource resource)
        {
            using (Tracer.Rade.Block("Force all to non-rade {0}", resource))
            {
                // The registry flag is cleared first, so a later status change sees the app as
                // non-offline.
                Installer.ClearRadeDeployAppFlag_ByReg(resource.LocalRegistryKey);
                resource.SupportsOfflineUse = false;

                resource.ClearFlag(SubscriptionState.UpdateAvailable);

                lock (_subscribedOfflineRadeApps)
                {
                    // Matched by rid. Only the first matching job is removed.
                    RadeProgress found = _subscribedOfflineRadeApps.FirstOrDefault(rp => rp.Rid == resource.RID);
                    if (found != null)
                        _subscribedOfflineRadeApps.Remove(found);
                }
            }
        }

        /// <summary>
        /// Kicks off deployment of subscribe or unsubscribe for a job. This function exists
        /// because the Rade deployment library sometimes returns in the same session, 
        /// before the package is really installed.
        /// </summary>
        internal void RetryJob(RadeProgress job) { RetryJob(job, IsMainWindowOpen()); }
        private void RetryJob(RadeProgress job, bool isForeground)
        {
            BeginDeployApp(job, job.Job, isForeground);
            KickMonitorThread();
        }

        /// <summary>
        /// Kicks off deployment of subscribe or unsubscribe for a job on a background action.
        /// </summary>
        private void BeginDeployApp(RadeProgress job, JobType type, bool isForeground)
        {
            using (Tracer.Rade.Block("BeginDeployApp({0})", job.Rid))
            {
            // The same check as in Register and Refresh, repeated because jobs can still reach
            // this point.
            if (Config.TreatOfflineAppsAsOnline)
            {
                    Tracer.Rade.Trace("Offline Rade disabled - abort (unexpected code path)");
                    return;
                }
                // The type is set before queuing because DeployApp reads job.Job, not a parameter.
                job.Job = type;
                // The action key is built from the resource id, so it is per resource.
                BackgroundJobList.Instance.StartAsyncAction("radedeploy-" + job.Rid,
                        ()=>this.DeployApp(job, isForeground));
            }
        }

        /// <summary>
        /// Performs subscribe or unsubscribe for an entry in the job array.
        /// </summary>
        /// <param name="job">The job to deploy</param>
        private void DeployApp(RadeProgress job, bool isForeground)
        {
            using (Tracer.Rade.Block("DeployApp({0})", job.Rid))
            {
                string radFile = null;
                try
                {
                    // Fetch the *.rad up to date. Get a copy of this site's *.rad file from the farm.
                    // This copy is deleted after subscribe or unsubscribe.
                    // We do this while granting permissions to the user for his package share - and
                    // serialize it since PackageShare grants can only be exclusively run
                    lock (globalMutex_getRadFile)
                    {
                        radFile = GetRadFile(job.Resource, isForeground);

                        // Authenticate the current user, so that he can access the package share
                        if (!RadeUtils.ConnectToPackageShare(job.Rid, true, true))
                        {
                            throw new Exception("Could not connect to package share");
                        }
                    }

                    if (job.Job == JobType.UpdateDownload)
                    {
                        // A target version of -1 means the remote version could not be read, and
                        // the deployment is aborted.
                        job.TargetVersion = RadeUtils.GetVersion(RadeUtils.GetRemotePackageLocation(job.Rid), true);
                        if (job.TargetVersion == -1)
                        {
                            throw new Exception("Could not determine target upgrade version");
                        }
                        Tracer.Rade.Trace("Target version is {0}", job.TargetVersion);


                    }

                    Tracer.Rade.Trace("DeployApp: Rad file is: {0}", radFile);

                    CallPNADeploy(radFile, job.Rid, job);
                    KickMonitorThread();

                }
                catch (Exception ex)
                {
                    // An error is shown only if the user still wants the app. Failures for
                    // resources that are no longer subscribed are only traced.
                    if (job.Resource.State.IsLogicallySubscribed() || job.Resource.State.IsSubscribing())
                        {
                        Tracer.Rade.Error(ex, "DeployApp failed: {0} - wait 5 secs and report", job.Rid);
                        // The error is set after this 5 second delay, and the percentage is reset
                        // to 0.
                        Thread.Sleep(5000);
                        job.ErrorType = ProgressErrorType.PackageMissingOrUnableToDeploy;
                        job.Percentage = 0;
                    }
                    else
                    {
                        Tracer.Rade.Error(ex, "DeployApp failed for {0} but no longer subscribed - won't report error.", job.Rid);
                }
                }
                finally
                {
                    try
                    {
                        // The temporary .rad copy is removed whether or not deployment succeeded,
                        // and delete errors are ignored.
                        if (radFile != null && File.Exists(radFile))
                        {
                            File.Delete(radFile);
                        }
                    }
                    catch (Exception) { }
                }
            }
        }
        
        private void CallPNADeploy(string radeFileName, string rid, RadeProgress job)
        {
            using (Tracer.Rade.Block("DeployApp: - worker thread start (rid={0})", rid))
            {
                // This is the error kind reported unless the return code falls in the permanent
                // range.
                ProgressErrorType errKind = ProgressErrorType.PackageMissingOrUnableToDeploy; // in the most usual case - no network
                uint rc = 0;
                try
                {
                    IntPtr hResult = IntPtr.Zero;
                    // Up to four attempts are made with no delay between them. The loop stops
                    // early on success or on a permanent code.
                    for (int i = 0; i < 4; i++)
                    {
                        rc = RadePnaDLL.RadePNA_DeployStart(radeFileName, out hResult, true);
                        if((rc == 0) || (rc >= MINPERMANENTERROR && rc <= MAXPERMANENTERROR)) break;
                        Tracer.Rade.Trace("retry failed rade deploy rc={0}", rc);
                    }
                    if (rc == 0)
                    {
                        // The handle is stored only on success. Every failure path throws into the
                        // catch below, which records the error.
                        job.Handle = hResult;
                    }
                    else 
                    {
                        if (rc >= MINPERMANENTERROR && rc <= MAXPERMANENTERROR)
                        {
                            errKind = ProgressErrorType.SiteMisconfiguration;
                            throw new Exception("Package did not contain suitable target");
                        }
                        else
                        {
                            throw new Exception("Failed (err=" + rc + ")");
                        }
                    }

                    Tracer.Rade.Trace("DeployApp succeeded: {0}", job.Rid);
                }
                catch (Exception e)
                {
                    job.ErrorType = errKind;

                    job.Percentage = 0;
                    Tracer.Rade.Error(e, "DeployApp failed: {0} Return Value = {1}", job.Rid, rc);

                    Log.Write(EventLogEntryType.Warning, CommonResource.LogMsgStreamingAppDeployFailure, job.Resource.FriendlyName, job.Rid, rc);
                }
            }
        }

        private string GetRadFile(IResource resource, bool allowCredUi)
        {
            string ret = null;
            IProvider store = resource.Provider;
            // Each failure throws. Callers rely on their catch blocks to report it.
            if (store == null) throw new Exception("Could get farm");
            if (!(store is IRADProvider)) throw new Exception("store is not a rad provider");
            string radFileData = ((IRADProvider) store).GetRadFile(resource, allowCredUi);
            if (radFileData == null) throw new Exception("Failed to get RAD file");

            // create temporary file with file contents
            ret = OsUtils.GenTempFile();

            // Customise the BrowserName in the .rad file
            StringReader readRadeFile = new StringReader(radFileData);
            // Write Rade file to tempfile
            using (TextWriter writeRadeTempFile = new StreamWriter(ret, false, System.Text.Encoding.Unicode))
            {
                // The content is copied line by line into a UTF-16 temp file with BrowserName
                // replaced by the resource id. The caller must delete the file.
                string cLine;
                while ((cLine = readRadeFile.ReadLine()) != null)
                {
                    if (cLine.StartsWith("BrowserName="))
                    {
                        cLine = "BrowserName=" + resource.RID;
                    }
                    if(cLine.StartsWith("PackageLocation="))
                    {
                        string loc = cLine.Substring("PackageLocation=".Length);
                        // The package location is written to the registry on every call, including
                        // calls made for license renewals.
                        Installer.SetRadePackage_ByReg(resource.LocalRegistryKey, loc);
                    }

                    writeRadeTempFile.WriteLine(cLine);
                }
                writeRadeTempFile.Flush();
            }
            return ret;
        }

        public static void DB_ForceAppsWithUpdates(IList<string> apps)
        {
            // Errors reading the offline status propagate to the caller. Folder deletion failures
            // are traced per app, and the remaining apps are still processed.
            var appData = RadeUtils.GetOfflineStatus().Values;
            foreach (RadeUtils.OfflineAppData data in appData)
            {
                bool matchRid = false;
                foreach (string s in apps)
                {
                    if (data.Rid.Equals(s))
                    {
                        matchRid = true;
                        break;
                    }
                }
                if (matchRid)
                {
                    try
                    {
                        Directory.Delete(data.LocalPackageFolder, true);
                        Tracer.Rade.Trace("Deleted {0}", data.Rid);
                    }
                    catch (Exception e)
                    {
                        Tracer.Rade.Error(e, "Could not delete {0}",data.Rid);
                    }
                }
            }

        }
        /// <summary>
        /// This is static, so the .rad fetch and the share connection are serialized across all
        /// instances.
        /// </summary>
        private static readonly object globalMutex_getRadFile = new object();
    }
}
