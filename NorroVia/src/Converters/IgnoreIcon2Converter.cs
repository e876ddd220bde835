namespace NorroVia.Converters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    /// <summary>
    /// Ignore to the small icon of an ignored object in its icon panel: the skin's icon
    /// "IgnoreIcon2", or no icon.
    /// </summary>
    public class IgnoreIcon2Converter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (bool)value ? IconImage.Get("IgnoreIcon2") : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
