/*
 * Exception type that carries only a message, which it passes unchanged to Exception.
 */
using System;

namespace FlexNetEmbeddedGateway.Common.ErrorHandling
{
    public class BadRequestException : Exception
    {
        public BadRequestException(String message)
            : base(message)
        {
        }
    }
}
