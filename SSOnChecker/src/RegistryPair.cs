/*
 * Registry key identified by an open hive plus a subkey path relative to that hive.
 */
using Microsoft.Win32;

namespace SSOnChecker
{
    public class RegistryPair
    {
        public RegistryKey Hive;
        public string Key;

        public RegistryPair()
        {
        }

        public RegistryPair(RegistryKey hive, string key)
        {
            Hive = hive;
            Key = key;
        }

        public override int GetHashCode()
        {
            // Hashes Key alone, which agrees with Equals because equal pairs share Key; a null Key
            // hashes like an empty one. Hive is compared by reference.
            return (Key ?? "").GetHashCode();
        }

        public override bool Equals(object obj)
        {
            var otherPair = obj as RegistryPair;
            if (otherPair == null) return false;
            return Hive == otherPair.Hive && Key == otherPair.Key;
        }
    }
}
