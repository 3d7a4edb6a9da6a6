// Stand-in for the Evsanix barcode picker SDK for Android (not served): the camera picker is a view whose
// overlay (what the app adds) shows on the console screen. It checks the licence key the app set; no key has
// been issued for this app, so none is valid: the picker refuses to start, shows why on its camera line and
// reads no code.
using System;
using System.Collections.Generic;
using EvsanixBarcodePicker.Android.Recognition;
using AContext = global::Android.Content.Context;
using RelativeLayout = global::Android.Widget.RelativeLayout;
using TextView = global::Android.Widget.TextView;

namespace EvsanixBarcodePicker.Android
{
    public static class EvsanixLicense
    {
        public static string AppKey { get; set; }
    }

    public class ScanEventArgs : EventArgs
    {
        public ScanEventArgs(ScanSession p0) => P0 = p0;

        public ScanSession P0 { get; }
    }

    /// <summary>The overlay over the camera preview, where the app adds its buttons and labels.</summary>
    public class ScanOverlay : RelativeLayout
    {
        public ScanOverlay(AContext context) : base(context)
        {
        }

        public void SetVibrateEnabled(bool enabled)
        {
        }

        public void SetBeepEnabled(bool enabled)
        {
        }

        public void SetGuiStyle(int guiStyle)
        {
        }
    }

    public class BarcodePicker : RelativeLayout
    {
        readonly TextView _camera;

        public BarcodePicker(AContext context) : base(context)
        {
            _camera = new TextView(context);
            AddView(_camera);
            AddView(OverlayView = new ScanOverlay(context));
            Show("off");
        }

        public ScanOverlay OverlayView { get; }

        /// <summary>Never raised: the picker reads no code without a valid key.</summary>
        public event EventHandler<ScanEventArgs> Scan
        {
            add { }
            remove { }
        }

        public void ApplyScanSettings(ScanSettings settings)
        {
        }

        /// <summary>No licence key is valid (none has been issued), so scanning never starts and no Scan is raised.</summary>
        public virtual void StartScanning(bool startPaused) => Show(string.IsNullOrEmpty(EvsanixLicense.AppKey) ? "no licence key" : "licence key not valid");

        public void StopScanning() => Show("off");

        public void PauseScanning()
        {
        }

        public void ResumeScanning()
        {
        }

        void Show(string state) => _camera.Text = "camera: " + state;
    }
}

namespace EvsanixBarcodePicker.Android.Recognition
{
    public class Barcode : Java.Lang.Object
    {
        public const int SymbologyCode39 = 0;
        public const int SymbologyCode128 = 1;
        public const int SymbologyQr = 2;
        public const int SymbologyDataMatrix = 3;
        public const int SymbologyEan13 = 4;
        public const int SymbologyEan8 = 5;
        public const int SymbologyUpca = 6;
        public const int SymbologyUpce = 7;
        public const int SymbologyGs1Databar = 8;
        public const int SymbologyCodabar = 9;
        public const int SymbologyCode93 = 10;
        public const int SymbologyPdf417 = 11;
        public const int SymbologyMicroPdf417 = 12;
        public const int SymbologyAztec = 13;
        public const int SymbologyMaxicode = 14;

        public string SymbologyName { get; }

        public string Data { get; }
    }

    /// <summary>The picker refuses to scan, so no session is made.</summary>
    public class ScanSession : Java.Lang.Object
    {
        internal ScanSession()
        {
        }

        public IList<Barcode> NewlyRecognizedCodes { get; }

        public void PauseScanning()
        {
        }
    }

    public class SymbologySettings : Java.Lang.Object
    {
        public void SetActiveSymbolCounts(short[] counts)
        {
        }
    }

    public class ScanSettings : Java.Lang.Object
    {
        public static ScanSettings Create() => new ScanSettings();

        public int CodeDuplicateFilter { get; set; }

        public void SetSymbologyEnabled(int symbology, bool enabled)
        {
        }

        public SymbologySettings GetSymbologySettings(int symbology) => new SymbologySettings();

        public void SetActiveScanningArea(int orientation, global::Android.Graphics.RectF area)
        {
        }
    }
}
