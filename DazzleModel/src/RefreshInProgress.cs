/*
 * Which refresh is running, if any: None (default), Local or Network.
 */
namespace Dazzle.Model
{
    public enum RefreshInProgress
    {
        None,
        Local,
        Network,
    }

}
