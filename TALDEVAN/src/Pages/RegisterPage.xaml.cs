/*
 * Code-behind for the registration page. It validates the phone number and password entries on
 * every keystroke and enables the scan button only when they pass and the app is online. On first
 * appearance it hands this page's navigation to the shared navigation service. Tap handlers open
 * external pages, toggle agreement or switch to the existing-user login flow.
 */
using TALDEVAN.Framework;
using TALDEVAN.Services;
using TALDEVAN.Services.WebApi;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALDEVAN.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegisterPage : RegisterPageXaml
    {
        public RegisterPage()
        {
            ViewModel.RefreshTranslation();
            InitializeComponent();
            ViewModel.Init();

            // All three entries share one handler, so validation reruns whenever any of them
            // changes.
            InputPhoneNumber.TextChanged += CheckPassword;
            InputPassword1.TextChanged += CheckPassword;
            InputPassword1.Completed += (s, e) => InputPassword2.Focus();
            InputPassword2.TextChanged += CheckPassword;
            btnScanCode.Clicked += async (sender, e) => await ViewModel.ScanCode();
        }

        /// <inheritdoc />
        protected override void OnAppearing()
        {
            // Only the first page to appear sets the shared navigation; later appearances keep the
            // existing one.
            if (NavigationService.Instance.Navigation == null)
            {
                NavigationService.Instance.Init(Navigation);
            }

            base.OnAppearing();
        }

        private void CheckPassword(object sender, TextChangedEventArgs e)
        {
            bool isPasswordCorrect = AuthenticationService.Instance.PasswordPolicyCheck(InputPassword1.Text);
            // If the passwords match and pass the policy but the app is offline, the error labels
            // hide and the scan button still stays disabled.
            if (!string.IsNullOrWhiteSpace(ViewModel.PhoneNumber) && InputPassword1.Text == InputPassword2.Text && isPasswordCorrect)
            {
                // Show correct
                lblError1.IsVisible = false;
                lblError2.IsVisible = false;

                ViewModel.IsScanButtonEnabled = ViewModel.IsOnline;
                btnScanCode.Focus();
            }
            else
            {
                // Enter valid information
                ViewModel.IsScanButtonEnabled = false;
                // The two labels are set independently, so a mismatch and a policy failure can
                // both show. If the phone number is empty but the passwords are valid, no label
                // shows and the button stays disabled.
                lblError2.IsVisible = InputPassword1.Text != InputPassword2.Text;
                lblError1.IsVisible = !isPasswordCorrect;
            }
        }

        private async void RegisterOldUserTapped(object sender, System.EventArgs e)
        {
            // When offline, the tap is ignored without any message.
            if (!App.IsOnline)
            {
                return;
            }

            await NavigationService.Instance.PushModalAsync("CaptureLoginPage", true, false);
        }

        private async void PrivacyAndCookiesTapped(object sender, System.EventArgs e)
        {
            await Launcher.TryOpenAsync("https://registration.example/privacy");
        }

        private async void TermsTapped(object sender, System.EventArgs e)
        {
            await Launcher.TryOpenAsync("https://registration.example/terms");
        }

        private void AgreeTapped(object sender, System.EventArgs e)
        {
            // Each tap flips the flag, so a second tap withdraws agreement.
            ViewModel.IsPrivacyAgreed = !ViewModel.IsPrivacyAgreed;
        }
    }
}
