/*
 * Kind of job tracked; explicit values are spaced by ten, with None as zero.
 */
namespace Dazzle.Model
{
    public enum JobType
    {
        None = 0,
        VersionCheck = 10,
        Install = 20,
        Uninstall = 30,
        Update = 40,
        Download = 50,
        InitialDownload = 60,
        UpdateDownload = 70
    }
}
