using System;
using System.Globalization;
using System.Windows.Data;

namespace DBModels.Converters
{
    /// <summary>
    /// A channel gain in dB to the value of its UpDown and back, unscaled, as the strip's slider
    /// shows it.
    /// </summary>
    public class GainConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Convert.ToDouble(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (float)(double)value;
        }
    }
}
