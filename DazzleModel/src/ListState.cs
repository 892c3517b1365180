/*
 * State of a list: Loading (the zero default), Error, Empty or Full.
 */
namespace Dazzle.Model
{
    public enum ListState
    {
        Loading,
        Error,
        Empty,
        Full
    }
}
