// Stand-in for Prism's PrismApplication (Prism is not served): registers the types, wires the
// view models, then hands over to OnInitialized with an application-wide navigation service.
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Forms;

namespace Prism
{
    public abstract class PrismApplication : Application
    {
        protected PrismApplication()
        {
            var container = new Container(this);
            container.RegisterSingleton<IEventAggregator, EventAggregator>();
            RegisterTypes(container);
            ViewModelLocator.Factory = (view, type) => container.Resolve(type, view as Page);
            NavigationService = new PageNavigationService(container, null);
            OnInitialized();
        }

        protected INavigationService NavigationService { get; }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract void OnInitialized();
    }
}
