/*
 * Maps one Gender to the labels Man or Woman for Xamarin.Forms bindings, and maps a label back to
 * a Gender.
 */
using System;
using System.Globalization;
using Spicy.App.Models;
using Xamarin.Forms;

namespace Spicy.App.Converters
{
    public class GenderStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Gender gender)
            {
                switch (gender)
                {
                    case Gender.Male: return "Man";
                    case Gender.Female: return "Woman";
                }
            }
            // Reached for non-Gender input and for enum values outside the two cases.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only the exact text Woman gives Female; null, any other string and non-string input
            // all fall back to Male.
            if (value is string text && text == "Woman")
            {
                return Gender.Female;
            }
            else
            {
                return Gender.Male;
            }
        }
    }
    
}
