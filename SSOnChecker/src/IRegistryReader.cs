using System.Collections.Generic;
using Microsoft.Win32;

namespace SSOnChecker
{
    /// <summary>
    /// Registry access of the checks, replaceable through Dependencies.Registry.
    /// </summary>
    public interface IRegistryReader
    {
        List<RegistryPair> ReadSubkeys(RegistryKey hive, string key);

        Dictionary<string, string> ReadAllValues(RegistryKey hive, string key);

        string GetValueOrEmptyString(string key, string valueName);

        bool ReadPolicy(string key, string valueName, bool defaultValue);
    }
}
