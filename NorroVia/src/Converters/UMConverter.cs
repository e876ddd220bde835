/*
 * Formats a double with two decimals and an optional unit suffix taken from the parameter, and
 * parses such text back.
 */
namespace NorroVia.Converters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    class UMConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter != null)
            {
                // ToString uses the thread's current culture, not the culture argument, so 3.14159
                // with " dB" shows "3.14 dB".
                return ((double)value).ToString("F2") + (parameter as string);
            }
            else
            {
                return ((double)value).ToString("F2");
            }
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            string val = (string)value;

            if (parameter != null)
            {
                // Drops as many trailing characters as the suffix has, without checking that they
                // match, then parses under the current culture.
                val = val.Substring(0, val.Length - (parameter as string).Length);
            }
            return double.Parse(val);
        }

    }
}
