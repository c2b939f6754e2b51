using FlexNetEmbeddedGateway.Common.Utilities;
using FlexNetEmbeddedGateway.Interfaces;
using FlxDotNetClient;

namespace FlexNetEmbeddedGateway
{
    /// <summary>
    /// Opens the licensing SDK once, over the default trusted-storage folder, and hands the same
    /// instance to every handler.
    /// </summary>
    public class LicenseManager : ILicenseManager
    {
        private ILicensing? mLicensing;

        public ILicensing GetLicensingInstance()
        {
            return mLicensing ??= LicensingFactory.GetLicensing(IdentityClient.IdentityData, Util.GetDefaultTSLocation());
        }
    }
}
