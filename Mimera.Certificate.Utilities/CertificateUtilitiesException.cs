/*
 * Defines the library's own exception type, with the three usual constructors that pass a message
 * and an optional cause to Exception.
 */
using System;

namespace Mimera.Certificate.Utilities
{
    public class CertificateUtilitiesException : Exception
    {
        public CertificateUtilitiesException()
        {
        }

        public CertificateUtilitiesException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// The cause is kept as InnerException, so its type and stack trace stay available to
        /// whoever catches this.
        /// </summary>
        public CertificateUtilitiesException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
