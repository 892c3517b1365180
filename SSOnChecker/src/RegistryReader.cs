/*
 * Reads registry data for the checker. Subkey lists and all of a key's string values are read
 * through an opened hive, and single values through full key paths via Registry.GetValue.
 * ReadPolicy builds on GetValueOrEmptyString to turn "true" or "false" text into booleans.
 */
using System.Collections.Generic;
using Microsoft.Win32;

namespace SSOnChecker
{
    public class RegistryReader : IRegistryReader
    {
        public List<RegistryPair> ReadSubkeys(RegistryKey hive, string key)
        {
            var parentKey = hive.OpenSubKey(key);
            if (parentKey == null)
            {
                return new List<RegistryPair>();
            }

            var keyList = new List<RegistryPair>();
            foreach (string subKey in parentKey.GetSubKeyNames())
            {
                // Keeps the full path from the hive; for example, key Software\X with subkey S
                // gives Software\X\S, which ReadAllValues can open directly.
                keyList.Add(new RegistryPair(hive, key + "\\" + subKey));
            }

            parentKey.Close();
            return keyList;
        }

        public Dictionary<string, string> ReadAllValues(RegistryKey hive, string key)
        {
            var subKey = hive.OpenSubKey(key);
            if (subKey == null)
            {
                return new Dictionary<string, string>();
            }

            string[] valueNames = subKey.GetValueNames();
            var values = new Dictionary<string, string>();
            foreach (string valueName in valueNames)
            {
                // Values that are not strings, such as DWORDs, become null entries rather than
                // converted text.
                var val = subKey.GetValue(valueName) as string;
                values[valueName] = val;
            }

            subKey.Close();
            return values;
        }

        public T GetValueOrDefault<T>(string key, string valueName, T defaultValue)
        {
            // key is a full path that starts with the hive name. A key that does not exist gives
            // null, which becomes defaultValue. The cast throws when the stored value is not a T.
            return (T)(Registry.GetValue(key, valueName, defaultValue) ?? defaultValue);
        }

        public string GetValueOrEmptyString(string key, string valueName)
        {
            // Registry.GetValue gives null for a missing key and the empty default for a missing
            // value. The as cast also turns data that is not a string into null, so all of these
            // cases return "".
            var val = Registry.GetValue(key, valueName, "") as string;
            if (val == null)
            {
                return "";
            }
            return val;
        }

        public bool ReadPolicy(string key, string valueName, bool defaultValue)
        {
            // Goes through Dependencies.Registry rather than this instance, so a substituted
            // reader's GetValueOrEmptyString is the one used. For example, "True" gives true,
            // while "1" or a DWORD value gives defaultValue.
            var valStr = Dependencies.Registry.GetValueOrEmptyString(key, valueName).ToLowerInvariant();
            if (valStr == "true")
            {
                return true;
            }

            if (valStr == "false")
            {
                return false;
            }

            return defaultValue;
        }
    }
}
