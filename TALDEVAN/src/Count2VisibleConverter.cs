using System;
using System.Globalization;
using Xamarin.Forms;

namespace TALDEVAN
{
    /// <summary>
    /// True when the count reaches the parameter, e.g. the second photo icon shows from 2 photos.
    /// </summary>
    public class Count2VisibleConverter : IValueConverter
    {
        public static Count2VisibleConverter Instance = new Count2VisibleConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Convert.ToInt32(value) >= System.Convert.ToInt32(parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
