/*
 * Builds the node-locked license list for display. On a pool thread it reads every feature from
 * all license sources, maps each one to a License, and groups them by issuer into one
 * ActivatedLicense per issuer. Clock windback detection is enabled before the read and checked
 * after it, so a detected windback throws instead of returning a list. Each group carries the host
 * id from the manager and a fixed local host name.
 */
using FlexNetEmbeddedGateway.Common.Utilities;
using FlexNetEmbeddedGateway.Interfaces;
using FlexNetEmbeddedGateway.Model;
using FlxDotNetClient;
using FlxDotNetClient.Impl;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace FlexNetEmbeddedGateway.LicenseHandler.NodeLocked
{
    public class NodeLockedLicenseReader : ILicenseReader
    {
        private readonly ILicenseManager mLicenseManager;        

        public string HostName { get; set; } = string.Empty;

        public NodeLockedLicenseReader(ILicenseManager manager)
        {
            mLicenseManager = manager;            
        }
        public async Task<List<ActivatedLicense>> ReadLicense()
        {
            try
            {
                return await Task.Run(() =>
                {
                    List<ActivatedLicense> licensesFromSource = new List<ActivatedLicense>();
                    List<License> features = new List<License>();
                    int i = 0;
                    // Detection is enabled on each call before the feature read. The check after
                    // the loop throws a plain Exception when a windback is reported.
                    mLicenseManager.GetLicensingInstance().GetLicensingInstance().EnableClockWindbackDetection(86400u, 86400u);

                    IFeatureCollection featureCollection = mLicenseManager.GetLicensingInstance().GetLicensingInstance().GetFeatureCollection(LicenseSourceOption.MatchAll, true);

                    foreach (IFeature feature in featureCollection)
                    {
                        // i passes each feature's position in the collection to the mapper,
                        // starting at 0.
                        features.Add(Util.MapFeature(i, feature));
                        i++;
                    }

                    if (mLicenseManager.GetLicensingInstance().GetLicensingInstance().IsClockWindbackDetected())
                    {
                        throw new Exception("Clock windback detected. Restore the clock to run the application.");
                    }
                    // The issuer becomes the ActivationId of each group. Features with issuers X,
                    // Y and X yield two entries, with X holding two licenses.
                    var uniqueLicenses = features.GroupBy(feature => feature.Issuer);
                    foreach(var uniqueLicense in uniqueLicenses)
                    {
                        var tempLicense = new ActivatedLicense() { ActivationId = uniqueLicense.Key, LicenseType = "NodeLocked", HostName = "LOCALHOST", DeviceId = mLicenseManager.GetLicensingInstance().GetHostId() };
                        foreach (License license in uniqueLicense)
                        {
                            // Each license's AvailableLicense is set to its own FeatureCount. The
                            // group's AvailableLicense ends up as the FeatureCount of the last
                            // license in the group, not a sum.
                            tempLicense.AvailableLicense = license.FeatureCount;
                            license.AvailableLicense = license.FeatureCount;
                            tempLicense.Licenses.Add(license);
                        }

                        if(tempLicense.Licenses.Any())
                        {
                            // The group's expiry comes from its first license only. A parseable
                            // date earlier than today is formatted as yyyy-MM-dd with (Expired)
                            // appended. Text that DateTime.TryParse rejects, including empty text,
                            // is shown as Permanent.
                            var tempDate = tempLicense.Licenses.FirstOrDefault()?.Expiry;
                            if (DateTime.TryParse(tempDate, out DateTime expiryDate))
                            {
                                if (expiryDate < DateTime.Today)
                                {
                                    tempLicense.Expiry = expiryDate.ToString("yyyy-MM-dd") + " (Expired)";
                                }
                                else
                                {
                                    tempLicense.Expiry = expiryDate.ToString("yyyy-MM-dd");
                                }
                            }
                            else
                            {
                                tempLicense.Expiry = "Permanent";
                            }
                        }        

                        licensesFromSource.Add(tempLicense);
                    }

                    return licensesFromSource;
                }).ContinueWith(t =>
                {
                    if (t.IsCompleted)
                    {
                        return t.Result;
                    }
                    return null;
                });
            }
            catch
            {
                throw;
            }
           
        }

        
    }
}
