/*
 * Maps string keys to view types and navigates by key. RegisterView fills the table, NavigateTo
 * creates a fresh view of the registered type and hands it to the frame adapter, and GoBack defers
 * to the adapter's history.
 */
using CalraDex.Adapters;
using MivoRo.Services.Interfaces;
using Serilog;

namespace CalraDex.Services.Implementations
{
    public class NavigationService : INavigationService
    {
        private readonly IFrameNavigation _frameNavigation;
        private readonly Dictionary<string, Type> _views;

        public NavigationService(IFrameNavigation frameNavigation)
        {
            _frameNavigation = frameNavigation;
            _views = new Dictionary<string, Type>();
        }

        public void RegisterView(string key, Type viewType)
        {
            // Registering an existing key replaces the earlier type.
            _views[key] = viewType;
        }

        public void NavigateTo(string viewKey)
        {
            // An unregistered key is ignored without a log entry. A type lacking a public
            // parameterless constructor, or one whose constructor throws, is caught and logged.
            if (_views.TryGetValue(viewKey, out Type viewType))
            {
                try
                {
                    _frameNavigation.Navigate(Activator.CreateInstance(viewType));
                }
                catch (Exception ex)
                {
                    Log.Error(ex.Message);
                }
            }
        }

        public void GoBack()
        {
            if (_frameNavigation.CanGoBack)
            {
                _frameNavigation.GoBack();
            }
        }
    }
}
