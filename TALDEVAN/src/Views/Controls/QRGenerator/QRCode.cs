/*
 * An Image whose picture is regenerated whenever Content, Color or Level changes. Redraw encodes
 * Content with QRCoder at the chosen error-correction level, draws a PNG with dark modules in
 * Color on white, and sets it as Source. Null or empty Content clears the image.
 */
using System.IO;
using QRCoder;
using TALDEVAN.Views.Controls.QRGenerator.Generation;
using Xamarin.Forms;

namespace TALDEVAN.Views.Controls.QRGenerator
{
    /// <summary>
    /// Shows Content as a QR code image; QRCoder does the encoding.
    /// </summary>
    public class QRCode : Image
    {
        public static readonly BindableProperty ContentProperty =
            BindableProperty.Create(nameof(Content), typeof(string), typeof(QRCode), propertyChanged: Redraw);

        public static readonly BindableProperty ColorProperty =
            BindableProperty.Create(nameof(Color), typeof(Color), typeof(QRCode), Color.Black, propertyChanged: Redraw);

        public static readonly BindableProperty LevelProperty =
            BindableProperty.Create(nameof(Level), typeof(ECCLevel), typeof(QRCode), ECCLevel.L, propertyChanged: Redraw);

        public string Content
        {
            get => (string)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        public ECCLevel Level
        {
            get => (ECCLevel)GetValue(LevelProperty);
            set => SetValue(LevelProperty, value);
        }

        private static void Redraw(BindableObject bindable, object oldValue, object newValue)
        {
            var qr = (QRCode)bindable;
            if (string.IsNullOrEmpty(qr.Content))
            {
                qr.Source = null;
                return;
            }
            using (var generator = new QRCodeGenerator())
            using (var data = generator.CreateQrCode(qr.Content, (QRCodeGenerator.ECCLevel)(int)qr.Level))
            {
                // Forms colour channels are doubles from 0 to 1, scaled to bytes; the cast
                // truncates, so 0.5 gives 127. Alpha is forced to 255, and the light modules are
                // opaque white.
                var dark = new[] { (byte)(qr.Color.R * 255), (byte)(qr.Color.G * 255), (byte)(qr.Color.B * 255), (byte)255 };
                // 10 is the number of pixels per module.
                var png = new PngByteQRCode(data).GetGraphic(10, dark, new byte[] { 255, 255, 255, 255 });
                qr.Source = ImageSource.FromStream(() => new MemoryStream(png));
            }
        }
    }
}
