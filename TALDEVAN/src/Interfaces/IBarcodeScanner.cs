/*
 * Scanner contract: a config model is passed through Configure, scanning starts in single or multi
 * mode on a ContentPage, and results come back through events for scanned items, manual search and
 * done taps. Stop, Pause and Resume control a running scan, and IEmdkScanner adds two hardware
 * flags.
 */
using TALDEVAN.Models;
using Xamarin.Forms;

using System;
using System.Threading.Tasks;

#pragma warning disable CS0108 // Member hides inherited member; missing new keyword
namespace TALDEVAN.Interfaces
{
    public interface IBarcodeScanner : IDisposable
    {
        event Action<BarcodeScannerResultModel> OnItemScanned;
        event Action OnOpenManualSearch;
        event Action OnDoneTapped;
        void Configure(BarcodeScannerConfigModel config);
        void BeginScanSingle(ContentPage cp);
        void BeginScanMulti(ContentPage cp);
        /// <summary>
        /// Since fromBackButton defaults to false, a plain Stop() call counts as not coming from
        /// the back button.
        /// </summary>
        Task Stop(bool fromBackButton = false);
        void Pause();
        void Resume();
    }

    public interface IEmdkScanner
        : IBarcodeScanner, IDisposable
    {
        bool IsZebraHardware { get; }
        bool UseZebraHardware { get; }
    }
}
#pragma warning restore CS0108 // Member hides inherited member; missing new keyword
