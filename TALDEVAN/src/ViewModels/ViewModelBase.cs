using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;

namespace TALDEVAN.ViewModels
{
    /// <summary>
    /// Base of the bookings viewer's view models: the page's navigation, its title, the busy flag
    /// and the bottom bar's commands (page by name, refresh).
    /// </summary>
    public class ViewModelBase : BindableBase, INavigationAware
    {
        private string _title;
        private bool _isBusy;

        public ViewModelBase(INavigationService navigationService, IEventAggregator eventAggregator)
        {
            NavigationService = navigationService;
            NavigateToPageCommand = new DelegateCommand<string>(async name => await NavigationService.NavigateAsync(name));
            UpdateCommand = new DelegateCommand(Update);
        }

        protected INavigationService NavigationService { get; }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }

        public DelegateCommand<string> NavigateToPageCommand { get; }

        public DelegateCommand UpdateCommand { get; }

        public virtual void OnNavigatedTo(INavigationParameters parameters)
        {
        }

        protected virtual void Update()
        {
        }
    }
}
