/*
 * Streams a URL to a file in 8 KB chunks, reporting progress through both an optional IProgress
 * callback and the ProgressChanged event, then optionally checks a SHA-256 checksum through
 * IHttpService. Success raises DownloadCompleted with no error. A checksum mismatch raises
 * ChecksumFailedEvent instead and returns normally. Any exception raises DownloadCompleted flagged
 * as cancelled and is then rethrown. A shared timeout source, replaced at the start of each call,
 * cancels the request after two minutes or when the network reports it is unavailable.
 */
using CalraDex.Services.Implementations;
using MivoRo.Services.Interfaces;
using Serilog;
using System.ComponentModel;
using System.Net.NetworkInformation;

namespace MivoRo.Services.Implementations
{
    public class DownloadService : IDownloadService
    {
        private readonly IHttpService _httpService;

        public event EventHandler<CustomDownloadProgressChangedEventArgs>? ProgressChanged;
        public event EventHandler<AsyncCompletedEventArgs>? DownloadCompleted;
        public event EventHandler? ChecksumFailedEvent;

        /// <summary>
        /// The network handler cancels whichever instance is current, so it has to be the one whose
        /// token the active request was given.
        /// </summary>
        private CancellationTokenSource timeoutCts = new(TimeSpan.FromMinutes(2));

        public DownloadService(
            IHttpService httpService)
        {
            _httpService = httpService;

            NetworkChange.NetworkAvailabilityChanged += OnNetworkAvailabilityChanged;
        }

        public async Task DownloadAsync(string url, string destinationPath, string? checksum = null, IProgress<double>? progress = null)
        {
            timeoutCts = new(TimeSpan.FromMinutes(2));
            try
            {
                // The range 0 to long.MaxValue asks for the whole body, starting at the first
                // byte.
                var response = await _httpService.GetPartialContentAsync(url, 0, long.MaxValue, timeoutCts.Token);

                using (var responseStream = await response.Content.ReadAsStreamAsync())
                using (var fileStream = new FileStream(destinationPath, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    byte[] buffer = new byte[8192];
                    // If the server sends no Content-Length, this falls back to the stream's own
                    // length.
                    var totalBytes = response.Content.Headers.ContentLength ?? responseStream.Length;
                    // This is a double so the percentage below uses floating-point division;
                    // integer division would report 0 until the download finished.
                    double totalBytesRead = 0;
                    int bytesRead;

                    do
                    {
                        // Each read gets its own 120-second limit, separate from the request
                        // timeout.
                        var cts = new CancellationTokenSource(120000);
                        bytesRead = await responseStream.ReadAsync(buffer, cts.Token);
                        if (bytesRead == 0) break;

                        await fileStream.WriteAsync(buffer.AsMemory(0, bytesRead));
                        totalBytesRead += bytesRead;

                        // A zero total skips progress reporting, which avoids dividing by zero;
                        // otherwise 4096 of 8192 bytes reports 50.
                        if (totalBytes > 0)
                        {
                            var percentage = (totalBytesRead / totalBytes) * 100;
                            progress?.Report(percentage);

                            ProgressChanged?.Invoke(this, new CustomDownloadProgressChangedEventArgs((long)totalBytesRead, totalBytes, percentage));
                        }
                    } while (bytesRead > 0);
                }

                // The write stream is closed by this point, so the file is reopened and hashed
                // from its start.
                if (!string.IsNullOrEmpty(checksum))
                {
                    using var fileStream = File.OpenRead(destinationPath);
                    if (!_httpService.ValidateChecksum(fileStream, checksum))
                    {
                        Log.Error("Checksum validation failed for the downloaded content.");
                        ChecksumFailedEvent?.Invoke(this, EventArgs.Empty);
                        // Returning here means DownloadCompleted is not raised on a mismatch, so
                        // callers must also listen to ChecksumFailedEvent.
                        return;
                    }
                }

                DownloadCompleted?.Invoke(this, new AsyncCompletedEventArgs(null, false, null));
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error during file download");
                // Cancelled is set to true for every error, not only for cancellation, and the
                // rethrow lets the awaiting caller see the exception too.
                DownloadCompleted?.Invoke(this, new AsyncCompletedEventArgs(ex, true, null));
                throw;
            }
            finally
            {
                timeoutCts.Dispose();

                NetworkChange.NetworkAvailabilityChanged -= OnNetworkAvailabilityChanged;
            }
        }

        /// <summary>
        /// Overridable hook that raises ChecksumFailedEvent with empty arguments.
        /// </summary>
        protected virtual void OnChecksumFailed()
        {
            ChecksumFailedEvent?.Invoke(this, EventArgs.Empty);
        }
        /// <summary>
        /// Only a change to unavailable does anything; it cancels the token of the current timeout
        /// source.
        /// </summary>
        private void OnNetworkAvailabilityChanged(object? sender, NetworkAvailabilityEventArgs e)
        {
            if (!e.IsAvailable)
            {
                timeoutCts.Cancel();
            }
        }
    }
}
