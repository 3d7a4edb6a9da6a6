using System;
using TALDEVAN.Interfaces;
using TALDEVAN.Models;
using static TALDEVAN.Models.EventModel;
using TALDEVAN.Services;
using TALDEVAN.Views;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALDEVAN.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GetShipment : GetShipmentXaml
    {
        /// <summary>
        /// Wires the scan and label buttons to their handlers and makes the sync label tappable.
        /// </summary>
        public GetShipment()
        {
            InitializeComponent();
            BtnScan.Clicked += ScanCode;
            BtnlblHouse.Clicked += lblHouse;
            BtnlblCombo.Clicked += lblCombo;


            lblSync.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () =>
                {
                    // The flag drops repeated taps while a queue load is still being awaited, so
                    // only one LoadQueue started from this label runs at a time.
                    if (IsLoadingQueue)
                    {
                        return;
                    }
                    IsLoadingQueue = true;
                    await TransmitPhotoService.Instance.LoadQueue();
                    IsLoadingQueue = false;
                })
            });
        }

        private bool IsLoadingQueue { get; set; }

        protected override void OnAppearing()
        {
            // The subscription lets badge updates sent by App refresh the pending-upload text
            // while the page is visible; the direct call right after shows the current queue
            // length without waiting for the next message.
            MessagingCenter.Subscribe<App, int>(this, "UpdateBadge", (sender, arg) => { OnItemChangedOccurred(sender, arg); });
            OnItemChangedOccurred(App.Current, TransmitPhotoService.Instance.QueueLength);
            base.OnAppearing();
            // SessionVariables may be null; when it is set, HasLastScan is true only if a previous
            // scan result is stored.
            if (App.Current.SessionVariables != null)
            {
                ViewModel.HasLastScan = App.Current.SessionVariables.ScanResultValue != null;
            }
        }

        protected override void OnDisappearing()
        {
            // Removing the subscription made in OnAppearing stops a hidden page from receiving
            // badge updates.
            MessagingCenter.Unsubscribe<App, int>(this, "UpdateBadge");
            base.OnDisappearing();
        }

        /// <summary>
        /// Only the count is used: 3 gives "Items pending for upload: 3", while 0 or a negative
        /// count clears the text.
        /// </summary>
        private void OnItemChangedOccurred(App arg1, int arg2)
        {
            if (arg2 > 0)
            {
                ViewModel.Items2Submit = "Items pending for upload: " + arg2.ToString();
            } else
            {
                ViewModel.Items2Submit = "";
            }
        }
        private enum State { Scan, Manual }

        private State _state { set; get; }



        private async void ScanCode(object sender, EventArgs eventArgs)
        {
            var scanResult = await ViewModel.ScanBarcode();
            // A null result means the scan produced nothing, so the page stays as it is.
            if (scanResult == null)
            {
                return;
            }

            // Only an "HBN" reference type is stored in the session and opens validation; any
            // other type leaves the session unchanged and shows an alert naming the scanned type.
            if (scanResult.RefType == "HBN")
            {
                App.Current.SessionVariables.ScanResultType = scanResult.GetType().ToString();
                App.Current.SessionVariables.ScanResultValue = scanResult;
                await Navigation.PushAsync(new LabelValidationPage());
            }
            else
            {
                await DisplayAlert("Validation Error", "This was not an Air Freight Label. \nYou scanned a " + scanResult.RefType + " barcode.", "Try again");
            }
        }

        private async void OnOnLastReference(object sender, EventArgs eventArgs)
        {
            await Navigation.PushAsync(new LabelValidationPage());
        }


        private async void lblHouse(object sender, EventArgs eventArgs)
        {

            await Navigation.PushModalAsync(new lblHousePage());
        }


        private async void lblCombo(object sender, EventArgs eventArgs)
        {
            await Navigation.PushModalAsync(new lblComboPage());
        }

        private async void TakePictureClicked(object sender, EventArgs e)
        {
            // Clearing the stored scan first opens LabelValidationPage with no scan result, and
            // HasLastScan reads false when this page appears again.
            App.Current.SessionVariables.ScanResultValue = null;
            await Navigation.PushAsync(new LabelValidationPage());
        }

        private async void SyncClicked(object sender, EventArgs e)
        {
          TransmitPhotoService.Instance.LoadQueue();
        }
    }
}
