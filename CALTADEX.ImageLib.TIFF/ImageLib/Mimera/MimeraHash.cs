using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using CALTADEX.ImageLib.TIFF.Internal;

namespace CALTADEX.ImageLib.Mimera
{
    // The Mimera hash ties an image file to its content: a SHA-256 of the whole file taken while
    // the 32 bytes of the hash tag (65280) still hold zeros, as the writer leaves them.
    public static class MimeraHash
    {
        public enum Verification { NotVerified, Verified }

        public static byte[] hash(Stream stream) => SHA256.HashData(stream);

        // Verified when the first page carries a hash and the file, with the hash's bytes zeroed,
        // hashes to it
        public static Verification verify(Page page, string path)
        {
            if (!page.metadata.TryGetValue(((int)TagID.MimeraHash).ToString(), out var stored) || stored is not byte[] storedHash || storedHash.Length != 32
                || !page.metadata.TryGetValue(((int)TagID.MimeraHashLocation).ToString(), out var location))
                return Verification.NotVerified;
            var bytes = File.ReadAllBytes(path);
            long pos = (uint)location;
            if (pos + 32 > bytes.Length)
                return Verification.NotVerified;
            Array.Clear(bytes, (int)pos, 32);
            return SHA256.HashData(bytes).SequenceEqual(storedHash) ? Verification.Verified : Verification.NotVerified;
        }
    }
}
