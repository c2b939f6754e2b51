/*
 * Tracks which processes are using the node-locked license by keeping a map from process id to
 * process name, serialized into private license source entry 1. Add and Remove read the entry,
 * change the map and write it back by deleting and then re-adding the entry. IsLicenseInUse prunes
 * entries whose process is no longer running. All three methods use the same entry key, and the
 * stored bytes go through Util's dictionary conversions in both directions.
 */
using FlexNetEmbeddedGateway.Common.Utilities;
using FlexNetEmbeddedGateway.Interfaces;
using FlxDotNetClient.Impl;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace FlexNetEmbeddedGateway.LicenseHandler.NodeLocked
{
    public class NodeLockedLicenseUsageHandler : INodeLockedLicenseUsageHandler
    {
        private readonly ILicenseManager mLicenseManager;

        public NodeLockedLicenseUsageHandler(ILicenseManager licenseManager)
        {
            mLicenseManager = licenseManager;
        }

        /// <summary>
        /// Inserts or overwrites the name for processId, so calling twice with id 42 leaves one
        /// entry holding the later name. When the entry does not exist yet, a one-item map is
        /// written. If the stored bytes convert to null, nothing is written.
        /// </summary>
        public void AddUsageDataToPrivateSource(long processId, string processName)
        {
            try
            {
                // Entry key 1 of the private source is shared by all three methods, so changing it
                // in only one method would split the usage data.
                uint privateLicenseSource = 1;
                if (mLicenseManager.GetLicensingInstance().GetPrivateLicenseSource().Exists(privateLicenseSource))
                {
                    string result = string.Empty;
                    var usageData = mLicenseManager.GetLicensingInstance().GetPrivateLicenseSource().Value(privateLicenseSource);
                    var dict = Util.ByteArrayToDictionary(usageData);
                    
                    if (dict != null)
                    {
                        dict.TryGetValue(processId, out result);
                        if (string.IsNullOrEmpty(result))
                        {
                            dict.Add(processId, processName);
                        }
                        else
                        {
                            dict[processId] = processName;
                        }

                        // The new bytes are built before Delete, so a conversion failure leaves
                        // the old entry in place.
                        var newUsageData = Util.DictionaryToByteArray(dict);

                        mLicenseManager.GetLicensingInstance().GetPrivateLicenseSource().Delete(privateLicenseSource);
                        mLicenseManager.GetLicensingInstance().GetPrivateLicenseSource().Add(privateLicenseSource, newUsageData);
                    }
                }
                else
                {
                    var usageData = Util.DictionaryToByteArray(new Dictionary<long, string>
                    {
                        { processId, processName }
                    });
                    mLicenseManager.GetLicensingInstance().GetPrivateLicenseSource().Add(privateLicenseSource, usageData);
                }
                
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Removes processId from the map if it is present; processName plays no part in matching.
        /// When the map becomes empty the entry is deleted outright, so a later IsLicenseInUse
        /// finds no entry and returns false. If there is no entry, nothing happens.
        /// </summary>
        public void RemoveUsageDataFromPrivateSource(long processId, string processName)
        {
            try
            {
                uint privateLicenseSource = 1;
                if (mLicenseManager.GetLicensingInstance().GetPrivateLicenseSource().Exists(privateLicenseSource))
                {
                    var usageData = mLicenseManager.GetLicensingInstance().GetPrivateLicenseSource().Value(privateLicenseSource);
                    var dict = Util.ByteArrayToDictionary(usageData);

                    if (dict != null)
                    {
                        if (dict.ContainsKey(processId))
                        {
                            dict.Remove(processId);
                        }

                        if (dict.Count == 0)
                        {
                            mLicenseManager.GetLicensingInstance().GetPrivateLicenseSource().Delete(privateLicenseSource);
                        }
                        else
                        {                            
                            var newUsageData = Util.DictionaryToByteArray(dict);
                            mLicenseManager.GetLicensingInstance().GetPrivateLicenseSource().Delete(privateLicenseSource);
                            mLicenseManager.GetLicensingInstance().GetPrivateLicenseSource().Add(privateLicenseSource, newUsageData);
                        }
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns true only if at least one stored process is still running with the same id and
        /// name. An entry survives only when Process.GetProcesses has a process matching both Id
        /// and ProcessName, so a reused id under another name counts as stale. Stale entries are
        /// removed and the pruned map is written back. An emptied map deletes the entry and returns
        /// false, as does a missing entry or a null conversion.
        /// </summary>
        public bool IsLicenseInUse()
        {
            try
            {
                uint privateLicenseSource = 1;
                if (mLicenseManager.GetLicensingInstance().GetPrivateLicenseSource().Exists(privateLicenseSource))
                {
                    var usageData = mLicenseManager.GetLicensingInstance().GetPrivateLicenseSource().Value(privateLicenseSource);
                    var dict = Util.ByteArrayToDictionary(usageData);

                    if (dict != null)
                    {
                        foreach (var dict1 in dict)
                        {
                            var matchingProcess = Process.GetProcesses().Any(x => x.Id == dict1.Key && x.ProcessName == dict1.Value);
                            if (!matchingProcess)
                            {
                                dict.Remove(dict1.Key);
                            }
                        }

                        if (dict.Count == 0)
                        {
                            mLicenseManager.GetLicensingInstance().GetPrivateLicenseSource().Delete(privateLicenseSource);
                            return false;
                        }
                        else
                        {
                            var newUsageData = Util.DictionaryToByteArray(dict);
                            mLicenseManager.GetLicensingInstance().GetPrivateLicenseSource().Delete(privateLicenseSource);
                            mLicenseManager.GetLicensingInstance().GetPrivateLicenseSource().Add(privateLicenseSource, newUsageData);
                            return true;
                        }
                    }
                }
                return false;
            }
            catch {
                throw;
            }
        }
    }
}
