/*
 * Code-behind for the home page. It gets its view model from the caller or, with the parameterless
 * constructor, builds one from the navigation service in the application's container. Clicked
 * hyperlinks open in the system's default handler.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using CalraDex.ViewModels;

namespace CalraDex.Views
{
    /// <summary>
    /// Interaction logic for HomePage.xaml
    /// </summary>
    public partial class HomePage : Page
    {
        public HomePage()
        {
            this.InitializeComponent();

            // If the container is missing or has no navigation service, DataContext stays unset
            // and the page's bindings have no source.
            if (Application.Current is App app && app.Container is not null 
                                   && app.Container.GetService(typeof(MivoRo.Services.Interfaces.INavigationService))
                                   is MivoRo.Services.Interfaces.INavigationService navigationService)
            {
                this.DataContext = new HomePageViewModel(navigationService);
            }
        }

        public HomePage(HomePageViewModel viewModel)
            : base()
        {
            this.InitializeComponent();
            this.DataContext = viewModel;
        }

        /// <summary>
        /// UseShellExecute lets the shell choose the program for the URI, and marking the event
        /// handled keeps the hosting frame from navigating to the link itself.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri)
            {
                UseShellExecute = true
            });
            e.Handled = true;
        }
    }
}
