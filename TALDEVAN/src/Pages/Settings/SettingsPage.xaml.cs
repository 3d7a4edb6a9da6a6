/*
 * Code-behind for the settings page. It sends the two password buttons to navigation, shows
 * dialogs, handles logout, and keeps three scan-feedback switches in step with the view model and
 * the local store. OnAppearing awaits ViewModel.Init before it copies the stored values into the
 * switches. While it does so, _lockToggleEvent is raised so SwitchOnToggled ignores those changes.
 * Two hidden gestures set developer and remote-visibility flags on the view model.
 */
using System;
using TALDEVAN.Framework;
using TALDEVAN.i18n;
using TALDEVAN.Services;
using TALDEVAN.Services.WebApi;
using TALDEVAN.Tools;
using TALDEVAN.ViewModels;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALDEVAN.Pages.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage
    {
        /// <summary>
        /// While true, SwitchOnToggled returns at once, so switches set from code do not write
        /// their values back to the store.
        /// </summary>
        private bool _lockToggleEvent;
        /// <summary>
        /// Counts taps on the remote trigger, and only even counts flip the flag; it is never
        /// reset, only its parity matters.
        /// </summary>
        private int _doubleTapCounter;

        #region Interface Initialization

        public SettingsPage()
        {
            InitializeComponent();

            _pickersToDetach.Add(dropLanguage);
            
            btnChangePassword.Clicked += async (o, e) =>
            {
                // IsBusy stops a second tap from pushing another page during the await; taps made
                // while offline do nothing.
                if (!IsBusy)
                {
                    if (App.IsOnline)
                    {
                        IsBusy = true;
                        await NavigationService.Instance.PushAsync("DefinePasswordPage");
                        IsBusy = false;
                    }
                }
            };
            
            btnResetPassword.Clicked += async (o, e) =>
            {
                if (!IsBusy)
                {
                    if (App.IsOnline)
                    {
                        IsBusy = true;
                        await Navigation.PushAsync(new SettingsResetPassPage());
                        IsBusy = false;
                    }
                }
            };
            
            // One-way binding, so the page's direction follows ApplicationViewModel.FlowDirection
            // whenever it changes there.
            SetBinding(FlowDirectionProperty,
                new Binding {Source = ViewModelLocator.Instance.ApplicationViewModel, Path = "FlowDirection", Mode = BindingMode.OneWay });
        }
        #endregion

        #region Lifecycle

        protected override async void OnAppearing()
        {
            // Awaited first so the OnScan values read below are loaded before the switches are
            // set.
            await ViewModel.Init(); // ensure we have the initial values for the toggle buttons
            
            base.OnAppearing();
            
            // Setting IsToggled raises Toggled, so the lock keeps these assignments from being
            // saved again as user changes.
            _lockToggleEvent = true;
            swScanContinuous.IsToggled = ViewModel.OnScanContinuous;
            swScanBeep.IsToggled = ViewModel.OnScanBeep;
            swScanVibrate.IsToggled = ViewModel.OnScanVibrate;
            _lockToggleEvent = false;
        }

        #endregion

        #region Control Events

        private async void ShowDevelop(object sender, EventArgs e)
        {
            await DisplayAlert("ESP Credits", "Core Team\nAlex Sample, Jordan Sample, Casey Sample, Morgan Sample\n\nSupporter\nRiley Sample, Taylor Sample, Jamie Sample, Drew Sample", "Ok");

            // Runs only after the dialog is dismissed, because DisplayAlert is awaited.
            ViewModel.IsDevelop = true;
        }

        private void ShowRemote(object sender, EventArgs e)
        {
            _doubleTapCounter++;

            // Example: tap 1 gives 1, odd, returns; tap 2 gives 2 and flips the flag; tap 3
            // returns; tap 4 flips it back.
            if (_doubleTapCounter % 2 != 0)
            {
                return;
            }

            ViewModel.IsRemoteVisible = !ViewModel.IsRemoteVisible;
        }

        private async void BtnMoveAccount_OnClicked(object sender, EventArgs e)
        {
            await ViewModel.OpenMoveAccount();
        }

        private async void BtnLogout_OnClicked(object sender, EventArgs e)
        {
            /* Take the user to login page - Allow the app not to be stuck while sending his actual request */
            if (await DisplayAlert(ESPResource.settingsPageAlertLogoutTitle,
                                   ESPResource.settingsPageAlertLogoutQuestion,
                                   ESPResource.yes, ESPResource.no))
            {
                // Awaited before the modal login page is pushed; the detail page behind the modal
                // is then set to HomePage.
                await AuthenticationService.Instance.CaptureLogout();

                await NavigationService.Instance.PushModalAsync("CaptureLoginPage", false);
                
                NavigationService.Instance.SetDetailPage(typeof(Capture.HomePage));
            }
        }
        
        protected override bool OnBackButtonPressed()
        {
            // Returning false leaves back handling to the base, so the press goes through only
            // when ConfirmAppQuit returns true.
            return !this.ConfirmAppQuit();
        }

        private async void SwitchOnToggled(object sender, ToggledEventArgs e)
        {
            if (_lockToggleEvent) return;

            // The sender's identity picks the property and store key; each value is saved with an
            // infinite cache expiry.
            if (sender == swScanVibrate)
            {
                ViewModel.OnScanVibrate = e.Value;
                await LocalStoreService.Instance.PutRecord("ScanSettingVibrate", ViewModel.OnScanVibrate, ExpireDate.CacheInfinite);
            }
            else if (sender == swScanBeep)
            {
                ViewModel.OnScanBeep = e.Value;
                await LocalStoreService.Instance.PutRecord("ScanSettingBeep", ViewModel.OnScanBeep, ExpireDate.CacheInfinite);
            }
            else if (sender == swScanContinuous)
            {
                ViewModel.OnScanContinuous = e.Value;
                await LocalStoreService.Instance.PutRecord("ScanSettingContinuos", ViewModel.OnScanContinuous, ExpireDate.CacheInfinite);
            }
        }

        #endregion

        private async void PrivacyAndCookiesTapped(object sender, EventArgs e)
        {
            // The bool result is ignored, so if the link cannot be opened nothing is shown.
            await Launcher.TryOpenAsync("https://privacy.company.example/privacy");
        }
    }
}
