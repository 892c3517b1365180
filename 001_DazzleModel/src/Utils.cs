using System;
using System.Net;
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

        /// <summary>
        /// Replaces each %NAME% with the value of that environment variable; null stays null.
        /// </summary>
        public static string ExpandEnvironmentVariables(string text)
        {
            return text == null ? null : Environment.ExpandEnvironmentVariables(text);
        }

        /// <summary>
        /// Names the client in the request's User-Agent; isAuthenticated tells a request made on
        /// behalf of a signed-in user.
        /// </summary>
        public static void UpdateUserAgent(HttpWebRequest request, bool isAuthenticated)
        {
            request.UserAgent = "Dazzle/" + typeof(Utils).Assembly.GetName().Version + (isAuthenticated ? " (authenticated)" : "");
        }
    }
}
