/*
 * Outcome of the last refresh; an unset value reads as Success, the zero member.
 */
namespace Dazzle.Model
{
    public enum LastRefreshStatus
    {
        Success,

        NoCredsFailure,
        GeneralFailure,
        Cancelled,
        NotAttempted
    }
}
