using System.Xml;

namespace Dazzle
{
    /// <summary>
    /// Small helpers shared by the model, the launcher and the downloader.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Appends a new empty element to parent and returns it.
        /// </summary>
        public static XmlElement AppendChild(XmlElement parent, string name)
        {
            XmlElement child = parent.OwnerDocument.CreateElement(name);
            parent.AppendChild(child);
            return child;
        }
    }
}
