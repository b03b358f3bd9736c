/*
 * Maps string keys to view types and navigates forward or back.
 */
namespace MivoRo.Services.Interfaces
{
    public interface INavigationService
    {
        void RegisterView(string key, System.Type viewType);
        void NavigateTo(string viewName);
        void GoBack();
    }
}
