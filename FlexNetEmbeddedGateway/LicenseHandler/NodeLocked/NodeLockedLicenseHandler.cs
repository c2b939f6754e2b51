/*
 * Acquires and returns node-locked feature licenses through the licensing instance held by the
 * injected manager. It throws InvalidOperationException for empty input, no available count, a
 * failed acquire or return, or a feature that cannot be found. Acquisition first registers trusted
 * storage as a license source and then checks the available count. Each return method walks the
 * current license list and returns only the first match, while ReturnAllLicenses hands off to the
 * library in one call.
 */
using FlexNetEmbeddedGateway.Interfaces;
using FlxDotNetClient;
using System;

namespace FlexNetEmbeddedGateway.LicenseHandler.NodeLocked
{
    public class NodeLockedLicenseHandler: INodeLockedLicenseHandler
    {
        private readonly ILicenseManager mLicenseManager;

        public NodeLockedLicenseHandler(ILicenseManager manager)
        {
            mLicenseManager = manager;
        }
        /// <summary>
        /// Both name and version must be non-empty. AddTrustedStorageLicenseSource runs on every
        /// call, before the count check and the acquire. A false Success from Acquire is reported
        /// as an invalid feature.
        /// </summary>
        public void AcquireLicense(string featureName, string featureVersion)
        {
            try
            {
                if (!string.IsNullOrEmpty(featureName) && !string.IsNullOrEmpty(featureVersion))
                {
                    mLicenseManager.GetLicensingInstance().GetLicensingInstance().AddTrustedStorageLicenseSource();

                    // Count is the size of the collection that AvailableAcquisitionCount returns;
                    // an empty collection means nothing can be acquired, and the method throws.
                    if (mLicenseManager.GetLicensingInstance().GetLicensingInstance().AvailableAcquisitionCount(featureName, featureVersion).Count > 0)
                    {
                        if (!mLicenseManager.GetLicensingInstance().GetLicensingInstance().Acquire(featureName, featureVersion).Success)
                        {
                            throw new InvalidOperationException("Invalid feature.");
                        }
                    }
                    else
                    {
                        throw new InvalidOperationException("No License left to be acquired.");
                    }
                }
                else
                {
                    throw new InvalidOperationException("Feature Name or Version cannot be empty");
                }

            }
            catch
            {
                throw;
            }

        }

        /// <summary>
        /// Matches on both name and version with ordinal string equality, returns the first
        /// matching license and then stops. With two licenses named A at version 1.0, only the
        /// first is returned. Throws when the list is empty, when nothing matches, or when Return
        /// reports false.
        /// </summary>
        public void ReturnLicense(string featureName, string featureVersion)
        {
            try
            {

                var licenses = mLicenseManager.GetLicensingInstance().GetLicensingInstance().Licenses();

                if (licenses.Count > 0)
                {
                    bool isFound = false;
                    foreach (ILicense license in licenses)
                    {
                        if (license.FeatureName == featureName && license.FeatureVersion == featureVersion)
                        {
                            isFound = true;
                            if (!mLicenseManager.GetLicensingInstance().GetLicensingInstance().Return(license))
                            {
                                throw new InvalidOperationException("Could not return feature.");
                            }
                            else
                            {
                                break;
                            }
                        }
                    }

                    if (!isFound)
                    {
                        throw new InvalidOperationException("Feature with particular version not found");
                    }
                }
                else
                {
                    throw new InvalidOperationException("No Licenses found.");
                }


            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Walks the list like the two-argument overload but matches on feature name alone, so the
        /// first license with that name is returned whatever its version.
        /// </summary>
        public void ReturnLicense(string featureName)
        {
            try
            {
                var features = mLicenseManager.GetLicensingInstance().GetLicensingInstance().Licenses();

                if (features.Count > 0)
                {
                    bool isFound = false;
                    foreach (ILicense feature in features)
                    {
                        if (feature.FeatureName == featureName)
                        {
                            isFound = true;
                            if (!mLicenseManager.GetLicensingInstance().GetLicensingInstance().Return(feature))
                            {
                                throw new InvalidOperationException("Could not return feature.");
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                    if (!isFound)
                    {
                        throw new InvalidOperationException("Feature not found");
                    }
                }
                else
                {
                    throw new InvalidOperationException("No Licenses found.");
                }

            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Delegates to the library's ReturnAllLicenses; any exception passes through unchanged.
        /// </summary>
        public void ReturnAllLicenses()
        {
            try
            {
                mLicenseManager.GetLicensingInstance().GetLicensingInstance().ReturnAllLicenses();

            }
            catch
            {
                throw;
            }
        }
    }
}
