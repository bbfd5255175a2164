using System;
using Microsoft.Win32;

namespace Valvoto.Launcher.Config
{
    /// <summary>
    /// Reads and writes the launcher's values under HKEY_CURRENT_USER. A value that cannot be read
    /// is absent, and a write that fails leaves the registry as it was.
    /// </summary>
    public static class RegistryHelper
    {
        public static object? GetRegistryValue(string subKey, string name)
        {
            try
            {
                using var key = Registry.CurrentUser.OpenSubKey(subKey);
                return key?.GetValue(name);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static void SetRegistryValue(string subKey, string name, object value)
        {
            try
            {
                using var key = Registry.CurrentUser.CreateSubKey(subKey);
                key.SetValue(name, value);
            }
            catch (Exception)
            {
            }
        }
    }
}
