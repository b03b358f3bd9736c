/*
 * Keeps the single Frame that navigation goes through. The constructor supplies a Frame with its
 * built-in navigation bar hidden, and SetFrame replaces it; later readers of NavigationFrame then
 * get the new frame.
 */
using CalraDex.Services.Interfaces;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace CalraDex.Services.Implementations
{
    public class NavigationFrameHolder : INavigationFrameHolder
    {
        public Frame NavigationFrame { get; set; }

        public NavigationFrameHolder()
        {
            NavigationFrame = new Frame();
            NavigationFrame.NavigationUIVisibility = NavigationUIVisibility.Hidden;
        }

        public void SetFrame(Frame frame)
        {
            NavigationFrame = frame;
        }
    }
}
