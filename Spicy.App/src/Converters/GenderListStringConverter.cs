/*
 * Converts between a list of Gender values and the texts Men and Women, Women only, Men only or
 * None for Xamarin.Forms bindings. Convert decides by list size first and then by which gender
 * appears, and ConvertBack parses those texts back by substring, so each one round-trips to a list
 * in Female, Male order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Spicy.App.Models;
using Xamarin.Forms;

namespace Spicy.App.Converters
{
    public class GenderListStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is IEnumerable<Gender> playsWith)
            {
                var playsWithList = playsWith.ToList();

                // Checked before the single-gender cases, so a list holding both values never
                // reaches them.
                if (playsWithList.Count == 2)
                {
                    return "Men and Women";
                }

                if (playsWithList.Contains(Gender.Female))
                {
                    return "Women only";
                }
                
                if (playsWithList.Contains(Gender.Male))
                {
                    return "Men only";
                }

                return "None";

            }

            // Input that is not a Gender sequence, including null, gives null.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            List<Gender> genders = new List<Gender>();
            
            if (value is string playsWith)
            {
                // Contains is case-sensitive, so Women only matches Women but not Men (its men is
                // lower case), while Men and Women matches both.
                if (playsWith.Contains("Women"))
                {
                    genders.Add(Gender.Female);
                }

                if (playsWith.Contains("Men"))
                {
                    genders.Add(Gender.Male);
                }
            }
            
            return genders;
        }
    }
}
