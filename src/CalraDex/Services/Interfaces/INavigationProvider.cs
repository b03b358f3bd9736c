/*
 * Read-only access to a navigation Frame, with no way to replace it.
 */
using System.Windows.Controls;

namespace MivoRo.Services.Interfaces
{
    public interface INavigationProvider
    {
        Frame NavigationFrame { get; }
    }
}
