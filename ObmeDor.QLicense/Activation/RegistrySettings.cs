using System.Linq;
using Microsoft.Win32;

namespace ObmeDor.QLicense.Activation
{
    /// <summary>
    /// All paths live under the current user's hive, so each Windows account keeps its own
    /// activation settings.
    /// </summary>
    public class RegistrySettings
    {
        private static readonly string basePath = @"HKEY_CURRENT_USER\Software\JNI Solutions";

        /// <summary>
        /// Reads a string value from the base registry folder.
        /// </summary>
        /// <param name="keyValueName">registry key name.</param>
        public static string ReadRegistry(string keyValueName)
        {
            // An empty or null name returns this empty string without touching the registry.
            string registryValue = string.Empty;

            if (!string.IsNullOrEmpty(keyValueName))
            {
                // Read an value from the registry
                registryValue = Registry.GetValue(basePath, keyValueName, null) as string;
            }

            return registryValue;
        }

        /// <summary>
        /// Reads a string value from the registry.
        /// </summary>
        /// <param name="keyPathName">registry path name.</param>
        /// <param name="keyValueName">registry key name.</param>
        public static string ReadRegistry(string keyPathName, string keyValueName)
        {
            string registryValue = string.Empty;

            if (!string.IsNullOrEmpty(keyPathName) && !string.IsNullOrEmpty(keyValueName))
            {
                // Read an value from the registry
                registryValue = Registry.GetValue($"{basePath}\\{keyPathName}", keyValueName, null) as string;
            }

            return registryValue;
        }

        /// <summary>
        /// Writes a string value to the base registry folder.
        /// </summary>
        /// <param name="keyValueName">registry key name.</param>
        /// <param name="keyValueData">registry key data.</param>
        public static void WriteRegistry(string keyValueName, string keyValueData)
        {
            // Empty data is skipped, so these methods can never clear a stored value.
            if (!string.IsNullOrEmpty(keyValueName) && !string.IsNullOrEmpty(keyValueData))
            {
                // Write an value to the registry
                Registry.SetValue(basePath, keyValueName, keyValueData);
            }
        }

        /// <summary>
        /// Writes a string value to the registry.
        /// </summary>
        /// <param name="keyPathName">registry path name.</param>
        /// <param name="keyValueName">registry key name.</param>
        /// <param name="keyValueData">registry key data.</param>
        public static void WriteRegistry(string keyPathName, string keyValueName, string keyValueData)
        {
            if (!string.IsNullOrEmpty(keyPathName) && !string.IsNullOrEmpty(keyValueName) && !string.IsNullOrEmpty(keyValueData))
            {
                // Write an value to the registry
                Registry.SetValue($"{basePath}\\{keyPathName}", keyValueName, keyValueData);
            }
        }
    }
}
