/*
 * Kind of status entry: text, download progress, refresh progress or context message.
 */
namespace Dazzle.Model
{
    public enum StatusType
    {
        Text,
        DownloadProgress,
        RefreshProgress,
        ContextMessage
    }
}
