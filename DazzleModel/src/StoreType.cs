/*
 * Store kind; Unknown is the zero default, separate from the explicit None member.
 */
namespace Dazzle.Model
{
    public enum StoreType
    {
        Unknown,
        None,
        Legacy,
        Web
    }
}
