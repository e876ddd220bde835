namespace NorroVia.Converters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using System.Windows.Media;

    /// <summary>
    /// IsCurrent to the brush of a filter's curve and handle. The brushes are static, so the
    /// equalizer view sets them once for every instance.
    /// </summary>
    public class ColorIsCurrentConverter : IValueConverter
    {
        public static Brush current = Brushes.Blue;
        public static Brush notCurrent = Brushes.Gray;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (bool)value ? current : notCurrent;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
