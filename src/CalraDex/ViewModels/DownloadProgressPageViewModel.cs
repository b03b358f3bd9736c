/*
 * Runs one or more product downloads in sequence for the progress page. The constructor reads the
 * static selection on ProductService, which the home page sets before navigating here. It queues
 * either that one product or, in download-only mode, both products. Each StartDownloadAsync run
 * dequeues a name, looks up its manifest URL in configuration, fetches the product's source and
 * checksum, and downloads into a folder beside the executable. The shared download service's
 * completion event then starts the next queued item or, once the queue is empty, navigates to the
 * installation page; progress updates and error messages are handled on the UI thread.
 */
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using CalraDex.Configuration;
using CalraDex.Models;
using CalraDex.Services.Implementations;
using MivoRo.Services.Interfaces;
using Serilog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using MivoRo.Services.Implementations;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CalraDex.Services.Interfaces;

namespace CalraDex.ViewModels
{
    public class DownloadProgressPageViewModel : ObservableRecipient
    {
        private readonly IProductService _productService;
        private readonly IDownloadService _downloadService;
        private readonly INavigationService _navigationService;

        public ICommand StartDownloadCommand { get; private set; }
        public event EventHandler? ChecksumFailedEventInViewModel;
        /// <summary>
        /// Names still to download, in order; StartDownloadAsync removes one per run and the
        /// completion handler checks what is left.
        /// </summary>
        private readonly Queue<string> _productsToDownload = new();

        #region Observable Prop

        private double? _downloadProgress;

        public double? DownloadProgress
        {
            get => _downloadProgress;
            set => SetProperty(ref _downloadProgress, value);
        }

        private string? _txtProductNameText;

        public string? TxtProductNameText
        {
            get => _txtProductNameText;
            set => SetProperty(ref _txtProductNameText, value);
        }

        private BitmapImage? _selectedProductImage;

        public BitmapImage? SelectedProductImage
        {
            get => _selectedProductImage;
            set => SetProperty(ref _selectedProductImage, value);
        }

        #endregion

        public DownloadProgressPageViewModel(
            IProductService productService,
            IDownloadService downloadService,
            INavigationService navigationService)
        {

            // ProductService.SelectedProduct is static, so this depends on the home page setting
            // it before navigation. When it is empty, the queue stays empty and no checksum
            // handler is attached; the first Dequeue in StartDownloadAsync then throws and ends in
            // the error message.
            if (!string.IsNullOrEmpty(ProductService.SelectedProduct))
            {
                TxtProductNameText = ProductService.SelectedProduct;

                // Both branches queue the selected name; only the logo differs, and
                // StartDownloadAsync picks the logo again for each item anyway.
                if (TxtProductNameText == "Daltator Administrator")
                {
                    SelectedProductImage = ImageService.LoadEmbeddedImage("CalraDex.Assets.Daltator-Administrator-Logo.png");
                    _productsToDownload.Enqueue(this.TxtProductNameText);
                }
                else
                {
                    SelectedProductImage = ImageService.LoadEmbeddedImage("CalraDex.Assets.Daltator-Guardian-Logo.png");
                    _productsToDownload.Enqueue(this.TxtProductNameText);
                }

                // Download-only mode discards the selection and queues both products, the guardian
                // one first, so the page downloads two files before moving on.
                if (ProductService.DownloadOnly)
                {
                    _productsToDownload.Clear();
                    _productsToDownload.Enqueue("Daltator Guardian");
                    _productsToDownload.Enqueue("Daltator Administrator");
                }

                // Checksum failures from the service reach the page only through
                // ChecksumFailedEventInViewModel, and only when this branch ran.
                downloadService.ChecksumFailedEvent += this.DownloadService_ChecksumFailedEvent;
            }

            _productService = productService ?? throw new ArgumentNullException(nameof(productService));
            _downloadService = downloadService ?? throw new ArgumentNullException(nameof(downloadService)); 
            // These handlers stay attached to the singleton download service; the completion
            // handler is what drives the rest of the queue.
            _downloadService.ProgressChanged += this.DownloadService_ProgressChanged;
            _downloadService.DownloadCompleted += this.DownloadService_DownloadCompleted;
            _navigationService = navigationService ?? throw new ArgumentNullException(nameof(navigationService));
            // The async lambda returns to the caller at its first await; StartDownloadAsync
            // catches its own exceptions, so none escape through the command.
            StartDownloadCommand = new RelayCommand(async () => await this.StartDownloadAsync());
        }

