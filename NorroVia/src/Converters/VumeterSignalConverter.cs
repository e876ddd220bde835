namespace NorroVia.Converters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    /// <summary>
    /// An RMS reading (tenths of dB below the zero level) to the meter's value in dB, kept between
    /// min and max; ViewUtil.ZeroUpdate sets max to the signal's zero level.
    /// </summary>
    public class VumeterSignalConverter : IValueConverter
    {
        public double max;
        public double min;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double level = max - System.Convert.ToDouble(value) * 0.1;
            return Math.Max(min, Math.Min(max, level));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
