// Stand-in for Acr.UserDialogs (not served): the loading note is printed, alerts are the main
// page's own Forms alert (printed when there is no page).
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        void ShowLoading(string title);

        void HideLoading();

        Task AlertAsync(string message, string title);
    }

    public class UserDialogs : IUserDialogs
    {
        public static IUserDialogs Instance { get; } = new UserDialogs();

        public void ShowLoading(string title) => Console.WriteLine($"[loading] {title}");

        public void HideLoading()
        {
        }

        public Task AlertAsync(string message, string title)
        {
            var page = Application.Current?.MainPage;
            if (page == null)
            {
                Console.WriteLine($"[alert] {title}: {message}");
                return Task.CompletedTask;
            }
            return page.DisplayAlert(title, message, "OK");
        }
    }
}
