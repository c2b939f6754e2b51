// STAND-IN for the FlexNet Embedded .NET client SDK: capability requests (see ../Licensing.cs).
// A licence stand-in: it refuses to read or apply any capability response.
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace FlxDotNetClient.Impl
{
    public class Capability : ICapability
    {
        private const string OutstandingRequestFile = "outstanding-request.json";
        private readonly TrustedStorage mStorage;
        private readonly string mHostId;

        public Capability(TrustedStorage storage, string hostId)
        {
            mStorage = storage;
            mHostId = hostId;
        }

        public ICapabilityRequestOptions CreateCapabilityRequestOptions() => new CapabilityRequestOptions();

        public RightsIdOptions CreateRightsIdOptions() => new RightsIdOptions();

        public ICapabilityRequestData CreateCapabilityRequest(ICapabilityRequestOptions options)
        {
            var requestOptions = (CapabilityRequestOptions)options;
            byte[] data = JsonSerializer.SerializeToUtf8Bytes(new CapabilityRequest(requestOptions.IsReturn, mHostId, DateTime.UtcNow, requestOptions.RightsIds));
            mStorage.Write(OutstandingRequestFile, data);
            return new CapabilityRequestData(data);
        }

        public IOutstandingCapabilityRequestData? OutstandingCapabilityRequestData
        {
            get
            {
                byte[]? data = mStorage.Read(OutstandingRequestFile);
                return data == null ? null : JsonSerializer.Deserialize<CapabilityRequest>(data);
            }
        }

        public void ApplyCapabilityResponse(IOutstandingCapabilityRequestData request, byte[] response)
        {
            throw new LicensingException("The capability response cannot be applied: its producer's signature cannot be checked by this licence stand-in, so no licence is granted.");
        }

        public void ClearOutstandingCapabilityRequest(IOutstandingCapabilityRequestData? request)
        {
            mStorage.Delete(OutstandingRequestFile);
        }

        public ICapabilityResponse GetResponseDetails(string path)
        {
            throw new LicensingException("The capability response cannot be read: its producer's signature cannot be checked by this licence stand-in.");
        }

        private class CapabilityRequestOptions : ICapabilityRequestOptions
        {
            public bool IsReturn { get; set; }

            public List<RightsIdData> RightsIds { get; } = new List<RightsIdData>();

            public void AddRightsId(RightsIdData rightsId) => RightsIds.Add(rightsId);
        }

        private class CapabilityRequestData : ICapabilityRequestData
        {
            private readonly byte[] mData;

            public CapabilityRequestData(byte[] data)
            {
                mData = data;
            }

            public byte[] ToArray() => (byte[])mData.Clone();
        }

        /// <summary>The serialised form of a request, kept as the outstanding request.</summary>
        private record CapabilityRequest(bool IsReturn, string HostId, DateTime Created, List<RightsIdData> RightsIds) : IOutstandingCapabilityRequestData
        {
            IReadOnlyList<RightsIdData>? IOutstandingCapabilityRequestData.Features => RightsIds.Count > 0 ? RightsIds : null;
        }
    }
}
