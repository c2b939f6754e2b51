// STAND-IN for the FlexNet Embedded .NET client SDK: capability requests and responses (see Licensing.cs).
using System.Collections.Generic;

namespace FlxDotNetClient
{
    public interface ICapability
    {
        ICapabilityRequestOptions CreateCapabilityRequestOptions();
        RightsIdOptions CreateRightsIdOptions();
        /// <summary>Serialises the request and keeps it as the outstanding request.</summary>
        ICapabilityRequestData CreateCapabilityRequest(ICapabilityRequestOptions options);
        /// <summary>The outstanding request, or null when there is none.</summary>
        IOutstandingCapabilityRequestData? OutstandingCapabilityRequestData { get; }
        void ApplyCapabilityResponse(IOutstandingCapabilityRequestData request, byte[] response);
        void ClearOutstandingCapabilityRequest(IOutstandingCapabilityRequestData? request);
        ICapabilityResponse GetResponseDetails(string path);
    }

    public interface ICapabilityRequestOptions
    {
        bool IsReturn { get; set; }
        void AddRightsId(RightsIdData rightsId);
    }

    public class RightsIdOptions
    {
        public bool IncludeFeatureInformation { get; set; }
    }

    /// <summary>An activation (rights) id and the number of copies asked for.</summary>
    public class RightsIdData
    {
        public RightsIdData(string rightsId, long count, RightsIdOptions options)
        {
            RightsId = rightsId;
            Count = count;
            Options = options;
        }

        public string RightsId { get; }
        public long Count { get; }
        public RightsIdOptions Options { get; }
    }

    public interface ICapabilityRequestData
    {
        byte[] ToArray();
    }

    public interface IOutstandingCapabilityRequestData
    {
        /// <summary>What the outstanding request asks for; null when it asks for nothing.</summary>
        IReadOnlyList<RightsIdData>? Features { get; }
    }

    public interface ICapabilityResponse
    {
        IReadOnlyList<IFeature> Features { get; }
        bool IsReturn { get; }
        IHostIdDetails HostIdDetails { get; }
    }

    public interface IHostIdDetails
    {
        IReadOnlyDictionary<HostIdEnum, List<string>> HostIds { get; }
    }
}
