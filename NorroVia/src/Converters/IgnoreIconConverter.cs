namespace NorroVia.Converters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    /// <summary>
    /// Ignore to the overlay drawn over an ignored object, the size of the object: the skin's icon
    /// "IgnoreIcon", or no icon.
    /// </summary>
    public class IgnoreIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (bool)value ? IconImage.Get("IgnoreIcon") : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
