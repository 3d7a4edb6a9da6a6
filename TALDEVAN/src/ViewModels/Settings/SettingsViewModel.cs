/*
 * Backs the settings screen: module activation, scan preferences, language choice and the remote
 * host. The constructor builds translated Labels by reflecting over ESPResource, and Init must be
 * awaited afterwards to load stored values and scanner hardware details. Choosing a language
 * through SelectedItem runs SetLanguage, which resets the page and menu and rebuilds Labels.
 * _useZebraHardware, set only in Init, together with capture activation decides whether the
 * continuous scan option is shown. The capture and validate commands check the service's current
 * module state, then ask the user to confirm before changing it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TALDEVAN.Framework;
using TALDEVAN.Interfaces;
using static TALDEVAN.Models.GenericModel;
using TALDEVAN.Services;
using TALDEVAN.Services.WebApi;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Analytics;
using Xamarin.Forms;
using TALDEVAN.Tools;
using TALDEVAN.i18n;
using TALDEVAN.Pages.Settings;
using System.Reflection;

namespace TALDEVAN.ViewModels.Settings
{
    public class SettingsViewModel : BaseViewModel
    {
        /// <summary>
        /// _useZebraHardware stays false until Init reads the scanner, so any visibility computed
        /// before that treats the device as having no Zebra hardware.
        /// </summary>
        private bool _useZebraHardware, _isInit, _isDevelop;
        private int _selectedIndex;
        private string _selectedValue;
        private KeyValue _selectedItem;
        private bool _onScanVibrate, _onScanBeep;
        private bool _isScanContinuousVisible = false;
        private bool _onScanContinuous;
        /// <summary>
        /// Key of the language last loaded or applied; SetLanguage compares against it to skip
        /// re-applying the same language.
        /// </summary>
        private string _language;
        private bool _isRemoteVisible;
        private string _remote;
        private Dictionary<string, string> _labels = new Dictionary<string, string>();
        private bool _isCaptureActivated;
        private bool _isValidateActivated;

        public bool IsInit
        {
            get { return _isInit; }
            set { SetPropertyChanged(ref _isInit, value); }
        }

        public bool IsDevelop
        {
            get { return _isDevelop; }
            set { SetPropertyChanged(ref _isDevelop, value); }
        }

        private List<KeyValue> _listItems = Language.AvailableLanguages;
        public List<KeyValue> ListItems
        {
            get { return _listItems; }
            set { SetPropertyChanged(ref _listItems, value); }
        }

        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set { SetPropertyChanged(ref _selectedIndex, value); }
        }

        public string SelectedValue
        {
            get { return _selectedValue; }
            set { SetPropertyChanged(ref _selectedValue, value); }
        }

        public KeyValue SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                // SetLanguage runs only when SetPropertyChanged returns true and the new value is
                // non-null, so clearing the selection leaves the language unchanged.
                if (SetPropertyChanged(ref _selectedItem, value) && value != null)
                {
                    SetLanguage();
                }
            }
        }

        public bool OnScanVibrate
        {
            get { return _onScanVibrate; }
            set { SetPropertyChanged(ref _onScanVibrate, value); }
        }

        public bool OnScanBeep
        {
            get { return _onScanBeep; }
            set { SetPropertyChanged(ref _onScanBeep, value); }
        }

        public bool IsScanContinuousVisible
        {
            get { return _isScanContinuousVisible; }
            set { SetPropertyChanged(ref _isScanContinuousVisible, value); }
        }

        public bool OnScanContinuous
        {
            get { return _onScanContinuous; }
            set { SetPropertyChanged(ref _onScanContinuous, value); }
        }

        /// <summary>
        /// Shows the authenticated user name as the device identifier.
        /// </summary>
        public string DeviceID => AuthenticationService.Instance.UserName;

        public Dictionary<string, string> Labels
        {
            get { return _labels; }
            set { SetPropertyChanged(ref _labels, value); }
        }

        public bool IsRemoteVisible
        {
            get => _isRemoteVisible;
            set => SetPropertyChanged(ref _isRemoteVisible, value);
        }

        public string Remote
        {
            get => _remote;
            set => SetPropertyChanged(ref _remote, value);
        }

        public bool IsCaptureActivated
        {
            get => _isCaptureActivated;
            set
            {
                if (SetPropertyChanged(ref _isCaptureActivated, value))
                {
                    // The continuous option is shown only when capture is active and the scanner
                    // is not Zebra hardware; with Zebra hardware it stays hidden whatever the
                    // capture state.
                    IsScanContinuousVisible = !_useZebraHardware && value;
                }
            }
        }

        public bool IsValidateActivated
        {
            get => _isValidateActivated;
            set => SetPropertyChanged(ref _isValidateActivated, value);
        }

        public Command RemoteSaveCommand { get; set; }
        public Command DeleteAppDataCommand { get; set; }
        public Command ActivateCaptureCommand { get; set; }
        public Command ActivateValidateCommand { get; set; }

        public SettingsViewModel()
        {
            RemoteSaveCommand = new Command(OnSaveUrlCommandExecuted);
            DeleteAppDataCommand = new Command(OnDeleteAppDataCommandExecuted);
            ActivateCaptureCommand = new Command(OnActivateCaptureCommandExecuted);
            ActivateValidateCommand = new Command(OnActivateValidateCommandExecuted);
            // Labels are filled at construction so bindings have text before Init completes.
            RefreshTranslation();
        }

        public async Task Init()
        {
            // Activation flags come from the module bit flags in the authentication service; each
            // flag is tested on its own.
            IsCaptureActivated = AuthenticationService.Instance.ActivatedModules.HasFlag(AuthenticationService.AppModules.EspCapture);
            IsValidateActivated = AuthenticationService.Instance.ActivatedModules.HasFlag(AuthenticationService.AppModules.EspValidate);

            // These keys must match the ones used where the scan settings are written, or the
            // reads return values that were never saved.
            OnScanVibrate = await LocalStoreService.Instance.GetRecord<bool>("ScanSettingVibrate");
            OnScanBeep = await LocalStoreService.Instance.GetRecord<bool>("ScanSettingBeep");
            OnScanContinuous = await LocalStoreService.Instance.GetRecord<bool>("ScanSettingContinuos");
            RefreshTranslation();
            // _language is set before SelectedItem, so the SetLanguage call that follows returns
            // early and loading a saved language does not re-apply it. If Find matches nothing,
            // SelectedItem stays null and nothing happens.
            _language = await LanguageService.Instance.GetLanguage();
            if (_language != null)
            {
                SelectedItem = Language.AvailableLanguages.Find((lg) => lg.Key == _language);
            }

            var scanner = DependencyService.Get<IEmdkScanner>();

            // Falls back to the default host when no record exists or the stored value is null.
            Remote = await LocalStoreService.Instance.GetRecordOrDefault<string>("Remote") ?? "api.esp.example";

            _useZebraHardware = scanner.UseZebraHardware;
            // Recomputed here because _useZebraHardware was still false when IsCaptureActivated
            // was set above.
            IsScanContinuousVisible = !_useZebraHardware && IsCaptureActivated;
        }

        private async void SetLanguage()
        {
            if (SelectedItem == null || SelectedItem.Key == _language)
            {
                return;
            }

            using (new Busy(this))
            {
                // _language is updated before the await, so picking the same key again while this
                // runs returns early instead of applying it twice.
                _language = SelectedItem.Key;
                await LanguageService.Instance.SetLanguage(SelectedItem.Key);
                // After the language is stored, the detail page is reset to SettingsPage and the
                // menu refreshed so both show the new language, and then Labels is rebuilt.
                NavigationService.Instance.SetDetailPage(typeof(SettingsPage));
                NavigationService.Instance.RefreshMenu();
                RefreshTranslation();
            };
        }

        public void RefreshTranslation()
        {
            var dictionary = new Dictionary<string, string>();
            // Every public static property of ESPResource becomes an entry keyed by property name,
            // with its string value or null; a property that throws while being read is skipped.
            var properties = typeof(ESPResource).GetProperties(BindingFlags.Public | BindingFlags.Static);
            foreach (var property in properties)
            {
                try
                {
                    var f = property.GetValue(null, null)?.ToString();
                    dictionary.Add(property.Name, f);
                }
                catch
                {
                    // ignored
                }
            }

            // The whole dictionary is replaced instead of edited, so bindings receive a change
            // notice for Labels.
            Labels = dictionary;
        }

        private async void OnSaveUrlCommandExecuted()
        {
            // Stores Remote exactly as entered, with no check of its format.
            await LocalStoreService.Instance.PutRecord("Remote", Remote);
        }

        public async Task OpenMoveAccount()
        {
            await NavigationService.Instance.PushAsync("MoveAccountPage");
        }

        private async void OnDeleteAppDataCommandExecuted()
        {
            // Deleting app data goes through MoveAccountViewModel.AccountMoved with false.
            await SingletonBase<ViewModelLocator>.Instance.MoveAccountViewModel.AccountMoved(false);
        }

        private async void OnActivateCaptureCommandExecuted()
        {
            // Re-read from the service so the decision uses the real module state rather than the
            // toggle's bound value.
            IsCaptureActivated = AuthenticationService.Instance.ActivatedModules.HasFlag(AuthenticationService.AppModules.EspCapture);

            // When capture is the only active module, the command returns without a prompt, so at
            // least one module stays active; validate follows the same rule.
            if (IsCaptureActivated && !IsValidateActivated)
            {
                return;
            }

            if (await DialogHelper.DisplayAlert(ESPResource.settingsPageModuleActivationQuestionTitle, IsCaptureActivated ? ESPResource.settingsPageCaptureDeactivationQuestion : ESPResource.settingsPageCaptureActivationQuestion, ESPResource.ok, ESPResource.cancel))
            {
                if (!IsCaptureActivated)
                {
                    // Activation depends on login status: Expired opens the login page, Current
                    // activates at once, and any other status opens registration. After either
                    // navigation the flag stays false here.
                    switch (AuthenticationService.Instance.AuthenticationStatus)
                    {
                        case AuthenticationService.LoginStatus.Expired:
                            await NavigationService.Instance.PushAsync("CaptureLoginPage");
                            break;
                        case AuthenticationService.LoginStatus.Current:
                            await AuthenticationService.Instance.SetModulesActivation(AuthenticationService.AppModules.EspCapture);
                            IsCaptureActivated = true;
                            break;
                        default:
                            await NavigationService.Instance.PushAsync("RegisterEspCapturePage");
                            break;
                    }
                }
                else
                {
                    // Deactivating capture logs out of capture and then clears the flag.
                    await AuthenticationService.Instance.CaptureLogout();
                    IsCaptureActivated = false;
                }
            }
        }

        private async void OnActivateValidateCommandExecuted()
        {
            IsValidateActivated = AuthenticationService.Instance.ActivatedModules.HasFlag(AuthenticationService.AppModules.EspValidate);

            if (IsValidateActivated && !IsCaptureActivated)
            {
                return;
            }

            if (await DialogHelper.DisplayAlert(ESPResource.settingsPageModuleActivationQuestionTitle, IsValidateActivated ? ESPResource.settingsPageValidateDeactivationQuestion : ESPResource.settingsPageValidateActivationQuestion, ESPResource.ok, ESPResource.cancel))
            {
                // Passes the current state as the second argument, then flips the local flag; for
                // example, an active module sends true and ends up false.
                await AuthenticationService.Instance.SetModulesActivation(AuthenticationService.AppModules.EspValidate, IsValidateActivated);
                IsValidateActivated = !IsValidateActivated;
            }
        }
    }
}
