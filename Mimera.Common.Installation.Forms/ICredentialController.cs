namespace Mimera.Common.Installation.Forms
{
    /// <summary>
    /// This is an interface used to encrypt strings.
    /// </summary>
    public interface ICredentialController
    {
        /// <summary>
        /// Checks if the string can be decrypted using current key.
        /// </summary>
        /// <param name="stringToDecrypt">Encrypted string.</param>
        /// <returns>True if string was successfully decrypted, otherwise false.</returns>
        bool CanDecrypt(string stringToDecrypt);

        /// <summary>
        /// Encrypts the given string.
        /// </summary>
        /// <param name="text">Text that needs to be encrypted.</param>
        /// <returns>Encrypted string.</returns>
        string Encrypt(string text);
    }
}
