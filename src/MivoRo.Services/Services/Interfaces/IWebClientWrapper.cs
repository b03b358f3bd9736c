/*
 * Declares a task-based file download with WebClient-style progress and completion events.
 */
using System.ComponentModel;
using System.Net;

public interface IWebClientWrapper
{
    event DownloadProgressChangedEventHandler DownloadProgressChanged;
    event AsyncCompletedEventHandler DownloadFileCompleted;

    Task DownloadFileTaskAsync(Uri address, string fileName);
}
