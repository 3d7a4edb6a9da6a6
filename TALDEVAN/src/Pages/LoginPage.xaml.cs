/*
 * Runs a login screen's code-behind. On appearing it clears the view model's login progress, waits
 * half a second, then subscribes to authentication progress messages and copies each progress
 * value into the view model. Disappearing unsubscribes. The reset-password and back buttons
 * navigate through NavigationService, and back pops the modal stack first when it holds pages.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TALDEVAN.Framework;
using TALDEVAN.i18n;
using TALDEVAN.Services;
using TALDEVAN.Services.WebApi;
using TALDEVAN.Tools;

namespace TALDEVAN.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : LoginPageXaml
    {
        public LoginPage()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            ViewModel.LoginProgress = null;

            // Progress messages sent during this 500 ms wait come before the subscription, so they
            // never reach the view model.
            await Task.Delay(500);
            TaskHelper.RunSafe(() =>
                MessagingCenter.Subscribe<AuthenticationService>(this, MessageKeys.UserAuthenticationProgress,
                    vm => ViewModel.LoginProgress = vm.AuthenticationProgress));
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            MessagingCenter.Unsubscribe<AuthenticationService>(this, MessageKeys.UserAuthenticationProgress);
        }

        private async void OnResetPasswordClicked(object sender, EventArgs args)
        {
            var ret = await DisplayAlert(
                ESPResource.loginPageResetPasswordText,
                ESPResource.loginPagePasswordForgotAlert,
                ESPResource.yes,
                ESPResource.no);
            // The reset page opens only when the user picks yes.
            if (ret)
            {
                await NavigationService.Instance.PushModalAsync(NavigationPageKey.ResetPasswordPage);
            }
        }

        private async void OnBackClicked(object sender, EventArgs args)
        {
            // A null modal stack counts as empty, so navigation falls back to popping the regular
            // stack.
            if ((NavigationService.Instance.ModalStack?.Count ?? 0) > 0)
            {
                await NavigationService.Instance.PopModalAsync();
            }
            else
            {
                await NavigationService.Instance.PopAsync();
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning false lets the platform handle the hardware back press as it normally
            // would.
            return false;
        }

        private void BackClicked(object sender, EventArgs e)
        {
            OnBackClicked(sender, e);
        }
    }
}
