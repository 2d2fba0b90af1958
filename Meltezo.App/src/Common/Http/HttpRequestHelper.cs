using System;
using System.Collections;
using System.Linq;

namespace Meltezo.Common.Http
{
    public static class HttpRequestHelper
    {
        /// <summary>
        /// Builds "name=value" pairs joined by "&amp;" from the model's public properties, leaving out
        /// null values. A collection's items are joined by the separator into one value; names and
        /// values are URL-encoded.
        /// </summary>
        public static string ToQueryString(object model, string separator)
        {
            var pairs = model.GetType().GetProperties()
                .Where(property => property.CanRead && property.GetIndexParameters().Length == 0)
                .Select(property => new { property.Name, Value = property.GetValue(model) })
                .Where(x => x.Value != null)
                .Select(x => Uri.EscapeDataString(x.Name) + "=" + Uri.EscapeDataString(ToText(x.Value, separator)));

            return string.Join("&", pairs);
        }

        private static string ToText(object value, string separator)
        {
            if (value is IEnumerable items && !(value is string))
            {
                return string.Join(separator, items.Cast<object>().Select(item => ToText(item, separator)));
            }
            return value is IFormattable formattable
                ? formattable.ToString(null, System.Globalization.CultureInfo.InvariantCulture)
                : value.ToString();
        }
    }
}
