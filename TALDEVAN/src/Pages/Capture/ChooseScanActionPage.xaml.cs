/*
 * Shows the actions available for the most recent scan and runs the one the user taps. The
 * constructor routes both action buttons into a single handler. That handler reads the scan result
 * held by the shared capture-event manager, so it sees whatever scan was stored last. Detaching
 * clears the XAML bindings on the page's controls.
 */
using TALDEVAN.Framework;
using TALDEVAN.i18n;
using TALDEVAN.Managers;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TALDEVAN.Pages.Capture
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChooseScanActionPage : ChooseScanActionPageXaml
    {
        #region enums

        private enum ActionType
        {
            ShowShipment,
            ShowDirection
        }

        #endregion

        #region Properties

        /// <summary>
        /// Evaluated on every access, so each read reflects the manager's current last result; null
        /// when there is no last result.
        /// </summary>
        private TALDEVAN.Models.EventModel.IScanCodeResult _lastScanResult => SingletonBase<CaptureEventManager>.Instance.LastResult?.ScanResult;

        #endregion

        #region ctors

        public ChooseScanActionPage()
        {
            InitializeComponent();

            BtnShowShipment.Clicked += (s, e) =>
            {
                OnActionClicked(ActionType.ShowShipment);
            };

            BtnShowDirection.Clicked += (s, e) =>
            {
                OnActionClicked(ActionType.ShowDirection);
            };
        }

        #endregion

        #region overrides
        protected override void OnAppearing()
        {
            base.OnAppearing();

            ViewModel.Load();
        }
        #endregion

        #region events

        private async void OnActionClicked(ActionType actionType)
        {
            // Returns before IsBusy is touched, so a click with no scan leaves the page idle.
            if (_lastScanResult == null)
                return;

            // Yields null for any scan result that is not a barcode/QR result, which makes
            // ShowDirection exit below.
            var lastScanBarCodeQr = _lastScanResult as TALDEVAN.Models.EventModel.ScanBarcodeQR;

            // Prevents a second tap from starting another navigation while an earlier one is still
            // awaited.
            if (IsBusy) return;

            IsBusy = true;

            switch (actionType)
            {
                case ActionType.ShowShipment:
                    await Navigation.PushAsync(new ShipmentDetails());
                    break;

                case ActionType.ShowDirection:
                    if (lastScanBarCodeQr?.Adress == null)
                    {
                        // Needed because this early return skips the reset at the end of the
                        // method.
                        IsBusy = false;
                        return;
                    }
                    await SingletonBase<ScanManager>.Instance.GetDirectionsFromLastScan();
                    break;
            }

            IsBusy = false;
        }

        #endregion
        /// <summary>
        /// Removes each binding set on the named controls' properties so they no longer follow the
        /// view model once the page is detached.
        /// </summary>
        public override void DetachPage()
        {
            base.DetachPage();

            LblReferenceNumber.RemoveBinding(Label.TextProperty);

            BtnSelectEvent.RemoveBinding(Button.IsVisibleProperty);
            BtnSelectEvent.RemoveBinding(Button.IsEnabledProperty);
            BtnSelectEvent.RemoveBinding(Button.CommandProperty);

            BtnCaptureEvent.RemoveBinding(Button.IsEnabledProperty);
            BtnCaptureEvent.RemoveBinding(Button.CommandProperty);

            BtnShowShipment.RemoveBinding(Button.IsEnabledProperty);
            BtnShowDirection.RemoveBinding(Button.IsEnabledProperty);

            LblIsOnline.RemoveBinding(Label.IsVisibleProperty);

            StkNotAllowed.RemoveBinding(Label.IsVisibleProperty);

            LblCaptureNotAllowed.RemoveBinding(Label.TextProperty);
            LblCaptureNotAllowed.RemoveBinding(Label.IsVisibleProperty);
        }
    }
}
