/*
 * Backs an activation screen. Activate first flags an empty code and stops there. Otherwise it
 * validates the code remotely while marked busy. It then either replaces the app's main page with
 * RootPage or puts the returned message in LblError for display.
 */
using System;
using System.Threading.Tasks;
using TALDEVAN.Pages.Navigation;
using TALDEVAN.Services;
using Xamarin.Forms;

namespace TALDEVAN
{
    public class ActivationViewModel : BaseViewModel
    {
        bool _isActivationCodeMandatoryVisible;
        public bool IsActivationCodeMandatoryVisible
        {
            get { return _isActivationCodeMandatoryVisible; }
            private set { SetPropertyChanged(ref _isActivationCodeMandatoryVisible, value); }
        }

        string _lblError;
        public string LblError
        {
            get { return _lblError; }
            private set { SetPropertyChanged(ref _lblError, value); }
        }

        string _activationCode;
        public string ActivationCode
        {
            get { return _activationCode; }
            set { SetPropertyChanged(ref _activationCode, value); }
        }

        public ActivationViewModel()
        {

        }

        public async Task Activate()
        {
            // Null and empty both count as missing, and the flag is recomputed on every call, so
            // it clears once a code is entered.
            IsActivationCodeMandatoryVisible = string.IsNullOrEmpty(ActivationCode);
            if (IsActivationCodeMandatoryVisible)
                return;
            
            // The Busy scope is disposed after either branch, and also if the awaited call throws.
            using (new Busy(this))
            {
                var validate = await Services.WebApi.AuthenticationService.Instance.ActivateDeviceForEspValidate(ActivationCode);
                if (validate.isValid)
                {
                    App.Current.MainPage = new RootPage();
                }
                else
                {
                    LblError = validate.Message;
                }
            }
        }
    }
}
