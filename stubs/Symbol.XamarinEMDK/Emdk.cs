// Stand-in for Symbol.XamarinEMDK (Zebra's EMDK for Xamarin, not served): a simulated Zebra device. The
// EMDK manager opens on a Zebra device only; its one imager decodes what the console's `scan CODE
// [symbology]` hands it while a read is pending and that symbology's decoder is on.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Symbol.XamarinEMDK.Barcode;

namespace Symbol.XamarinEMDK
{
    public sealed class EMDKResults : Java.Lang.Object
    {
        public enum STATUS_CODE
        {
            Success,
            Failure,
            CheckXml
        }

        public STATUS_CODE StatusCode { get; internal set; }

        public string StatusString { get; internal set; }
    }

    public sealed class EMDKManager : Java.Lang.Object
    {
        BarcodeManager _barcodeManager;

        public enum FEATURE_TYPE
        {
            Barcode,
            Profile
        }

        public interface IEMDKListener
        {
            void OnOpened(EMDKManager p0);

            void OnClosed();
        }

        /// <summary>The EMDK service answers on a Zebra device only; OnOpened follows on the main thread.</summary>
        public static EMDKResults GetEMDKManager(Context context, IEMDKListener listener)
        {
            if (!Build.Manufacturer.Contains("Zebra"))
                return new EMDKResults { StatusCode = EMDKResults.STATUS_CODE.Failure, StatusString = "EMDK service not found" };
            DeviceHost.Post(() => listener.OnOpened(new EMDKManager()));
            return new EMDKResults { StatusCode = EMDKResults.STATUS_CODE.Success };
        }

        public Java.Lang.Object GetInstance(FEATURE_TYPE type) => type == FEATURE_TYPE.Barcode ? _barcodeManager ??= new BarcodeManager() : new ProfileManager();

        /// <summary>
        /// Releasing either feature type drops the barcode manager and disables its scanner here,
        /// even for Profile; the EMDK's release frees only the feature it is given.
        /// </summary>
        public void Release(FEATURE_TYPE type)
        {
            if (type == FEATURE_TYPE.Barcode)
                _barcodeManager?.Scanner.Disable();
            _barcodeManager = null;
        }
    }

    public sealed class ProfileManager : Java.Lang.Object
    {
        public enum PROFILE_FLAG
        {
            Set
        }

        /// <summary>Applies a profile: each non-empty extra data is XML that must parse.</summary>
        public EMDKResults ProcessProfile(string profileName, PROFILE_FLAG flag, string[] extraData)
        {
            // The profile name and flag are neither looked up nor used, and nothing on the device
            // changes; the EMDK applies the named profile's settings to the device.
            try
            {
                foreach (var xml in extraData.Where(x => !string.IsNullOrEmpty(x)))
                    new XmlDocument().LoadXml(xml);
            }
            catch (XmlException e)
            {
                return new EMDKResults
                {
                    StatusCode = EMDKResults.STATUS_CODE.CheckXml,
                    StatusString = $"<wap-provisioningdoc><characteristic-error type=\"{profileName}\" desc=\"{System.Security.SecurityElement.Escape(e.Message)}\"/></wap-provisioningdoc>"
                };
            }
            DeviceHost.Print($"[emdk] profile {profileName} applied");
            return new EMDKResults { StatusCode = EMDKResults.STATUS_CODE.Success };
        }
    }
}

namespace Symbol.XamarinEMDK.Barcode
{
    public enum ScannerResults
    {
        Success
    }

    public class ScannerException : Java.Lang.Exception
    {
        public ScannerException(string message) : base(message)
        {
        }
    }

    public sealed class ScannerInfo : Java.Lang.Object
    {
        public bool IsDefaultScanner { get; internal set; }
    }

    public sealed class BarcodeManager : Java.Lang.Object
    {
        internal readonly Scanner Scanner = new Scanner();

        public enum DeviceIdentifier
        {
            Default
        }

        public IList<ScannerInfo> SupportedDevicesInfo => new List<ScannerInfo> { Scanner.Info };

        /// <summary>
        /// The identifier is ignored and the one simulated imager comes back; on a device each
        /// identifier selects its own scanner.
        /// </summary>
        public Scanner GetDevice(DeviceIdentifier id) => Scanner;

        public Scanner GetDevice(ScannerInfo info) => Scanner;
    }

