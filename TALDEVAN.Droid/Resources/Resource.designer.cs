// Generated from Resources/ and Properties/AndroidManifest.xml by aapt (README "Android resources"); ids as aapt gave them.
namespace TALDEVAN.Droid
{
    public partial class Resource
    {
        public partial class Attr
        {
        }
        public partial class Drawable
        {
            public const int cloud_offline_notification = 0x7f020000;
        }
        public partial class Id
        {
            public const int btn1d = 0x7f060003;
            public const int btn2d = 0x7f060005;
            public const int btnCancelSign = 0x7f060010;
            public const int btnCircle1d = 0x7f060002;
            public const int btnCircle2d = 0x7f060004;
            public const int btnDone = 0x7f06000c;
            public const int btnManual = 0x7f06000b;
            public const int btnSign = 0x7f06000f;
            public const int buttonContainer = 0x7f06000a;
            public const int emdkInfo = 0x7f060006;
            public const int emdkScanStatus = 0x7f060007;
            public const int emdkScanTypes = 0x7f060001;
            public const int emdkViewItemsScanned = 0x7f060008;
            public const int emdkViewLastItemScanned = 0x7f060009;
            public const int imgSignLine = 0x7f06000e;
            public const int scanView = 0x7f060000;
            public const int signaturePadView = 0x7f06000d;
        }
        public partial class Layout
        {
            public const int emdk_barcode = 0x7f040000;
            public const int signature = 0x7f040001;
        }
        public partial class Mipmap
        {
            public const int icon = 0x7f030000;
        }
        public partial class Style
        {
            public const int Theme_Splash = 0x7f050000;
        }
    }
}
