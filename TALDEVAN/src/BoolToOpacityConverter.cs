/*
 * Value converters for bindings that map bools, counts and null checks to negated bools, 0/100
 * percentages and opacities. Most expose a static Instance for use from code;
 * Bool2OpacityConverter creates its own lazily on first read.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace TALDEVAN
{
    public class InverseBoolConverter : IValueConverter
    {
        public static InverseBoolConverter Instance = new InverseBoolConverter();
        
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxes directly, so a null or non-bool value throws instead of converting.
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }
    }

    public class Bool2PercentConverter : IValueConverter
    {
        public static Bool2PercentConverter Instance = new Bool2PercentConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((bool)value == false) ? 0 : 100;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only 0 maps back to false; any other int, such as 50, gives true.
            return ((int)value == 0) ? false : true;
        }
    }

    public class Bool2PercentInverseConverter : IValueConverter
    {
        public static Bool2PercentInverseConverter Instance = new Bool2PercentInverseConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((bool) value == false) ? 100 : 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only 100 maps back to false, so 0 or 50 both give true.
            return ((int) value == 100) ? false : true;
        }
    }

    public class Bool2OpacityConverter : IValueConverter
    {
        private static Bool2OpacityConverter _instance;

        public static Bool2OpacityConverter Instance => _instance ?? (_instance = new Bool2OpacityConverter());

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The converter parameter selects the mode: "count" tests an int above zero, "notNull"
            // tests for a non-empty string form, "inverse" negates a bool, and anything else,
            // including no parameter, reads the bool as is.
            var operation = parameter?.ToString();

            if (operation == "count")
            {
                return ((int)value > 0) ? 1.0 : 0.3;
            }

            if (operation == "notNull")
            {
                // A value whose ToString is empty is dimmed just like null.
                return string.IsNullOrEmpty(value?.ToString()) ? 0.3 : 1.0;
            }

            // Shown items get opacity 1.0 and the rest 0.3; for example true with "inverse" yields
            // 0.3.
            return ((operation == "inverse") ? !(bool)value : (bool)value) ? 1.0 : 0.3;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only; a two-way binding that writes back will throw.
            throw new NotSupportedException();
        }
    }

    public class IsNotNullToBoolConverter : IValueConverter
    {
        public static IsNotNullToBoolConverter Instance = new IsNotNullToBoolConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns whether the incoming target value is non-null rather than rebuilding a
            // source value.
            return value != null;
        }
    }

    public class IsNullToBoolConverter : IValueConverter
    {
        public static IsNullToBoolConverter Instance = new IsNullToBoolConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null;
        }
    }
}
