/*
 * Wraps the Zebra EMDK barcode API for the app and raises OnDataScanned for each decoded item. The
 * constructor only requests the EMDK manager; it arrives later through the OnOpened listener
 * callback, which also applies the "ESP" profile. InitScanner does nothing until that has
 * happened. When the manager is present, InitScanner picks a scanner, hooks its Data event,
 * enables it, applies decoder settings from the given EmdkConfig and starts a read. OnPause and
 * OnResume disable and re-enable the held scanner. Release and OnClosed tear everything down.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using Android.Content;
using Symbol.XamarinEMDK;
using Symbol.XamarinEMDK.Barcode;
using TALDEVAN.Interfaces;
using TALDEVAN.Managers;
using TALDEVAN.Models;
using static Symbol.XamarinEMDK.Barcode.ScanDataCollection;

namespace TALDEVAN.Droid.Emdk
{
    public class EmdkWrapper : Java.Lang.Object, EMDKManager.IEMDKListener
    {
        EMDKManager _emdkManager;
        BarcodeManager _barcodeManager;
        Scanner _scanner;
        ScannerConfig _scannerConfig;
        ProfileManager _profileManager;
        /// <summary>
        /// Raised once for each item of a scan whose result is Success.
        /// </summary>
        public event Action<ScanData> OnDataScanned;

        /// <summary>
        /// Assigned in InitScanner only after a scanner has been obtained and enabled. If
        /// initialization fails earlier, it keeps the previous value, which may be null.
        /// </summary>
        public EmdkConfig Config { get; private set; }
        /// <summary>
        /// False when no scanner is held.
        /// </summary>
        public bool IsScanning => _scanner?.IsReadPending ?? false;

        public EmdkWrapper()
        {
            // The returned results are not used. The manager is delivered through OnOpened, so
            // _emdkManager stays null until that callback runs.
            var results = EMDKManager.GetEMDKManager(MainActivity.Instance, this);
        }

        /// <summary>
        /// Calls DeinitScanner first. Then, if a manager exists, fetches the default device again
        /// to cancel and disable it, and releases the Barcode feature. After this, InitScanner is a
        /// no-op until a new OnOpened. Only ScannerException is caught.
        /// </summary>
        public void Release()
        {
            DeinitScanner();

            _barcodeManager = null;
            _profileManager = null;

            if (_emdkManager != null)
            {
                _barcodeManager = (BarcodeManager)_emdkManager.GetInstance(EMDKManager.FEATURE_TYPE.Barcode);
                _scanner = _barcodeManager.GetDevice(BarcodeManager.DeviceIdentifier.Default);
                try
                {
                    _scanner.CancelRead();
                    _scanner.Disable();
                }
                catch (ScannerException ex)
                {
                    AppCenterManager.Report(ex);
                }

                _scanner = null;
                _barcodeManager = null;

                _emdkManager.Release(EMDKManager.FEATURE_TYPE.Barcode);
                _emdkManager = null;
            }
        }

        public void OnClosed()
        {
            Release();
        }

        /// <summary>
        /// The manager is stored before the try block, so InitScanner works even when the profile
        /// step throws. Errors from that step are discarded without any report.
        /// </summary>
        public void OnOpened(EMDKManager p0)
        {
            _emdkManager = p0;
            try
            {
                _profileManager = (ProfileManager)_emdkManager.GetInstance(EMDKManager.FEATURE_TYPE.Profile);
                ApplyProfile();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Keeps _scanner and its Data handler, so OnResume can enable the same device again.
        /// </summary>
        public void OnPause()
        {
            if (_scanner != null)
            {
                _scanner.CancelRead();
                _scanner.Disable();
            }
        }

        public void OnResume()
        {
            if (_scanner != null)
            {
                // Enable and Read run only when the scanner is both disabled and has no read
                // pending.
                if (!_scanner.IsEnabled && !_scanner.IsReadPending)
                {
                    _scanner.Enable();
                    _scanner.Read();
                }
            }
        }

        /// <summary>
        /// Call only after OnOpened. Any existing scanner is torn down first. Scanner and other
        /// exceptions are shown as a toast and reported, and are not rethrown.
        /// </summary>
        public void InitScanner(EmdkConfig config)
        {
            if (_scanner != null)
                DeinitScanner();

            if (_emdkManager != null)
            {
                try
                {
                    _barcodeManager = (BarcodeManager)_emdkManager.GetInstance(EMDKManager.FEATURE_TYPE.Barcode);
                    var supportedScanners = _barcodeManager.SupportedDevicesInfo;
                    if (supportedScanners == null || supportedScanners.Count == 0)
                    {
                        const string exc = "Status: Failed to get the list of supported scanner devices! Please close and restart the application.";
                        throw new Exception(exc);
                    }

                    // Prefers the device flagged as the default scanner. Otherwise it falls back
                    // to DeviceIdentifier.Default.
                    var scannerInfo = supportedScanners.FirstOrDefault(scnInfo => scnInfo.IsDefaultScanner);
                    _scanner = scannerInfo != null ? _barcodeManager.GetDevice(scannerInfo) : _barcodeManager.GetDevice(BarcodeManager.DeviceIdentifier.Default);

                    if (_scanner == null) 
                        throw new Exception("Failed to enable scanner.");

                    // Data is hooked before Enable. ConfigureScanner runs after Enable, and Read
                    // only after configuration, so reading starts with the new decoder settings.
                    _scanner.Data += Scanner_Data;
                    _scanner.Enable();

                    Config = config;
                    ConfigureScanner(config);

                    _scanner.Read();
                }
                catch (ScannerException ex)
                {
                    Extensions.ToToast($"ScannerException: {ex}");
                    AppCenterManager.Report(ex);
                }
                catch (Exception ex)
                {
                    Extensions.ToToast($"Error: {ex}");
                    AppCenterManager.Report(ex);
                }
            }
        }

        /// <summary>
        /// Applies the "ESP" profile with the Set flag. On Success nothing else happens. On
        /// CheckXml the status XML is scanned for parm-error and characteristic-error elements, and
        /// a report is made only if at least one is found. Any other status code is reported as a
        /// failed initialization.
        /// </summary>
        void ApplyProfile()
        {
            if (_profileManager == null)
            {
                AppCenterManager.Report(new Exception("Profile manager cannot be null"));
                return;
            }

            var profileResults = _profileManager.ProcessProfile("ESP", ProfileManager.PROFILE_FLAG.Set, new string[] { "" });
            if (profileResults.StatusCode == EMDKResults.STATUS_CODE.Success)
            {
            }
            else if (profileResults.StatusCode == EMDKResults.STATUS_CODE.CheckXml)
            {
                using (var rdr = XmlReader.Create(new StringReader(profileResults.StatusString)))
                {
                    var status = "Status:\n\n";
                    while (rdr.Read())
                    {
                        if (rdr.NodeType == XmlNodeType.Element)
                        {
                            switch (rdr.Name)
                            {
                                case "parm-error":
                                    status += "Parm Error:\n";
                                    status += rdr.GetAttribute("name") + " - ";
                                    status += rdr.GetAttribute("desc") + "\n\n";
                                    break;

                                case "characteristic-error":
                                    status += "characteristic Error:\n";
                                    status += rdr.GetAttribute("type") + " - ";
                                    status += rdr.GetAttribute("desc") + "\n\n";
                                    break;
                            }
                        }
                    }
                    // The text still equals its starting header when no error element was found,
                    // so nothing is reported.
                    if (status == "Status:\n\n")
                    {
                        return;
                    }

                    AppCenterManager.Report(new Exception("Applying profile failed with " + status));
                }
            }
            else
            {
                const string errorStatus = "Status: Profile initialization failed ... ";
                AppCenterManager.Report(new Exception(errorStatus));
            }
        }

        void ConfigureScanner(EmdkConfig config)
        {
            // Works on a copy of the device config. None of these changes take effect until
            // SetConfig at the end.
            _scannerConfig = _scanner.GetConfig();
            _scannerConfig.SkipOnUnsupported = ScannerConfig.SkipOnUnSupported.None;
            _scannerConfig.ScanParams.DecodeLEDFeedback = true;
            _scannerConfig.ReaderParams.ReaderSpecific.ImagerSpecific.PicklistEx =
                ScannerConfig.PicklistEx.Hardware;

            //Disable audio beep if not enabled on configuration
            if (config.CrossConfig.BeepEnabled == false)
                _scannerConfig.ScanParams.DecodeAudioFeedbackUri = null;

            //Turn off vibrate
            if (_scannerConfig.IsParamSupported("config.scanParams.decodeHapticFeedback"))
                _scannerConfig.ScanParams.DecodeHapticFeedback = config.CrossConfig.VibrateEnabled;

            //Determines if custom scan type has been selected
            var enable1D = config.CrossConfig.SelectedScanType.HasFlag(ScanType.Code1D);
            // Each decoder is enabled only when its group flag is set and its label type is in
            // AllowedLabelTypes; otherwise it is explicitly disabled. For example, with
            // SelectedScanType Code2D and Code128 allowed, Code128 is turned off. Parameters the
            // device does not support are skipped.
            var enable2D = config.CrossConfig.SelectedScanType.HasFlag(ScanType.Code2D);

            #region 1D

            //Enable CODE39
            if (_scannerConfig.IsParamSupported("config.decoderParams.code39.enabled"))
                _scannerConfig.DecoderParams.Code39.Enabled = enable1D && config.AllowedLabelTypes.Contains(LabelType.Code39);

            //Enable CODE128
            if (_scannerConfig.IsParamSupported("config.decoderParams.code128.enabled"))
                _scannerConfig.DecoderParams.Code128.Enabled = enable1D && config.AllowedLabelTypes.Contains(LabelType.Code128);

            //Enable EAN13
            if (_scannerConfig.IsParamSupported("config.decoderParams.ean13.enabled"))
                _scannerConfig.DecoderParams.Ean13.Enabled = enable1D && config.AllowedLabelTypes.Contains(LabelType.Ean13);

            //Enable EAN8
            if (_scannerConfig.IsParamSupported("config.decoderParams.ean8.enabled"))
                _scannerConfig.DecoderParams.Ean8.Enabled = enable1D && config.AllowedLabelTypes.Contains(LabelType.Ean8);

            //Enable UPCA
            if (_scannerConfig.IsParamSupported("config.decoderParams.upca.enabled"))
                _scannerConfig.DecoderParams.Upca.Enabled = enable1D && config.AllowedLabelTypes.Contains(LabelType.Upca);

            //Enable UPCE0
            if (_scannerConfig.IsParamSupported("config.decoderParams.upce0.enabled"))
                _scannerConfig.DecoderParams.Upce0.Enabled = enable1D && config.AllowedLabelTypes.Contains(LabelType.Upce0);

            //Enable UPCE1
            if (_scannerConfig.IsParamSupported("config.decoderParams.upce1.enabled"))
                _scannerConfig.DecoderParams.Upce1.Enabled = enable1D && config.AllowedLabelTypes.Contains(LabelType.Upce1);

            //Enable GS1Databar
            if (_scannerConfig.IsParamSupported("config.decoderParams.gs1Databar.enabled"))
                _scannerConfig.DecoderParams.Gs1Databar.Enabled = enable1D && config.AllowedLabelTypes.Contains(LabelType.Gs1Databar);

            //Enable GS1DatabarExp
            if (_scannerConfig.IsParamSupported("config.decoderParams.gs1DatabarExp.enabled"))
                _scannerConfig.DecoderParams.Gs1DatabarExp.Enabled = enable1D && config.AllowedLabelTypes.Contains(LabelType.Gs1DatabarExp);

            //Enable GS1DatabarLim
            if (_scannerConfig.IsParamSupported("config.decoderParams.gs1DatabarLim.enabled"))
                _scannerConfig.DecoderParams.Gs1DatabarLim.Enabled = enable1D && config.AllowedLabelTypes.Contains(LabelType.Gs1DatabarLim);

            //Enable CODE93
            if (_scannerConfig.IsParamSupported("config.decoderParams.code93.enabled"))
                _scannerConfig.DecoderParams.Code93.Enabled = enable1D && config.AllowedLabelTypes.Contains(LabelType.Code93);

            //Enable CODABAR
            if (_scannerConfig.IsParamSupported("config.decoderParams.codaBar.enabled"))
                _scannerConfig.DecoderParams.CodaBar.Enabled = config.CrossConfig.SelectedScanType.HasFlag(ScanType.Code1D) && config.AllowedLabelTypes.Contains(LabelType.Codabar);

            #endregion

            #region 2D

            //Enable MicroQR
            if (_scannerConfig.IsParamSupported("config.decoderParams.microQR.enabled"))
                _scannerConfig.DecoderParams.MicroQR.Enabled = enable2D && config.AllowedLabelTypes.Contains(LabelType.Microqr);

            //Enable QRCODE
            if (_scannerConfig.IsParamSupported("config.decoderParams.qrCode.enabled"))
                _scannerConfig.DecoderParams.QrCode.Enabled = enable2D && config.AllowedLabelTypes.Contains(LabelType.Qrcode);

            //Enable DATAMATRIX
            if (_scannerConfig.IsParamSupported("config.decoderParams.dataMatrix.enabled"))
                _scannerConfig.DecoderParams.DataMatrix.Enabled = enable2D && config.AllowedLabelTypes.Contains(LabelType.Datamatrix);

            //Enable PDF417
            if (_scannerConfig.IsParamSupported("config.decoderParams.pdf417.enabled"))
                _scannerConfig.DecoderParams.Pdf417.Enabled = enable2D && config.AllowedLabelTypes.Contains(LabelType.Pdf417);

            //Enable MicroPDF
            if (_scannerConfig.IsParamSupported("config.decoderParams.microPDF.enabled"))
                _scannerConfig.DecoderParams.MicroPDF.Enabled = enable2D && config.AllowedLabelTypes.Contains(LabelType.Micropdf);

            //Enable AZTEC
            if (_scannerConfig.IsParamSupported("config.decoderParams.aztec.enabled"))
                _scannerConfig.DecoderParams.Aztec.Enabled = enable2D && config.AllowedLabelTypes.Contains(LabelType.Aztec);

            //Enable MAXICODE
            if (_scannerConfig.IsParamSupported("config.decoderParams.maxiCode.enabled"))
                _scannerConfig.DecoderParams.MaxiCode.Enabled = enable2D && config.AllowedLabelTypes.Contains(LabelType.Maxicode);

            #endregion

            // Hard trigger type means reads are started by the device's physical trigger.
            _scanner.SetConfig(_scannerConfig);
            _scanner.TriggerType = Scanner.TriggerTypes.Hard;
        }

        /// <summary>
        /// Unhooks Data before cancelling, so no further items are forwarded. _scanner is cleared
        /// even when a ScannerException is caught; other exceptions propagate. Config is kept.
        /// </summary>
        public void DeinitScanner()
        {
            if (_scanner != null)
            {
                try
                {
                    _scanner.Data -= Scanner_Data;
                    _scanner.CancelRead();
                    _scanner.Disable();
                }
                catch (ScannerException ex)
                {
                    AppCenterManager.Report(ex);
                }

                _scanner = null;
            }
        }

		/// <summary>
		/// e.P0 holds the scan collection. Collections without a Success result are dropped, and
		/// each item of a successful one is raised separately.
		/// </summary>
		void Scanner_Data(object sender, Scanner.DataEventArgs e)
        {
            var scanDataCollection = e.P0;
            if (scanDataCollection != null && scanDataCollection.Result == ScannerResults.Success)
            {
                foreach (var data in scanDataCollection.GetScanData())
                {
					OnDataScanned?.Invoke(data);
                }
            }
        }
    }
}
