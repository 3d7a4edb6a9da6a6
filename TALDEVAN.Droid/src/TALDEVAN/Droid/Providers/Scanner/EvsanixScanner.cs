/*
 * Shows a camera barcode picker with its own overlay and turns recognized codes into
 * BarcodeScannerResultModel items. The constructor builds the overlay from the config, then hooks
 * the picker's Scan callback. Each callback maps the first new code to a BarCodeType, adds it to
 * Result if its data is new, and raises OnItemScanned. In multi-scan mode the labels show the
 * running count and last item, and a ScanManager "ScanItemValidated" message can also rewrite the
 * last-item label. ApplyScanSettings turns the current 1D/2D type and allowed code types into
 * picker settings and button visibility on every StartScanning and toggle tap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using TALDEVAN.Droid.Providers.Scanner;
using TALDEVAN.Framework;
using TALDEVAN.Managers;
using TALDEVAN.Models;
using TALDEVAN.Services;
using TALDEVAN.Tools;
using Newtonsoft.Json;
using EvsanixBarcodePicker.Android;
using EvsanixBarcodePicker.Android.Recognition;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Button = Android.Widget.Button;
using Color = Android.Graphics.Color;
using RelativeLayout = Android.Widget.RelativeLayout;

namespace TALDEVAN.Droid.Providers.Scanner
{
    /// <summary>
    /// Evsanix picker with its own overlay: count and last-item labels, scan, done and
    /// manual-search buttons, and a 1D/2D toggle.
    /// </summary>
    public class EvsanixScanner : BarcodePicker
    {
        /// <summary>
        /// Read by CreateEvsanix and ApplyScanSettings, so the constructor assigns it before
        /// building the overlay.
        /// </summary>
        public BarcodeScannerConfigModel Config { get; set; }

        public EvsanixScanner(Android.Content.Context p0, BarcodeScannerConfigModel config) : base(p0)
        {
            Config = config;
            // Subscribed for the picker's lifetime; BeforeStopScanning is the only place that
            // removes it.
            MessagingCenter.Subscribe<TALDEVAN.Managers.ScanManager, CaptureEventManager.EventScanResult>(this, "ScanItemValidated", OnScanItemValidated);
            // Builds every overlay view; the Scan handler is attached only after the labels it
            // writes exist.
            CreateEvsanix();
            Scan += NativeBarcodePicker_Scan;
        }

        /// <summary>
        /// Handles one recognition callback using only the first newly recognized code; any others
        /// in the same callback are ignored. OnItemScanned fires even when the data is already in
        /// Result, so listeners see repeats while Result does not.
        /// </summary>
        async void NativeBarcodePicker_Scan(object sender, ScanEventArgs e)
        {
            var session = e.P0;

            if(session.NewlyRecognizedCodes.Count > 0)
            {
                var code = session.NewlyRecognizedCodes[0];
                System.Console.WriteLine("barcode scanned: {0}, '{1}'", code.SymbologyName, code.Data);

                // Matches the symbology name against BarCodeType names ignoring dashes and case,
                // e.g. a name "Code-128" becomes "code128" and matches BarCodeType.Code128. With
                // no match the symbology stays default(BarCodeType).
                var codeSimpleFormat = code.SymbologyName.Replace("-", "").ToLower();
                var codeFormat = default(BarCodeType);
                foreach (var available in (BarCodeType[])System.Enum.GetValues(typeof(BarCodeType)))
                {
                    if (available.ToString().ToLower() == codeSimpleFormat)
                    {
                        codeFormat = available;
                        break;
                    }
                }

                var scanResult = new BarcodeScannerResultModel()
                {
                    Data = code.Data,
                    Symbology = codeFormat
                };

                // Result holds each distinct Data value once; rescanning the same data adds
                // nothing and leaves the count unchanged.
                if(!Result.Any(r => r.Data == scanResult.Data))
                {
                    Result.Add(scanResult);
                }

                OnItemScanned?.Invoke(scanResult);

                // Outside multi-scan mode the labels are not updated and scanning is not paused
                // here; the flag is a static read from the renderer.
                if (!TALDEVAN.Droid.Renderer.Evsanix_Droid.MultiScan)
                {
                    return;
                }

                // Label text is set on the UI thread, and that update is awaited before the pause
                // decision.
                await TaskHelper.RunOnMainThread(() =>
                {
                    _lblInfo.Text = string.Format(_countingItemText, Result.Count);
                    // If the resource string rejects the code as a format argument, string.Format
                    // throws and the unformatted resource text is shown instead.
                    try
                    {
                        _lblLastItem.Text = string.Format(i18n.TALDEVANResource.barcodeScannerLastItemLabel, code.Data);
                    }
                    catch
                    {
                        _lblLastItem.Text = i18n.TALDEVANResource.barcodeScannerLastItemLabel;
                    }
                });

                // Without continuous scanning the picker pauses after each code; the scan button,
                // visible in exactly this mode, resumes it.
                if (!Config.ScanContinuous)
                {
                    session.PauseScanning();
                }
            }
        }

        /// <summary>
        /// Each start clears Result, reapplies settings and resets both labels: info to
        /// Config.InfoText, last item to ScanManager's session last scan when there is one,
        /// otherwise to the bottom-label text. Callers that must keep collected codes, like
        /// Activate1d2d, copy Result first and add it back afterwards.
        /// </summary>
        public override void StartScanning(Boolean p0)
        {
            Result.Clear();

            ApplyScanSettings();
            _lblInfo.Text = Config.InfoText;
            _lblLastItem.Text = ScanManager.Instance.HasSessionLastScan 
                ? string.Format(i18n.TALDEVANResource.barcodeScannerLastItemLabel, ScanManager.Instance.SessionLastResult.ScanResult.ToString())
                : i18n.TALDEVANResource.barcodeScannerBottomLabel;
            base.StartScanning(p0);
        }




        #region UI Elements

        /// <summary>
        /// Raised by SearchManual, which the manual-search button calls.
        /// </summary>
        public event Action OnManualSearch;

        /// <summary>
        /// Raised when the done button is tapped; the picker does nothing else on done.
        /// </summary>
        public event Action OnDoneTapped;

        /// <summary>
        /// Receives every handled code, duplicates included.
        /// </summary>
        public event Action<BarcodeScannerResultModel> OnItemScanned;

        /// <summary>
        /// Distinct codes scanned since the last StartScanning.
        /// </summary>
        public List<BarcodeScannerResultModel> Result { get; private set; } = new List<BarcodeScannerResultModel>();

        /// <summary>
        /// Flag set of code types from Config; a symbology is enabled only if its flag is set here
        /// and its 1D or 2D side is active.
        /// </summary>
        private BarCodeType _allowedCodeTypes;
        /// <summary>
        /// Starts from Config.SelectedScanType and changes only through Activate1d2d.
        /// </summary>
        private ScanType _currentScanType;
        /// <summary>
        /// When false the toggle views are still created but never added to the overlay.
        /// </summary>
        private bool _allow1dAnd2d;
        /// <summary>
        /// Buttons used as display labels for the count text and the last-item text.
        /// </summary>
        private Button _lblInfo;
        private Button _lblLastItem;
        private TextView _btn1dCircle;
        private Button _btn1dIcon;
        private TextView _btn2dCircle;
        private Button _btn2dIcon;
        private string _countingItemText;

        private Button _btnScan;
        private Button _btnManualSearch;

        /// <summary>
        /// Rewrites the last-item label only for a non-null result with a valid reference and only
        /// in multi-scan mode. Any exception while formatting or setting the text is swallowed,
        /// leaving the previous label.
        /// </summary>
        private void OnScanItemValidated(ScanManager scanManager, CaptureEventManager.EventScanResult eventScanResult)
        {
            if (eventScanResult == null || !eventScanResult.IsValidReference) { return; }
            if (!TALDEVAN.Droid.Renderer.Evsanix_Droid.MultiScan) { return; }

            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    _lblLastItem.Text = string.Format(i18n.TALDEVANResource.barcodeScannerLastItemLabel, eventScanResult.ScanResult);
                }
                catch (Exception)
                {
                }
            });
        }

        /// <summary>
        /// Builds the overlay and caches the config values read later. Sizes derive from rowHeight,
        /// 55 dip in pixels: at density 2 it is 110 px. The bottom stack then has done at margin 0,
        /// manual search at 140 px, the last-item label at 250 px and the scan button at 280 px;
        /// the info label sits 137 px from the top, 165 px tall.
        /// </summary>
        private void CreateEvsanix()
        {
            _countingItemText = Config.CountingItemText;

            _currentScanType = Config.SelectedScanType;
            _allow1dAnd2d = Config.GetAllowedScanType() == ScanType.Both;
            _allowedCodeTypes = Config.AllowedBarCodeTypes;

            // The four toggle views exist even when toggles are hidden, because ApplyScanSettings
            // sets their colors and alpha on every call.
            _btn1dCircle = new TextView(Context);
            _btn1dIcon = new Button(Context);
            _btn2dCircle = new TextView(Context);
            _btn2dIcon = new Button(Context);

            // Set again in each ApplyScanSettings call.
            OverlayView.SetVibrateEnabled(Config.VibrateEnabled);
            OverlayView.SetBeepEnabled(Config.BeepEnabled);

            var rowHeight = (int)(Resources.DisplayMetrics.Density * 55);

            #region Textos    

            // Pop up "Contando X Folios"
            _lblInfo = new Button(Context);
            _lblInfo.SetBackgroundColor(ExportedColors.TranslucidBlack.ToAndroid());
            _lblInfo.SetTextColor(Android.Graphics.Color.White);
            var lblInfoLayout = new RelativeLayout.LayoutParams(Resources.DisplayMetrics.WidthPixels, (int)(rowHeight * 1.5));
            lblInfoLayout.AddRule(LayoutRules.CenterHorizontal);
            lblInfoLayout.TopMargin = (int)(rowHeight * 1.25);
            OverlayView.AddView(_lblInfo, lblInfoLayout);

            _lblLastItem = new Button(Context);
            _lblLastItem.SetBackgroundColor(ExportedColors.TranslucidBlack.ToAndroid());
            _lblLastItem.SetTextColor(Android.Graphics.Color.White);
            var lblLastItemLayout = new RelativeLayout.LayoutParams(Resources.DisplayMetrics.WidthPixels, rowHeight);
            lblLastItemLayout.AddRule(LayoutRules.AlignParentBottom);
            lblLastItemLayout.BottomMargin = rowHeight * 2 + 30;
            OverlayView.AddView(_lblLastItem, lblLastItemLayout);
            #endregion

            // Scan button
            _btnScan = new Button(Context)
            {
                Text = Config.ScanButtonText,
            };

            _btnScan.SetBackgroundColor(ExportedColors.CopyPrimary.ToAndroid());
            _btnScan.SetTextColor(Android.Graphics.Color.White);
            // Ninety percent of screen width and centred, unlike the full-width rows.
            var btnScanLayout = new RelativeLayout.LayoutParams((int)(Resources.DisplayMetrics.WidthPixels*0.9), rowHeight);
            btnScanLayout.AddRule(LayoutRules.CenterHorizontal);
            btnScanLayout.AddRule(LayoutRules.AlignParentBottom);
            btnScanLayout.BottomMargin = (rowHeight * 2) + 60;
            OverlayView.AddView(_btnScan, btnScanLayout);
            _btnScan.Click += (o, e) =>
            {
                // Resumes a picker that paused after a scan in multi-scan, non-continuous mode.
                ResumeScanning();
            };

            // Each toggle is a large circle glyph with a smaller icon glyph over it, both from the
            // bundled font asset; tapping either part toggles the same side.
            if (_allow1dAnd2d)
            {
                var circle1dLayout = new RelativeLayout.LayoutParams(rowHeight, rowHeight);
                circle1dLayout.AddRule(LayoutRules.AlignParentRight);
                circle1dLayout.TopMargin = (int)(Resources.DisplayMetrics.Density * 11);
                circle1dLayout.RightMargin = (int)(Resources.DisplayMetrics.Density * 4);
                var font = Typeface.CreateFromAsset(Android.App.Application.Context.Assets, "fontawesome-webfont.ttf");
                _btn1dCircle.SetTypeface(font, TypefaceStyle.Normal);
                _btn1dCircle.SetTextSize(ComplexUnitType.Dip, 47);
                _btn1dCircle.SetBackgroundColor(Color.Transparent);
                _btn1dCircle.SetPadding(0, 0, 0, 0);
                _btn1dCircle.Text = "\uf111";
                _btn1dCircle.Click += (o, e) =>
                {
                    Activate1d2d(true);
                };
                OverlayView.AddView(_btn1dCircle, circle1dLayout);

                var icon1dLayout = new RelativeLayout.LayoutParams(rowHeight, rowHeight);
                icon1dLayout.AddRule(LayoutRules.AlignParentRight);
                icon1dLayout.TopMargin = (int)(Resources.DisplayMetrics.Density * 9);
                // The icon sits 7 dip further in from the right and 2 dip higher than its circle,
                // so it lies over the circle.
                icon1dLayout.RightMargin = circle1dLayout.RightMargin + (int)(Resources.DisplayMetrics.Density * 7);
                _btn1dIcon.SetTypeface(font, TypefaceStyle.Normal);
                _btn1dIcon.SetTextSize(ComplexUnitType.Dip, 27);
                _btn1dIcon.SetBackgroundColor(Color.Transparent);
                _btn1dIcon.SetPadding(0, 0, 0, 0);
                _btn1dIcon.Text = "\uf02a";
                _btn1dIcon.Click += (o, e) =>
                {
                    Activate1d2d(true);
                };
                OverlayView.AddView(_btn1dIcon, icon1dLayout);



                var circle2dLayout = new RelativeLayout.LayoutParams(rowHeight, rowHeight);
                circle2dLayout.AddRule(LayoutRules.AlignParentRight);
                circle2dLayout.TopMargin = (int)(Resources.DisplayMetrics.Density * 11);
                // Two 4-dip margins plus one row width put the 2D pair left of the 1D pair: at
                // density 2 this is 8*2 + 110 = 126 px against the 1D circle's 8 px.
                circle2dLayout.RightMargin = (int)(Resources.DisplayMetrics.Density * 4) * 2 + rowHeight;
                _btn2dCircle.SetTypeface(font, TypefaceStyle.Normal);
                _btn2dCircle.SetTextSize(ComplexUnitType.Dip, 47);
                _btn2dCircle.SetBackgroundColor(Color.Transparent);
                _btn2dCircle.SetPadding(0, 0, 0, 0);
                _btn2dCircle.Text = "\uf111";
                _btn2dCircle.Click += (o, e) =>
                {
                    Activate1d2d(false);
                };
                OverlayView.AddView(_btn2dCircle, circle2dLayout);

                var icon2dLayout = new RelativeLayout.LayoutParams(rowHeight, rowHeight);
                icon2dLayout.AddRule(LayoutRules.AlignParentRight);
                icon2dLayout.TopMargin = (int)(Resources.DisplayMetrics.Density * 9);
                icon2dLayout.RightMargin = circle2dLayout.RightMargin + (int)(Resources.DisplayMetrics.Density * 7);
                _btn2dIcon.SetTypeface(font, TypefaceStyle.Normal);
                _btn2dIcon.SetTextSize(ComplexUnitType.Dip, 27);
                _btn2dIcon.SetBackgroundColor(Color.Transparent);
                _btn2dIcon.SetPadding(0, 0, 0, 0);
                _btn2dIcon.Text = "\uf029";
                _btn2dIcon.Click += (o, e) =>
                {
                    Activate1d2d(false);
                };
                OverlayView.AddView(_btn2dIcon, icon2dLayout);
            }

            // Done button
            var btnDone = new Button(Context)
            {
                Text = Config.DoneButtonText,
            };

            btnDone.SetBackgroundColor(ExportedColors.CopyPrimary.ToAndroid());
            btnDone.SetTextColor(Android.Graphics.Color.White);

            var layoutDone = new RelativeLayout.LayoutParams(Resources.DisplayMetrics.WidthPixels, rowHeight);
            layoutDone.AddRule(LayoutRules.AlignParentBottom);
            layoutDone.BottomMargin = 0;

            OverlayView.AddView(btnDone, layoutDone);
            btnDone.Click += (o, e) =>
            {
                OnDoneTapped?.Invoke();
            };

            // Manual search button
            _btnManualSearch = new Button(Context)
            {
                Text = i18n.TALDEVANResource.getShipmentPageToggleManual.ToUpper()
            };

            _btnManualSearch.SetBackgroundColor(ExportedColors.CopyPrimary.ToAndroid());
            _btnManualSearch.SetTextColor(Android.Graphics.Color.White);

            var manualSearchLayout = new RelativeLayout.LayoutParams(Resources.DisplayMetrics.WidthPixels, rowHeight);
            manualSearchLayout.AddRule(LayoutRules.AlignParentBottom);
            // Sits one row plus 30 px above the bottom, just over the done button.
            manualSearchLayout.BottomMargin = rowHeight + 30;

            _btnManualSearch.Click += (o, e) =>
            {
                SearchManual();
            };

            OverlayView.AddView(_btnManualSearch, manualSearchLayout);

        }

        /// <summary>
        /// Flips the tapped side (is1d true for 1D) while keeping at least one side on. From Both,
        /// 1D gives Code2D and 2D gives Code1D; from Code2D, 1D gives Both and 2D gives Code1D;
        /// from Code1D, 1D gives Code2D and 2D gives Both. Tapping the only active side therefore
        /// switches to the other side instead of disabling both.
        /// </summary>
        private async void Activate1d2d(bool is1d)
        {
            // Scanning stops before settings change and restarts through StartScanning below.
            StopScanning();
            switch (_currentScanType)
            {
                case ScanType.Both:
                    _currentScanType = is1d
                        ? ScanType.Code2D
                        : ScanType.Code1D;
                    break;
                case ScanType.Code2D:
                    _currentScanType = is1d
                       ? ScanType.Both
                        : ScanType.Code1D;
                    break;
                case ScanType.Code1D:
                    _currentScanType = is1d
                        ? ScanType.Code2D
                        : ScanType.Both;
                    break;
            }
            // The new type is stored under "ScanSelectedScanType" and awaited before the settings
            // are applied.
            await LocalStoreService.Instance.PutRecord("ScanSelectedScanType", _currentScanType);
            ApplyScanSettings();

            // Starts paused exactly when the scan button is shown, matching the visibility set in
            // ApplyScanSettings. Codes already collected are kept across the restart.
            var keptResult = Result.ToList();
            StartScanning(TALDEVAN.Droid.Renderer.Evsanix_Droid.MultiScan && !Config.ScanContinuous);
            Result.AddRange(keptResult);
            // StartScanning reset the info label to Config.InfoText, so the count is restored when
            // codes were kept.
            if (TALDEVAN.Droid.Renderer.Evsanix_Droid.MultiScan && Result.Count > 0)
            {
                _lblInfo.Text = string.Format(_countingItemText, Result.Count);
            }
        }

        /// <summary>
        /// Converts _currentScanType and _allowedCodeTypes into a new ScanSettings, applies it, and
        /// sets toggle colors and scan and manual-search button visibility. Active toggles are
        /// drawn at full opacity, inactive ones at half.
        /// </summary>
        private void ApplyScanSettings()
        {
            // The scan type is a flag set: Both holds Code1D and Code2D.
            var allowBarcodes = _currentScanType.HasFlag(ScanType.Code1D);
            var allowQr = _currentScanType.HasFlag(ScanType.Code2D);

            OverlayView.SetVibrateEnabled(Config.VibrateEnabled);
            OverlayView.SetBeepEnabled(Config.BeepEnabled);

            _btn1dCircle.Alpha = allowBarcodes ? 1.0f : 0.5f;
            _btn1dCircle.SetTextColor(allowBarcodes ? Color.Rgb(204, 255, 102) : Color.Rgb(255, 102, 102));
            _btn1dIcon.SetTextColor(allowBarcodes ? Color.Black : Color.Rgb(45, 46, 46));

            _btn2dCircle.Alpha = allowQr ? 1.0f : 0.5f;
            _btn2dCircle.SetTextColor(allowQr ? Color.Rgb(204, 255, 102) : Color.Rgb(255, 102, 102));
            _btn2dIcon.SetTextColor(allowQr ? Color.Black : Color.Rgb(45, 46, 46));

            var settings = ScanSettings.Create();

            settings.SetSymbologyEnabled(Barcode.SymbologyCode39, allowBarcodes && _allowedCodeTypes.HasFlag(BarCodeType.Code39));
            settings.SetSymbologyEnabled(Barcode.SymbologyCode128, allowBarcodes && _allowedCodeTypes.HasFlag(BarCodeType.Code128));
            
            // An int value of -1 means every flag bit is set; then counts holds the 65 values 5 to
            // 69, otherwise the 35 values 8 to 42, and the array goes to the Code128 symbology
            // settings.
            var ignoreCounting = ((int)_allowedCodeTypes == -1);
            var counts = new short[ignoreCounting ? 65 : 35];
            var i = (short)(ignoreCounting ? 5 : 8);
            for (int j = 0; j < (ignoreCounting ? 65 : 35); j++)
            {
                counts[j] = i; i++;
            }
            settings.GetSymbologySettings(Barcode.SymbologyCode128).SetActiveSymbolCounts(counts);

            settings.SetSymbologyEnabled(Barcode.SymbologyQr, allowQr && _allowedCodeTypes.HasFlag(BarCodeType.QR));
            settings.SetSymbologyEnabled(Barcode.SymbologyDataMatrix, allowQr && _allowedCodeTypes.HasFlag(BarCodeType.Datamatrix));

            OverlayView.SetGuiStyle(allowQr ? 0 : 1);
            // With 2D active the scan area is the full-width band from 30% to 70% of the height;
            // with 1D only, the thin band from 48% to 52%.
            settings.SetActiveScanningArea(1, allowQr
                ? new RectF(0, 0.30f, 1, 0.70f)
                : new RectF(0.0f, 0.48f, 1.0f, 0.52f));

            // The duplicate filter changes only when continuous scanning and
            // Config.DuplicateFilter are both on; otherwise it keeps the new settings' value.
            if (Config.ScanContinuous && Config.DuplicateFilter)
            {
                settings.CodeDuplicateFilter = -1;
            }

            #region Barcode
            settings.SetSymbologyEnabled(Barcode.SymbologyCode39, allowBarcodes && _allowedCodeTypes.HasFlag(BarCodeType.Code39));
            settings.SetSymbologyEnabled(Barcode.SymbologyCode128, allowBarcodes && _allowedCodeTypes.HasFlag(BarCodeType.Code128));

            // Each 1D symbology needs the 1D side active and its flag in _allowedCodeTypes.
            settings.SetSymbologyEnabled(Barcode.SymbologyEan13, allowBarcodes && _allowedCodeTypes.HasFlag(BarCodeType.Ean13));
            settings.SetSymbologyEnabled(Barcode.SymbologyEan8, allowBarcodes && _allowedCodeTypes.HasFlag(BarCodeType.Ean8));
            settings.SetSymbologyEnabled(Barcode.SymbologyUpca, allowBarcodes && _allowedCodeTypes.HasFlag(BarCodeType.Upca));
            settings.SetSymbologyEnabled(Barcode.SymbologyUpce, allowBarcodes && _allowedCodeTypes.HasFlag(BarCodeType.Upce));
            settings.SetSymbologyEnabled(Barcode.SymbologyGs1Databar, allowBarcodes && _allowedCodeTypes.HasFlag(BarCodeType.Gs1Databar));
            settings.SetSymbologyEnabled(Barcode.SymbologyCodabar, allowBarcodes && _allowedCodeTypes.HasFlag(BarCodeType.Codabar));
            settings.SetSymbologyEnabled(Barcode.SymbologyCode93, allowBarcodes && _allowedCodeTypes.HasFlag(BarCodeType.Code93));
            #endregion

            #region 2d Barcode
            // Each 2D symbology needs the 2D side active and its flag in _allowedCodeTypes.
            settings.SetSymbologyEnabled(Barcode.SymbologyQr, allowQr && _allowedCodeTypes.HasFlag(BarCodeType.QR));
            settings.SetSymbologyEnabled(Barcode.SymbologyDataMatrix, allowQr && _allowedCodeTypes.HasFlag(BarCodeType.Datamatrix));
            settings.SetSymbologyEnabled(Barcode.SymbologyPdf417, allowQr && _allowedCodeTypes.HasFlag(BarCodeType.Pdf417));
            settings.SetSymbologyEnabled(Barcode.SymbologyMicroPdf417, allowQr && _allowedCodeTypes.HasFlag(BarCodeType.MicroPdf417));
            settings.SetSymbologyEnabled(Barcode.SymbologyAztec, allowQr && _allowedCodeTypes.HasFlag(BarCodeType.Aztec));
            settings.SetSymbologyEnabled(Barcode.SymbologyMaxicode, allowQr && _allowedCodeTypes.HasFlag(BarCodeType.Maxicode));
            #endregion
            // Passes the assembled settings to the picker through the base overload.
            ApplyScanSettings(settings);

            // The scan button appears only in multi-scan, non-continuous mode, the case where the
            // Scan handler pauses after each code; Resume reads this visibility.
            _btnScan.Visibility = TALDEVAN.Droid.Renderer.Evsanix_Droid.MultiScan && !Config.ScanContinuous
                ? ViewStates.Visible
                : ViewStates.Gone;

            // Shown only when Config.AllowManualEntry is true.
            _btnManualSearch.Visibility = (Config.AllowManualEntry)
                ? ViewStates.Visible
                : ViewStates.Gone;
        }

        public void SearchManual()
        {
            OnManualSearch?.Invoke();
        }

        /// <summary>
        /// Does nothing while the scan button is visible, so in that mode scanning stays paused
        /// until the user taps scan.
        /// </summary>
        public void Resume()
        {
            if (_btnScan.Visibility == ViewStates.Visible) { return; }
            this.ResumeScanning();
        }

        public void Pause()
        {
            this.PauseScanning();
        }

        /// <summary>
        /// Removes the constructor's ScanItemValidated subscription; until it is called,
        /// OnScanItemValidated keeps receiving messages while the picker is alive.
        /// </summary>
        public void BeforeStopScanning()
        {
            MessagingCenter.Unsubscribe<TALDEVAN.Managers.ScanManager, CaptureEventManager.EventScanResult>(this, "ScanItemValidated");
        }




        #endregion
    }
}
