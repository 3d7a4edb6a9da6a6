/*
 * Shows a barcode-scanning panel and passes the shared EmdkWrapper's scan data (taken from
 * MainActivity.Instance) to listeners through OnItemScanned. Initialize must be called after the
 * layout's child views exist. It subscribes to the wrapper's data event and the
 * "ScanItemValidated" message, looks up the child views, and wires the 1D/2D toggles and the Done
 * and Manual buttons. Subscriptions are dropped on detach and restored on attach, but only once
 * Initialize has run. Tapping a toggle stores the new ScanType, updates the shared config,
 * restyles the toggles and restarts the scanner, so the decoders follow the selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using TALDEVAN.Droid.Emdk;
using TALDEVAN.i18n;
using TALDEVAN.Interfaces;
using TALDEVAN.Managers;
using TALDEVAN.Models;
using TALDEVAN.Services;
using TALDEVAN.Tools;
using static Symbol.XamarinEMDK.Barcode.ScanDataCollection;
using Xamarin.Forms.Platform.Android;
using LabelType = Symbol.XamarinEMDK.Barcode.ScanDataCollection.LabelType;
using TALDEVAN.Framework;

namespace TALDEVAN.Droid.Emdk
{
    public class EmdkScannerView : LinearLayout
    {
        private TextView _btn1dCircle;
        private TextView _btn1dIcon;
        private TextView _btn2dCircle;
        private TextView _btn2dIcon;
        private TextView _txtStatus;
        
        private TextView _txtLastItemScanned;
        private TextView _txtItemsScanned;

        /// <summary>
        /// When set, only this instance handles wrapper data scans and all other instances return
        /// early. When it is null, every subscribed instance handles them.
        /// </summary>
        public static EmdkScannerView CurrentInstance { get; set; }

        public event Action OnManualSearch;
        public event Action OnDoneTapped;
        public event Action<BarcodeScannerResultModel> OnItemScanned;

        /// <summary>
        /// Read from MainActivity.Instance on each access, so the view always uses the wrapper the
        /// activity holds at that moment. Initialize and every handler need it to be non-null.
        /// </summary>
        private EmdkWrapper _wrapper => MainActivity.Instance.EmdkWrapper;
        /// <summary>
        /// Distinct barcode strings scanned since the last Initialize or Clear. Its Count feeds the
        /// items-scanned label.
        /// </summary>
        private List<string> _itemsScanned = new List<string>();

        /// <summary>
        /// Set only by Initialize. It makes OnAttachedToWindow resubscribe only for a view that has
        /// been initialized.
        /// </summary>
        private bool _scanEventsWanted;

        public EmdkScannerView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public EmdkScannerView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }

        public EmdkScannerView(Context context) : base(context)
        {
        }

        /// <summary>
        /// Any exception here, such as a missing child id, is caught and written to the console.
        /// The view is then left partly set up, and later handlers that touch unassigned fields can
        /// fail.
        /// </summary>
        public void Initialize()
        {
            try
            {
                _itemsScanned.Clear();

                _scanEventsWanted = true;
                // SubscribeScanEvents removes the existing handlers first, so calling Initialize
                // again does not double the wrapper and message handlers.
                SubscribeScanEvents();

                var layout = FindViewById<LinearLayout>(Resource.Id.scanView);
                var contButtons = layout.FindViewById<LinearLayout>(Resource.Id.emdkScanTypes);
                var contTopLabel = layout.FindViewById<LinearLayout>(Resource.Id.emdkInfo);
                var contbuttonContainer = layout.FindViewById<LinearLayout>(Resource.Id.buttonContainer);

                //Icon Font
                var fontAwesome = Typeface.CreateFromAsset(MainActivity.Instance.Application.Assets, "fontawesome-webfont.ttf");

                //1D Button
                _btn1dCircle = contButtons.FindViewById<TextView>(Resource.Id.btnCircle1d);
                _btn1dCircle.Typeface = fontAwesome;
                _btn1dIcon = contButtons.FindViewById<TextView>(Resource.Id.btn1d);
                _btn1dIcon.Typeface = fontAwesome;
                _btn1dIcon.Click += Btn1dClick;

                //2D Button
                _btn2dCircle = contButtons.FindViewById<TextView>(Resource.Id.btnCircle2d);
                _btn2dCircle.Typeface = fontAwesome;
                _btn2dIcon = contButtons.FindViewById<TextView>(Resource.Id.btn2d);
                _btn2dIcon.Typeface = fontAwesome;
                _btn2dIcon.Click += Btn2dClick;

                //top label
                _txtStatus = contTopLabel.FindViewById<TextView>(Resource.Id.emdkScanStatus);
                _txtStatus.Text = ESPResource.emdkBarcodeScannerTopLabel;
                _txtStatus.TextAlignment = TextAlignment.Center;
                _txtItemsScanned = contTopLabel.FindViewById<TextView>(Resource.Id.emdkViewItemsScanned);
                // The count and last-item labels stay Invisible, which keeps their space in the
                // layout, until the first scan or validated result.
                _txtItemsScanned.Visibility = ViewStates.Invisible;
                _txtItemsScanned.TextAlignment = TextAlignment.Center;
                _txtLastItemScanned = contTopLabel.FindViewById<TextView>(Resource.Id.emdkViewLastItemScanned);
                _txtLastItemScanned.TextAlignment = TextAlignment.Center;
                _txtLastItemScanned.Visibility = ViewStates.Invisible;
                
                
                //bottom buttons
                var btnDone = contbuttonContainer.FindViewById<TextView>(Resource.Id.btnDone);
                btnDone.SetBackgroundColor(ExportedColors.CopyPrimary.ToAndroid());
                btnDone.Text = _wrapper.Config.CrossConfig.DoneButtonText.ToUpper();
                
                btnDone.Click += ((s, e) =>
                {
                    OnDoneTapped?.Invoke();
                });
                var btnManual = contbuttonContainer.FindViewById<TextView>(Resource.Id.btnManual);
                btnManual.SetBackgroundColor(ExportedColors.CopyPrimary.ToAndroid());
                btnManual.Text = ESPResource.getShipmentPageToggleManual.ToUpper();
                
                btnManual.Click += ((s, e) =>
                {
                    OnManualSearch?.Invoke();
                });
                // Invisible rather than Gone, so the Done button keeps its position whether or not
                // manual entry is allowed.
                btnManual.Visibility = _wrapper.Config.CrossConfig.AllowManualEntry ? ViewStates.Visible : ViewStates.Invisible;

                // Must run after the four toggle fields are assigned, because Apply1D2DStyles
                // dereferences all of them.
                Apply1D2DStyles();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.StackTrace, ex.Message);
            }
        }

        /// <summary>
        /// Handles the "ScanItemValidated" message from ScanManager. A null result or a result
        /// without ScanResult is ignored. Otherwise the validated value is shown in the last-item
        /// label, on the main thread.
        /// </summary>
        private async void OnScanItemValidated(ScanManager scanManager, CaptureEventManager.EventScanResult scanResult)
        {
            if (scanResult?.ScanResult == null)
            {
                return;
            }
            
            await TaskHelper.RunOnMainThread(() =>
            {
                _txtLastItemScanned.Visibility = ViewStates.Visible;
                _txtLastItemScanned.Text = string.Format(ESPResource.barcodeScannerLastItemLabel, scanResult.ScanResult.ToString());
            });

        }

        private async void Btn1dClick(object sender, EventArgs e)
        {
            await Activate1D2D(true);
        }

        private async void Btn2dClick(object sender, EventArgs e)
        {
            await Activate1D2D(false);
        }

        /// <summary>
        /// Turns the tapped group off when both groups are on, and turns it on when only the other
        /// group is on. Tapping the only active group switches to the other group, so the selection
        /// never ends up with neither. Examples: Both plus a 1D tap gives Code2D, Code2D plus a 1D
        /// tap gives Both, Code1D plus a 1D tap gives Code2D. Any other value is saved unchanged.
        /// </summary>
        private async Task Activate1D2D(bool is1D)
        {
            var currentScanType = _wrapper.Config.CrossConfig.SelectedScanType;

            switch (currentScanType)
            {
                case ScanType.Both:
                    currentScanType = is1D ? ScanType.Code2D : ScanType.Code1D;
                    break;
                case ScanType.Code2D:
                    currentScanType = is1D ? ScanType.Both : ScanType.Code1D;
                    break;
                case ScanType.Code1D:
                    currentScanType = is1D ? ScanType.Code2D : ScanType.Both;
                    break;
            }

            // The value is stored under "ScanSelectedScanType" before the in-memory config
            // changes.
            await LocalStoreService.Instance.PutRecord("ScanSelectedScanType", currentScanType);
            _wrapper.Config.CrossConfig.SelectedScanType = currentScanType;
            Apply1D2DStyles();
            // The scanner is restarted because the decoder enable flags are only written in the
            // wrapper's ConfigureScanner, which InitScanner calls.
            _wrapper.DeinitScanner();
            _wrapper.InitScanner(_wrapper.Config);
        }

        /// <summary>
        /// A group whose flag is set gets full opacity, a light green circle and a black icon.
        /// Otherwise it gets half opacity, a light red circle and a dark grey icon.
        /// </summary>
        private void Apply1D2DStyles()
        {
            var scanType = _wrapper.Config.CrossConfig.SelectedScanType;
            var enabled1D = scanType.HasFlag(ScanType.Code1D);
            var enabled2D = scanType.HasFlag(ScanType.Code2D);

            _btn1dCircle.Alpha = enabled1D ? 1f : .5f;
            _btn1dCircle.SetTextColor(enabled1D ? Android.Graphics.Color.Rgb(204, 255, 102) : Android.Graphics.Color.Rgb(255, 102, 102));
            _btn1dIcon.SetTextColor(enabled1D ? Android.Graphics.Color.Black : Android.Graphics.Color.Rgb(45, 46, 46));
            _btn2dCircle.Alpha = enabled2D ? 1f : .5f;
            _btn2dCircle.SetTextColor(enabled2D ? Android.Graphics.Color.Rgb(204, 255, 102) : Android.Graphics.Color.Rgb(255, 102, 102));
            _btn2dIcon.SetTextColor(enabled2D ? Android.Graphics.Color.Black : Android.Graphics.Color.Rgb(45, 46, 46));
        }

        /// <summary>
        /// Handles each item the wrapper raises. Updates the on-screen count, then sends a
        /// BarcodeScannerResultModel with the raw data and a best-guess symbology.
        /// </summary>
        private async void OnDataScanned(ScanData data)
        {
            if (CurrentInstance != null && CurrentInstance != this)
            {
                // This data scan was not meant for this instance
                return;
            }

            // Repeated values are not counted again. Scanning A, B, A leaves the count at 2.
            if (!_itemsScanned.Contains(data.Data))
                _itemsScanned.Add(data.Data);

            await TaskHelper.RunOnMainThread(() =>
            {
                // The last-item label shows ScanManager's session result, not the data just
                // received, and is left untouched when no session scan exists.
                if (ScanManager.Instance.HasSessionLastScan)
                {
                    _txtLastItemScanned.Text = string.Format(ESPResource.barcodeScannerLastItemLabel,
                        ScanManager.Instance.HasSessionLastScan
                            ? ScanManager.Instance.SessionLastResult.ScanResult.ToString()
                            : string.Empty);
                    _txtLastItemScanned.Visibility = ViewStates.Visible;
                }

                // CountingItemText is used as a format string, with the distinct count as argument
                // {0}.
                _txtItemsScanned.Text = string.Format(_wrapper.Config.CrossConfig.CountingItemText, _itemsScanned.Count);
                _txtItemsScanned.Visibility = ViewStates.Visible;
            });

            // Built after the awaited UI update, so listeners receive OnItemScanned only once the
            // labels have been updated.
            var result = new BarcodeScannerResultModel
            {
                Data = data.Data
            };

            var symbology = BarCodeType.Unknown;
			var labelType = data.LabelType.Name().ToLower();

			// Both aliases map to names that can prefix-match BarCodeType members in the loop
			// below.
			if (labelType == "ean128") labelType = "code128"; // not an exact match, but close enough for these purpose
            if (labelType == "ean39") labelType = "code39";

            // Picks the first BarCodeType, in enum value order, whose lowercased name is a prefix
            // of the label type or has the label type as its prefix. For example, a label "upce0"
            // would match a member named "Upce". An empty label type matches the first member.
            // With no match, the result stays Unknown.
            foreach (var barcodeTypeRaw in Enum.GetValues(typeof(BarCodeType)))
            {
                var barcodeType = Enum.GetName(typeof(BarCodeType), barcodeTypeRaw)?.ToLower();
                if (barcodeType == null)
                    continue;
                if (labelType.StartsWith(barcodeType) || barcodeType.StartsWith(labelType))
                {
                    symbology = (BarCodeType) barcodeTypeRaw;
                    break;
                }
            }

            result.Symbology = symbology;

            OnItemScanned?.Invoke(result);
        }

        /// <summary>
        /// Removing the handlers first keeps at most one subscription per instance, whether it
        /// comes from Initialize or from OnAttachedToWindow.
        /// </summary>
        private void SubscribeScanEvents()
        {
            UnsubscribeScanEvents();
            _wrapper.OnDataScanned += OnDataScanned;
            Xamarin.Forms.MessagingCenter.Subscribe<ScanManager, CaptureEventManager.EventScanResult>(this, "ScanItemValidated", OnScanItemValidated);
        }

        private void UnsubscribeScanEvents()
        {
            _wrapper.OnDataScanned -= OnDataScanned;
            Xamarin.Forms.MessagingCenter.Unsubscribe<ScanManager, CaptureEventManager.EventScanResult>(this, "ScanItemValidated");
        }

        /// <summary>
        /// Restores the subscriptions dropped in OnDetachedFromWindow, but only after Initialize
        /// has asked for them.
        /// </summary>
        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();
            if (_scanEventsWanted)
                SubscribeScanEvents();
        }

        /// <summary>
        /// Stops a view that is off screen from receiving scans or messages. It also releases the
        /// wrapper's reference to this view's handler.
        /// </summary>
        protected override void OnDetachedFromWindow()
        {
            UnsubscribeScanEvents();
            base.OnDetachedFromWindow();
        }

        /// <summary>
        /// Resets the distinct list, so the next scan shows a count of 1. The items-scanned label
        /// keeps its old text until then.
        /// </summary>
        public void Clear()
        {
            _itemsScanned.Clear();
            _txtLastItemScanned.Visibility = ViewStates.Invisible;
        }
    }
}
