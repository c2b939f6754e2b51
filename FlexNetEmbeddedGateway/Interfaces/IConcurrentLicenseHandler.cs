/*
 * Asynchronous contract for importing a certificate and for acquiring and returning concurrent
 * licenses by feature name, with or without a version.
 */
using System;
using System.Threading.Tasks;

namespace FlexNetEmbeddedGateway.Interfaces
{
    public interface IConcurrentLicenseHandler
    {
        public string HostName { get; set; }
        public Task ImportCertificate();
        public Task AcquireLicense(String featureName, String featureVersion);
        public Task ReturnLicense(String featureName, String featureVersion);
        public Task ReturnLicense(String featureName);
    }
}
