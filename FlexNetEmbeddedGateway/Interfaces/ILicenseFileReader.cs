/*
 * Answers a yes-or-no question about a response file path; an optional flag marks calls made from
 * return.
 */
using System;

namespace FlexNetEmbeddedGateway.Interfaces
{
    public interface ILicenseFileReader
    {
        public bool IsResponseFileForNodeLocked(String path, bool isCallFromReturn = false); 
    }
}
