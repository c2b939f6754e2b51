/*
 * Names the three file formats ExportCertificateToFile can write.
 */
namespace Mimera.Certificate.Utilities
{
    public enum CertificateFileType
    {
        PFX,
        DER,
        CER
    }
}
