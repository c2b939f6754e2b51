/*
 * Gives each test a trusted-storage folder of its own under the temp directory, opens the
 * licensing instance over it on first request and reuses it afterwards, and on Dispose deletes the
 * folder with everything in it if it exists.
 */
using FlexNetEmbeddedGateway;
using FlexNetEmbeddedGateway.Interfaces;
using FlxDotNetClient;
using System;
using System.IO;

namespace FlexNetEmbeddedGateway.Tests
{
    /// <summary>Opens the licensing SDK over a trusted-storage folder of its own.</summary>
    public sealed class TempLicenseManager : ILicenseManager, IDisposable
    {
        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "flx-tests-" + Guid.NewGuid().ToString("N"));

        private ILicensing? mLicensing;

        public ILicensing GetLicensingInstance() => mLicensing ??= LicensingFactory.GetLicensing(IdentityClient.IdentityData, Folder);

        public void Dispose()
        {
            if (Directory.Exists(Folder))
            {
                Directory.Delete(Folder, true);
            }
        }
    }
}
