namespace Dazzle.Model
{
    /// <summary>
    /// provider we ask for RAD files
    /// </summary>
    public interface IRADProvider
    {
        /// <summary>
        /// Older overload keyed by private id; the IResource overload is the newer API.
        /// </summary>
        string GetRadFile(string privateid, bool allowCredUi);

        // new API version
        string GetRadFile(IResource r, bool allowCredUi);
    }
}
