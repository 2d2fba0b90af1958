using System;
using System.Globalization;
using Xamarin.Forms;

namespace Meltezo.App.Converters
{
    /// <summary>
    /// True for a string with text in it; false for null, an empty string or anything else.
    /// </summary>
    public class StringNotEmptyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !string.IsNullOrEmpty(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
