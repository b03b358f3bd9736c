/*
 * Code-behind for the download progress page. The constructor creates its view model directly from
 * services in the application's container. The Loaded handler subscribes to checksum failures and
 * runs the start command, so the first download begins as soon as the page is loaded. A checksum
 * failure reported by the view model shows an explanatory message box.
 */
using System.Windows;
using System.Windows.Controls;
using CalraDex.ViewModels;
using MivoRo.Services.Interfaces;
using Microsoft.Extensions.DependencyInjection;

namespace CalraDex.Views
{
    /// <summary>
    /// Interaction logic for DownloadProgressPage.xaml
    /// </summary>
    public partial class DownloadProgressPage : Page
    {
        // Property to retrieve the ViewModel
        public DownloadProgressPageViewModel? ViewModel => this.DataContext as DownloadProgressPageViewModel;

        /// <summary>
        /// DataContext stays null when Application.Current is not this App; ViewModel then returns
        /// null, and Loaded only attaches nothing and runs nothing.
        /// </summary>
        public DownloadProgressPage()
        {
            this.InitializeComponent();

            // Ensure the page resolves its ViewModel from the service container
            if (Application.Current is App app)
            {
                // Each page instance gets a fresh view model, so the download queue is rebuilt
                // from the static product selection every time the page is created.
                this.DataContext = new DownloadProgressPageViewModel(
                    app.Container.GetService<IProductService>(),
                    app.Container.GetService<IDownloadService>(),
                    app.Container.GetService<INavigationService>()
                );
            }

            this.Loaded += this.OnPageLoaded;
        }

        /// <summary>
        /// Loaded can fire again if the page leaves and re-enters the visual tree. Each time, the
        /// handler is attached once more and the command runs again, taking the next queued
        /// product.
        /// </summary>
        private void OnPageLoaded(object sender, RoutedEventArgs e)
        {
            // Attach ChecksumFailedEvent handler
            if (this.DataContext is DownloadProgressPageViewModel viewModel)
            {
                viewModel.ChecksumFailedEventInViewModel += this.ViewModel_ChecksumFailedEventInViewModel;
            }
            // Trigger the StartDownloadCommand
            ViewModel?.StartDownloadCommand.Execute(null);
        }

        private void ViewModel_ChecksumFailedEventInViewModel(object? sender, System.EventArgs e)
        {
            MessageBox.Show("We encountered a problem verifying the integrity of the file required for installation.\n\n" +
                            "Possible causes:\n" +
                            "- Temporary network issue\n" +
                            "- Unexpected change in the installation file\n\n" +
                            "What you can do:\n" +
                            "1. Retry the Installation: Close the installer and try again after a few minutes.\n" +
                            "2. Check your Internet Connection: Ensure it's stable and reliable.\n" +
                            "3. Report the Issue: Contact us at support@installer.example or use the 'Report Issue' button.",
                            "Installation Error",
                            MessageBoxButton.OK,
                            MessageBoxImage.Error);
        }
    }
}
