namespace Dazzle.Model
{
    /// <summary>
    /// provider we ask for ICA files and launch parameters
    /// </summary>
    public interface IICAProvider
    {
        // returns an ICA file.
        // url is set to url of ICA file's path if set on server.
        // which path to use (that returned "privateid" or the url) depends on the client's needs

        string GetICAFile(string privateid, string retryKey, bool allowCredUi, out string url, bool isRequestForPreLaunch);

        // sets important ICA file parameter
        bool SetLaunchParam(string strJasonLaunchParam);
    }
}
