/*
 * A Xamarin.Forms label that sets a Font Awesome font family at construction, chosen by the
 * runtime platform.
 */
using Xamarin.Forms;

namespace TALDEVAN.Controls
{
    public class GlyphLabel:Label
    {
        public GlyphLabel()
        {
            // Platforms other than Android and iOS keep the label's default font.
            if (Device.RuntimePlatform == "Android")
            {
                // Android names the bundled font file, then the family after '#'.
                FontFamily = "fa-solid.otf#Font Awesome 5 Free Solid";
            }
            else if (Device.RuntimePlatform == "iOS")
            {
                FontFamily = "Font Awesome 5 Free";
            }
        }
    }
}
