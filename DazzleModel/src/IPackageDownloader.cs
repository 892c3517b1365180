using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Dazzle.Model
{
    /// <summary>
    /// Refreshes provider catalogs and reports whether a resource has a local package ready for
    /// launch.
    /// </summary>
    public interface IPackageDownloader
    {
        // update state. most users will call this from a background thread, updating packageDownloadProgress as we go
        void Refresh(RefreshMode mode, bool foreground, IList<IProvider> providersToRefresh);
        
        /// <summary>
        /// Gives the downloader the shared state before any Refresh.
        /// </summary>
        void Register(IGlobalState state);


        // the API you call to test for downloaded stuff
        PackageStatus GetPackageStatusForLaunch(IResource resource);

        // internal use
        void DbDump(XmlElement e, string options);
    }
}
