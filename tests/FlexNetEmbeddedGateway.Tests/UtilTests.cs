/*
 * Tests Util's mapping of a licence feature to a display row, the byte round trip of the usage
 * map, host and storage lookups, and the per-column validation indexer of ActivatedLicense.
 */
using FlexNetEmbeddedGateway.Common.Utilities;
using FlexNetEmbeddedGateway.Model;
using FlxDotNetClient;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Xunit;

namespace FlexNetEmbeddedGateway.Tests
{
    public class UtilTests
    {
        /// <summary>
        /// Each member returns a fixed, distinct value, and Z returns the settable Expiry, so the
        /// assertions can tell which value lands in which License field.
        /// </summary>
        private sealed class Feature : IFeature
        {
            public DateTime? Expiry;
            public string A() => "Viewer";
            public string a() => "2.1";
            public DateTime? ac() => new DateTime(2024, 1, 2);
            public DateTime? Z() => Expiry;
            public bool b() => true;
            public long B() => 7;
            public bool aD() => true;
            public string aA() => "Mimera";
            public DateTime? aB() => new DateTime(2023, 12, 31);
            public string aa() => "ISSUER-1";
            public bool IsActivatedFromFloat => false;
        }

        [Fact]
        public void MapFeature_CopiesFeatureFields()
        {
            var expiry = new DateTime(2030, 5, 6);

            License license = Util.MapFeature(3, new Feature { Expiry = expiry });

            Assert.Equal((3, "Viewer", "2.1", 7L, "Mimera", "ISSUER-1"), (license.Id, license.FeatureName, license.FeatureVersion, license.FeatureCount, license.Vendor, license.Issuer));
            Assert.Equal((new DateTime(2024, 1, 2), new DateTime(2023, 12, 31), true, true), (license.Starts, license.Issued, license.Uncounted, license.Metered));
            // The expiry text uses the current culture's short date pattern, so the expected
            // string is built the same way.
            Assert.Equal(expiry.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern), license.Expiry);
        }

        [Fact]
        public void MapFeature_NoExpiry_IsPermanent()
        {
            // With Z returning null, the row's expiry reads "Permanent".
            Assert.Equal("Permanent", Util.MapFeature(0, new Feature()).Expiry);
        }

        [Fact]
        public void Dictionary_RoundTripsThroughBytes()
        {
            // The non-ASCII character checks that text survives the encoding.
            var data = new Dictionary<long, string> { { 42, "app" }, { 7, "ü tool" } };

            Assert.Equal(data, Util.ByteArrayToDictionary(Util.DictionaryToByteArray(data)));
        }

        [Fact]
        public void Dictionary_NullAndEmpty_GiveEmptyBytesAndNoMap()
        {
            Assert.Empty(Util.DictionaryToByteArray(null!));
            Assert.Null(Util.ByteArrayToDictionary(null));
            Assert.Null(Util.ByteArrayToDictionary(Array.Empty<byte>()));
        }

        [Fact]
        public void HostIdAndDefaultTrustedStorage_AreFound()
        {
            // Both depend on the machine running the tests.
            Assert.True(Directory.Exists(Util.GetDefaultTSLocation()));
            Assert.NotEmpty(Util.GetHostId());
        }

        [Theory]
        [InlineData(null, "The maximum allowed return value is 5.")]
        [InlineData(6, "The maximum allowed return value is 5.")]
        [InlineData(5, "")]
        public void ActivatedLicense_ValidatesReturnCountAgainstAvailable(int? count, string error)
        {
            // The indexer returns a column's validation error, or "" when it has none; a missing
            // count and one above the 5 available both fail, while 5 passes.
            var row = new ActivatedLicense { AvailableLicense = 5, ReturnLicenseCount = count };

            Assert.Equal(error, row["ReturnLicenseCount"]);
            Assert.Equal("", row["Expiry"]);
        }
    }
}
