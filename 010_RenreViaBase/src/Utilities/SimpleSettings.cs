/*
 * Reads and writes single named values under a "misc" subkey of the current user's registry
 * settings root, versioned or version-independent as chosen at construction. Every value is stored
 * as a string, ints as decimal text and bools as "1" or "0", so the typed getters parse back from
 * GetString. Each call opens the key afresh, creating it when missing, and disposes it. Upgrade
 * copies values across from the previous root's misc key.
 */
using System.Linq;
using Microsoft.Win32;

namespace RenreVia.Base.Utilities
{
    public class SimpleSettings
    {
        private readonly bool _versionIndependent;

        public SimpleSettings(bool versionIndependent = false)
        {
            _versionIndependent = versionIndependent;
        }

        public bool GetBool(string name, bool defaultVal = false)
        {
            // Any stored integer other than 0 reads as true; text that is not an integer gives the
            // default.
            return GetInt(name, defaultVal ? 1 : 0) != 0;
        }

        public int GetInt(string name, int defaultVal = 0)
        {
            // The default goes in as text, so a missing value parses back to it; stored text such
            // as "abc" also yields the default.
            if (!int.TryParse(GetString(name, defaultVal.ToString()), out var returnVal))
            {
                return defaultVal;
            }

            return returnVal;
        }

        public string GetString(string name, string defaultVal = "")
        {
            using (var key = OpenKey())
            {
                return (string) key.GetValue(name, defaultVal);
            }
        }
        
        private RegistryKey OpenKey()
        {
            // Opened writable so the setters and DeleteValue can use the same key.
            return Registry.CurrentUser.OpenSubKey(GetKeyName(), true)
                   ?? Registry.CurrentUser.CreateSubKey(GetKeyName());
        }

        public void SetBool(string name, bool value)
        {
            SetInt(name, value ? 1 : 0);
        }

        public void SetInt(string name, int value)
        {
            SetString(name, value.ToString());
        }

        public void SetString(string name, string value)
        {
            using(var key = OpenKey())
                key.SetValue(name, value);
        }

        private string GetKeyName()
        {
            return _versionIndependent ?
                RegistrySettingsProvider.GetVersionIndependentSubKeyPath() + @"\misc" :
                RegistrySettingsProvider.GetRootKeyPath() + @"\misc";
        }


        public void DeleteValue(string name)
        {
            using (var key = OpenKey())
            {
                // Passing false makes deleting an absent name do nothing instead of throwing.
                key.DeleteValue(name, false);
            }
        }

        /// <summary>
        /// When a new major version is installed, upgrade simple settings values from the previous subkey
        /// </summary>
        public void Upgrade()
        {
            var oldKey = OpenOldKey();
            if (oldKey == null)
                return;
            using (oldKey)
            using (var key = OpenKey())
            {
                var newValues = key.GetValueNames().ToList();
                foreach (var valueName in oldKey.GetValueNames())
                {
                    // Values already in the new key win; only names missing there are copied.
                    if (newValues.Contains(valueName))
                        continue;
                    key.SetValue(valueName, oldKey.GetValue(valueName));
                }
            }
        }

        private RegistryKey OpenOldKey()
        {
            var oldKeyName = RegistrySettingsProvider.GetOldRootKeyPath();
            // With no old root path, Upgrade finds no key and returns.
            if (!string.IsNullOrEmpty(oldKeyName))
                return Registry.CurrentUser
                    .OpenSubKey(oldKeyName + @"\misc");
            return null;
        }
    }
}
