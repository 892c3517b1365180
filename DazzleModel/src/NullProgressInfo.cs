using System.Xml;
using System.Windows.Threading;

namespace Dazzle.Model
{
    public static class ProgressErrorTypeExtensions
    {

        /// <summary>
        /// Every value except None counts as an error, so new enum members are errors by default.
        /// </summary>
        public static bool IsError(this ProgressErrorType type)
        {
            switch (type)
            {
                case ProgressErrorType.None:
                    return false;
                default:
                    return true;
            }
        }
    }


    /// <summary>
    /// This lets client bindings be resilient regardless of whether or not
    /// we are actually in an install or not.
    /// 
    /// It's a bit of a hack but the alternative is to explicitly check progress != null
    /// everywhere.
    /// </summary>
    public class NullProgressInfo : ObservableBase, IProgressInfo, IDbDump
    {
        /// <summary>
        /// The private constructor makes this the only instance; compare by reference or use
        /// Singleton.
        /// </summary>
        static readonly IProgressInfo Instance = new NullProgressInfo();

        private NullProgressInfo()
        {
        }

        public static IProgressInfo Singleton
        {
            get
            {
                return Instance;
            }
        }

        public JobType Job
        {
            get
            {
                return JobType.None;
            }
        }

        public double Percentage
        {
            get
            {
                return 0;
            }
        }

        public bool InProgress
        {
            get
            {
                return false;
            }
        }

        public ProgressErrorType ErrorType
        {
            get
            {
                return ProgressErrorType.None;
            }
        }

        /// <summary>
        /// No-ops: there is never an error or job to cancel or retry.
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

        /// <summary>
        /// Writes an element named after the type with its own attributes and no children.
        /// </summary>
        public override void DbDumpChild(XmlElement parent, string options)
        {
            XmlElement e = Utils.AppendChild(
                parent, typeof(NullProgressInfo).Name);
            DbDumpSelf(e, options);
            //no children to descend
        }
    }
}
