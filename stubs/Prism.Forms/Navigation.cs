// Stand-in for Prism.Navigation (Prism is not served): navigation by page name ("HomePage",
// "/NavigationPage/SignInPage", "FunctionDetailsPage?bookingId=1&functionId=2") as Prism does it:
// a leading "/" replaces the main page, otherwise the pages are pushed; the target's view model
// gets OnNavigatedTo with the query's values as strings, and so does the page gone back to
// (by GoBackAsync or the back button).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Ioc;
using Xamarin.Forms;

namespace Prism.Navigation
{
    public interface INavigationParameters
    {
        object this[string key] { get; }

        bool ContainsKey(string key);
    }

    public class NavigationParameters : Dictionary<string, object>, INavigationParameters
    {
        public NavigationParameters(string query = null)
        {
            foreach (var pair in (query ?? "").Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                var kv = pair.Split('=', 2);
                this[Uri.UnescapeDataString(kv[0])] = kv.Length > 1 ? Uri.UnescapeDataString(kv[1]) : null;
            }
        }

        object INavigationParameters.this[string key] => TryGetValue(key, out var value) ? value : null;
    }

    public interface INavigationAware
    {
        void OnNavigatedTo(INavigationParameters parameters);
    }

    public interface INavigationService
    {
        Task NavigateAsync(string name);

        Task GoBackAsync();
    }

    class PageNavigationService : INavigationService
    {
        readonly Container _container;
        readonly Page _page;

        public PageNavigationService(Container container, Page page)
        {
            _container = container;
            _page = page;
        }

        public async Task NavigateAsync(string name)
        {
            var uri = name.Split('?', 2);
            var pages = uri[0].Split('/', StringSplitOptions.RemoveEmptyEntries).Select(_container.CreatePage).ToList();
            if (name.StartsWith("/") || _page == null)
            {
                var root = pages[0];
                foreach (var page in pages.Skip(1))
                {
                    await root.Navigation.PushAsync(page);
                }
                _container.Application.MainPage = root;
            }
            else
            {
                foreach (var page in pages)
                {
                    await _page.Navigation.PushAsync(page);
                }
            }
            (pages.Last().BindingContext as INavigationAware)?.OnNavigatedTo(new NavigationParameters(uri.ElementAtOrDefault(1)));
        }

        public Task GoBackAsync() => _page.Navigation.PopAsync();
    }
}
