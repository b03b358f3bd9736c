/*
 * Contract for the shared navigation frame, replaceable through the property or SetFrame.
 */
using System.Windows.Controls;

namespace CalraDex.Services.Interfaces
{
    public interface INavigationFrameHolder
    {
        Frame NavigationFrame { get; set; }

        void SetFrame(Frame frame);
    }
}
