/*
 * Tests certificate creation and handling: self-signed roots of either key type, intermediates and
 * SSL certificates signed by an issuer, export to PFX, DER and PEM files, and storing, finding,
 * deleting and chain-validating through the current user's stores. Each test makes its
 * certificates fresh with the shared expiry below. Tests that add to a store remove the entry in a
 * finally block, so the user's stores end as they began.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Mimera.Certificate.Utilities;
using Xunit;

namespace Mimera.Certificate.Utilities.Tests
{
    public class CertificateTests
    {
        /// <summary>
        /// Evaluated once when the class loads and used by all tests as the requested expiry.
        /// </summary>
        static readonly DateTimeOffset InOneYear = DateTimeOffset.Now.AddYears(1);

        [Theory]
        [InlineData(DigitalSignatureType.RSA)]
        [InlineData(DigitalSignatureType.ECDSA)]
        public void RootCertificateIsASelfSignedCaOfTheKeyType(DigitalSignatureType keyType)
        {
            var root = CertificateUtilities.CreateRootCertificate("Test Root", InOneYear, keyType);

            Assert.Equal("CN=Test Root", root.Subject);
            Assert.Equal(root.Subject, root.Issuer);
            Assert.True(root.HasPrivateKey);
            // Exactly one of the two public-key getters returns a key, matching the requested
            // type.
            Assert.Equal(keyType == DigitalSignatureType.RSA, root.GetRSAPublicKey() != null);
            Assert.Equal(keyType == DigitalSignatureType.ECDSA, root.GetECDsaPublicKey() != null);
            // The single basic-constraints extension marks the root as a CA.
            Assert.True(root.Extensions.OfType<X509BasicConstraintsExtension>().Single().CertificateAuthority);
        }

        [Fact]
        public void IntermediateIsSignedByIssuerWithValidityClampedToIt()
        {
            var root = CertificateUtilities.CreateRootCertificate("Test Root", DateTimeOffset.Now.AddDays(100), DigitalSignatureType.ECDSA);
            // The root is valid for 100 days and the intermediate asks for 365, so its NotAfter is
            // cut back to the root's and its NotBefore is not earlier than the root's.
            var intermediate = CertificateUtilities.CreateIntermediateCertificate(root, "Test Intermediate", DateTimeOffset.Now.AddDays(365), DigitalSignatureType.ECDSA);

            Assert.Equal(root.Subject, intermediate.Issuer);
            Assert.True(intermediate.HasPrivateKey);
            Assert.Equal(root.NotAfter, intermediate.NotAfter);
            Assert.True(intermediate.NotBefore >= root.NotBefore);
        }

        [Fact]
        public void IntermediateFromIssuerWithoutPrivateKeyFails()
        {
            var root = CertificateUtilities.CreateRootCertificate("Test Root", InOneYear, DigitalSignatureType.ECDSA);
            // The exported copy carries the certificate without its private key, so it cannot sign
            // a child.
            var publicRoot = CertificateHelper.ExportPublicCertificate(root);

            Assert.False(publicRoot.HasPrivateKey);
            Assert.Throws<CertificateUtilitiesException>(() =>
                CertificateUtilities.CreateIntermediateCertificate(publicRoot, "Test Intermediate", InOneYear, DigitalSignatureType.ECDSA));
        }

        [Fact]
        public void IssuerSignedCertificatesKeepTheirKeyWhenNotExportable()
        {
            var root = CertificateUtilities.CreateRootCertificate("Test Root", InOneYear, DigitalSignatureType.ECDSA);

            // The trailing false is the non-exportable case named by the test; the returned
            // certificates must still hold their private key.
            Assert.True(CertificateUtilities.CreateIntermediateCertificate(root, "Test Intermediate", InOneYear, DigitalSignatureType.ECDSA, false).HasPrivateKey);
            Assert.True(CertificateUtilities.CreateSslCertificate(root, "Test SSL", InOneYear, DigitalSignatureType.ECDSA, false).HasPrivateKey);
        }

        [Fact]
        public void CertificatesFromOneIssuerGetDifferentSerials()
        {
            var root = CertificateUtilities.CreateRootCertificate("Test Root", InOneYear, DigitalSignatureType.ECDSA);
            var certs = new[]
            {
                CertificateUtilities.CreateIntermediateCertificate(root, "Test Intermediate", InOneYear, DigitalSignatureType.ECDSA),
                CertificateUtilities.CreateSslCertificate(root, "Test SSL", InOneYear, DigitalSignatureType.ECDSA),
                CertificateUtilities.CreateSslCertificate(root, "Test SSL", InOneYear, DigitalSignatureType.ECDSA)
            };

            // Three certificates from one issuer must all have different serial numbers, even the
            // two identical SSL requests.
            Assert.Equal(certs.Length, certs.Select(c => c.SerialNumber).Distinct().Count());
        }

        [Fact]
        public void EcdsaCertificatesAreSignedByAnRsaRoot()
        {
            // The root comes from the overload without a key type, while both children ask for
            // ECDSA, so signing must work across key types.
            var root = CertificateUtilities.CreateRootCertificate("Test Root", InOneYear);
            var intermediate = CertificateUtilities.CreateIntermediateCertificate(root, "Test Intermediate", InOneYear, DigitalSignatureType.ECDSA);
            var ssl = CertificateUtilities.CreateSslCertificate(root, "Test SSL", InOneYear, DigitalSignatureType.ECDSA);

            foreach (var cert in new[] { intermediate, ssl })
            {
                Assert.Equal(root.Subject, cert.Issuer);
                Assert.True(cert.HasPrivateKey);
                Assert.NotNull(cert.GetECDsaPublicKey());
            }
        }

        [Fact]
        public void SslCertificatesCarryServerAndClientUsageAndLocalNames()
        {
            // The overload without an issuer gives a self-signed SSL certificate, which is checked
            // alongside one issued by a root.
            var selfSigned = CertificateUtilities.CreateSslCertificate(InOneYear, DigitalSignatureType.ECDSA);
            var root = CertificateUtilities.CreateRootCertificate("Test Root", InOneYear, DigitalSignatureType.ECDSA);
            var issued = CertificateUtilities.CreateSslCertificate(root, "Test SSL", InOneYear, DigitalSignatureType.ECDSA);

            Assert.Equal(selfSigned.Subject, selfSigned.Issuer);
            Assert.Equal(root.Subject, issued.Issuer);
            foreach (var cert in new[] { selfSigned, issued })
            {
                Assert.True(cert.HasPrivateKey);
                var usages = cert.Extensions.OfType<X509EnhancedKeyUsageExtension>().Single().EnhancedKeyUsages
                    .Cast<Oid>().Select(o => o.Value).ToList();
                // These are the server-authentication and client-authentication extended key usage
                // OIDs.
                Assert.Contains("1.3.6.1.5.5.7.3.1", usages);
                Assert.Contains("1.3.6.1.5.5.7.3.2", usages);
                var names = cert.Extensions.OfType<X509SubjectAlternativeNameExtension>().Single();
                // The subject alternative names cover localhost by DNS name and the IPv4 loopback
                // address.
                Assert.Contains("localhost", names.EnumerateDnsNames());
                Assert.Contains("127.0.0.1", names.EnumerateIPAddresses().Select(a => a.ToString()));
            }
        }

        [Fact]
        public void ExportedFilesReadBack()
        {
            var cert = CertificateUtilities.CreateSslCertificate(InOneYear, DigitalSignatureType.ECDSA);
            string folder = Directory.CreateTempSubdirectory().FullName;
            string pfx = Path.Combine(folder, "c.pfx"), der = Path.Combine(folder, "c.der"), cer = Path.Combine(folder, "c.cer");

            // The PFX is protected by the password passed here and is read back with the same one.
            CertificateHelper.ExportCertificateToFile(cert, CertificateFileType.PFX, pfx, "secret");
            CertificateHelper.ExportCertificateToFile(cert, CertificateFileType.DER, der);
            CertificateHelper.ExportCertificateToFile(cert, CertificateFileType.CER, cer);

            var fromPfx = X509CertificateLoader.LoadPkcs12FromFile(pfx, "secret");
            Assert.True(fromPfx.HasPrivateKey);
            Assert.Equal(cert.Thumbprint, fromPfx.Thumbprint);
            Assert.Equal(cert.Thumbprint, X509CertificateLoader.LoadCertificateFromFile(der).Thumbprint);
            // The CER file is PEM text, checked by its header line and by parsing it back.
            Assert.StartsWith("-----BEGIN CERTIFICATE-----", File.ReadAllText(cer));
            Assert.Equal(cert.Thumbprint, X509Certificate2.CreateFromPem(File.ReadAllText(cer)).Thumbprint);
            Assert.False(CertificateHelper.ExportPublicCertificate(cert).HasPrivateKey);
        }

        [Fact]
        public void StoreFindAndDeleteInCurrentUserMy()
        {
            var cert = CertificateUtilities.CreateSslCertificate(InOneYear, DigitalSignatureType.ECDSA);

            // Writes to the current user's personal store; the finally block deletes the entry
            // even when an assertion fails.
            CertificateHelper.StoreCertificate(cert, StoreName.My, StoreLocation.CurrentUser, false);
            try
            {
                var found = CertificateHelper.GetCertificateFromStore(cert.Thumbprint, StoreName.My, StoreLocation.CurrentUser);
                Assert.NotNull(found);
                // The copy found in the store comes back without the private key.
                Assert.False(found.HasPrivateKey);
                // The overload that takes only a thumbprint finds it as well, so its search
                // includes this store.
                Assert.Equal(cert.Thumbprint, CertificateHelper.GetCertificateFromStore(cert.Thumbprint).Thumbprint);
            }
            finally
            {
                CertificateHelper.DeleteFromStore(cert.Thumbprint, StoreName.My, StoreLocation.CurrentUser);
            }
            Assert.Null(CertificateHelper.GetCertificateFromStore(cert.Thumbprint, StoreName.My, StoreLocation.CurrentUser));
            // After deletion, neither lookup finds the certificate.
            Assert.Null(CertificateHelper.GetCertificateFromStore(cert.Thumbprint));
        }

        [Fact]
        public void ChainToUntrustedRootIsInvalidAndPartial()
        {
            var root = CertificateUtilities.CreateRootCertificate("Untrusted Root", InOneYear, DigitalSignatureType.ECDSA);
            var ssl = CertificateUtilities.CreateSslCertificate(root, "Test SSL", InOneYear, DigitalSignatureType.ECDSA);

            // The root is in no trust store, so no chain to a trusted anchor can be built:
            // validation fails with a "Chain error:" message and no issuer is returned.
            Assert.False(CertificateHelper.ValidateChain(ssl, true, out string errors));
            Assert.Contains("Chain error:", errors);
            Assert.Null(CertificateHelper.GetIssuerCertificate(ssl));
        }

        [Fact]
        public void IssuerOfChainReachingTrustedRootIsTheRoot()
        {
            var root = CertificateUtilities.CreateRootCertificate("Trusted Test Root", InOneYear, DigitalSignatureType.ECDSA);
            var ssl = CertificateUtilities.CreateSslCertificate(root, "Test SSL", InOneYear, DigitalSignatureType.ECDSA);

            // Trusting the root in the current user's Root store lets the chain complete; the root
            // is removed again in the finally block.
            CertificateHelper.StoreCertificate(root, StoreName.Root, StoreLocation.CurrentUser, false);
            try
            {
                // GetIssuerCertificate returns the root itself, and validation passes, with any
                // error text used as the failure message.
                Assert.Equal(root.Thumbprint, CertificateHelper.GetIssuerCertificate(ssl)?.Thumbprint);
                Assert.True(CertificateHelper.ValidateChain(ssl, true, out string errors), errors);
            }
            finally
            {
                CertificateHelper.DeleteFromStore(root.Thumbprint, StoreName.Root, StoreLocation.CurrentUser);
            }
        }
    }
}
