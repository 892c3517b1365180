/*
 * Finds configured stores by reading the site subkeys under the same path in HKCU and then HKLM.
 * Each subkey's values are turned into a PNA or Storefront store, and repeated names are numbered.
 * A subkey whose values cannot be turned into a store is dropped silently.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace SSOnChecker
{
    public static class StoreDiscovery
    {
        public static List<IStore> GetStoresWithUniqueNames()
        {
            var knownStoreNames = new Dictionary<string, int>();
            var storeList = new List<IStore>();
            var hkcuKeys = Dependencies.Registry.ReadSubkeys(Registry.CurrentUser,
                                                             @"Software\Citrix\Dazzle\Sites");
            var hklmKeys = Dependencies.Registry.ReadSubkeys(Registry.LocalMachine,
                                                             @"Software\Citrix\Dazzle\Sites");
            // HKCU entries come first, so when a store is defined in both hives, the per-user copy
            // keeps the plain name and the machine copy gets the suffix.
            var pairList = new List<RegistryPair>(hkcuKeys);
            pairList.AddRange(hklmKeys);

            // note that since we give precedence to HKCU over HKLM, we might accidentally double-count store names.
            // Since we have to list those names to the user, need to take care of that. It's not really a bug, but just
            // the way the user STore configs are designed.
            foreach (var pair in pairList)
            {
                try
                {
                    // An unknown type or a missing or malformed URL throws here, and the catch
                    // below skips that subkey.
                    var localStore = BuildStore(Dependencies.Registry.ReadAllValues(pair.Hive, pair.Key));

                    int storeCount = 0;
                    // The dictionary counts how many repeats of each name have been seen; for
                    // example, three stores named Main become Main, Main (1) and Main (2).
                    if (knownStoreNames.TryGetValue(localStore.Name, out storeCount))
                    {
                        ++storeCount;
                        knownStoreNames[localStore.Name] = storeCount;
                        localStore.Name = String.Format("{0} ({1})", localStore.Name, storeCount);
                    }
                    else
                    {
                        knownStoreNames[localStore.Name] = 0;
                    }

                    storeList.Add(localStore);
                }
                catch (Exception)
                {
                }
            }

            return storeList;
        }

        private static IStore BuildStore(Dictionary<string, string> values)
        {
            // The type is matched regardless of case; a missing type becomes empty and is rejected
            // like any other unknown value.
            var typeStr = (Utils.GetValueOrDefault(values, "type") ?? "").ToLowerInvariant();
            bool isPna;
            if (typeStr == "pna")
            {
                isPna = true;
            }
            else if (typeStr == "ds")
            {
                isPna = false;
            }
            else
            {
                throw new CheckerException("Unknown store type '{0}'", typeStr);
            }

            var name = Utils.GetValueOrDefault(values, "name") ?? "(unknown store)";
            // ds stores use resourcesUrl and pna stores use configUrl; a null URL makes the store
            // constructor throw.
            return !isPna ?
                   (IStore)new StorefrontStore(Utils.GetValueOrDefault(values, "resourcesUrl"), name) :
                   (IStore)new PnaStore(Utils.GetValueOrDefault(values, "configUrl"), name);
        }
    }
}
