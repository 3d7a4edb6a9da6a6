/*
 * A password change and password reset form, with validation that runs on each edit and decides
 * whether the submit button is enabled. Submitting re-runs that validation, then either changes
 * the password through the authentication service or resets it through the view model, reports the
 * result, and navigates away. Cancelling closes the modal when there is one, otherwise it returns
 * to the root page.
 */
using System;
using System.Threading.Tasks;
using TALDEVAN.i18n;
using static TALDEVAN.Models.GenericModel;
using TALDEVAN.Services;
using TALDEVAN.Services.WebApi;
using TALDEVAN.Tools;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALDEVAN.Pages.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsChangePassPage : SettingsChangePassPageXaml
    {
        public SettingsChangePassPage()
        {
            InitializeComponent();

            // The SMS code field has no TextChanged handler, so leaving it is what re-runs
            // validation; null is passed because CheckPassword never reads its arguments.
            InputSmsCode.Unfocused += (s, e) => CheckPassword(s, null);
            InputSmsCode.Completed += (s, e) => InputPassword1.Focus();
            InputPassword1.TextChanged += CheckPassword;
            InputPassword1.Completed += (s, e) => InputPassword2.Focus();
            InputPassword2.TextChanged += CheckPassword;
            btnChangePass.Clicked += async (sender, e) => await ChangePassword();

        }

        /// <summary>
        /// Each error label is shown or hidden on its own, but the status messages are only set on
        /// failure and are left unchanged once the input becomes valid.
        /// </summary>
        private void CheckPassword(object sender, TextChangedEventArgs e)
        {
            bool isPasswordValid = AuthenticationService.Instance.PasswordPolicyCheck(InputPassword1.Text);

            if (InputPassword1.Text != InputPassword2.Text)
            {
                ViewModel.Password2Status = ESPResource.registerPageErrorPassword1;
                lblError2.IsVisible = true;
            }
            else
            {
                lblError2.IsVisible = false;
            }

            if (!isPasswordValid)
            {
                ViewModel.Password1Status = ESPResource.registerPageErrorPassword2;
                lblError1.IsVisible = true;
            }
            else
            {
                lblError1.IsVisible = false;
            }

            // Both conditions are checked again here, so the button is enabled only when the
            // passwords match and the policy passes; two null texts count as matching.
            if (InputPassword1.Text == InputPassword2.Text && isPasswordValid)
            {
                if (ViewModel.IsResetingPassword)
                {
                    ViewModel.CheckSmsCodeValidation();
                    // In reset mode the SMS code must also validate, otherwise the button stays
                    // disabled.
                    btnChangePass.IsEnabled = !ViewModel.IsSmsValidationCodeFailed;
                } else
                {
                    btnChangePass.IsEnabled = true;
                }
                // Focus moves to the button on every valid keystroke, not only once.
                btnChangePass.Focus();
            }
            else
            {
                btnChangePass.IsEnabled = false;
            }
        }

        public async Task ChangePassword()
        {

            // Validation is re-run so that submitting depends on the current inputs rather than on
            // the button state left by the last event.
            CheckPassword(null, null);
            if (btnChangePass.IsEnabled)
            {
                try
                {
                    // Disposing Busy at the end of the block clears the busy state, even when an
                    // await throws.
                    using (Busy b = new Busy(ViewModel))
                    {
                        ValidMessageResponse response;
                        if (!ViewModel.IsResetingPassword)
                        {
                            response = await AuthenticationService.Instance.ChangePassword(ViewModel.PasswordOld, ViewModel.Password1);
                            if (!response.isValid)
                            {
                                // The generic failure text and the server message are joined on
                                // two lines.
                                ViewModel.LblError = $"{ESPResource.settingsPagePasswordSubmitError}\n{response.Message}";
                            }
                            else
                            {
                                await DisplayAlert(ESPResource.settingsPagePasswordChangeTitle, ESPResource.settingsPagePasswordSubmitSuccess, ESPResource.ok);
                                await NavigationService.Instance.PopAsync();
                            }
                        }
                        else
                        {
                            var result = await ViewModel.ResetPassword();
                            if (!string.IsNullOrEmpty(result))
                            {
                                // Double quotes are stripped from the message before it is shown.
                                await DisplayAlert(i18n.ESPResource.settingsPagePasswordResetTitle, result.Replace("\"", ""), i18n.ESPResource.ok);
                            }
                            // Closing the modal shows the login page it was opened from; otherwise
                            // the login page is pushed as a modal over the root.
                            if (NavigationService.Instance.ModalStack.Count > 0)
                            {
                                await NavigationService.Instance.PopModalAsync(false);
                            }
                            else
                            {
                                await NavigationService.Instance.PopToRootAsync();
                                await NavigationService.Instance.PushModalAsync("CaptureLoginPage", false);
                            }

                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure from the service, the alerts or navigation is shown in the error
                    // label; a failed navigation leaves the page open.
                    ViewModel.LblError = ex.Message;
                }
            }
        }

        /// <summary>
        /// Unlike the reset path, cancelling with no modal open only pops to the root and does not
        /// show the login page.
        /// </summary>
        private async void CancelBtn_Clicked(object sender, EventArgs e)
        {
            if (NavigationService.Instance.ModalStack.Count > 0)
            {
                await NavigationService.Instance.PopModalAsync();
            }
            else
            {
                await NavigationService.Instance.PopToRootAsync();
            }
        }
    }
}
