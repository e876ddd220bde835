namespace NorroVia.Converters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    /// <summary>
    /// OverrideStatus (an object in bypass override) to its icon (parameter "icon"): the skin's
    /// icon "OverrideIcon", or no icon.
    /// </summary>
    public class OverrideIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (bool)value ? IconImage.Get("OverrideIcon") : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
