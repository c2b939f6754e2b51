using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Mimera.Certificate.Utilities
{
    public static class CertificateUtilities
    {
        /// <summary>
        /// Start of the serial number of every issuer-signed certificate made here. Eight random
        /// bytes follow it, so issuer plus serial tells the certificates apart.
        /// </summary>
        public static readonly byte[] SecurityServerCertificateSerialNumber = new byte[] { 0x43, 0x79, 0x74, 0x69, 0x76, 0x61, 0x53, 0x65, 0x63 };

        /// <summary>
        /// Create a new SSL certificate pair (public and private key)
        /// </summary>
        /// <param name="validTo">The expiry date of the new certificate</param>
        /// <param name="keyType">The key encryption type - RSA or ECDSA</param>
        /// <param name="exportable">Whether the returned certificate should be exportable with its private key. Please note, if not exportable, you will not be able to programmatically copy it, and if you wish to install it into the Certificate Store, it must be done manually.</param>
        /// <returns>A new SSL certificate pair (public and private key)</returns>
        /// <exception cref="CertificateUtilitiesException">Throws CertificateUtilitiesException if there is a problem with certificate creation</exception>
        public static X509Certificate2 CreateSslCertificate(DateTimeOffset validTo, DigitalSignatureType keyType = DigitalSignatureType.RSA, bool exportable = true)
        {
            // Uses a fixed certificate name.
            return CreateSslCertificate("Mimera certificate utilities", validTo, keyType, exportable);
        }

        /// <summary>
        /// Create a new root certificate pair (public and private key)
        /// </summary>
        /// <param name="certificateName">The user friendly name to use for the root certificate</param>
        /// <param name="validTo">The expiry date of the new certificate</param>
        /// <param name="keyType">The key encryption type - RSA or ECDSA</param>
        /// <param name="exportable">Whether the returned certificate should be exportable with its private key. Please note, if not exportable, you will not be able to programmatically copy it, and if you wish to install it into the Certificate Store, it must be done manually.</param>
        /// <returns>A new root certificate pair (public and private key)</returns>
        /// <exception cref="CertificateUtilitiesException">Throws CertificateUtilitiesException if there is a problem with cerificate creation</exception>
        public static X509Certificate2 CreateRootCertificate(string certificateName, DateTimeOffset validTo, DigitalSignatureType keyType = DigitalSignatureType.RSA, bool exportable = true)
        {
            try
            {
                X509Certificate2 cert = null;
                // The key pair is created inside CreateCertificateRequest and stays bound to the
                // request. CreateSelfSigned uses it to sign and attaches it to the result.
                var request = CreateCertificateRequest(certificateName, keyType);

                request.CertificateExtensions.Add(AddSubjectAlternativeNames());            
                request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.DataEncipherment | X509KeyUsageFlags.KeyEncipherment | X509KeyUsageFlags.DigitalSignature, false));
                // Marks the certificate as a CA with no path length limit. The extension is not
                // critical.
                request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, false));

                // Validity starts one day before now, so a machine whose clock is slightly behind
                // still accepts the certificate.
                cert = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), validTo);

                if (OperatingSystem.IsWindows()) cert.FriendlyName = certificateName;


                // ensure the private key is regenerated in the certificate
                if (exportable)
                    cert = new X509Certificate2(cert.Export(X509ContentType.Pfx, (String)null), (String)null, X509KeyStorageFlags.Exportable);
                else
                    cert = new X509Certificate2(cert.Export(X509ContentType.Pfx));

                return cert;
            }
            catch (Exception ex)
            {
                throw new CertificateUtilitiesException(ex.Message, ex);
            }
        }



        /// <summary>
        /// Create a new intermediate certificate pair (public and private key)
        /// </summary>
        /// <param name="certificateName">The user friendly name to use for the intermediate certificate</param>
        /// <param name="validTo">The expiry date of the new certificate</param>
        /// <param name="keyType">The key encryption type - RSA or ECDSA</param>
        /// <param name="exportable">Whether the returned certificate should be exportable with its private key. Please note, if not exportable, you will not be able to programmatically copy it, and if you wish to install it into the Certificate Store, it must be done manually.</param>
        /// <returns>A new intermediate certificate pair (public and private key)</returns>
        /// <exception cref="CertificateUtilitiesException">Throws CertificateUtilitiesException if there is a problem with cerificate creation</exception>
        public static X509Certificate2 CreateIntermediateCertificate(X509Certificate2 issuer, string certificateName, DateTimeOffset validTo, DigitalSignatureType keyType = DigitalSignatureType.RSA, bool exportable = true)
        {
            try
            {
                X509Certificate2 cert = null;

                CertificateRequest request;
                RSA rsa = null;
                ECDsa ecc = null;
                if (keyType == DigitalSignatureType.RSA)
                {
                    // The key is kept in a local here because Create with an issuer returns a
                    // certificate without a private key. It is attached later with
                    // CopyWithPrivateKey.
                    rsa = RSA.Create(4096);
                    request = new CertificateRequest("CN = " + certificateName, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                }
                else
                {
                    ecc = ECDsa.Create();
                    request = new CertificateRequest("CN = " + certificateName, ecc, HashAlgorithmName.SHA256);
                }

                request.CertificateExtensions.Add(AddSubjectAlternativeNames());

                request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.DataEncipherment | X509KeyUsageFlags.KeyEncipherment | X509KeyUsageFlags.DigitalSignature, false));
                request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, false));

                DateTimeOffset validFrom = DateTimeOffset.Now.AddDays(-1);
                // Clamps validity into the issuer's window. For example, if the issuer expires in
                // 100 days and validTo is in 365 days, the new certificate ends in 100 days.
                if (issuer.NotBefore > validFrom)
                    validFrom = issuer.NotBefore;
                if (issuer.NotAfter < validTo)
                    validTo = issuer.NotAfter;
                // The issuer must carry its private key, because it signs this certificate.
                cert = CreateSignedByIssuer(request, issuer, validFrom, validTo, [.. SecurityServerCertificateSerialNumber, .. RandomNumberGenerator.GetBytes(8)]);

                if (OperatingSystem.IsWindows()) cert.FriendlyName = certificateName;

                // attach the private key, exportable or not
                if (keyType == DigitalSignatureType.RSA)
                {
                    string friendlyName = cert.FriendlyName;
                    // CopyWithPrivateKey returns a new instance, so the friendly name is
                    // carried over by hand.
                    cert = cert.CopyWithPrivateKey(rsa);                        
                    if (OperatingSystem.IsWindows()) cert.FriendlyName = friendlyName;
                }
                else
                {
                    cert = cert.CopyWithPrivateKey(ecc);
                    if (OperatingSystem.IsWindows()) cert.FriendlyName = certificateName;
                }

                // ensure the private key is regenerated in the certificate
                if (exportable)
                    cert = new X509Certificate2(cert.Export(X509ContentType.Pfx, (String)null), (String)null, X509KeyStorageFlags.Exportable);
                else
                    cert = new X509Certificate2(cert.Export(X509ContentType.Pfx));

                return cert;
            }
            catch (Exception ex)
            {
                throw new CertificateUtilitiesException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Create a new SSL certificate pair (public and private key)
        /// </summary>
        /// <param name="certificateName">The user friendly name to use for the new certificate</param>
        /// <param name="validTo">The expiry date of the new certificate</param>
        /// <param name="keyType">The key encryption type - RSA or ECDSA</param>
        /// <param name="exportable">Whether the returned certificate should be exportable with its private key. Please note, if not exportable, you will not be able to programmatically copy it, and if you wish to install it into the Certificate Store, it must be done manually.</param>
        /// <returns>A new SSL certificate pair (public and private key)</returns>
        /// <exception cref="CertificateUtilitiesException">Throws CertificateUtilitiesException if there is a problem with cerificate creation</exception>
        public static X509Certificate2 CreateSslCertificate(string certificateName, DateTimeOffset validTo, DigitalSignatureType keyType = DigitalSignatureType.RSA, bool exportable = true)
        {
            try
            {
                X509Certificate2 cert = null;
                var request = CreateCertificateRequest(certificateName, keyType);

                request.CertificateExtensions.Add(AddSubjectAlternativeNames());

                // The EKU OIDs are server authentication and client authentication. There is no
                // basic constraints extension, so this is a leaf certificate.
                request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DataEncipherment | X509KeyUsageFlags.KeyEncipherment | X509KeyUsageFlags.DigitalSignature, false));
                request.CertificateExtensions.Add(
                    new X509EnhancedKeyUsageExtension(
                        new OidCollection { new Oid("1.3.6.1.5.5.7.3.1"), new Oid("1.3.6.1.5.5.7.3.2") }, false));


                cert = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), validTo);
                if (OperatingSystem.IsWindows()) cert.FriendlyName = certificateName;


                // ensure the private key is regenerated in the certificate
                if (exportable)
                    cert = new X509Certificate2(cert.Export(X509ContentType.Pfx, (String)null), (String)null, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
                else
                    cert = new X509Certificate2(cert.Export(X509ContentType.Pfx));

                return cert;
            }
            catch (Exception ex)
            {
                throw new CertificateUtilitiesException(ex.Message, ex);
            }
        }



        /// <summary>
        /// Create a new SSL certificate pair (public and private key)
        /// </summary>
        /// <param name="certificateName">The user friendly name to use for the new certificate</param>
        /// <param name="validTo">The expiry date of the new certificate</param>
        /// <param name="keyType">The key encryption type - RSA or ECDSA</param>
        /// <param name="exportable">Whether the returned certificate should be exportable with its private key. Please note, if not exportable, you will not be able to programmatically copy it, and if you wish to install it into the Certificate Store, it must be done manually.</param>
        /// <returns>A new SSL certificate pair (public and private key)</returns>
        /// <exception cref="CertificateUtilitiesException">Throws CertificateUtilitiesException if there is a problem with cerificate creation</exception>
        public static X509Certificate2 CreateSslCertificate(X509Certificate2 issuer, string certificateName, DateTimeOffset validTo, DigitalSignatureType keyType = DigitalSignatureType.RSA, bool exportable = true)
        {
            try
            {
                X509Certificate2 cert = null;
                var request = CreateCertificateRequest(certificateName, keyType);
                RSA rsa = null;
                ECDsa ecc = null;
                // The key is held in a local so it can be attached after signing by the issuer.
                if (keyType == DigitalSignatureType.RSA)
                {
                    rsa = RSA.Create(4096);
                    request = new CertificateRequest("CN = " + certificateName, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                }
                else
                {
                    ecc = ECDsa.Create();
                    request = new CertificateRequest("CN = " + certificateName, ecc, HashAlgorithmName.SHA256);
                }

                request.CertificateExtensions.Add(AddSubjectAlternativeNames());

                request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.CrlSign | X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.DataEncipherment | X509KeyUsageFlags.KeyEncipherment | X509KeyUsageFlags.DigitalSignature, false));

                request.CertificateExtensions.Add(
                    new X509EnhancedKeyUsageExtension(
                        new OidCollection { new Oid("1.3.6.1.5.5.7.3.1"), new Oid("1.3.6.1.5.5.7.3.2") }, false));

                DateTimeOffset validFrom = DateTimeOffset.Now.AddDays(-1);
                if (issuer.NotBefore > validFrom)
                    validFrom = issuer.NotBefore;
                if (issuer.NotAfter < validTo)
                    validTo = issuer.NotAfter;
                cert = CreateSignedByIssuer(request, issuer, validFrom, validTo, [.. SecurityServerCertificateSerialNumber, .. RandomNumberGenerator.GetBytes(8)]);

                if (OperatingSystem.IsWindows()) cert.FriendlyName = certificateName;

                // attach the private key, exportable or not
                if (keyType == DigitalSignatureType.RSA)
                {
                    string friendlyName = cert.FriendlyName;
                    cert = cert.CopyWithPrivateKey(rsa);
                    if (OperatingSystem.IsWindows()) cert.FriendlyName = friendlyName;
                }
                else
                {
                    cert = cert.CopyWithPrivateKey(ecc);
                    if (OperatingSystem.IsWindows()) cert.FriendlyName = certificateName;
                }

                // ensure the private key is regenerated in the certificate
                if (exportable)
                    cert = new X509Certificate2(cert.Export(X509ContentType.Pfx, (String)null), (String)null, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
                else
                    cert = new X509Certificate2(cert.Export(X509ContentType.Pfx));

                return cert;
            }
            catch (Exception ex)
            {
                throw new CertificateUtilitiesException(ex.Message, ex);
            }
        }


        /// <summary>
        /// keyType selects the algorithm: RSA 4096 with SHA-256 and PKCS#1, or
        /// otherwise ECDsa with its default curve. The key is reachable only through the request.
        /// </summary>
        private static CertificateRequest CreateCertificateRequest(string certificateName, DigitalSignatureType keyType)
        {
            CertificateRequest request;
            
            RSA rsaKey = null;
            ECDsa ecc = null;
            if (keyType == DigitalSignatureType.RSA)
            {
                rsaKey = RSA.Create(4096);
                request = new CertificateRequest("CN = " + certificateName, rsaKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            }
            else
            {
                ecc = ECDsa.Create();
                request = new CertificateRequest("CN = " + certificateName, ecc, HashAlgorithmName.SHA256);
            }

            return request;
        }


        /// <summary>
        /// Create with an issuer certificate needs the issuer's key algorithm to match the request's.
        /// A mixed pair (an ECDSA key under an RSA issuer, or the reverse) is signed through a
        /// signature generator over the issuer's private key, with PKCS#1 padding for an RSA issuer
        /// as in CreateCertificateRequest.
        /// </summary>
        private static X509Certificate2 CreateSignedByIssuer(CertificateRequest request, X509Certificate2 issuer, DateTimeOffset validFrom, DateTimeOffset validTo, byte[] serialNumber)
        {
            if (issuer.PublicKey.Oid.Value == request.PublicKey.Oid.Value)
                return request.Create(issuer, validFrom, validTo, serialNumber);

            using (RSA issuerRsa = issuer.GetRSAPrivateKey())
            using (ECDsa issuerEcc = issuer.GetECDsaPrivateKey())
            {
                var generator = issuerRsa != null ? X509SignatureGenerator.CreateForRSA(issuerRsa, RSASignaturePadding.Pkcs1) : X509SignatureGenerator.CreateForECDsa(issuerEcc);
                return request.Create(issuer.SubjectName, generator, validFrom, validTo, serialNumber);
            }
        }


        /// <summary>
        /// Performs DNS lookups each time it is called. A resolution failure throws, and the
        /// calling methods wrap it.
        /// </summary>
        private static X509Extension AddSubjectAlternativeNames()
        {
            // Subject alternative names
            SubjectAlternativeNameBuilder sanBuilder = new SubjectAlternativeNameBuilder();
            sanBuilder.AddDnsName("localhost");
            sanBuilder.AddIpAddress(new IPAddress(new byte[] { 127, 0, 0, 1 }));
            sanBuilder.AddDnsName(Dns.GetHostName());
            // GetHostEntry("") resolves the local host. Its HostName may be the fully qualified
            // name.
            sanBuilder.AddDnsName(Dns.GetHostEntry("").HostName);

            foreach (var ip in GetHostIpAddresses())
            {
                sanBuilder.AddIpAddress(IPAddress.Parse(ip));
            }

            // Certificate extensions
            return sanBuilder.Build();
        }


        /// <summary>
        /// Returns IPv4 addresses only. IPv6 addresses are skipped.
        /// </summary>
        private static List<string> GetHostIpAddresses()
        {
            List<string> ipAddrList = new List<string>();
            IPHostEntry host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (IPAddress ip in host.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    ipAddrList.Add(ip.ToString());
                }
            }
            return ipAddrList;
        }


        /// <summary>
        /// Builds a wildcard name from the machine's DNS domain.
        /// </summary>
        private static string GetDomainWildcard()
        {
            // Retrieve the software's IP properties.
            IPGlobalProperties ipProperties = IPGlobalProperties.GetIPGlobalProperties();
            string domainName = ipProperties.DomainName;

            return "*." + domainName;
        }
    }
}
