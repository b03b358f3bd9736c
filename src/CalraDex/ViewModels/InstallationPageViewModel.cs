/*
 * Drives the installation page. The start command launches the installer path taken from
 * ProductService through the shell, disables its button and waits for the process to exit; the
 * exit handler then sets status text and buttons on the UI thread. The same command returns to the
 * home page once installation has succeeded, or straight away in download-only mode. Each bound
 * property raises PropertyChanged on every set, even when the value is unchanged.
 */
using CalraDex.Services.Interfaces;
using MivoRo.Services.Implementations;
using MivoRo.Services.Interfaces;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Serilog;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;

namespace CalraDex.ViewModels
{
    public class InstallationPageViewModel : ObservableRecipient
    {
        private readonly INavigationService _navigationService;
        /// <summary>
        /// Captured once at construction, so a later change to ProductService.InstallerPath does
        /// not reach this instance.
        /// </summary>
        private readonly string installerPath;
        /// <summary>
        /// Set only after an exit code of 0. From then on StartInstall navigates home instead of
        /// launching the installer again.
        /// </summary>
        public bool isInstallationSuccessful;
        public ICommand StartInstallCommand { get; private set; }
        public ICommand NavigateBackToHomePageCommand { get; private set; }
        private string _txtInstallationStatusText = "Waiting for install...";
        private string _btnStartInstallText = "Start Install";
        private bool _btnStartInstallIsEnabled = true;
        /// <summary>
        /// Stays hidden until an installation fails; the button then offers a way home beside the
        /// retry.
        /// </summary>
        private Visibility _btnNavigateBackToHomePageVisibility = Visibility.Hidden;
        public int InstallerExitCode { get; set; }

        public InstallationPageViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService ?? throw new ArgumentNullException(nameof(navigationService));
            installerPath = ProductService.InstallerPath;

            StartInstallCommand = new RelayCommand(() => StartInstall());
            NavigateBackToHomePageCommand = new RelayCommand(() => NavigateBackToHomePage());
        }

        public string TxtInstallationStatusText
        {
            get => _txtInstallationStatusText;
            set
            {
                _txtInstallationStatusText = value;
                OnPropertyChanged(nameof(TxtInstallationStatusText));
            }
        }

        public string BtnStartInstallText
        {
            get => _btnStartInstallText;
            set
            {
                _btnStartInstallText = value;
                OnPropertyChanged(nameof(BtnStartInstallText));
            }
        }

        public bool BtnStartInstallIsEnabled
        {
            get => _btnStartInstallIsEnabled;
            set
            {
                _btnStartInstallIsEnabled = value;
                OnPropertyChanged(nameof(BtnStartInstallIsEnabled));
            }
        }

        public Visibility BtnNavigateBackToHomePageVisibility
        {
            get => _btnNavigateBackToHomePageVisibility;
            set
            {
                _btnNavigateBackToHomePageVisibility = value;
                OnPropertyChanged(nameof(BtnNavigateBackToHomePageVisibility));
            }
        }

        private void StartInstall()
        {
            // In download-only mode the installer is not launched; the button just returns home.
            if (isInstallationSuccessful || ProductService.DownloadOnly)
            {
                Log.Information("Returning to Home Page.");
                _navigationService.NavigateTo("HomePage");
                return;
            }

            try
            {
                // UseShellExecute hands the file to the shell to open, instead of starting it
                // directly as an executable.
                var p = new Process
                {
                    StartInfo = new ProcessStartInfo
                    {
                        FileName = installerPath,
                        UseShellExecute = true
                    },
                };
                p.Start();
                Log.Information($"Starting installation for product: {ProductService.SelectedProduct}.");

                TxtInstallationStatusText = "Installer started! Follow the prompts to complete the installation.";
                // Disabled while the installer runs so a second click cannot launch another copy;
                // the exit handler turns it back on.
                BtnStartInstallIsEnabled = false;

                // Exited is raised only when EnableRaisingEvents is true.
                p.EnableRaisingEvents = true;
                p.Exited += InstallerProcess_Exited;
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
                TxtInstallationStatusText = $"Error starting installer. Please restart application.";
                MessageBox.Show($"An error occurred: {ex.Message}");
            }
        }

        /// <summary>
        /// Runs on a background thread when the installer exits. The exit code is read here, and
        /// every property change is marshalled to the UI thread through the dispatcher.
        /// </summary>
        private void InstallerProcess_Exited(object sender, EventArgs e)
        {
            var p = (Process)sender;
            InstallerExitCode = p.ExitCode;

            Application.Current.Dispatcher.Invoke(() =>
            {
                // Only exit code 0 counts as success, and the start button turns into "Back to
                // Home". Any other code, say 2, shows "Installation failed with code: 2." and
                // offers a retry plus the back button.
                if (InstallerExitCode == 0)
                {
                    isInstallationSuccessful = true;
                    TxtInstallationStatusText = $"Installation completed!";
                    BtnStartInstallText = $"Back to Home";
                    BtnNavigateBackToHomePageVisibility = Visibility.Hidden;
                }
                else
                {
                    Log.Information($"Installation failed for product: {ProductService.SelectedProduct} | Error code: {InstallerExitCode}.");
                    TxtInstallationStatusText = $"Installation failed with code: {InstallerExitCode}.";
                    BtnStartInstallText = $"Retry Install";
                    BtnNavigateBackToHomePageVisibility = Visibility.Visible;
                }
                // Re-enabled in both branches, so the user can go home after success or retry
                // after failure.
                BtnStartInstallIsEnabled = true;
            });
        }

        private void NavigateBackToHomePage()
        {
            Log.Information("Returning to Home Page.");
            _navigationService.NavigateTo("HomePage");
        }
    }
}
