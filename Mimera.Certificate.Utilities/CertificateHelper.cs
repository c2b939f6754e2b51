/*
 * Static helpers that export certificates to files, find, add and remove them in X509 certificate
 * stores, and build chains to check a certificate or to find the top of its chain. Most public
 * methods catch any exception and rethrow it as CertificateUtilitiesException, keeping the
 * original message and inner exception. ValidateChain instead returns false with error text, and
 * OpenStore returns null. Store lookups match by thumbprint and return the first hit or null, and
 * DeleteFromStore reuses that lookup before opening a second, read-write handle to remove the
 * match.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Text;

namespace Mimera.Certificate.Utilities
{
    public static class CertificateHelper
    {


        /// <summary>
        /// PFX and DER write the exported bytes unchanged, and CER writes a PEM text file. Any
        /// failure, including the unhandled-type throw, is caught below and wrapped again, so the
        /// caller always gets the original exception as InnerException.
        /// </summary>
        public static void ExportCertificateToFile(X509Certificate2 cert, CertificateFileType certType, string pathToFile, string password = null)
        {
            try
            {
                byte[] bytes = null;
                if (certType == CertificateFileType.PFX)
                {
                    bytes = cert.Export(X509ContentType.Pfx, password);
                    FileStream fs = File.Create(pathToFile);
                    fs.Write(bytes, 0, bytes.Length);
                    fs.Close();
                }
                else if (certType == CertificateFileType.DER)
                {
                    bytes = cert.Export(X509ContentType.Cert, password);
                    FileStream fs = File.Create(pathToFile);
                    fs.Write(bytes, 0, bytes.Length);
                    fs.Close();
                }
                else if (certType == CertificateFileType.CER)
                {
                    bytes = cert.Export(X509ContentType.Cert, password);
                    var builder = new StringBuilder();
                    builder.AppendLine("-----BEGIN CERTIFICATE-----");
                    // The PEM body is the Base64 of RawData, the DER encoding, broken into
                    // 76-character lines between the BEGIN and END markers.
                    builder.AppendLine(Convert.ToBase64String(cert.RawData, Base64FormattingOptions.InsertLineBreaks));
                    builder.AppendLine("-----END CERTIFICATE-----");
                    File.WriteAllText(pathToFile, builder.ToString());
                }
                else
                    throw new CertificateUtilitiesException("unhandled CertificateFileType");
            }
            catch (Exception ex)
            {
                throw new CertificateUtilitiesException(ex.Message, ex);
            }
        }


        public static X509Certificate2 GetIssuerCertificate(X509Certificate2 cert)
        {
            using X509Chain chain = new X509Chain
            {
                ChainPolicy =
                {
                    RevocationMode = X509RevocationMode.Offline
                }
            };

            // Revocation is checked only against locally cached data. The true or false result of
            // Build is not used; GetRootCertificate judges completion by the status of the last
            // element.
            chain.Build(cert);

            return GetRootCertificate(chain);
        }


        public static X509Certificate2 GetCertificateFromStore(string thumbprint, StoreName storeName, StoreLocation storeLocation)
        {
            try
            {
                using X509Store store = new X509Store(storeName, storeLocation);
                // OpenExistingOnly makes a missing store fail instead of being created, and that
                // failure reaches the caller as CertificateUtilitiesException.
                store.Open(OpenFlags.OpenExistingOnly);

                // With validOnly false, matches are returned even if expired or untrusted, and the
                // loop exits on the first one.
                foreach (var cert in store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false))
                    return cert;

                return null;
            }
            catch (Exception ex)
            {
                throw new CertificateUtilitiesException(ex.Message, ex);
            }
        }


        public static X509Certificate2 GetCertificateFromStore(string thumbprint)
        {
            try
            {
                // StoreLocation yields CurrentUser and then LocalMachine, and each location tries
                // My before Root. For example, a match in CurrentUser Root is returned before one
                // in LocalMachine My.
                foreach (StoreLocation storeLocation in Enum.GetValues(typeof(StoreLocation)))
                {
                    using X509Store store = OpenStore(storeLocation, StoreName.My);
                    // OpenStore gives null for a store that cannot be opened, so that store is
                    // skipped rather than failing the whole search.
                    if (store != null)
                        foreach (var cert in store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false))
                            return cert;

                    using X509Store rootStore = OpenStore(storeLocation, StoreName.Root);
                    if (rootStore != null)
                        foreach (var cert in rootStore.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false))
                            return cert;
                }
                return null;

            }
            catch (Exception ex)
            {
                throw new CertificateUtilitiesException(ex.Message, ex);
            }
        }


        public static void StoreCertificate(X509Certificate2 cert, StoreName storeName, StoreLocation storeLocation, bool includePrivateKey)
        {
            try
            {
                X509Certificate2 publicCert = cert;
                // When the private key is excluded, exporting as Cert and reloading gives a
                // public-only copy, and only that copy is added.
                if (!includePrivateKey)
                    publicCert = new X509Certificate2(cert.Export(X509ContentType.Cert));

                using (var store = new X509Store(storeName, storeLocation))
                {
                    store.Open(OpenFlags.ReadWrite);
                    store.Add(publicCert);                    
                    store.Close();
                }
            }
            catch (Exception ex)
            {
                throw new CertificateUtilitiesException(ex.Message, ex);
            }
        }


        public static X509Certificate2 ExportPublicCertificate(X509Certificate2 cert)
        {
            try
            {
                return new X509Certificate2(cert.Export(X509ContentType.Cert));
            }
            catch (Exception ex)
            {

                throw new CertificateUtilitiesException(ex.Message, ex);
            }
        }


        public static void DeleteFromStore(string thumbprint, StoreName storeName, StoreLocation storeLocation)
        {
            try
            {
                // Nothing happens when no certificate matches. The lookup's store is disposed only
                // at method end, and a separate read-write handle does the removal.
                var cert = GetCertificateFromStore(thumbprint, storeName, storeLocation);
                if (cert == null) return;
                            
                using (var store = new X509Store(storeName, storeLocation))
                {
                    store.Open(OpenFlags.ReadWrite);
                    store.Remove(cert);
                    store.Close();
                }
            }
            catch (Exception ex)
            {
                throw new CertificateUtilitiesException(ex.Message, ex);
            }
        }


        /// <summary>
        /// Returns true only when Build succeeds. Otherwise errorString gets one "Chain error:
        /// status information" entry per chain status, or the full exception text if Build throws.
        /// Without ignoreRevocationIssues the default online revocation check applies, so
        /// revocation that cannot be checked can fail validation.
        /// </summary>
        public static bool ValidateChain(X509Certificate2 cert, bool ignoreRevocationIssues, out string errorString)
        {
            errorString = "";

            using X509Chain chain = new X509Chain();
            if(ignoreRevocationIssues)
                chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck; 

            try
            {
                if (!chain.Build(cert))
                {
                    foreach (var chainStatus in chain.ChainStatus)
                    {
                        errorString += String.Format("Chain error: {0} {1}", chainStatus.Status, chainStatus.StatusInformation);
                    }

                    return false;
                }

            }
            catch (Exception ex)
            {
                errorString = ex.ToString();
                return false;
            }

            return true;
        }


        /// <summary>
        /// Parameters come in the order location then name, the reverse of the X509Store
        /// constructor. It returns an open store that the caller owns, or null on any failure, and
        /// the callers' using declarations accept null.
        /// </summary>
        private static X509Store OpenStore(StoreLocation storeLocation, StoreName storeName)
        {
            try
            {
                X509Store store = new X509Store(storeName, storeLocation);
                store.Open(OpenFlags.OpenExistingOnly);
                return store;
            }
            catch
            {
                return null;
            }
        }


        private static X509Certificate2 GetRootCertificate(X509Chain chain)
        {
            // The last element is the top of the built chain. PartialChain on it means the chain
            // stopped short of a root, so null is returned.
            var x509ChainElement = chain.ChainElements[chain.ChainElements.Count - 1];
            foreach (X509ChainStatus chainStatus in x509ChainElement.ChainElementStatus)
            {
                if (chainStatus.Status == X509ChainStatusFlags.PartialChain)
                    return null;
            }

            return x509ChainElement.Certificate;
        }

    }
}
