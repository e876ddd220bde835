using System;
using System.Globalization;
using System.Windows.Data;

namespace DBModels.Converters
{
    /// <summary>
    /// A delay in samples to milliseconds and back, at the sampling frequency given as parameter;
    /// e.g. 4800 samples at 48 kHz give 100 ms.
    /// </summary>
    public class DelayTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            uint samples = (uint)(value as uint?);
            return samples * 1000.0 / System.Convert.ToDouble(parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double ms = (double)value;
            return (uint)Math.Round(ms * System.Convert.ToDouble(parameter) / 1000.0);
        }
    }
}
