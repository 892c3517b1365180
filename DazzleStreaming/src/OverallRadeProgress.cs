using System.Xml;
using Dazzle.Model;

namespace Dazzle.Streaming
{
    /// <summary>
    /// The progress of all download jobs together, for the status bar. Each pass over the jobs notes
    /// them between StartBatchUpdate and EndBatchUpdate; the sums are published at the end.
    /// </summary>
    class OverallRadeProgress : ObservableBase, IProgressInfo
    {
        private double soFar, jobSize, batchSoFar, batchJobSize;
        private int jobs, batchJobs;
        private ProgressErrorType errorType, batchErrorType;

        public void StartBatchUpdate()
        {
            batchSoFar = batchJobSize = 0;
            batchJobs = 0;
            batchErrorType = ProgressErrorType.None;
        }

        /// <summary>
        /// Counts a job that is downloading; the first error among the jobs is kept.
        /// </summary>
        public void NoteJob(RadeProgress job)
        {
            if (job.InProgress && job.JobSize > 0)
            {
                batchSoFar += job.SoFar;
                batchJobSize += job.JobSize;
                batchJobs++;
            }
            if (job.HasError && batchErrorType == ProgressErrorType.None)
            {
                batchErrorType = job.ErrorType;
            }
        }

        public void EndBatchUpdate()
        {
            bool wasInProgress = InProgress;
            double oldPercentage = Percentage;
            soFar = batchSoFar;
            jobSize = batchJobSize;
            jobs = batchJobs;
            if (oldPercentage != Percentage)
            {
                NotifyPropertyChanged("Percentage");
            }
            if (wasInProgress != InProgress)
            {
                NotifyPropertyChanged("InProgress");
                NotifyPropertyChanged("Job");
            }
            if (errorType != batchErrorType)
            {
                errorType = batchErrorType;
                NotifyPropertyChanged("ErrorType");
            }
        }

        public JobType Job
        {
            get { return InProgress ? JobType.Download : JobType.None; }
        }

        public double Percentage
        {
            get { return jobSize > 0 ? soFar * 100 / jobSize : 0; }
        }

        public bool InProgress
        {
            get { return jobs > 0; }
        }

        public ProgressErrorType ErrorType
        {
            get { return errorType; }
        }

        /// <summary>
        /// Errors and jobs belong to each resource's own progress; these leave them alone.
        /// </summary>
        public void CancelAllErrors()
        {
        }

        public void CancelAllErrorsStatusOnly()
        {
        }

        public void Retry()
        {
        }

        public void Cancel()
        {
        }

        public override void DbDumpChild(XmlElement parent, string options)
        {
            DbDumpSelf(Utils.AppendChild(parent, "OverallRadeProgress"), options);
        }
    }
}
