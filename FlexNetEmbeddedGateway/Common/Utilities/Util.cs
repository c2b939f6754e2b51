/*
 * Shared helpers for the gateway: locating or creating the trusted-storage folder, mapping a
 * feature to a License model, converting a long-keyed string dictionary to JSON bytes and back,
 * and reading a host ID. GetHostId calls GetDefaultTSLocation, so asking for a host ID can create
 * the storage folder and change its access rights as a side effect. The enums and delegates let
 * callers pick reader and activation implementations by key.
 */
using FlexNetEmbeddedGateway.Interfaces;
using FlexNetEmbeddedGateway.Model;
using FlxDotNetClient;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text.Json;

namespace FlexNetEmbeddedGateway.Common.Utilities
{
    /// <summary>
    /// Keys passed to LicenseReaderDelegate to select a reader.
    /// </summary>
    public enum ReaderType
    {
        NodeLockedLicenseReader,
        ConcurrentLicenseReader
    }
    /// <summary>
    /// Keys passed to the online and offline resolver delegates.
    /// </summary>
    public enum OperationType
    {
        OnlineLicenseHandler,
        OnlineLocalLicenseServerActivation,
        OfflineLicenseHandler,
        OfflineLocalLicenseServerActivation
    }
    public static class Util
    {
        public delegate ILicenseReader LicenseReaderDelegate(ReaderType key);
        public delegate IOfflineLicenseActivation OfflineServiceResolverDelegate(OperationType key);
        public delegate IOnlineLicenseActivation OnlineServiceResolverDelegate(OperationType key);
        /// <summary>
        /// Returns the TrustedStorage folder under the common application data directory and
        /// creates it when it is absent. Access rights are added only on Windows and only when this
        /// call creates the folder, so a folder that already exists keeps its current rights. If
        /// the created folder is reported as not existing, the result is the empty string. Any
        /// exception from creating the folder or setting its rights reaches the caller.
        /// </summary>
        public static string GetDefaultTSLocation()
        {
            string folderPath = string.Empty;
            string defaultTSDirectoryPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Mimera\\Licenses\\TrustedStorage";
            if (Directory.Exists(defaultTSDirectoryPath))
            {
                folderPath = defaultTSDirectoryPath;
            }
            else
            {
                try
                {
                    if (Directory.CreateDirectory(defaultTSDirectoryPath).Exists)
                    {
                        folderPath = defaultTSDirectoryPath;
                        if (OperatingSystem.IsWindows())
                        {
                            SetAccessPermission(folderPath);
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw;
                }
            }
            return folderPath;
        }
        /// <summary>
        /// Adds one allow rule for the well-known Everyone group (WorldSid), with Modify and
        /// Synchronize rights inherited by child files and folders. The rule is added to the
        /// folder's existing access list, which is then written back. Failures are rethrown.
        /// </summary>
        private static void SetAccessPermission(String dirName)
        {
            try
            {
                DirectoryInfo dirInfo = new(dirName);
                //Retrieve the current AccessControl
                DirectorySecurity ds = dirInfo.GetAccessControl();
                //Add new access rule
                ds.AddAccessRule(new FileSystemAccessRule(
                    new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                    FileSystemRights.Modify | FileSystemRights.Synchronize,
                    InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit,
                    PropagationFlags.None,
                    AccessControlType.Allow));
                //Apply new access rule
                dirInfo.SetAccessControl(ds);
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        /// <summary>
        /// Builds a License whose Id is the given index and whose other values are copied from the
        /// feature's accessors. Expiry uses the current culture's short date pattern, so the text
        /// depends on the locale, and it reads "Permanent" when that value is null.
        /// </summary>
        public static License MapFeature(int index, IFeature feature)
        {
            return new License()
            {
                Id = index,
                FeatureName = feature.A(),
                FeatureVersion = feature.a(),
                Starts = feature.ac(),
                Expiry = feature.Z()?.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern) ?? "Permanent",
                Uncounted = feature.b(),
                FeatureCount = feature.B(),
                Metered = feature.aD(),
                Vendor = feature.aA(),
                Issued = feature.aB(),
                Issuer = feature.aa()
            };
        }
        /// <summary>
        /// Serializes the map to indented UTF-8 JSON, with each long key written as a property
        /// name, so {5: "x"} gives an object with a property "5". A null map gives an empty byte
        /// array, not JSON.
        /// </summary>
        public static byte[] DictionaryToByteArray(Dictionary<long, string> data)
        {
            if (data == null)
            {
                return Array.Empty<byte>();
            }

            return System.Text.Encoding.UTF8.GetBytes(JsonSerializer.Serialize(data, GetJsonSerializerOptions()));
        }
        /// <summary>
        /// Reverses DictionaryToByteArray. Null or zero-length input returns null, so a null map
        /// comes back as null. An empty map is written as "{}" and comes back as an empty
        /// dictionary. Malformed JSON makes the deserializer throw.
        /// </summary>
        public static Dictionary<long, string>? ByteArrayToDictionary(byte[]? byteArray)
        {
            if (byteArray == null || !byteArray.Any())
            {
                return null;
            }

            return JsonSerializer.Deserialize<Dictionary<long, string>>(byteArray, GetJsonSerializerOptions());

        }
        /// <summary>
        /// Builds new options on each call and serves both writing and reading: names stay
        /// unchanged, output is indented, and trailing commas are accepted on read.
        /// </summary>
        static JsonSerializerOptions GetJsonSerializerOptions()
        {
            return new()
            {
                PropertyNamingPolicy = null,
                WriteIndented = true,
                AllowTrailingCommas = true,
                DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull
            };
        }
        
        /// <summary>
        /// This method is used to getting host ID information
        /// </summary>
        public static string GetHostId()
        {
            // Building the licensing object also resolves the trusted-storage folder and may
            // create it.
            var licObj = LicensingFactory.GetLicensing(FlexNetEmbeddedGateway.IdentityClient.IdentityData, GetDefaultTSLocation());
            // One machine type uses the disk serial and another uses a host ID list entry; any
            // other type gives the empty string.
            if (licObj.A().w() == MachineTypeEnum.d)
            {
                string serialNumber = GetHardDiskSerialNumber();
                if (!string.IsNullOrEmpty(serialNumber))
                {
                    return serialNumber;
                }
                return string.Empty;
            }
            else if (licObj.A().w() == MachineTypeEnum.p)
            {
                String bestVMHID = string.Empty;
                // A value is taken only when the list holds exactly one entry; zero entries or
                // several entries leave the result empty.
                if (licObj.A().y()[HostIdEnum.e].Count == 1)
                {
                    bestVMHID = licObj.A().y()[HostIdEnum.e][0];
                }
                return bestVMHID;
            }
            return string.Empty;
        }
        /// <summary>
        /// Returns the first non-empty disk serial it finds, or the empty string.
        /// </summary>
        private static string GetHardDiskSerialNumber()
        {
            if (!OperatingSystem.IsWindows())
            {
                // Linux publishes the disk serial under /sys/block in place of WMI's Win32_PhysicalMedia.
                foreach (string disk in Directory.Exists("/sys/block") ? Directory.GetDirectories("/sys/block") : Array.Empty<string>())
                {
                    // Each disk is checked at two paths, the direct serial file first; values are
                    // trimmed and whitespace-only files are skipped.
                    foreach (string file in new[] { Path.Combine(disk, "serial"), Path.Combine(disk, "device", "serial") })
                    {
                        string serial = File.Exists(file) ? File.ReadAllText(file).Trim() : string.Empty;
                        if (serial.Length > 0)
                        {
                            return serial;
                        }
                    }
                }
                return string.Empty;
            }
            // On Windows a WMI query runs and the first medium with a non-null SerialNumber wins;
            // that value is returned untrimmed.
            var mbs = new ManagementObjectSearcher("SELECT * FROM Win32_PhysicalMedia");
            ManagementObjectCollection moc = mbs.Get();
            foreach (ManagementObject o in moc)
            {
                if (o["SerialNumber"] != null)
                {
                    return o["SerialNumber"].ToString();
                }
            }
            return string.Empty;
        }
    }
}
