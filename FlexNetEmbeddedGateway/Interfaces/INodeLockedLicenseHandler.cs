/*
 * Synchronous node-locked counterpart of the concurrent handler; it adds a method that returns all
 * licenses at once.
 */
using System;

namespace FlexNetEmbeddedGateway.Interfaces
{
    public interface INodeLockedLicenseHandler
    {
        public void AcquireLicense(String featureName, String featureVersion);
        public void ReturnLicense(String featureName, String featureVersion);
        public void ReturnLicense(String featureName);
        public void ReturnAllLicenses();
    }
}
