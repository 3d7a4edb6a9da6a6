/*
 * A button that shows one glyph: the two bindable properties push their new values into the
 * Button's own Text and FontSize. The 20.0 default of GlyphSize is never pushed by itself, since
 * the change callback only runs when a value differs from the previous one.
 */
using Xamarin.Forms;

namespace TALDEVAN.Controls
{
    /// <summary>
    /// A button showing one icon-font glyph (the font as in GlyphLabel).
    /// </summary>
    public class GlyphButton : Button
    {
        public static readonly BindableProperty GlyphProperty =
            BindableProperty.Create(nameof(Glyph), typeof(string), typeof(GlyphButton), null, propertyChanged: (b, o, n) => ((Button)b).Text = (string)n);

        public static readonly BindableProperty GlyphSizeProperty =
            BindableProperty.Create(nameof(GlyphSize), typeof(double), typeof(GlyphButton), 20.0, propertyChanged: (b, o, n) => ((Button)b).FontSize = (double)n);

        public GlyphButton()
        {
            // Takes the font from a new GlyphLabel, so both controls draw glyphs with the same
            // family.
            FontFamily = new GlyphLabel().FontFamily;
        }

        public string Glyph
        {
            get => (string)GetValue(GlyphProperty);
            set => SetValue(GlyphProperty, value);
        }

        public double GlyphSize
        {
            get => (double)GetValue(GlyphSizeProperty);
            set => SetValue(GlyphSizeProperty, value);
        }
    }
}
