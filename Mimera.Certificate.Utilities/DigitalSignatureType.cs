/*
 * Chooses the key algorithm: any value other than RSA gets ECDsa.
 */
namespace Mimera.Certificate.Utilities
{
    public enum DigitalSignatureType
    {
        RSA,
        ECDSA
    }
}
