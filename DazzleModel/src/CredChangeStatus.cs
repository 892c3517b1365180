/*
 * Three outcomes of a credential change: cancelled, credentials supplied, or no supported
 * authentication method.
 */
namespace Dazzle.Model
{
    public enum CredChangeStatus
    {
        Cancelled,
        CredsSupplied,
        NoSupportedAuthMethod
    }
}
