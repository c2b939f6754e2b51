/*
 * HTTP calls that each take a URL and a token: GET returns text, both POSTs return bytes, HEAD
 * returns an integer.
 */
using System;
using System.Threading.Tasks;

namespace FlexNetEmbeddedGateway.Interfaces
{
    public interface IHttpService
    {
        Task<String> HttpGet(String url, String token);
        Task<byte[]> HttpPostWithJSONData(String url, String json, String token);
        Task<byte[]> HttpPostWithFileData(String url, byte[] fileContent, String token);
        Task<int> HttpHead(String url, String token);
    }
}
