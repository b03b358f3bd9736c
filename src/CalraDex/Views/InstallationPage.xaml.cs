using System.Windows;
using System.Windows.Controls;
using CalraDex.ViewModels;
using MivoRo.Services.Interfaces;

namespace CalraDex.Views
{
    /// <summary>
    /// Interaction logic for InstallationPage.xaml
    /// </summary>
    public partial class InstallationPage : Page
    {
        // Property to retrieve the ViewModel
        public InstallationPageViewModel? ViewModel => this.DataContext as InstallationPageViewModel;

        /// <summary>
        /// The `!` hides a null service. The view model then receives null if INavigationService is
        /// unregistered.
        /// </summary>
        public InstallationPage()
        {
            this.InitializeComponent();

            // Ensure the page resolves its ViewModel from the service container
            if (App.Current is App app)
            {
                if (app.Container is not null)
                {
                    this.DataContext = new InstallationPageViewModel(
                        (INavigationService)app.Container.GetService(typeof(INavigationService))!);
                }
            }

            this.Loaded += this.OnPageLoaded;
        }

        /// <summary>
        /// The install starts automatically once the page is in the visual tree.
        /// </summary>
        private void OnPageLoaded(object sender, RoutedEventArgs e)
        {
            // Trigger the StartInstallCommand
            ViewModel?.StartInstallCommand.Execute(null);
        }
    }
}
