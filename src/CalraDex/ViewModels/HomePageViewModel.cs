/*
 * Backs the home page by loading the two product logos from embedded resources and offering two
 * commands. Installing a single product and downloading both follow the same path. Each sets the
 * static product selection and download-only flag on ProductService, then navigates to the
 * download progress page. That page's view model reads this state when it is created, so the order
 * matters. Failures are logged and leave the user on the home page.
 */
using System;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using CalraDex.Configuration;
using CalraDex.Services.Implementations;
using MivoRo.Services.Implementations;
using MivoRo.Services.Interfaces;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Serilog;

namespace CalraDex.ViewModels
{
    // Inherit from ObservableRecipient to leverage MVVM Toolkit features
    public class HomePageViewModel : ObservableRecipient, INotifyPropertyChanged
    {
        #region Observable Prop

        /// <summary>
        /// The setters raise PropertyChanged on every assignment, even for the same image, because
        /// they skip SetProperty's equality check.
        /// </summary>
        private BitmapImage _administratorLogo;

        public BitmapImage AdministratorLogo
        {
            get => _administratorLogo;
            set
            {
                _administratorLogo = value;
                OnPropertyChanged(nameof(AdministratorLogo));
            }
        }

        private BitmapImage _guardianLogo;

        public BitmapImage GuardianLogo
        {
            get => _guardianLogo;
            set
            {
                _guardianLogo = value;
                OnPropertyChanged(nameof(GuardianLogo));
            }
        }

        #endregion

        /// <summary>
        /// Receives the product name as its command parameter from the view.
        /// </summary>
        public ICommand InstallProductCommand { get; private set; }
        public ICommand DownloadProductsCommand { get; private set; }

        private readonly INavigationService _navigationService;

        /// <summary>
        /// Initializes the HomePageViewModel.
        /// </summary>
        /// <param name="navigationService">The navigation service to be used for navigating between pages.</param>
        /// <exception cref="ArgumentNullException">Thrown when the navigationService parameter is null.</exception>
        public HomePageViewModel(INavigationService navigationService)
        {
            // Resource names must match the assembly's embedded resource names exactly.
            AdministratorLogo = ImageService.LoadEmbeddedImage("CalraDex.Assets.Daltator-Administrator-Logo.png");
            GuardianLogo = ImageService.LoadEmbeddedImage("CalraDex.Assets.Daltator-Guardian-Logo.png");
            _navigationService = navigationService ?? throw new ArgumentNullException(nameof(navigationService));
            // The default value of InstallProduct's parameter does not apply here: the lambda
            // always passes the command parameter, which may be null.
            InstallProductCommand = new RelayCommand<string>(productName => this.InstallProduct(productName));
            DownloadProductsCommand = new RelayCommand(() => this.DownloadProducts());
        }

        /// <summary>
        /// Installs the specified product by navigating to the DownloadProgressPage.
        /// </summary>
        /// <param name="productKey">The key of the product to be installed.</param>
        private void InstallProduct(string productKey = "")
        {
            try
            {
                Log.Information("Initiating process for product: " + productKey);
                // Both values must be written before NavigateTo, because the progress page's view
                // model copies them in its constructor.
                ProductService.SetCurrentProduct(productKey);
                ProductService.SetDownloadOnly(false);

                // Navigation happens only when a selection remains after SetCurrentProduct;
                // otherwise the click ends after the log entry.
                if (!string.IsNullOrEmpty(ProductService.SelectedProduct))
                {
                    _navigationService.NavigateTo("DownloadProgressPage");
                }
            }
            catch (Exception ex)
            {
                // Exceptions stop here, so a failure in SetCurrentProduct or in navigation leaves
                // the home page showing.
                Log.Error(ex, "An error occurred during the installation of product: " + productKey);
            }
        }

        /// <summary>
        /// Downloads the products by navigating to the DownloadProgressPage.
        /// </summary>
        private void DownloadProducts()
        {
            try
            {
                Log.Information("Initiating Download-only process.");
                // The guardian name is set so the non-empty check below passes and the progress
                // page constructor enters its branch; with the flag true, that page queues both
                // products regardless.
                ProductService.SetCurrentProduct("Daltator Guardian");
                ProductService.SetDownloadOnly(true);

                if (!string.IsNullOrEmpty(ProductService.SelectedProduct))
                {
                    _navigationService.NavigateTo("DownloadProgressPage");
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "An error occurred navigating to the download process for Daltator Guardian.");
            }
        }
    }
}
