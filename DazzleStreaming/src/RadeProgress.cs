/*
 * RadeProgress tracks the state of one deploy job for one resource: Refresh polls the native
 * deploy status through Handle and feeds the result into Percentage or ErrorType. The property
 * setters raise change notifications, and OnPropertyChanges reacts to them by raising the derived
 * HasError and InProgress notifications, recording completion in the resource's registry key, and
 * closing the native handle when a job finishes, fails or is dropped. The resource's registry key
 * also holds the current error, so LoadErrorFromRegistry can restore it. Refresh polls only while
 * Handle is non-zero.
 */
using System;
using System.Linq;
using System.Xml;
using Dazzle.DB;
using Dazzle.Install.Env;
using Dazzle.Model;
using System.Diagnostics;
using Pn = Dazzle.Model.pIProgressInfo;

namespace Dazzle.Streaming
{
	// An instance of this class represents progress and or status for a single job
	class RadeProgress : ObservableBase, IProgressInfo
	{
		private double _percentage;
		private JobType action;
		private readonly IResource resource;
		private readonly RadeDeployDownloader downloader;
		private ProgressErrorType errorType;
		private bool isComplete; //if complete as been called

		public int TargetVersion;

		// called by base.notifyPropertyChanges <lock>
		protected override void OnPropertyChanges(ref PropertyChangeBlock block, string name)
		{
			base.OnPropertyChanges(ref block, name);
			if (Eq(name, Pn.Percentage))
			{
				// if done, close handle
				if (!isComplete)
				{
					if(_percentage == 100)
					{
						Installer.SetUpdatePackage_ByReg(resource.LocalRegistryKey,false);
						Installer.SetRadeDeployComplete_ByReg(resource.LocalRegistryKey,true);
						Installer.SetDownloadError_ByReg(resource.LocalRegistryKey, null);

						isComplete = true;
						ResourceSubscriptionStateUtils.ClearFlag(resource, SubscriptionState.UpdateAvailable | SubscriptionState.UpdateSelected);
						Job = JobType.None;
						CloseHandle();
					}
				}
				ErrorType = ProgressErrorType.None;	// no error if % is being updated, because success is all that matters. If we recieved a new version from the server, a new RadeProgress object will be created every minute, so this object is irrelevant anyway
			}
			else if (Eq(name, Pn.ErrorType))
			{
				NotifyPropertyChanged(ref block, Pn.HasError);
				NotifyPropertyChanged(ref block, Pn.InProgress);
				if (HasError)
				{
					CloseHandle();
				}
			}
			else if (Eq(name, Pn.Job))
			{

				// A new job value restarts the stale timer and resets percent, error and the
				// completion latch; once Job is None there is nothing left to poll, so the handle
				// is closed.
				LastProgressTimestamp = System.DateTime.Now;
				Percentage = 0;
				ErrorType = ProgressErrorType.None;
				isComplete = false;

				if (Job == JobType.None)
				{
					CloseHandle();
				}

				NotifyPropertyChanged(ref block, Pn.InProgress);
			}
		}

		/// <summary>
		/// MaxValue keeps the stale check in the Percentage setter from firing until a real change
		/// has set a timestamp.
		/// </summary>
		private DateTime LastProgressTimestamp = DateTime.MaxValue;

		/// <summary>
		/// Native deploy handle; zero means there is none, and CloseHandle resets it to zero.
		/// </summary>
		internal IntPtr Handle = System.IntPtr.Zero;

		public RadeProgress(IResource resource, RadeDeployDownloader downloader)
		{
			// The resource points back to this object, so each resource has one current progress.
			resource.Progress = this;
			this.resource = resource;
			this.downloader = downloader;
			Job = JobType.None;
		}

		public override void DbDumpChild(XmlElement parent, string options)
		{
			XmlElement e = Utils.AppendChild(parent, "RadeProgress");
			DbDumpSelf(e, options);
		}

		public override void DbDumpSelf(XmlElement e, string options)
		{
			// Passing "!presource" in options leaves the owning resource out of the dump.
			if (!options.Contains("!presource"))
			{
				((IDbDump)resource).DbDumpChild(e, options);
			}
			Utils.AppendChild(e, "Action").InnerText = Enum.GetName(typeof(JobType),action);
			Utils.AppendChild(e, "ErrorType").InnerText = errorType.ToString();
			Utils.AppendChild(e, "Percentage").InnerText = _percentage.ToString();

			base.DbDumpSelf(e, options);
		}

		public void CancelAllErrors()
		{
			// Unlike CancelAllErrorsStatusOnly, this also asks the downloader to move the app off
			// rade before the status is reset.
			downloader.ForceAppToNonRade(this.resource);

			CloseHandle();
			Job = JobType.None;
		}

