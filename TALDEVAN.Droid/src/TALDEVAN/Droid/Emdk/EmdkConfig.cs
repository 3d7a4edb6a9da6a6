/*
 * Holds the EMDK scanner settings: the shared BarcodeScannerConfigModel, a list of allowed EMDK
 * label types and a multi-scan flag.
 */
using System.Collections.Generic;
using TALDEVAN.Managers;
using TALDEVAN.Models;
using TALDEVAN.Services;
using Newtonsoft.Json;
using Symbol.XamarinEMDK;
using Symbol.XamarinEMDK.Barcode;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace TALDEVAN.Droid.Emdk
{
    public class EmdkConfig
    {
        public BarcodeScannerConfigModel CrossConfig { get; set; }

        /// <summary>
        /// Kept out of JSON serialization; it starts as an empty list, not null.
        /// </summary>
        [JsonIgnore]
        public List<Symbol.XamarinEMDK.Barcode.ScanDataCollection.LabelType> AllowedLabelTypes { get; set; } = new List<Symbol.XamarinEMDK.Barcode.ScanDataCollection.LabelType>();

        public bool IsMultiScan { get; set; }
    }
}
