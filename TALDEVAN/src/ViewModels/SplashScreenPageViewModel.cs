/*
 * Chooses the first real page: home when the auth service reports a signed-in user, sign-in
 * otherwise, each as a new absolute navigation stack so back does not return to the splash.
 */
using Prism.Events;
using Prism.Navigation;
using TALDEVAN.Logic.Services;

namespace TALDEVAN.ViewModels
{
    public class SplashScreenPageViewModel : ViewModelBase
    {
        private readonly IAuthService _authService;

        public SplashScreenPageViewModel(INavigationService navigationService, IEventAggregator eventAggregator, IAuthService authService) :
            base(navigationService, eventAggregator)
        {
            _authService = authService;
        }

        /// <summary>
        /// Saved credentials lead straight home; otherwise the user signs in.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            var signedIn = await _authService.IsSignedIn();
            await NavigationService.NavigateAsync(signedIn ? "/NavigationPage/HomePage" : "/NavigationPage/SignInPage");
        }
    }
}
