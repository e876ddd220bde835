using System;
using System.Globalization;
using System.Windows.Data;

namespace DBModels.Converters
{
    /// <summary>
    /// Source to one bound of a channel meter. The parameter "analog,digital" holds the bound for
    /// an analog source (Source 1) and for the digital ones.
    /// </summary>
    public class RmsSignalVumeterPropertiesConverter : IValueConverter
    {
        const byte ANALOG_SOURCE = 1;

        /// <summary>
        /// The first of the two choices for an analog source, else the second.
        /// </summary>
        internal static string Select(object source, string[] choices)
        {
            return (source is byte && (byte)source == ANALOG_SOURCE) ? choices[0] : choices[1];
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return double.Parse(Select(value, ((string)parameter).Split(',')), CultureInfo.InvariantCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
