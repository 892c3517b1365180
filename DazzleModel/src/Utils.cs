using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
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
        /// Splits a command line into its arguments, the inverse of ToArgList: white space separates
        /// them, double quotes group, and a backslash before a quote keeps the quote.
        /// </summary>
        public static List<string> Tokenize(string commandLine)
        {
            var tokens = new List<string>();
            var token = new StringBuilder();
            bool inQuotes = false, inToken = false;
            for (int i = 0; i < commandLine.Length; i++)
            {
                char c = commandLine[i];
                if (c == '\\' && i + 1 < commandLine.Length && commandLine[i + 1] == '"')
                {
                    token.Append('"');
                    inToken = true;
                    i++;
                }
                else if (c == '"')
                {
                    inQuotes = !inQuotes;
                    inToken = true;
                }
                else if (char.IsWhiteSpace(c) && !inQuotes)
                {
                    if (inToken)
                    {
                        tokens.Add(token.ToString());
                        token.Clear();
                        inToken = false;
                    }
                }
                else
                {
                    token.Append(c);
                    inToken = true;
                }
            }
            if (inToken)
            {
                tokens.Add(token.ToString());
            }
            return tokens;
        }

        /// <summary>
        /// Joins args from index start on into one command line; an argument that is empty or holds
        /// white space or quotes is quoted, so Tokenize gives the arguments back.
        /// </summary>
        public static string ToArgList(IList<string> args, int start)
        {
            return string.Join(" ", args.Skip(start).Select(a =>
                a.Length > 0 && !a.Any(c => char.IsWhiteSpace(c) || c == '"') ? a : "\"" + a.Replace("\"", "\\\"") + "\""));
        }

        /// <summary>
        /// The items as one line for a trace.
        /// </summary>
        public static string DumpList(IEnumerable<string> list)
        {
            return list == null ? "null" : "[" + string.Join(", ", list) + "]";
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