		public void CancelAllErrorsStatusOnly()
		{
			CloseHandle();
			Job = JobType.None;
		}

		public void Retry()
		{
			// The error and percent are cleared and the old handle is closed before the job is
			// queued again, so the retried job starts from a clean state.
			downloader.ClearNetworkLoginFailure();
			ErrorType = ProgressErrorType.None;
			Percentage = 0;
			CloseHandle();
			downloader.RetryJob(this);
		}

		private void CloseHandle()
		{
			// Closes the handle at most once; an exception from the native close is traced and
			// ignored, and the handle is zeroed either way.
			if (Handle != IntPtr.Zero)
			{
				try
				{
					RadePnaDLL.RadePNA_DeployClose(Handle);
				}
				catch (Exception ex)
				{
					Tracer.Rade.UninterestingError(ex, "Error closing rade handle (ignore)");
				}
				Handle = System.IntPtr.Zero;
			}
		}

		public override string ToString()
		{
			return "RadeProgress(" + resource.RID + ")";
		}

        public IResource Resource
        {
            get { return resource; }
        }

		public string Rid
		{
			get { return resource.RID; }
		}

		public double SoFar
		{
			get
			{
				// Download jobs report on a 0–100 scale, e.g. an UpdateDownload at 40 gives 40 of
				// JobSize 100; all other jobs report 0 of 0.
				if (Job == JobType.InitialDownload || Job == JobType.UpdateDownload)
				{
					return Percentage;
				}
				return 0;
			}
		}

		public double JobSize
		{
			get { if (Job == JobType.InitialDownload || Job == JobType.UpdateDownload) {
					return 100;
				}
				return 0;
			}
		}

		public double Percentage
		{
			get { return _percentage; }
			set
			{
				// Setting the same value again counts as no progress: if the last change is older
				// than Config.RadeStaleDelayBeforeError, the job is failed. For example, with a 10
				// minute delay, a last change at 10:00 and the same value set again at 10:11,
				// ErrorType becomes DiskErrorUnknown.
				if (value != _percentage)
				{
					LastProgressTimestamp = System.DateTime.Now;
					// InProgress is read before the change so that its notification fires only
					// when it flips, as when reaching 100 makes Complete true.
					bool wasInProgress = InProgress;
					_percentage = value;
					NotifyPropertyChanged("Percentage");
					if (wasInProgress != InProgress)
					{
						NotifyPropertyChanged_NoCheck("InProgress");
					}
				}
				else if (System.DateTime.Now - Config.RadeStaleDelayBeforeError > LastProgressTimestamp)
				{
					Tracer.Rade.Trace("No rade progress for {0} (last change at {1}). Cancel job", Rid, LastProgressTimestamp);
					Log.Write(EventLogEntryType.Warning, CommonResource.LogMsgRadeStale, Resource.FriendlyName, Rid);
					ErrorType = ProgressErrorType.DiskErrorUnknown;
				}
			}
		}

        /// <summary>
        /// Returns the type of error - if any
        /// </summary>
		public ProgressErrorType ErrorType
		{
			get { return errorType; }
			set
			{
				// The error is mirrored to the registry: None clears the stored value, and any
				// other error is stored by its enum name.
				if (errorType != value)
				{
					errorType = value;
					if (value == ProgressErrorType.None)
					{
						Installer.SetDownloadError_ByReg(resource.LocalRegistryKey, null);
					}
					else
					{
						Installer.SetDownloadError_ByReg(resource.LocalRegistryKey, value.ToString());
					}
					NotifyPropertyChanged("ErrorType");
				}
			}
		}

		public bool HasError
		{
			get { return ErrorType.IsError(); }
		}

		public bool Complete
		{
			get
			{
				return Job == JobType.None || Percentage == 100;
			}
		}

		public bool InProgress
		{
			get 
			{
				return !Complete && !HasError;
            }
		}

		public JobType Job
		{
			get { return action; }
			set
			{
				if (action != value)
				{
					action = value;
					NotifyPropertyChanged("Job");
				}
			}
		}

