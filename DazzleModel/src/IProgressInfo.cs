/*
 * Observable progress of a job (its kind, percentage, in-progress flag and error kind), with
 * cancel, retry and error-clearing operations.
 */
using System.ComponentModel;

namespace Dazzle.Model
{
    public interface IProgressInfo : INotifyPropertyChanged, IDbDump
    {
        void CancelAllErrors();

        void CancelAllErrorsStatusOnly();

        void Retry();

        void Cancel();

        JobType Job { get; }

        double Percentage { get; }

        bool InProgress { get; }

        ProgressErrorType ErrorType { get; }
    }
}