    public sealed class Scanner : Java.Lang.Object
    {
        internal readonly ScannerInfo Info = new ScannerInfo { IsDefaultScanner = true };
        readonly Action<string, string> _decode;
        ScannerConfig _config = new ScannerConfig();

        internal Scanner() => _decode = Decode;

        public enum TriggerTypes
        {
            Hard
        }

        public class DataEventArgs : EventArgs
        {
            public DataEventArgs(ScanDataCollection p0) => P0 = p0;

            public ScanDataCollection P0 { get; }
        }

        public event EventHandler<DataEventArgs> Data;

        public bool IsEnabled { get; private set; }

        public bool IsReadPending { get; private set; }

        public TriggerTypes TriggerType { get; set; }

        public void Enable() => IsEnabled = true;

        public void Disable()
        {
            CancelRead();
            IsEnabled = false;
        }

        public void Read()
        {
            if (!IsEnabled)
                throw new ScannerException("The scanner is not enabled");
            IsReadPending = true;
            DeviceHost.Scanner = _decode;
        }

        public void CancelRead()
        {
            IsReadPending = false;
            if (DeviceHost.Scanner == _decode)
                DeviceHost.Scanner = null;
        }

        public ScannerConfig GetConfig() => _config;

        /// <summary>
        /// Taken even while a read is pending; the EMDK rejects setConfig with a ScannerException
        /// then, so code written for the device cancels the read first.
        /// </summary>
        public void SetConfig(ScannerConfig config) => _config = config;

        /// <summary>The trigger: a code of an enabled symbology (by name or its start; Code 128 when none is named) ends the read
        /// with the beep and vibration the config asks for, and comes with the Data event on the scanner's thread.</summary>
        void Decode(string code, string symbology)
        {
            var name = (symbology ?? "code128").Replace("-", "").Replace("_", "").ToUpperInvariant();
            var labels = ScanDataCollection.LabelType.Values();
            var label = labels.FirstOrDefault(l => l.Name() == name) ?? labels.FirstOrDefault(l => l.Name().StartsWith(name));
            if (label == null || !_config.DecoderParams.IsEnabled(label))
            {
                DeviceHost.Print($"(the scanner does not decode {symbology} now)");
                return;
            }
            CancelRead();
            if (_config.ScanParams.DecodeAudioFeedbackUri != null)
                DeviceHost.Print($"[emdk] beeps ({_config.ScanParams.DecodeAudioFeedbackUri})");
            if (_config.ScanParams.DecodeHapticFeedback)
                DeviceHost.Print("[emdk] vibrates");
            var data = new ScanDataCollection { Result = ScannerResults.Success, Items = { new ScanDataCollection.ScanData { Data = code, LabelType = label } } };
            Task.Run(() => Data?.Invoke(this, new DataEventArgs(data)));
        }
    }

    public sealed class ScanDataCollection : Java.Lang.Object
    {
        internal readonly List<ScanData> Items = new List<ScanData>();

        public ScannerResults Result { get; internal set; }

        public IList<ScanData> GetScanData() => Items;

        public sealed class ScanData : Java.Lang.Object
        {
            public string Data { get; internal set; }

            public LabelType LabelType { get; internal set; }
        }

        public sealed class LabelType : Java.Lang.Object
        {
            static readonly List<LabelType> _all = new List<LabelType>();
            readonly string _name;

            LabelType(string name)
            {
                _name = name;
                _all.Add(this);
            }

            public static LabelType Undefined { get; } = new LabelType("UNDEFINED");
            public static LabelType Code39 { get; } = new LabelType("CODE39");
            public static LabelType Code128 { get; } = new LabelType("CODE128");
            public static LabelType Ean13 { get; } = new LabelType("EAN13");
            public static LabelType Ean8 { get; } = new LabelType("EAN8");
            public static LabelType Upca { get; } = new LabelType("UPCA");
            public static LabelType Upce0 { get; } = new LabelType("UPCE0");
            public static LabelType Upce1 { get; } = new LabelType("UPCE1");
            public static LabelType Gs1Databar { get; } = new LabelType("GS1DATABAR");
            public static LabelType Gs1DatabarExp { get; } = new LabelType("GS1DATABAREXP");
            public static LabelType Gs1DatabarLim { get; } = new LabelType("GS1DATABARLIM");
            public static LabelType Code93 { get; } = new LabelType("CODE93");
            public static LabelType Codabar { get; } = new LabelType("CODABAR");
            public static LabelType Microqr { get; } = new LabelType("MICROQR");
            public static LabelType Qrcode { get; } = new LabelType("QRCODE");
            public static LabelType Datamatrix { get; } = new LabelType("DATAMATRIX");
            public static LabelType Pdf417 { get; } = new LabelType("PDF417");
            public static LabelType Micropdf { get; } = new LabelType("MICROPDF");
            public static LabelType Aztec { get; } = new LabelType("AZTEC");
            public static LabelType Maxicode { get; } = new LabelType("MAXICODE");

