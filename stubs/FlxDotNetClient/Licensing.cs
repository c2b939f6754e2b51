// STAND-IN for the FlexNet Embedded .NET client SDK (FlxDotNetClient), which no package registry
// serves. It is written only from the calls that FlexNetEmbeddedGateway makes, with the names
// as that code calls them. It is a LICENCE STAND-IN and always refuses: trusted storage never holds
// a licence, acquisition counts are empty, and a capability response is never read or applied,
// because no producer's signature can be checked here. It does real work only where no licence is
// at stake: trusted storage in the given folder, private storage slots, capability requests and
// clock-windback detection.
using System;
using System.Collections.Generic;

namespace FlxDotNetClient
{
    /// <summary>Opens licensing over the trusted storage kept in a folder.</summary>
    public static class LicensingFactory
    {
        public static ILicensing GetLicensing(byte[] identityData, string trustedStorageLocation)
        {
            return new Impl.Licensing(identityData, trustedStorageLocation);
        }
    }

    public interface ILicensing
    {
        /// <summary>The host this licensing runs on.</summary>
        IHostInfo A();
        ILicensingInstance GetLicensingInstance();
        ICapability GetCapabilityInstance();
        IPrivateLicenseSource GetPrivateLicenseSource();
        string GetHostId();
    }

    /// <summary>Physical machine (d) or virtual machine (p).</summary>
    public enum MachineTypeEnum
    {
        d,
        p
    }

    /// <summary>Kinds of host id: e is a virtual machine's id.</summary>
    public enum HostIdEnum
    {
        e,
        Flexnet
    }

    public interface IHostInfo
    {
        /// <summary>The machine type.</summary>
        MachineTypeEnum w();
        /// <summary>The host ids of this machine by kind.</summary>
        Dictionary<HostIdEnum, List<string>> y();
    }

    public enum LicenseSourceOption
    {
        MatchAll
    }

    public interface ILicensingInstance
    {
        void AddTrustedStorageLicenseSource();
        IReadOnlyList<long> AvailableAcquisitionCount(string featureName, string featureVersion);
        AcquisitionResult Acquire(string featureName, string featureVersion);
        ILicenseCollection Licenses();
        bool Return(ILicense license);
        void ReturnAllLicenses();
        void EnableClockWindbackDetection(uint toleranceSeconds, uint saveIntervalSeconds);
        bool IsClockWindbackDetected();
        IFeatureCollection GetFeatureCollection(LicenseSourceOption option, bool fromTrustedStorage);
    }

    public class AcquisitionResult
    {
        public AcquisitionResult(bool success)
        {
            Success = success;
        }

        public bool Success { get; }
    }

    public interface ILicense
    {
        string FeatureName { get; }
        string FeatureVersion { get; }
    }

    /// <summary>The acquired licences; ReadOnlyCount counts the licences held in the sources.</summary>
    public interface ILicenseCollection : IReadOnlyCollection<ILicense>
    {
        int ReadOnlyCount { get; }
    }

    /// <summary>A licensed feature: A name, a version, ac start, Z expiry (null when permanent),
    /// b uncounted, B count, aD metered, aA vendor, aB issued, aa issuer.</summary>
    public interface IFeature
    {
        string A();
        string a();
        DateTime? ac();
        DateTime? Z();
        bool b();
        long B();
        bool aD();
        string aA();
        DateTime? aB();
        string aa();
        bool IsActivatedFromFloat { get; }
    }

    public interface IFeatureCollection : IEnumerable<IFeature>
    {
    }

    /// <summary>Numbered slots of producer data kept in trusted storage.</summary>
    public interface IPrivateLicenseSource
    {
        bool Exists(uint slot);
        byte[] Value(uint slot);
        void Add(uint slot, byte[] data);
        void Delete(uint slot);
    }

    public class LicensingException : Exception
    {
        public LicensingException(string message)
            : base(message)
        {
        }
    }

    /// <summary>A capability response that was already processed or has expired.</summary>
    public class ResponseStaleException : LicensingException
    {
        public ResponseStaleException(string message)
            : base(message)
        {
        }
    }
}
