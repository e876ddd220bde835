/*
 * Turns a Selected value into a background brush: a shared SelectedColorConverter chooses the
 * colour, with Color as the target type, and each call wraps it in a new SolidColorBrush.
 */
namespace NorroVia.Converters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using System.Windows.Media;

    /// <summary>
    /// Selected to the background of an object's name: a brush of SelectedColorConverter's colour.
    /// </summary>
    public class SelectedBrushConverter : IValueConverter
    {
        private static SelectedColorConverter colorConverter;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The colour converter is made on first use and kept in a static field shared by every
            // instance.
            if (colorConverter == null)
                colorConverter = new SelectedColorConverter();
            return new SolidColorBrush((Color)colorConverter.Convert(value, typeof(Color), parameter, culture));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
