/*
 * Package state for launch; an unset value defaults to NotApplicable, the zero member.
 */
namespace Dazzle.Model
{
    public enum PackageStatus
    {
        NotApplicable,
        NoLocalPackage,
        GotLocalPackage,
        Pending,
        Error,
    }
}
