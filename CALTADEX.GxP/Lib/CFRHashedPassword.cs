/*
 * Creates and checks salted password hashes. create draws a fresh 16-byte salt and derives a
 * 32-byte key. ToString and parse carry the salt and hash as two Base64 parts joined by a colon.
 * matches derives again with the stored salt and compares the results in constant time.
 */
using System;
using System.Security.Cryptography;

namespace CALTADEX.GxP.Lib
{
    /// <summary>
    /// A password as stored: a random salt and its PBKDF2 (SHA-256) hash, never the password.
    /// </summary>
    public sealed class CFRHashedPassword
    {
        const int iterations = 100000;
        readonly byte[] salt, hash;

        CFRHashedPassword(byte[] salt, byte[] hash)
        {
            this.salt = salt;
            this.hash = hash;
        }

        static byte[] derive(string password, byte[] salt) => Rfc2898DeriveBytes.Pbkdf2(password, salt, iterations, HashAlgorithmName.SHA256, 32);

        public static CFRHashedPassword create(string password)
        {
            var salt = RandomNumberGenerator.GetBytes(16);
            return new CFRHashedPassword(salt, derive(password, salt));
        }

        /// <summary>
        /// Reads the form written by ToString.
        /// </summary>
        public static CFRHashedPassword parse(string stored)
        {
            // Base64 text has no colon, so the first part is the salt and the second the hash.
            var parts = stored.Split(':');
            return new CFRHashedPassword(Convert.FromBase64String(parts[0]), Convert.FromBase64String(parts[1]));
        }

        public bool matches(string password) => CryptographicOperations.FixedTimeEquals(hash, derive(password, salt));

        public override string ToString() => Convert.ToBase64String(salt) + ":" + Convert.ToBase64String(hash);
    }
}
