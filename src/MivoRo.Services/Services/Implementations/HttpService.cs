/*
 * Uses a named HttpClient from IHttpClientFactory for JSON GETs, streamed requests sent with a
 * Range header, an Accept-Ranges probe and SHA-256 checksum comparison. GetAsync creates and owns
 * its timeout source. GetPartialContentAsync takes the caller's token and returns a response whose
 * body is read later by the caller. Both methods log failures through Serilog and rethrow them.
 */
using MivoRo.Services.Interfaces;
using Newtonsoft.Json;
using Serilog;
using System.Net.Http.Headers;
using System.Security.Cryptography;

namespace MivoRo.Services.Implementations
{
    public class HttpService : IHttpService
    {
        private readonly IHttpClientFactory _clientFactory;

        public HttpService(
            IHttpClientFactory clientFactory)
        {
            _clientFactory = clientFactory;
        }

        public async Task<T> GetAsync<T>(string uri, TimeSpan timeout)
        {
            // When the given timeout elapses, the cancellation is logged below as a timeout.
            using var cts = new CancellationTokenSource(timeout);
            try
            {
                var httpClient = _clientFactory.CreateClient("CalraDexHttpClient");

                var response = await httpClient.GetAsync(uri, cts.Token);
                // A non-2xx status throws HttpRequestException, which the general catch logs.
                response.EnsureSuccessStatusCode();

                var responseString = await response.Content.ReadAsStringAsync();
                // The null-forgiving operator only silences the compiler; a JSON body of null
                // still returns null.
                return JsonConvert.DeserializeObject<T>(responseString)!;
            }
            catch (OperationCanceledException)
            {
                Log.Error("The operation was canceled due to a timeout.");
                throw;
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
                throw;
            }
            finally
            {
                cts.Cancel();
            }
        }

        public async Task<HttpResponseMessage> GetPartialContentAsync(string uri, long from, long to, CancellationToken cancellationToken)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, uri);
            // Both bounds are set, so 0 to long.MaxValue, as DownloadAsync passes, requests from
            // the first byte through the end.
            request.Headers.Range = new RangeHeaderValue(from, to);

            try
            {
                var httpClient = _clientFactory.CreateClient("CalraDexHttpClient");

                // ResponseHeadersRead returns as soon as headers arrive, leaving the body on the
                // connection for the caller to stream; the caller owns disposing the response.
                var response = await httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
                response.EnsureSuccessStatusCode();
                return response;
            }
            catch (OperationCanceledException)
            {
                Log.Error("The operation was canceled due to a timeout.");
                throw;
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
                throw;
            }
            finally
            {
                // Throws if the token has been cancelled by the time the call ends, even when the
                // send succeeded.
                cancellationToken.ThrowIfCancellationRequested();
            }
        }

        public async Task<bool> SupportsRangeAsync(string uri)
        {
            var httpClient = _clientFactory.CreateClient("CalraDexHttpClient");

            var response = await httpClient.GetAsync(uri);
            // Returns true only when the server lists bytes in its Accept-Ranges header.
            return response.Headers.AcceptRanges.Contains("bytes");
        }

        public bool ValidateChecksum(Stream contentStream, string expectedChecksum)
        {
            using SHA256 sha256Hash = SHA256.Create();
            // Hashes from the stream's current position to its end and writes the hex without
            // dashes, so bytes AB 12 become AB12.
            string calculatedChecksum = BitConverter.ToString(sha256Hash.ComputeHash(contentStream)).Replace("-", "").ToUpperInvariant();
            // The comparison ignores case, so a lowercase expected hash also matches.
            return calculatedChecksum.Equals(expectedChecksum, StringComparison.OrdinalIgnoreCase);
        }
    }
}
