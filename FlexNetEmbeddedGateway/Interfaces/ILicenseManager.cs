/*
 * Provides access to an ILicensing instance from the licensing client library.
 */
using FlxDotNetClient;

namespace FlexNetEmbeddedGateway.Interfaces
{
    public interface ILicenseManager
    {
        public ILicensing GetLicensingInstance();
    }
}
