/*
 * Colours a nullable mute flag: dark red (RGB 193, 0, 0) when muted, green when not, and no brush
 * when the flag is null; only the forward direction is supported.
 */
using System;

namespace NorroVia.Converters
{
    class MuteColorConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Static brushes are created once for the type and shared by every binding that uses this
        /// converter.
        /// </summary>
        static System.Windows.Media.SolidColorBrush red = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(193, 0, 0));
        static System.Windows.Media.SolidColorBrush green = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Green);

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A value of any type other than bool throws here instead of yielding null.
            bool? mute = (bool?)value;
            if (mute == null) return null;
            if (mute == true)
            {
                return red;
            }
            else if (mute == false)
            {
                return green;
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