            public static LabelType[] Values() => _all.ToArray();

            public string Name() => _name;

            public override string ToString() => _name;
        }
    }

    public sealed class ScannerConfig : Java.Lang.Object
    {
        public enum SkipOnUnSupported
        {
            None
        }

        public enum PicklistEx
        {
            Hardware
        }

        public SkipOnUnSupported SkipOnUnsupported { get; set; }

        public ScanParameters ScanParams { get; } = new ScanParameters();

        public ReaderParameters ReaderParams { get; } = new ReaderParameters();

        public DecoderParameters DecoderParams { get; } = new DecoderParameters();

        /// <summary>The simulated imager has every parameter.</summary>
        public bool IsParamSupported(string name) => true;

        public sealed class ScanParameters
        {
            /// <summary>
            /// Stored but never read by Decode, which prints only the beep and the vibration; on a
            /// device this setting flashes the decode LED.
            /// </summary>
            public bool DecodeLEDFeedback { get; set; }

            public string DecodeAudioFeedbackUri { get; set; } = "system/media/audio/notifications/decode.wav";

            public bool DecodeHapticFeedback { get; set; }
        }

        public sealed class ReaderParameters
        {
            public Specific ReaderSpecific { get; } = new Specific();

            public sealed class Specific
            {
                public Imager ImagerSpecific { get; } = new Imager();
            }

            public sealed class Imager
            {
                public PicklistEx PicklistEx { get; set; }
            }
        }

        public sealed class Decoder
        {
            public bool Enabled { get; set; } = true;
        }

        /// <summary>One decoder per label type, by the label type's name.</summary>
        public sealed class DecoderParameters
        {
            readonly Dictionary<string, Decoder> _decoders = new Dictionary<string, Decoder>();

            Decoder Of(ScanDataCollection.LabelType label) => _decoders.TryGetValue(label.Name(), out var d) ? d : _decoders[label.Name()] = new Decoder();

            internal bool IsEnabled(ScanDataCollection.LabelType label) => label != ScanDataCollection.LabelType.Undefined && Of(label).Enabled;

            public Decoder Code39 => Of(ScanDataCollection.LabelType.Code39);
            public Decoder Code128 => Of(ScanDataCollection.LabelType.Code128);
            public Decoder Ean13 => Of(ScanDataCollection.LabelType.Ean13);
            public Decoder Ean8 => Of(ScanDataCollection.LabelType.Ean8);
            public Decoder Upca => Of(ScanDataCollection.LabelType.Upca);
            public Decoder Upce0 => Of(ScanDataCollection.LabelType.Upce0);
            public Decoder Upce1 => Of(ScanDataCollection.LabelType.Upce1);
            public Decoder Gs1Databar => Of(ScanDataCollection.LabelType.Gs1Databar);
            public Decoder Gs1DatabarExp => Of(ScanDataCollection.LabelType.Gs1DatabarExp);
            public Decoder Gs1DatabarLim => Of(ScanDataCollection.LabelType.Gs1DatabarLim);
            public Decoder Code93 => Of(ScanDataCollection.LabelType.Code93);
            public Decoder CodaBar => Of(ScanDataCollection.LabelType.Codabar);
            public Decoder MicroQR => Of(ScanDataCollection.LabelType.Microqr);
            public Decoder QrCode => Of(ScanDataCollection.LabelType.Qrcode);
            public Decoder DataMatrix => Of(ScanDataCollection.LabelType.Datamatrix);
            public Decoder Pdf417 => Of(ScanDataCollection.LabelType.Pdf417);
            public Decoder MicroPDF => Of(ScanDataCollection.LabelType.Micropdf);
            public Decoder Aztec => Of(ScanDataCollection.LabelType.Aztec);
            public Decoder MaxiCode => Of(ScanDataCollection.LabelType.Maxicode);
        }
    }
}
