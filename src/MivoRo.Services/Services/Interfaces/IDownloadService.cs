/*
 * Contract for a file download that reports progress, completion and checksum mismatch through
 * events as well as through the returned task.
 */
using CalraDex.Services.Implementations;
using System.ComponentModel;

namespace MivoRo.Services.Interfaces
{
    public interface IDownloadService
    {
        Task DownloadAsync(string url, string destinationPath, string? checksum = null, IProgress<double>? progress = null);
        event EventHandler<CustomDownloadProgressChangedEventArgs> ProgressChanged;
        event EventHandler<AsyncCompletedEventArgs> DownloadCompleted;
        event EventHandler? ChecksumFailedEvent;
    }
}
