/*
 * Binds an optional int to text: null shows as an empty string, and text parses back to an int or
 * null.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace TALDEVAN
{
    public class NullIntValueConverter : IValueConverter
    {
        public static NullIntValueConverter Instance = new NullIntValueConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
                return value.ToString();
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any text that is not a whole number, including "" or "12a", converts back to null
            // rather than failing.
            if (value == null || !(value is string))
                return null;

            if (Int32.TryParse((string)value, out Int32 val))
                return val;
            return null;
        }
    }
}
