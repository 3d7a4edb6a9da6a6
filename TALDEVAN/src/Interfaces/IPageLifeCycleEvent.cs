/*
 * Contract for receiving back-button, appearing and disappearing callbacks from a page.
 */
namespace TALDEVAN.Interfaces
{
    public interface IPageLifeCycleEvent
    {
        void OnBackButtonPressed();
        void OnAppearing();
        void OnDisappearing();
    }
}
