/*
 * Wraps access to the current user's registry hive: checking that a key exists, writing or reading
 * one value, and listing opened child keys.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace InstHostWpf.Services
{
    internal static class RegistryActions
    {
        public static bool IsSubKeyExists(string registryPath)
        {
            using (var openSubKey = Registry.CurrentUser.OpenSubKey(registryPath, false))
            {
                if (openSubKey == null)
                    return false;
                openSubKey.Close();
                return true;
            }
        }

        /// <summary>
        /// Returns false without writing when the key is missing and create is false. When create
        /// is true, the key is made first and then written.
        /// </summary>
        public static bool WriteValueToSubKey(string registryPath, string name, object value, bool create = false)
        {
            if (!IsSubKeyExists(registryPath))
            {
                if (!create)
                    return false;
                using (var subKey = Registry.CurrentUser.CreateSubKey(registryPath))
                {
                    subKey.SetValue(name, value);
                    subKey.Close();
                    return true;
                }
            }
            using (var rk = Registry.CurrentUser.OpenSubKey(registryPath, true))
            {
                rk.SetValue(name, value);
                rk.Close();
                return true;
            }
        }

        public static object GetSubKeyValue(string registryPath, string name)
        {
            // Expects the key to exist. The result is the stored value, or null when the name is
            // absent.
            using (var k = Registry.CurrentUser.OpenSubKey(registryPath))
            {
                object temp = k.GetValue(name);
                k.Close();
                return temp;
            }
        }
        public static List<RegistryKey> GetSubKeys(RegistryKey parent)
        {
            List<RegistryKey> keys = new List<RegistryKey>();
            // A null parent gives an empty list, so callers can pass an OpenSubKey result straight
            // in. The returned keys stay open as read-only, and the caller is responsible for
            // disposing them.
            if (parent != null)
            {
                string[] subKeyNames = parent.GetSubKeyNames();
                foreach (string subKeyName in subKeyNames)
                {
                    if (!String.IsNullOrEmpty(subKeyName))
                    {
                        RegistryKey subKey = parent.OpenSubKey(subKeyName);
                        // Children that fail to open come back as null and are skipped.
                        if (subKey != null)
                            keys.Add(subKey);
                    }
                }
            }
            return keys;
        }
    }
}
