using System.Xml;

namespace Dazzle.Model
{
    /// <summary>
    /// Writes an object's state into a diagnostics XML document.
    /// </summary>
    public interface IDbDump
    {
        /// <summary>
        /// Appends a child element for this object under parent and fills it.
        /// </summary>
        void DbDumpChild(XmlElement parent, string options);

        /// <summary>
        /// Writes this object's own state into the given element.
        /// </summary>
        void DbDumpSelf(XmlElement self, string options);
    }
}
