/*
 * Adapts the Zebra EMDK barcode scanner to the shared IEmdkScanner interface. Configure must run
 * first: it maps the allowed BarCodeType flags to EMDK label types and stores the config that
 * BeginScanSingle, BeginScanMulti and Resume pass to the EmdkWrapper held by MainActivity.
 * BeginScan initialises the scanner, inflates an EmdkScannerView, forwards its events to this
 * class's events and makes the view the page content. Pause, Resume, Stop and Dispose then release
 * or reinitialise the scanner around that view, and the static properties decide from Build values
 * whether the device counts as supported Zebra hardware.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using TALDEVAN.Droid.Emdk;
using TALDEVAN.Services;
using TALDEVAN.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using Symbol.XamarinEMDK.Barcode;
using static Symbol.XamarinEMDK.Barcode.ScanDataCollection;
using ScannerDevice = Symbol.XamarinEMDK.Barcode.Scanner;
using Scanner = Symbol.XamarinEMDK.Barcode.Scanner;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using System.Threading.Tasks;
using TALDEVAN.Tools;
using TALDEVAN.Managers;
using TALDEVAN.Models;

[assembly: Xamarin.Forms.Dependency(typeof(TALDEVAN.Droid.Renderer.EmdkScanner_Droid))]

namespace TALDEVAN.Droid.Renderer
{
    public class EmdkScanner_Droid : IEmdkScanner
    {
        #region Fields
        public event Action<BarcodeScannerResultModel> OnItemScanned;
        public event Action OnOpenManualSearch;
        public event Action OnDoneTapped;
        TALDEVAN.Droid.Emdk.EmdkConfig _config;
        TALDEVAN.Droid.Emdk.EmdkScannerView _emdkView;
        /// <summary>
        /// UseZebraHardwareStatic compares only the first four characters of each entry, so every
        /// entry must be at least four characters long.
        /// </summary>
        public static List<string> SupportedModels = new List<string>()
        {
          "ET5X",
                  "MC33",
                  "TC20",
                  "TC25",
                  "TC51",
                  "TC56",
                  "TC70",
                  "TC70x",
                  "TC75",
                  "TC75x",
                  "TC8000",
                  "VC80x",
                  "WT6000",
                  "TC57",
                  "TC57HO",
                  "TC8300",
                  "TC83BH",
        };
        #endregion

        #region Properties
        public static bool IsZebraHardwareStatic => (
            Build.Manufacturer.Contains("Zebra Technologies") ||
            Build.Manufacturer.Contains("Motorola Solutions"));
        /// <summary>
        /// Compares the first four characters of Build.Model with those of each entry; for example,
        /// a model "TC8000K" matches "TC8000" through "TC80". A non-Zebra device whose model is
        /// shorter than four characters uses an exact match instead.
        /// </summary>
        public static bool UseZebraHardwareStatic
        {
            get
            {
                if (!IsZebraHardwareStatic && Build.Model.Length < 4)
                    return SupportedModels.Contains(Build.Model);
                return SupportedModels.Any(x => x.Substring(0, 4).Equals(Build.Model.Substring(0, 4)));
            }
        }
        
        public bool UseZebraHardware => EmdkScanner_Droid.UseZebraHardwareStatic;
        public bool IsZebraHardware => EmdkScanner_Droid.IsZebraHardwareStatic;

        private TALDEVAN.Droid.Emdk.EmdkWrapper _wrapper => MainActivity.Instance.EmdkWrapper;
        #endregion

        #region Methods
        public void Configure(BarcodeScannerConfigModel config)
        {
            var labelTypes = new List<LabelType>();
            // Every enum member is tested. A member whose value is zero passes HasFlag for any
            // config, and a flag with no matching EMDK type is added as LabelType.Undefined.
            foreach (BarCodeType barCode in System.Enum.GetValues(typeof(BarCodeType)))
            {
                if (config.AllowedBarCodeTypes.HasFlag(barCode))
                    labelTypes.Add(GetLabelType(barCode));
            }
            _config = new TALDEVAN.Droid.Emdk.EmdkConfig()
            {
                AllowedLabelTypes = labelTypes,
                CrossConfig = config
            };
        }

        public void BeginScanSingle(ContentPage cp)
        {
            _config.IsMultiScan = false;
            BeginScan(cp);
        }
        public void BeginScanMulti(ContentPage cp)
        {
            _config.IsMultiScan = true;
            BeginScan(cp);
        }
        private void BeginScan(ContentPage cp)
        {
            try
            {
                _wrapper.OnResume();
                _wrapper.InitScanner(_config);

                var inflater = LayoutInflater.From(MainActivity.Instance);
                _emdkView = (EmdkScannerView)inflater.Inflate(Resource.Layout.emdk_barcode, null);
                _emdkView.Initialize();

                // Adding this class's events copies their current handlers into the view, so
                // handlers must subscribe before BeginScan runs to receive view events.
                _emdkView.OnDoneTapped += OnDoneTapped;
                _emdkView.OnManualSearch += OnOpenManualSearch;
                _emdkView.OnItemScanned += OnItemScanned;
                EmdkScannerView.CurrentInstance = _emdkView;
                _emdkView.Clear();

                // The page content is replaced on the main thread. Any failure above is reported
                // and not rethrown, so the caller sees no error.
                TaskHelper.RunOnMainThread(() =>
                {
                    cp.Content = _emdkView.ToView();
                });
            }
            catch (Exception e)
            {
                AppCenterManager.Report(e);
            }
        }

        public void Pause()
        {
            _wrapper.OnPause();
        }

        /// <summary>
        /// Reattaches the existing view and reinitialises the scanner with the stored config,
        /// without inflating a new view.
        /// </summary>
        public void Resume()
        {
            EmdkScannerView.CurrentInstance = _emdkView;
            _wrapper.OnResume();
            _wrapper.InitScanner(_config);
        }

        public async Task Stop(bool fromBackButton = false)
        {
            try
            {
                EmdkScannerView.CurrentInstance = null; //this has to be before deinit, otherwise we lose reference to view instance class
                _wrapper?.DeinitScanner();
                // When called from the back button, only the scanner is released; otherwise the
                // modal page is popped as well.
                if (!fromBackButton)
                {
                    await NavigationService.Instance.PopModalAsync();
                    return;
                }
            }
            catch(Exception e)
            {
                AppCenterManager.Report(e);
            }
        }

        private Symbol.XamarinEMDK.Barcode.ScanDataCollection.LabelType GetLabelType(BarCodeType barcodeType)
        {
            // Returns the first EMDK label type in Values() order whose lowercased name starts
            // with the flag's lowercased name, or is a prefix of it. Returns Undefined when
            // nothing matches or the value has no enum name.
            string searchItem = System.Enum.GetName(typeof(BarCodeType), barcodeType)?.ToLower();
            
            foreach (LabelType labelTypeToTest in Symbol.XamarinEMDK.Barcode.ScanDataCollection.LabelType.Values())
            {
                string typeName = labelTypeToTest.Name().ToLower();
                if (searchItem != null && (typeName.StartsWith(searchItem) || searchItem.StartsWith(typeName)))
                {
                    return labelTypeToTest;
                }
            }
            return LabelType.Undefined;
        }

        public void Dispose()
        {
            _wrapper?.DeinitScanner();
            // If no view was created yet, only the scanner is released; otherwise the handlers
            // forwarded in BeginScan are also removed.
            if (_emdkView == null)
                return;
            _emdkView.OnDoneTapped -= OnDoneTapped;
            _emdkView.OnManualSearch -= OnOpenManualSearch;
            _emdkView.OnItemScanned -= OnItemScanned;
        }
        #endregion
    }
}
