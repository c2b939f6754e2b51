/*
 * Builds a three-certificate chain in which each call after the first is passed the certificate
 * made just before it as its issuer. It then writes the last certificate in three file formats to
 * the output folder and prints a chain check for it. A missing folder argument exits with 2; every
 * other run exits with 0.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Mimera.Certificate.Utilities;

// Creates a root, an intermediate and an SSL certificate, exports the SSL certificate and
// validates its chain. Usage: CertificateExample <output folder> [ECDSA]
if (args.Length < 1)
{
    Console.Error.WriteLine("usage: CertificateExample <output folder> [RSA|ECDSA]");
    return 2;
}

string folder = args[0];
// Only a second argument equal to "ECDSA", ignoring case, selects ECDSA. Anything else, including
// "RSA", a typo or no second argument, gives RSA.
var keyType = args.Length > 1 && args[1].Equals("ECDSA", StringComparison.OrdinalIgnoreCase)
    ? DigitalSignatureType.ECDSA : DigitalSignatureType.RSA;
Directory.CreateDirectory(folder);

// The lifetimes are 5, 2 and 1 years from now, so each child expires before its issuer.
var root = CertificateUtilities.CreateRootCertificate("Example Root", DateTimeOffset.Now.AddYears(5), keyType);
var intermediate = CertificateUtilities.CreateIntermediateCertificate(root, "Example Intermediate", DateTimeOffset.Now.AddYears(2), keyType);
var ssl = CertificateUtilities.CreateSslCertificate(intermediate, "Example SSL", DateTimeOffset.Now.AddYears(1), keyType);

foreach (var cert in new[] { root, intermediate, ssl })
    Console.WriteLine($"{cert.Subject}  thumbprint {cert.Thumbprint}  valid {cert.NotBefore:u} .. {cert.NotAfter:u}");

foreach (var (type, ext) in new[] { (CertificateFileType.PFX, "pfx"), (CertificateFileType.DER, "der"), (CertificateFileType.CER, "cer") })
{
    string path = Path.Combine(folder, "ssl." + ext);
    CertificateHelper.ExportCertificateToFile(ssl, type, path);
    Console.WriteLine($"wrote {path}");
}

// The result is only printed. The exit code stays 0 even when the chain is invalid.
bool valid = CertificateHelper.ValidateChain(ssl, true, out string errors);
Console.WriteLine(valid ? "chain: valid" : "chain: invalid " + errors);
return 0;
