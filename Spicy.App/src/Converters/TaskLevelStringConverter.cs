/*
 * Maps an integer task level to the names Platonic, Soft and Hard for Xamarin.Forms bindings, and
 * maps those names back to 0, 1 and 2.
 */
using System;
using System.Globalization;
using Spicy.App.Models;
using Xamarin.Forms;

namespace Spicy.App.Converters
{
    public class TaskLevelStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is int level)
            {
                switch (level)
                {
                    case 0:
                        return "Platonic";
                    case 1:
                        return "Soft";
                    case 2:
                        return "Hard";
                    default:
                        // Levels outside 0 to 2 show as Unknown, and ConvertBack turns Unknown
                        // into 0, so a level of 5 comes back as 0.
                        return "Unknown";
                }
            }
            // Non-integer input, including null, gives null.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string text)
            {
                if (text == "Platonic")
                {
                    return 0;
                }
                if (text == "Soft")
                {
                    return 1;
                }
                if (text == "Hard")
                {
                    return 2;
                }
            }
            
            // Any unrecognised text, null or non-string input maps to level 0.
            return 0;
        }
    }
}
