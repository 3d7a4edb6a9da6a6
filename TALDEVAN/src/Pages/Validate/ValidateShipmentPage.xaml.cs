/*
 * Shows how many photos wait for upload and routes the home page's buttons to scanning, label
 * pages and queue reloading. The "UpdateBadge" subscription is added in OnAppearing and removed in
 * OnDisappearing, so the count only updates while the page is shown.
 */
using System;
using TALDEVAN.Framework;
using TALDEVAN.i18n;
using TALDEVAN.Managers;
using TALDEVAN.Services.WebApi.TaldevanValidate;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALDEVAN.Pages.Validate
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ValidateHomePage : ValidateHomePageXaml
    {
        /// <summary>
        /// Stops repeated sync taps from starting overlapping LoadQueue calls until the current one
        /// finishes.
        /// </summary>
        private bool IsLoadingQueue { get; set; }
        public ValidateHomePage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            MessagingCenter.Subscribe<App, int>(this, "UpdateBadge", (a, i) => OnItemChangedOccurred(a, i));
            // Sets the count now so the text is right before any message arrives.
            OnItemChangedOccurred((App)global::Xamarin.Forms.Application.Current, TransmitPhotoService.Instance.QueueLength);
            base.OnAppearing();
            ViewModel.HasLastScan = ValidateEventManager.Instance.LastResult != null;
        }

        protected override void OnDisappearing()
        {
            MessagingCenter.Unsubscribe<App, int>(this, "UpdateBadge");
            base.OnDisappearing();
        }

        private void OnItemChangedOccurred(App app, int pendingCount)
        {
            // A count of 3 gives "Items pending for upload: 3"; zero or negative clears the text.
            if (pendingCount > 0)
                ViewModel.Items2Submit = "Items pending for upload: " + pendingCount;
            else
                ViewModel.Items2Submit = "";
        }

        void ScanCodeClicked(object sender, EventArgs eventArgs)
        {
            ViewModel.ScanBarcode();
        }

        async void LblHouseClicked(object sender, EventArgs eventArgs)
        {
            await Navigation.PushModalAsync(new LblHousePage());
        }

        async void LblComboClicked(object sender, EventArgs eventArgs)
        {
            await Navigation.PushModalAsync(new LblComboPage());
        }

        async void NoBarcodeClicked(object sender, EventArgs e)
        {
            // Clearing the last result makes HasLastScan false when this page reappears.
            ValidateEventManager.Instance.LastResult = null;

            await Navigation.PushAsync(new LabelValidationPage());
        }

        private async void LblSyncClicked(object sender, EventArgs e)
        {
            if (IsLoadingQueue) return;
            IsLoadingQueue = true;
            await TransmitPhotoService.Instance.LoadQueue();
            IsLoadingQueue = false;
        }
    }
}
