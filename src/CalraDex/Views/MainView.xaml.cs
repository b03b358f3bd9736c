/*
 * Main window that shows the assembly version in its title and places the frame from the shared
 * frame holder in its content area. It navigates to the home page once loaded.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using CalraDex.Services.Interfaces;
using CalraDex.ViewModels;
using MivoRo.Services.Interfaces;

namespace CalraDex.Views
{
    public partial class MainView : Window
    {
        private readonly MainViewModel _viewModel;
        private readonly INavigationService _navigationService;
        private readonly INavigationFrameHolder _frameHolder;

        public MainView(INavigationFrameHolder frameHolder, MainViewModel viewModel, INavigationService navigationService)
        {
            InitializeComponent();

            var version = Assembly.GetExecutingAssembly().GetName().Version;
            if (version != null)
                Title = $"CalraDex - v{version.Major}.{version.Minor}.{version.Build}.{version.Revision}";

            _frameHolder = frameHolder;
            _viewModel = viewModel;
            _navigationService = navigationService;

            DataContext = _viewModel;

            // Ensure the frame holder provides a NavigationFrame
            _frameHolder.NavigationFrame ??= new Frame { NavigationUIVisibility = NavigationUIVisibility.Hidden };

            NavigationFrame.Content = _frameHolder.NavigationFrame;

            this.Loaded += OnMainViewLoaded;
        }

        /// <summary>
        /// Navigation waits for Loaded, so the frame is already part of the shown window when the
        /// home page is placed in it.
        /// </summary>
        private void OnMainViewLoaded(object sender, RoutedEventArgs e)
        {
            // Navigate using the service
            _navigationService.NavigateTo("HomePage");
        }
    }
}
