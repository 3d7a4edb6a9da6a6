/*
 * Signs the user in from the sign-in page. Company and Login are bound properties, and the
 * password reaches SignInCommand only as its parameter, so it is not kept in a field. On success
 * the home page opens; on failure the exception's message is shown in an alert and the user stays
 * on the page.
 */
using System;
using Acr.UserDialogs;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using TALDEVAN.Logic.Services;

namespace TALDEVAN.ViewModels
{
    public class SignInPageViewModel : ViewModelBase
    {
        private readonly IAuthService _authService;
        private string _company;
        private string _login;

        public SignInPageViewModel(INavigationService navigationService, IEventAggregator eventAggregator, IAuthService authService) :
            base(navigationService, eventAggregator)
        {
            _authService = authService;
            Title = "Sign In";
            SignInCommand = new DelegateCommand<string>(SignIn);
        }

        public string Company
        {
            get => _company;
            set => SetProperty(ref _company, value);
        }

        public string Login
        {
            get => _login;
            set => SetProperty(ref _login, value);
        }

        /// <summary>
        /// Its parameter is the password box's text.
        /// </summary>
        public DelegateCommand<string> SignInCommand { get; }

        private async void SignIn(string password)
        {
            // A second tap while signing in is ignored. IsBusy is reset in finally, so the command
            // works again after either outcome.
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;
            UserDialogs.Instance.ShowLoading("Signing in...");
            try
            {
                await _authService.SignIn(Company, Login, password);
                UserDialogs.Instance.HideLoading();
                // The leading slash makes Prism start a new navigation stack, so back does not
                // return to the sign-in page.
                await NavigationService.NavigateAsync("/NavigationPage/HomePage");
            }
            catch (Exception e)
            {
                // The server's refusal comes as the exception's message.
                UserDialogs.Instance.HideLoading();
                await UserDialogs.Instance.AlertAsync(e.Message, "Sign in failed");
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
