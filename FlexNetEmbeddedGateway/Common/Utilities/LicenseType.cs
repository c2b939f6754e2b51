/*
 * String constants that name the two license kinds: node-locked and concurrent.
 */
using System;

namespace FlexNetEmbeddedGateway.Common.Utilities
{
    public class LicenseType
    {
        public const String NodeLockedLicenseType = "NodeLocked";
        public const String ConcurrentLicenseType = "Concurrent";
    }
}
