using System;
using System.Globalization;
using System.Windows.Data;

namespace DBModels.Converters
{
    /// <summary>
    /// [SignalRMS (dBFS), Source] to the level shown by a channel meter. The parameter holds the
    /// scales "min,max|min,max": the first for an analog source (Source 1), the second for the
    /// digital ones. 0 dBFS is shown at the scale's top, e.g. +24 dBu on the analog scale, and the
    /// level is kept inside the scale.
    /// </summary>
    public class RmsSignalVumeterValConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            double rms = System.Convert.ToDouble(values[0]);
            string[] scale = RmsSignalVumeterPropertiesConverter.Select(values[1], ((string)parameter).Split('|')).Split(',');
            double min = double.Parse(scale[0], CultureInfo.InvariantCulture);
            double max = double.Parse(scale[1], CultureInfo.InvariantCulture);
            return Math.Max(min, Math.Min(max, rms + max));
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
