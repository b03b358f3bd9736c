/*
 * HTTP operations the download and product services use: a typed JSON fetch, a ranged streaming
 * request and a checksum check.
 */
using System.Net.Http.Headers;

namespace MivoRo.Services.Interfaces
{
    public interface IHttpService
    {
        Task<T> GetAsync<T>(string url, TimeSpan timeout);
        Task<HttpResponseMessage> GetPartialContentAsync(string uri, long from, long to,
            CancellationToken cancellationToken);
        bool ValidateChecksum(Stream contentStream, string expectedChecksum);
    }
}
