using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace Mimera.Common.Installation
{
    /// <summary>Reads and deletes registry keys in a given registry view (32- or 64-bit).</summary>
    public static class RegistryWorker
    {
        /// <summary>
        /// Deletes the key (with its subkeys when deleteSubKeyTree is set); true when it was there
        /// and is gone. Failures are logged and give false.
        /// </summary>
        public static bool DeleteRegistryKeyInView(TopRegistryKey topKey, string subKey, bool deleteSubKeyTree, RegistryView view)
        {
            try
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey((RegistryHive)topKey, view))
                {
                    using (RegistryKey key = baseKey.OpenSubKey(subKey))
                    {
                        if (key == null)
                        {
                            return false;
                        }
                    }

                    if (deleteSubKeyTree)
                    {
                        baseKey.DeleteSubKeyTree(subKey, false);
                    }
                    else
                    {
                        baseKey.DeleteSubKey(subKey, false);
                    }

                    using (RegistryKey key = baseKey.OpenSubKey(subKey))
                    {
                        return key == null;
                    }
                }
            }
            catch (Exception e)
            {
                LogFile.Out("ERROR: Could not delete " + topKey + "\\" + subKey + ": " + e.Message, LogFile.DebugLineType.Error);
                return false;
            }
        }

        /// <summary>
        /// The value as strings: one entry, or one per string of a multi-string value; an empty
        /// list when the key or value is missing.
        /// </summary>
        public static List<string> GetRegistryKeyValueInView(TopRegistryKey topKey, string subKey, string valueName, RegistryView view)
        {
            var values = new List<string>();
            try
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey((RegistryHive)topKey, view))
                using (RegistryKey key = baseKey.OpenSubKey(subKey))
                {
                    object value = key?.GetValue(valueName);
                    if (value is string[] strings)
                    {
                        values.AddRange(strings);
                    }
                    else if (value != null)
                    {
                        values.Add(Convert.ToString(value));
                    }
                }
            }
            catch (Exception e)
            {
                LogFile.Out("ERROR: Could not read " + topKey + "\\" + subKey + "\\" + valueName + ": " + e.Message, LogFile.DebugLineType.Error);
            }

            return values;
        }
    }
}
