/*
 * Passes values to the view unchanged and parses text typed back into a double, accepting either a
 * comma or a point as the decimal separator.
 */
using System;

namespace NorroVia.Converters
{
    class FormatNumberConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string val = (string)value;
            // Commas become points first, so "3,5" and "3.5" both parse as 3.5 under the fixed
            // en-GB number format, whatever the user's culture.
            string str = val.Replace(',', '.');

            System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo("en-GB", false);
            double ret;

            bool OK = double.TryParse(str, System.Globalization.NumberStyles.Float, ci.NumberFormat, out ret);
            if (!OK)
            {
                // Text that does not parse, such as an empty string, raises ArgumentException
                // instead of returning a value.
                throw new System.ArgumentException("updown wrong format");
            }

            return ret;
        }
    }
}