        private async Task StartDownloadAsync()
        {
            try
            {
                // Setting the static selection first keeps the log lines, the error message and
                // the completion handler naming the item now in progress. Dequeue on an empty
                // queue throws InvalidOperationException, which the catch below handles.
                ProductService.SelectedProduct = _productsToDownload.Dequeue();

                Log.Information("Downloading product: " + ProductService.SelectedProduct + ".");
                TxtProductNameText = ProductService.SelectedProduct;
                SelectedProductImage = ProductService.SelectedProduct == "Daltator Administrator"
                    ? ImageService.LoadEmbeddedImage("CalraDex.Assets.Daltator-Administrator-Logo.png")
                    : ImageService.LoadEmbeddedImage("CalraDex.Assets.Daltator-Guardian-Logo.png");

                // Step 1: Get the latest product details
                var manifestUrl = this.GetManifestUrlForProduct(ProductService.SelectedProduct);
                // A product missing from the metadata yields a null URL that is still passed on.
                // The saved file name is the last path segment of the source, so a source ending
                // in /files/setup.exe is saved as setup.exe.
                var productData = await _productService.GetCurrentProduct(manifestUrl!);

                // Extract the filename directly from the URL
                var fileName = Path.GetFileName(productData.Source) ?? "";

                // Step 2: Determine the correct path for downloading the file
                var mainModule = Process.GetCurrentProcess().MainModule;
                // MainModule can be null, and the download folder is derived from the executable's
                // path, so without it there is nowhere to save.
                if (mainModule == null)
                {
                    throw new Exception("Cannot determine the executable directory.");
                }

                var exeDirectory = Path.GetDirectoryName(mainModule.FileName);
                // Files go into a CalraDex Files folder beside the running executable, which
                // CreateDirectory makes on first use.
                var downloadsDirectory = Path.Combine(exeDirectory!, "CalraDex Files");

                // Ensure the directory exists
                if (!Directory.Exists(downloadsDirectory))
                {
                    Directory.CreateDirectory(downloadsDirectory);
                }

                // Combine the directory with the correct filename
                var downloadPath = Path.Join(downloadsDirectory, fileName);
                // The path is stored on the static product service for each item as it starts,
                // before any bytes are fetched.
                ProductService.SetInstallerPath(downloadPath);

                // Step 3: Start the download
                await _downloadService.DownloadAsync(
                    productData.Source,   // URL to download from
                    downloadPath,        // Local file path
                    productData.Checksum, // Expected checksum
                    null);               // No progress reporting via IProgress (using event instead)
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
                // A null SynchronizationContext means this code is not on the WPF UI thread. The
                // message box and navigation are then posted to the dispatcher at Send priority
                // and awaited until they have run.
                if (SynchronizationContext.Current == null)
                {
                    await Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(ShowLoadingError));
                }
                else
                {
                    ShowLoadingError();
                }
            }
        }

        /// <summary>
        /// Name comparison ignores case, and the first match wins if names repeat; null comes back
        /// when the metadata or a match is missing.
        /// </summary>
        public string? GetManifestUrlForProduct(string productName)
        {
            IEnumerable<ProductMetadataItem> productMetadata = ConfigurationUtils.GetProductMetadata();
            if (productMetadata == null)
            {
                return null;
            }

            return productMetadata.FirstOrDefault(p => StringComparer.OrdinalIgnoreCase.Equals(productName, p.Name))?.Url;
        }

        /// <summary>
        /// Progress events may arrive off the UI thread. In that case the bound property is set
        /// through the dispatcher asynchronously, so the handler returns before the value changes.
        /// </summary>
        private void DownloadService_ProgressChanged(object? sender, CustomDownloadProgressChangedEventArgs e)
        {
            if (SynchronizationContext.Current == null)
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(() =>
                {
                    this.DownloadProgress = e.ProgressPercentage;
                }));
                return;
            }

            this.DownloadProgress = e.ProgressPercentage;
        }

        /// <summary>
        /// async void matches the event signature; awaiting StartDownloadAsync here is fine because
        /// that method catches its own exceptions. Errors and cancellations are only logged: the
        /// queue is not advanced and no navigation happens.
        /// </summary>
        private async void DownloadService_DownloadCompleted(object? sender, AsyncCompletedEventArgs e)
        {
            // Check if the operation was cancelled or failed
            if (e.Error != null)
            {
                Log.Error(e.Error.ToString());
            }
            else if (e.Cancelled)
            {
                Log.Error(e.Cancelled.ToString());
            }
            else
            {
                // If we have more files (products) to download, start the next download
                Log.Information("Download complete for product: " + ProductService.SelectedProduct + ".");

                // Each successful completion starts the next item from inside this handler. A
                // two-product run chains: the first completes, the second starts, the second
                // completes, and then, with the queue empty, the installation page is opened
                // synchronously on the dispatcher.
                if (_productsToDownload.Count > 0)
                {
                    // Start the next file download
                    await this.StartDownloadAsync();
                }
                else
                    // Navigate to installation page only after all files are downloaded
                    Application.Current.Dispatcher.Invoke((() => { _navigationService.NavigateTo("InstallationPage"); }));
            }
        }

        /// <summary>
        /// Re-raises with this view model as sender, so the page subscribes here rather than to the
        /// service.
        /// </summary>
        private void DownloadService_ChecksumFailedEvent(object? sender, EventArgs e)
        {
            this.ChecksumFailedEventInViewModel?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Must run on the UI thread, which both callers in StartDownloadAsync ensure; after the
        /// message the user is sent back to the home page.
        /// </summary>
        private void ShowLoadingError()
        {
            MessageBox.Show("Error: Download Failed\n" +

                            $"Reason: Unable to download the latest version of {ProductService.SelectedProduct} from the repository after multiple attempts.\n\n" +
                            "Possible Solutions:\n" +
                            "1. Check your network connection and try again.\n" +
                            "2. Contact Daltator Support at https://support.installer.example/.",
                            "Download Error",
                            MessageBoxButton.OK,
                            MessageBoxImage.Error);
            _navigationService.NavigateTo("HomePage");
        }
    }
}
