using System;
using Microsoft.Win32;

namespace Common
{
    /// <summary>
    /// Keeps settings in the registry, under the application's Software key
    /// </summary>
    public static class RegistrySettingsProvider
    {
        public const string APPLICATION_KEY = "Software\\ComputerGuard\\CardProduction";

        public enum SettingsLevel
        {
            /// <summary>
            /// The machine's value where there is one, else the user's
            /// </summary>
            MachineOrUser
        }

        public static object GetKeyValue(string key, string valueName, SettingsLevel level)
        {
            foreach (RegistryKey root in new RegistryKey[] { Registry.LocalMachine, Registry.CurrentUser })
            {
                using (RegistryKey k = root.OpenSubKey(APPLICATION_KEY + "\\" + key))
                {
                    object value = k == null ? null : k.GetValue(valueName);
                    if (value != null)
                    {
                        return value;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Writes the machine's value, or the user's where the machine's key can't be written
        /// </summary>
        public static void SaveKeyValue(string key, string valueName, object value, SettingsLevel level)
        {
            try
            {
                SaveKeyValue(Registry.LocalMachine, key, valueName, value);
            }
            catch (Exception ex) when (ex is UnauthorizedAccessException || ex is System.Security.SecurityException)
            {
                SaveKeyValue(Registry.CurrentUser, key, valueName, value);
            }
        }

        static void SaveKeyValue(RegistryKey root, string key, string valueName, object value)
        {
            using (RegistryKey k = root.CreateSubKey(APPLICATION_KEY + "\\" + key))
            {
                k.SetValue(valueName, value);
            }
        }
    }
}
