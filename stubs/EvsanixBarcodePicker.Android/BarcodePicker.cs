// Stand-in for the Evsanix barcode picker SDK for Android (not served): the camera picker is a view whose
// overlay (what the app adds) shows on the console screen; while it scans, the console's `scan CODE
// [symbology]` is the code in front of the camera. It is no licensed product: it checks no licence key.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EvsanixBarcodePicker.Android.Recognition;
using AContext = global::Android.Content.Context;
using DeviceHost = global::Android.Runtime.DeviceHost;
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
        readonly Action<string, string> _recognize;
        readonly HashSet<string> _seen = new HashSet<string>();
        ScanSettings _settings = ScanSettings.Create();
        bool _scanning;

        public BarcodePicker(AContext context) : base(context)
        {
            _recognize = Recognize;
            _camera = new TextView(context);
            AddView(_camera);
            AddView(OverlayView = new ScanOverlay(context));
            Show("off");
        }

        public ScanOverlay OverlayView { get; }

        public event EventHandler<ScanEventArgs> Scan;

        public void ApplyScanSettings(ScanSettings settings) => _settings = settings;

        public virtual void StartScanning(bool startPaused)
        {
            _scanning = true;
            _seen.Clear();
            if (startPaused)
                PauseScanning();
            else
                ResumeScanning();
        }

        public void StopScanning()
        {
            _scanning = false;
            Look(false);
            Show("off");
        }

        public void PauseScanning()
        {
            Look(false);
            Show("paused");
        }

        public void ResumeScanning()
        {
            if (!_scanning)
                return;
            Look(true);
            Show("scanning (scan CODE [symbology])");
        }

        void Show(string state) => _camera.Text = "camera: " + state;

        void Look(bool on)
        {
            if (on)
                DeviceHost.Scanner = _recognize;
            else if (DeviceHost.Scanner == _recognize)
                DeviceHost.Scanner = null;
        }

        /// <summary>A code of an enabled symbology (code128 when none is named) is recognized and reported on
        /// the picker's thread; with the duplicate filter at -1 a code is reported once per start.</summary>
        void Recognize(string code, string symbology)
        {
            var name = (symbology ?? "code128").Replace("-", "").ToLowerInvariant();
            var index = Array.FindIndex(Barcode.Names, n => n.Replace("-", "") == name);
            if (index < 0 || !_settings.Enabled.Contains(index))
            {
                DeviceHost.Print($"(the camera does not read {symbology} codes now)");
                return;
            }
            if (_settings.CodeDuplicateFilter < 0 && !_seen.Add(index + ":" + code))
                return;
            var session = new ScanSession(this, new Barcode(index, code));
            Task.Run(() => Scan?.Invoke(this, new ScanEventArgs(session)));
        }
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

        internal static readonly string[] Names =
        {
            "code39", "code128", "qr", "data-matrix", "ean13", "ean8", "upca", "upce", "gs1-databar", "codabar", "code93", "pdf417", "micro-pdf417", "aztec", "maxicode"
        };

        internal Barcode(int symbology, string data)
        {
            SymbologyName = Names[symbology];
            Data = data;
        }

        public string SymbologyName { get; }

        public string Data { get; }
    }

    public class ScanSession : Java.Lang.Object
    {
        readonly BarcodePicker _picker;

        internal ScanSession(BarcodePicker picker, Barcode code)
        {
            _picker = picker;
            NewlyRecognizedCodes = new List<Barcode> { code };
        }

        public IList<Barcode> NewlyRecognizedCodes { get; }

        public void PauseScanning() => DeviceHost.Post(_picker.PauseScanning);
    }

    public class SymbologySettings : Java.Lang.Object
    {
        public void SetActiveSymbolCounts(short[] counts)
        {
        }
    }

    public class ScanSettings : Java.Lang.Object
    {
        internal readonly HashSet<int> Enabled = new HashSet<int>();
        readonly Dictionary<int, SymbologySettings> _symbologies = new Dictionary<int, SymbologySettings>();

        public static ScanSettings Create() => new ScanSettings();

        /// <summary>Milliseconds before the same code is reported again; -1 reports it once.</summary>
        public int CodeDuplicateFilter { get; set; }

        public void SetSymbologyEnabled(int symbology, bool enabled)
        {
            if (enabled)
                Enabled.Add(symbology);
            else
                Enabled.Remove(symbology);
        }

        public SymbologySettings GetSymbologySettings(int symbology) => _symbologies.TryGetValue(symbology, out var s) ? s : _symbologies[symbology] = new SymbologySettings();

        public void SetActiveScanningArea(int orientation, global::Android.Graphics.RectF area)
        {
        }
    }
}
