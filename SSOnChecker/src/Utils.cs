using System;
using System.Collections.Generic;
using System.Xml;
using Microsoft.Win32;

namespace SSOnChecker
{
    public static class Utils
    {
        private const string InternetSettings = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings";
        private const int IntranetZone = 1;
        private const int InternetZone = 3;

        /// <summary>
        /// The value stored under key, or the type's default (null for classes) when it is missing.
        /// </summary>
        public static TValue GetValueOrDefault<TKey, TValue>(IDictionary<TKey, TValue> dictionary, TKey key)
        {
            TValue value;
            return dictionary.TryGetValue(key, out value) ? value : default(TValue);
        }

        /// <summary>
        /// The inner texts of the nodes xpath selects. The prefix "ns" stands for the document's own
        /// default namespace.
        /// </summary>
        public static List<string> GetNodesFromXml(string xml, string xpath)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            var namespaces = new XmlNamespaceManager(doc.NameTable);
            namespaces.AddNamespace("ns", doc.DocumentElement.NamespaceURI);
            var texts = new List<string>();
            foreach (XmlNode node in doc.SelectNodes(xpath, namespaces))
            {
                texts.Add(node.InnerText);
            }
            return texts;
        }

        /// <summary>
        /// Whether the current user's Internet settings let the browser log on at url with the Windows
        /// account: the url's security zone, then that zone's logon setting (1A00). Throws when the
        /// zone has no logon setting.
        /// </summary>
        public static bool IsIwaEnabled(Uri url)
        {
            int zone = GetZone(url);
            var logon = Registry.GetValue(@"HKEY_CURRENT_USER\" + InternetSettings + @"\Zones\" + zone, "1A00", null);
            if (!(logon is int))
            {
                throw new CheckerException("No logon setting for zone {0}", zone);
            }
            // 0: automatic logon with the current user; 0x20000: the same, in the intranet zone only.
            return (int)logon == 0 || ((int)logon == 0x20000 && zone == IntranetZone);
        }

        /// <summary>
        /// The zone the ZoneMap assigns to the url's host by domain (most specific first); otherwise a
        /// host without dots is in the intranet and any other on the Internet.
        /// </summary>
        private static int GetZone(Uri url)
        {
            string zoneMap = InternetSettings + @"\ZoneMap\";
            string[] labels = url.Host.Split('.');
            for (int i = 0; i < labels.Length; i++)
            {
                string domain = string.Join(".", labels, i, labels.Length - i);
                string host = string.Join(".", labels, 0, i);
                int? zone = ReadZone(zoneMap + @"Domains\" + domain + (i > 0 ? @"\" + host : ""), url.Scheme)
                    ?? (i > 0 ? ReadZone(zoneMap + @"Domains\" + domain, url.Scheme) : null);
                if (zone.HasValue)
                {
                    return zone.Value;
                }
            }

            return url.Host.Contains(".") ? InternetZone : IntranetZone;
        }

        private static int? ReadZone(string key, string scheme)
        {
            using (var zoneKey = Registry.CurrentUser.OpenSubKey(key))
            {
                object zone = zoneKey == null ? null : (zoneKey.GetValue(scheme) ?? zoneKey.GetValue("*"));
                return zone as int?;
            }
        }
    }
}
