// STAND-IN for the FlexNet Embedded .NET client SDK: licensing over trusted storage (see ../Licensing.cs).
// A licence stand-in: it never holds, grants or returns a licence.
using System;
using System.Collections.Generic;
using System.IO;

namespace FlxDotNetClient.Impl
{
    public class Licensing : ILicensing, ILicensingInstance, IHostInfo
    {
        private const string LatestTimeFile = "latest-time.txt";
        private readonly TrustedStorage mStorage;
        private bool mWindbackEnabled;
        private bool mWindbackDetected;
        private uint mToleranceSeconds;
        private uint mSaveIntervalSeconds;

        public Licensing(byte[] identityData, string trustedStorageLocation)
        {
            mStorage = new TrustedStorage(trustedStorageLocation);
        }

        public IHostInfo A() => this;

        public ILicensingInstance GetLicensingInstance() => this;

        public ICapability GetCapabilityInstance() => new Capability(mStorage, GetHostId());

        public IPrivateLicenseSource GetPrivateLicenseSource() => new PrivateLicenseSource(mStorage);

        public string GetHostId()
        {
            string id = File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : string.Empty;
            return id.Length > 0 ? id : Environment.MachineName;
        }

        public MachineTypeEnum w()
        {
            return File.Exists("/proc/cpuinfo") && File.ReadAllText("/proc/cpuinfo").Contains(" hypervisor") ? MachineTypeEnum.p : MachineTypeEnum.d;
        }

        public Dictionary<HostIdEnum, List<string>> y()
        {
            return new Dictionary<HostIdEnum, List<string>>
            {
                { HostIdEnum.e, w() == MachineTypeEnum.p ? new List<string> { GetHostId() } : new List<string>() }
            };
        }

        // Trusted storage is the only source here, and it never holds a licence.
        public void AddTrustedStorageLicenseSource()
        {
        }

        public IReadOnlyList<long> AvailableAcquisitionCount(string featureName, string featureVersion) => Array.Empty<long>();

        public AcquisitionResult Acquire(string featureName, string featureVersion) => new AcquisitionResult(false);

        public ILicenseCollection Licenses() => new LicenseCollection();

        public bool Return(ILicense license) => false;

        public void ReturnAllLicenses()
        {
        }

        public IFeatureCollection GetFeatureCollection(LicenseSourceOption option, bool fromTrustedStorage) => new FeatureCollection();

        public void EnableClockWindbackDetection(uint toleranceSeconds, uint saveIntervalSeconds)
        {
            mWindbackEnabled = true;
            mToleranceSeconds = toleranceSeconds;
            mSaveIntervalSeconds = saveIntervalSeconds;
            CheckClock();
        }

        public bool IsClockWindbackDetected()
        {
            CheckClock();
            return mWindbackDetected;
        }

        // Windback is a clock that stands more than the tolerance before the latest time seen;
        // the latest time is saved in trusted storage once the save interval has passed.
        private void CheckClock()
        {
            if (!mWindbackEnabled || mWindbackDetected)
            {
                return;
            }
            DateTime now = DateTime.UtcNow;
            byte[]? saved = mStorage.Read(LatestTimeFile);
            DateTime? latest = saved == null ? null : new DateTime(long.Parse(System.Text.Encoding.ASCII.GetString(saved)), DateTimeKind.Utc);
            if (latest != null && (latest.Value - now).TotalSeconds > mToleranceSeconds)
            {
                mWindbackDetected = true;
            }
            else if (latest == null || (now - latest.Value).TotalSeconds >= mSaveIntervalSeconds)
            {
                mStorage.Write(LatestTimeFile, System.Text.Encoding.ASCII.GetBytes(now.Ticks.ToString()));
            }
        }

        private class LicenseCollection : List<ILicense>, ILicenseCollection
        {
            public int ReadOnlyCount => 0;
        }

        private class FeatureCollection : List<IFeature>, IFeatureCollection
        {
        }
    }

    /// <summary>The trusted-storage folder; each item is one file in it.</summary>
    public class TrustedStorage
    {
        private readonly string mFolder;

        public TrustedStorage(string folder)
        {
            if (string.IsNullOrEmpty(folder))
            {
                throw new LicensingException("Trusted storage location cannot be empty.");
            }
            mFolder = Directory.CreateDirectory(folder).FullName;
        }

        public byte[]? Read(string name)
        {
            string path = Path.Combine(mFolder, name);
            return File.Exists(path) ? File.ReadAllBytes(path) : null;
        }

        public void Write(string name, byte[] data) => File.WriteAllBytes(Path.Combine(mFolder, name), data);

        public void Delete(string name) => File.Delete(Path.Combine(mFolder, name));
    }

    public class PrivateLicenseSource : IPrivateLicenseSource
    {
        private readonly TrustedStorage mStorage;

        public PrivateLicenseSource(TrustedStorage storage)
        {
            mStorage = storage;
        }

        private static string FileName(uint slot) => $"private-{slot}.bin";

        public bool Exists(uint slot) => mStorage.Read(FileName(slot)) != null;

        public byte[] Value(uint slot) => mStorage.Read(FileName(slot)) ?? throw new LicensingException($"Private storage slot {slot} is empty.");

        public void Add(uint slot, byte[] data)
        {
            if (Exists(slot))
            {
                throw new LicensingException($"Private storage slot {slot} is already in use.");
            }
            mStorage.Write(FileName(slot), data);
        }

        public void Delete(uint slot) => mStorage.Delete(FileName(slot));
    }
}
