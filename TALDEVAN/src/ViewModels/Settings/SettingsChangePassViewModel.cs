/*
 * Backs the settings screen that sets a new password, either as a change by a logged-in user or as
 * the end of an SMS reset. A caller picks the mode with InitForChange or InitForReset, and both
 * clear the entered code, the new passwords and the error. In reset mode, CheckSmsCodeValidation
 * compares the typed code with the one carried by the reset model. ResetPassword then writes
 * Password1 into that same model and sends it through the AuthenticationService singleton.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;

using TALDEVAN.Framework;
using TALDEVAN.Models;
using TALDEVAN.Resources;
using TALDEVAN.Services;
using TALDEVAN.Services.WebApi;
using TALDEVAN.Tools;


namespace TALDEVAN.ViewModels.Settings
{
    public class SettingsChangePassViewModel : BaseViewModel
    {
        string _Password1Status;
        string _Password2Status;
        string _lblError;

        bool _isResetingPassword;
        bool _isSmsValidationCodeFailed;
        string _smsValidationCode;
        string _smsValidationCodeToMatch;
        ResetBindingModel _resetPasswordModel;

        /// <summary>
        /// Nothing is stored here: user name and phone number are read from the shared
        /// AuthenticationService instance, and the phone setter writes back to it, so other screens
        /// see the change.
        /// </summary>
        public string UserName => AuthenticationService.Instance.UserName;

        public string PhoneNumber
        {
            get => AuthenticationService.Instance.PhoneNumber;
            set => AuthenticationService.Instance.PhoneNumber = value;
        }

        public string PasswordOld { get; set; }

        public string Password1 { get; set; }

        public string Password2 { get; set; }

        public string AccessToken { get; set; }

        public string Password1Status
        {
            get => _Password1Status;
            set => SetPropertyChanged(ref _Password1Status, value);
        }

        public string Password2Status
        {
            get => _Password2Status;
            set => SetPropertyChanged(ref _Password2Status, value);
        }

        public string LblError
        {
            get => _lblError;
            set => SetPropertyChanged(ref _lblError, value);
        }

        public bool IsResetingPassword
        {
            get => _isResetingPassword;
            set => SetPropertyChanged(ref _isResetingPassword, value);
        }

        public bool IsSmsValidationCodeFailed
        {
            get => _isSmsValidationCodeFailed;
            set => SetPropertyChanged(ref _isSmsValidationCodeFailed, value);
        }

        public string SmsValidationCode
        {
            get => _smsValidationCode;
            set => SetPropertyChanged(ref _smsValidationCode, value);
        }

        public string SmsValidationCodeToMatch
        {
            get => _smsValidationCodeToMatch;
            set => SetPropertyChanged(ref _smsValidationCodeToMatch, value);
        }

        /// <summary>
        /// Password1 and Password2 are plain auto-properties, so clearing them raises no change
        /// notification; only the code, the error and the failure flag update bound views.
        /// IsResetingPassword and SmsValidationCodeToMatch keep whatever value they already had.
        /// </summary>
        void Reset()
        {
            SmsValidationCode = null;
            Password1 = null;
            Password2 = null;
            LblError = null;
            IsSmsValidationCodeFailed = false;
        }

        public void InitForReset(ResetBindingModel resetPasswordModel)
        {
            // A null model returns at once, leaving the earlier mode, stored model and entered
            // values untouched.
            if (resetPasswordModel == null) return;

            this._resetPasswordModel = resetPasswordModel;

            IsResetingPassword = true;

            SmsValidationCodeToMatch = _resetPasswordModel.SmsCodeValidation;

            Reset();
        }

        public void InitForChange()
        {
            IsResetingPassword = false;

            Reset();
        }

        /// <summary>
        /// Plain string equality, so two nulls match: with no expected code and nothing typed, the
        /// flag stays false.
        /// </summary>
        public void CheckSmsCodeValidation() { IsSmsValidationCodeFailed  = (SmsValidationCodeToMatch != SmsValidationCode); }

        public async Task<string> ResetPassword()
        {
            try
            {
                // Needs the model stored by InitForReset. The service's reply string is returned
                // as is, and any error is reported through AsyncErrorHandler and then rethrown to
                // the caller.
                _resetPasswordModel.Password = Password1;

                return await AuthenticationService.Instance.ResetPasswordFromSmsCode(_resetPasswordModel);
            }
            catch (Exception ex)
            {
                AsyncErrorHandler.HandleException(ex);
                throw;
            }
        }

    }

}
