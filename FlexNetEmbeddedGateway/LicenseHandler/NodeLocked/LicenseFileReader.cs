/*
 * Reads a capability response file through the licensing instance and decides whether it is a
 * clear-license response for node-locked use. Before that decision it checks that the file's
 * return flag matches what the caller asked for. The reader holds only the injected manager and
 * fetches the capability instance afresh on every call.
 */
using FlexNetEmbeddedGateway.Interfaces;
using FlxDotNetClient;
using FlxDotNetClient.Impl;
using System;

namespace FlexNetEmbeddedGateway.LicenseHandler.NodeLocked
{
    public class LicenseFileReader : ILicenseFileReader
    {
        private readonly ILicenseManager mLicenseManager;
        public LicenseFileReader(ILicenseManager manager) 
        {
            mLicenseManager = manager;
        }

        /// <summary>
        /// Returns true in two cases: the response has no features but lists a Flexnet host id, or
        /// it has features and none was activated from a float. For example, two features where the
        /// second has IsActivatedFromFloat set gives false. Throws InvalidOperationException if the
        /// response or its feature list is null, or if IsReturn disagrees with isCallFromReturn.
        /// </summary>
        public bool IsResponseFileForNodeLocked(string path, bool isCallFromReturn = false)
        {
            try
            {
                ICapabilityResponse capabilityResponse = mLicenseManager.GetLicensingInstance().GetCapabilityInstance().GetResponseDetails(path);

                if (capabilityResponse != null && capabilityResponse.Features != null)
                {
                    // A return response passed to a non-return call is refused, and so is the
                    // reverse, before any host or feature check runs.
                    if (capabilityResponse.IsReturn && !isCallFromReturn)
                    {
                        throw new InvalidOperationException("Failed to process the Return Capability Response file. \r\n\r\nThis response file is generated to return the license. Process the response file on the License Management pane.");
                    }

                    if (!capabilityResponse.IsReturn && isCallFromReturn)
                    {
                        throw new InvalidOperationException("Failed to process the Capability Response file. \r\n\r\nThis response file is not generated for returning the license.");
                    }

                    bool isClearLicenseResponse = false;

                    if (capabilityResponse.Features.Count == 0)
                    {
                        isClearLicenseResponse = capabilityResponse.HostIdDetails.HostIds.ContainsKey(HostIdEnum.Flexnet);
                    }
                    else
                    {
                        isClearLicenseResponse = true;
                        foreach (IFeature feature in capabilityResponse.Features)
                        {
                            if (feature.IsActivatedFromFloat)
                            {
                                isClearLicenseResponse = false;
                            }
                        }
                    }

                    return isClearLicenseResponse;
                }
                else
                {
                    throw new InvalidOperationException("Response cannot be empty.");
                }

            }
            catch
            {
                throw;
            }
        }
    }
}
