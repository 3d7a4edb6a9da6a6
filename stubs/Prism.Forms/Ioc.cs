// Stand-in for Prism.Ioc (Prism is not served): registrations by type and page name, and
// constructor injection; each view model gets a navigation service of its own page.
using System;
using System.Collections.Generic;
using System.Linq;
using Prism.Navigation;
using Xamarin.Forms;

namespace Prism.Ioc
{
    /// <summary>
    /// Only two registration methods here; Prism's IContainerRegistry also offers Register,
    /// RegisterInstance and more.
    /// </summary>
    public interface IContainerRegistry
    {
        void RegisterSingleton<TFrom, TTo>() where TTo : TFrom;

        void RegisterForNavigation<TView>() where TView : Page;
    }

    class Container : IContainerRegistry
    {
        readonly Dictionary<Type, Type> _types = new Dictionary<Type, Type>();
        readonly Dictionary<Type, object> _singletons = new Dictionary<Type, object>();
        readonly Dictionary<string, Type> _pages = new Dictionary<string, Type>();

        public Container(Application application)
        {
            Application = application;
        }

        public Application Application { get; }

        public void RegisterSingleton<TFrom, TTo>() where TTo : TFrom
        {
            _types[typeof(TFrom)] = typeof(TTo);
            _singletons[typeof(TFrom)] = null;
        }

        public void RegisterForNavigation<TView>() where TView : Page => _pages[typeof(TView).Name] = typeof(TView);

        public Page CreatePage(string name)
        {
            var page = (Page)Activator.CreateInstance(_pages[name]);
            if (page is NavigationPage navigation)
            {
                navigation.Popped += (s, e) => (navigation.CurrentPage.BindingContext as INavigationAware)?.OnNavigatedTo(new NavigationParameters());
            }
            return page;
        }

        public object Resolve(Type type, Page page)
        {
            if (type == typeof(INavigationService))
            {
                return new PageNavigationService(this, page);
            }
            if (_singletons.TryGetValue(type, out var single) && single != null)
            {
                return single;
            }
            var ctor = (_types.TryGetValue(type, out var to) ? to : type).GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
            var made = ctor.Invoke(ctor.GetParameters().Select(p => Resolve(p.ParameterType, page)).ToArray());
            if (_singletons.ContainsKey(type))
            {
                _singletons[type] = made;
            }
            return made;
        }
    }
}
