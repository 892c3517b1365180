using System.Collections.Generic;

namespace Dazzle.Model
{
    /// <summary>
    /// opaque type good between one particular guy who makes them, and an IResource
    /// with FileExtension support to know how to capture right stuff agnostically
    /// </summary>
    public interface ISubscriptionData
    {
        /// <summary>
        /// String map for each subscription, holding single values and lists under keys.
        /// </summary>
        string GetValue(string key);
        void SetValue(string key, string value);

        IEnumerable<string> GetList(string key);
        void SetList(string key, IEnumerable<string> value);

        IEnumerable<KeyValuePair<string, IEnumerable<string>>> Items { get; }
    }
}
