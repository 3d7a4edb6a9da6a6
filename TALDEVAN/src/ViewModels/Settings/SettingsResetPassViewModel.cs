/*
 * Drives the forgot-password screen: it fetches the ways a reset can be delivered and starts the
 * reset for the one the user picks. Init loads ReceiverList, whose pairs hold a channel key,
 * "Email" or "SMS", and a value passed to the service. ResetForReceiver calls the matching
 * AuthenticationService method and then moves navigation on: back toward login after an email
 * reset, or to the define-password page carrying the SMS reset model. Both methods hold a Busy
 * scope on this view model while their calls run.
 */
using System;
using System.Collections.Generic;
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
    public class SettingsResetPassViewModel : BaseViewModel
    {
        string _password1Status;
        string _password2Status;
        string _lblError;

        List<KeyValuePair<string, string>> _receiverList;

        public string Password1 { get; set; }

        public string Password2 { get; set; }

        public string AccessToken { get; set; }

        public string Password1Status
        {
            get => _password1Status;
            set => SetPropertyChanged(ref _password1Status, value);
        }

        public string Password2Status
        {
            get => _password2Status;
            set => SetPropertyChanged(ref _password2Status, value);
        }

        public string LblError
        {
            get => _lblError;
            set => SetPropertyChanged(ref _lblError, value);
        }

        public List<KeyValuePair<string, string>> ReceiverList
        {
            get => _receiverList;
            set => SetPropertyChanged(ref _receiverList, value);
        }

        public async Task Init()
        {
            try
            {
                // Lookup failures are shown through LblError and not rethrown, so ReceiverList
                // keeps its previous value. The outer handler only sees failures outside this
                // block, such as creating or disposing the Busy scope.
                using (new Busy(this)){

                    try
                    {
                        var result = await AuthenticationService.Instance.ResetPasswordGetReceiverList();

                        ReceiverList = result;
                    }
                    catch(Exception ex)
                    {
                        LblError = ex.Message;
                    }
                }

            }
            catch (Exception ex)
            {
                AsyncErrorHandler.HandleException(ex);
                throw;
            }
        }

        public async Task<string> ResetForReceiver(KeyValuePair<string,string> receiver)
        {
            try
            {
                try
                {
                    using (new Busy(this)){

                        // Keys are compared exactly and case-sensitively. A key other than "Email"
                        // or "SMS" makes no call and ends with null.
                        if (receiver.Key == "Email"){

                            var result = await AuthenticationService.Instance.ResetPasswordForMail (receiver.Value);

                            string resultMessage = result;

                            // If a modal is open, closing it returns to whatever was below it.
                            // Otherwise the stack is unwound to the root and the login page is
                            // shown modally without animation.
                            if (NavigationService.Instance.ModalStack.Count > 0)
                            {
                                await NavigationService.Instance.PopModalAsync(false);
                            }
                            else
                            {
                                await NavigationService.Instance.PopToRootAsync();
                                await NavigationService.Instance.PushModalAsync(NavigationPageKey.CaptureLoginPage, false);
                            }

                            // Returning from inside the using block still disposes the Busy scope
                            // first.
                            return resultMessage;

                        }
                        else if(receiver.Key == "SMS")
                        {
                            var result = await AuthenticationService.Instance.ResetPasswordGetSmsCode(receiver.Value);

                            ResetBindingModel resetPasswordModel = result;

                            // if a popup is open, close it first
                            if (NavigationService.Instance.ModalStack.Count > 0)
                            {
                                await NavigationService.Instance.PopModalAsync(false);
                                // The reset model from the service is handed to the page as its
                                // navigation parameter, and the page is shown modally in place of
                                // the closed popup.
                                await NavigationService.Instance.PushModalAsync(NavigationPageKey.DefinePasswordPage, resetPasswordModel, false);
                            }
                            else{
                                // On success this branch falls through to the final return, so the
                                // caller receives null.
                                await NavigationService.Instance.PushAsync (NavigationPageKey.DefinePasswordPage, resetPasswordModel, true);
                            }

                        }

                    }
                }
                catch (Exception ex)
                {
                    // Any failure, navigation included, comes back as its message string. A
                    // returned string may therefore be an error as well as the email reset's
                    // success message.
                    return ex.Message;
                }
            }
            catch (Exception ex)
            {
                AsyncErrorHandler.HandleException(ex);
                throw;
            }

            return null;
        }
    }

}
