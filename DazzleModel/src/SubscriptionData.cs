/*
 * Stores per-resource provider metadata as string keys mapped to lists of strings, with single
 * values kept as one-element arrays; a key can be set only once because both setters use
 * Dictionary.Add, which throws on a repeated key.
 */
using System.Collections.Generic;
using System.Linq;

namespace Dazzle.Model
{
    /// <summary>
    /// This class holds the custom per resource metadata that each provider type can use
    /// when needed.
    /// </summary>
    public class SubscriptionData : ISubscriptionData
    {
        readonly Dictionary<string, IEnumerable<string>> dictionary;

        public SubscriptionData()
        {
            this.dictionary = new Dictionary<string, IEnumerable<string>>();
        }

        public SubscriptionData(ISubscriptionData otherData)
        {
            // Copies the key-to-list pairs into a new dictionary; the lists themselves are shared
            // with the source, and a repeated key in Items throws.
            this.dictionary = otherData.Items.ToDictionary(x => x.Key, x => x.Value);
        }

        public string GetValue(string key)
        {
            if (dictionary.ContainsKey(key) && dictionary[key] != null)
            {
                // Returns the first entry, so a list stored by SetList yields only its first item
                // here, and an empty list yields null.
                return System.Linq.Enumerable.FirstOrDefault<string>(dictionary[key]);
            }

            return null;
        }

        public void SetValue(string key, string value)
        {
            if (value != null)
            {
                dictionary.Add(key, new string[] { value });
            }
            else
            {
                dictionary.Add(key, null);
            }
        }

        public IEnumerable<string> GetList(string key)
        {
            if (dictionary.ContainsKey(key))
            {
                return dictionary[key];
            }

            // Null both for a missing key and for a key stored with a null value.
            return null;
        }

        public void SetList(string key, IEnumerable<string> value)
        {
            if (value != null)
            {
                dictionary.Add(key, value.ToArray());
            }
            else
            {
                dictionary.Add(key, null);
            }
        }

        public IEnumerable<KeyValuePair<string, IEnumerable<string>>> Items
        {
            get { return this.dictionary; }
        }
    }
}
