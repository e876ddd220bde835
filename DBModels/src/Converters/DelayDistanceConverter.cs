using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using NorroVia;

namespace DBModels.Converters
{
    /// <summary>
    /// A delay in samples to the distance sound travels in it, in metres, at the sampling
    /// frequency given as parameter and the speed of sound of the options; e.g. 4800 samples at
    /// 48 kHz and 343 m/s give 34.3 m.
    /// </summary>
    public class DelayDistanceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            uint samples = (uint)(value as uint?);
            return samples / System.Convert.ToDouble(parameter) * ((App)Application.Current).Options2.SoundSpeed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double meters = (double)value;
            return (uint)(meters / ((App)Application.Current).Options2.SoundSpeed * System.Convert.ToDouble(parameter));
        }
    }
}
