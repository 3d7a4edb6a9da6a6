/*
 * A Frame holding one small centred label. The label's text and colour and the frame's background
 * are bound to the badge's own three bindable properties, so setting or binding those restyles it.
 * By default the text is white on red, and it is null until set.
 */
using Xamarin.Forms;

namespace TALDEVAN.Views.Controls
{
    /// <summary>
    /// A small rounded count, as on the side menu's history entry.
    /// </summary>
    public class Badge : Frame
    {
        public static readonly BindableProperty BadgeTextProperty =
            BindableProperty.Create(nameof(BadgeText), typeof(string), typeof(Badge));

        public static readonly BindableProperty BadgeTextColorProperty =
            BindableProperty.Create(nameof(BadgeTextColor), typeof(Color), typeof(Badge), Color.White);

        public static readonly BindableProperty BadgeBackgroundColorProperty =
            BindableProperty.Create(nameof(BadgeBackgroundColor), typeof(Color), typeof(Badge), Color.Red);

        public Badge()
        {
            var label = new Label { FontSize = 12, HorizontalTextAlignment = TextAlignment.Center };
            // Each binding uses the badge itself as its source, so it keeps working whatever
            // BindingContext the badge inherits from its page.
            label.SetBinding(Label.TextProperty, new Binding(nameof(BadgeText), source: this));
            label.SetBinding(Label.TextColorProperty, new Binding(nameof(BadgeTextColor), source: this));
            SetBinding(BackgroundColorProperty, new Binding(nameof(BadgeBackgroundColor), source: this));
            // Horizontal padding 6, vertical padding 2 and corner radius 10 make a pill around a
            // short count.
            Padding = new Thickness(6, 2);
            CornerRadius = 10;
            HasShadow = false;
            Content = label;
        }

        public string BadgeText
        {
            get => (string)GetValue(BadgeTextProperty);
            set => SetValue(BadgeTextProperty, value);
        }

        public Color BadgeTextColor
        {
            get => (Color)GetValue(BadgeTextColorProperty);
            set => SetValue(BadgeTextColorProperty, value);
        }

        public Color BadgeBackgroundColor
        {
            get => (Color)GetValue(BadgeBackgroundColorProperty);
            set => SetValue(BadgeBackgroundColorProperty, value);
        }
    }
}
