/*
 * Progress error kind; explicit values are spaced by ten, with None as zero.
 */
namespace Dazzle.Model
{
    public enum ProgressErrorType
    {
        None = 0,
        Temporary = 10,
        Permanent = 20,
        DiskErrorUnknown = 30,
        NetworkError = 40,
        PackageMissingOrUnableToDeploy = 50,
        SiteMisconfiguration = 60
    }
}
