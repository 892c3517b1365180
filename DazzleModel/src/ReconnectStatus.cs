/*
 * Reconnect outcome with two success values: Success (0) and Success_AppFound (4).
 */
namespace Dazzle.Model
{
    public enum ReconnectStatus
    {
        Success,
        SilentFailure,
        InteractiveError,
        Cancel,
		Success_AppFound
    }
}