        /// <summary>
        /// Refresh till update on progress
        /// </summary>
        internal void Refresh()
        {
            // Polling stops for finished, failed or idle jobs; a resource that is no longer
            // installed and enabled has its job dropped.
            if (HasError || Complete) return;
            if (this.Job == JobType.None) return;
			if (!resource.State.LocallyInstalledAndEnabled())
			{
				Tracer.Rade.Trace("Refresh - drop job as not subscribed {0}", Resource);
				this.Job = JobType.None;
				return;
			}
			if (Job == JobType.UpdateDownload && Resource.State.ReadyToUpdate())
			{
				Tracer.Rade.AssertFailed("RadeDeployDownloader - inconsistent state");
			}

			// When fake errors are configured, download jobs fail without polling: "t" gives
			// DiskErrorUnknown and any other value gives NetworkError.
			if (Config.FakeStreamingErrors != null)
			{
				if (Job == JobType.InitialDownload || Job == JobType.UpdateDownload)
				{
					if (Config.FakeStreamingErrors == "t")
					{
						ErrorType = ProgressErrorType.DiskErrorUnknown; // it should retry automatically to emulate timeout
					}
					else
					{
						ErrorType = ProgressErrorType.NetworkError;
					}
					return;
				}
			}
			if (Handle == System.IntPtr.Zero)
			{
				return;
			}
			UInt32 percentage;
			UInt32 rc;
			try
			{
				rc = RadePnaDLL.RadePNA_DeployStatus(Handle, out percentage);
			}
			catch (Exception ex)
			{
				Tracer.Rade.Error(ex, "RadePNA_DeployStatus - exception for {0} {1} handle={2}", Job, Rid, Handle);
				ErrorType = ProgressErrorType.DiskErrorUnknown;
				return;
			}
			Tracer.Rade.Trace(TraceKind.Verbose, "RadePNA_DeployStatus for {0} {1} handle={2} rc={3} percentage={4}", Job, Rid, Handle, rc, percentage);
			// Code 1168 (traced as not found) counts as success only when the local version is
			// positive and equals TargetVersion, or TargetVersion is 0. For example, local 5 with
			// target 5 or 0 gives 100%; local 0, or local 4 with target 5, gives an error.
			if (rc == 1168)
			{
                int localVersion = RadeUtils.GetLocalVersion(Resource);
                if (localVersion > 0)
                {
                    if ((localVersion == TargetVersion) || (TargetVersion == 0))
					{
						Tracer.Rade.Trace("DeployStatus for job {0} returned Not found == COMPLETE", Rid);
						Percentage = 100;
						return;
					}
				}
				Tracer.Rade.Trace("DeployStatus for job {0} returned Not found === ERROR", Rid);
				Log.Write(EventLogEntryType.Warning, CommonResource.LogMsgRadeVanish, Resource.FriendlyName, Rid);
				ErrorType = ProgressErrorType.DiskErrorUnknown;
				return;
			}
			if (rc != 0)
			{
				Tracer.Rade.Trace("DeployStatus for job {0} returned  error {1}", Rid, rc);
				Log.Write(EventLogEntryType.Warning, "Unexpeted rade error", Resource.FriendlyName, Rid);
				ErrorType = ProgressErrorType.DiskErrorUnknown;
				return;
			}
			// An update reporting 100% is checked against the local version first; on a mismatch
			// Percentage is left alone, so the next Refresh polls again.
			if ((this.Job == JobType.UpdateDownload) && (percentage == 100))
			{
				Tracer.Rade.Trace("DeployStatus for job {0} returned  100%. Check version", Rid);
                int localVersion = RadeUtils.GetLocalVersion(Resource);
				if (localVersion == TargetVersion)
				{
					Percentage = 100;
				}
				else
				{
					Tracer.Rade.Trace("UpdateJob: {0} claiming 100% but local version is {1} and target version is {2}", Rid, localVersion, TargetVersion);
					// will retry later
					return;
				}
			}
			else
			{
				Percentage = percentage;
			}
		}

		public void Cancel()
		{
			// Only clears the registry update flag; Job and the handle stay as they are.
			Installer.SetUpdatePackage_ByReg(resource.LocalRegistryKey, false);
		}

		internal void LoadErrorFromRegistry()
		{
			// Without a registry key there is no stored error, so nothing changes.
			if (resource.LocalRegistryKey != null)
			{
				string str = Installer.GetDownloadError_ByReg(resource.LocalRegistryKey);
				if (string.IsNullOrEmpty(str))
				{
					ErrorType = ProgressErrorType.None;
					return;
				}
				try
				{
					// The field is written directly so the parsed value is not written back to the
					// registry, but listeners are still notified. Parsing ignores case; a string
					// that cannot be parsed is traced and the current error is kept.
					errorType = (ProgressErrorType)Enum.Parse(typeof(ProgressErrorType), str, true);
					NotifyPropertyChanged_NoCheck("ErrorType");
				}
				catch (Exception)
				{
					Tracer.Rade.Trace("Failed to load error type from string '{0}'", str);
				}
			}
		}
	}
}
