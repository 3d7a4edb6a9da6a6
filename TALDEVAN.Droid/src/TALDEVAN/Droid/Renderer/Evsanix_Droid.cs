/*
 * Adapts a native Android barcode scanner view to the shared IEvsanix interface, registered with
 * the Xamarin.Forms dependency service. Callers set a configuration first, then begin a single or
 * multi scan: this builds the scanner on the main thread, forwards its events and puts its view
 * into the page. Stop, Pause, Resume and Dispose then act on that same scanner instance.
 */
using System.Threading.Tasks;
using TALDEVAN.Droid.Providers.Scanner;
using TALDEVAN.Framework;
using TALDEVAN.Interfaces;
using TALDEVAN.Managers;
using TALDEVAN.Models;
using TALDEVAN.Services;
using TALDEVAN.Tools;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.Dependency(typeof(TALDEVAN.Droid.Renderer.Evsanix_Droid))]

namespace TALDEVAN.Droid.Renderer
{
    public class Evsanix_Droid : IEvsanix
    {
        public event System.Action<BarcodeScannerResultModel> OnItemScanned;
        public event System.Action OnOpenManualSearch;
        public event System.Action OnDoneTapped;

        /// <summary>
        /// Static, so the mode of the last scan begun is shared by every instance of this class.
        /// </summary>
        public static bool MultiScan
        {
            get;
            private set;
        }

        //Barcode picker variable
        EvsanixScanner _nativePicker;

        // Holds the scanning configuration
        BarcodeScannerConfigModel _scanConfig;

        #region INTERFACES

        public void Configure(BarcodeScannerConfigModel config)
        {
            // store the config before opening the scanner
            _scanConfig = config;

            // if the scanner is already open, update the scanner config
            if (_nativePicker != null)
            {
                _nativePicker.Config = _scanConfig;
            }
            
        }

        public void BeginScanSingle(ContentPage cp)
        {
            BeginScan(cp, multiScan: false);
        }

        public void BeginScanMulti(ContentPage cp)
        {
            BeginScan(cp, multiScan: true);
        }

        private void BeginScan(ContentPage cp, bool multiScan)
        {
            MultiScan = multiScan;

            TaskHelper.RunOnMainThread(() =>
            {
                // A new scanner is built on each begin, using the configuration stored by
                // Configure.
                _nativePicker = new EvsanixScanner(MainActivity.Instance, _scanConfig);

                // Adding the event fields copies their current handler lists, so handlers attached
                // to this class after BeginScan are not forwarded.
                _nativePicker.OnDoneTapped += OnDoneTapped;
                _nativePicker.OnItemScanned += OnItemScanned;
                _nativePicker.OnManualSearch += OnOpenManualSearch;

                cp.Content = _nativePicker.ToView();

                // Configure must have run first, or this dereference fails. True is passed only
                // for a multi scan whose config is not continuous; multi with ScanContinuous true
                // passes false.
                _nativePicker.StartScanning(MultiScan && !_scanConfig.ScanContinuous);
            });
        }

        public async Task Stop(bool fromBackButton = false)
        {
            // Failures from stopping or popping are reported, not rethrown.
            try
            {
                await TaskHelper.RunOnMainThread(() =>
                {
                    _nativePicker.BeforeStopScanning();
                    _nativePicker.StopScanning();
                });
                
                // With fromBackButton true, only the scanner stops and no modal page is popped.
                if (!fromBackButton)
                    await SingletonBase<NavigationService>.Instance.PopModalAsync();
            }
            catch (System.Exception ex) { AppCenterManager.Report(ex); }
        }

        public void Pause()
        {
            TaskHelper.RunOnMainThread(() =>
            {
                _nativePicker.Pause();
            });
        }

        public void Resume()
        {
            TaskHelper.RunOnMainThread(() =>
            {
                _nativePicker.Resume();
            });
        }

        public void Dispose()
        {
            TaskHelper.RunOnMainThread(() =>
            {
                // Does nothing if no scan was begun or Dispose already ran.
                if (_nativePicker == null)
                    return;

                _nativePicker.OnItemScanned -= OnItemScanned;
                _nativePicker.OnDoneTapped -= OnDoneTapped;
                _nativePicker.OnManualSearch -= OnOpenManualSearch;

                _nativePicker = null;
            });
        }

        #endregion
    }
}
