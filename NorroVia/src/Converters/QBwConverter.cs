/*
 * Converts a bandwidth in octaves N to a filter Q with Q = sqrt(2^N) / (2^N - 1), and back through
 * its inverse.
 */
namespace NorroVia.Converters
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    public class QBwConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            var dblVal = (double)value;

            return (Math.Sqrt(Math.Pow(2, dblVal)) / (Math.Pow(2, dblVal) - 1));
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            string qText = value.ToString();
            double q = 1.5;

            // Unparsable text returns UnsetValue, so no value is written to the source; as a
            // check, q = 1.414 gives q*q = 2, tQ = 1.25 + 0.75 = 2 and so 1 octave.
            if (Double.TryParse(qText, out q))
            {
                var tQ = ((2 * q * q) + 1) / (2 * q * q) + Math.Sqrt(Math.Pow(((2 * q * q) + 1) / (q * q), 2) / 4 - 1);
                return (Math.Log(tQ) / Math.Log(2)); // log2
            }

            return DependencyProperty.UnsetValue;
        }
    }
}
