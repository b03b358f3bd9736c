/*
 * Wraps the shared frame so navigation code can move between pages without holding a Frame itself.
 * Every call reads the holder's current frame, so a frame swapped in later is used at once.
 */
using CalraDex.Services.Interfaces;

namespace CalraDex.Adapters
{
    public class FrameNavigationAdapter : IFrameNavigation
    {
        private readonly INavigationFrameHolder _frameHolder;

        public FrameNavigationAdapter(INavigationFrameHolder frameHolder)
        {
            _frameHolder = frameHolder;
        }

        public bool Navigate(object content)
        {
            return _frameHolder.NavigationFrame.Navigate(content);
        }

        public bool CanGoBack => _frameHolder.NavigationFrame.CanGoBack;

        /// <summary>
        /// CanGoBack is checked first, so calling this with an empty back stack does nothing
        /// instead of reaching the frame.
        /// </summary>
        public void GoBack()
        {
            if (CanGoBack)
            {
                _frameHolder.NavigationFrame.GoBack();
            }
        }
    }

    public interface IFrameNavigation
    {
        bool Navigate(object content);
        bool CanGoBack { get; }
        void GoBack();
    }
}
