/*
 * Immutable progress snapshot that DownloadService raises for each chunk written when the total
 * size is known. It carries the bytes so far, the total bytes and a 0 to 100 percentage.
 */
namespace CalraDex.Services.Implementations
{
    public class CustomDownloadProgressChangedEventArgs : EventArgs
    {
        public CustomDownloadProgressChangedEventArgs(long totalBytesRead, long totalBytes, double percentage)
        {
            TotalBytesRead = totalBytesRead;
            TotalBytes = totalBytes;
            ProgressPercentage = percentage;
        }

        public long TotalBytesRead { get; }
        public long TotalBytes { get; }
        public double ProgressPercentage { get; }
    }
}
