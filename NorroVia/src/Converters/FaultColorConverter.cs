/*
 * Turns a nullable fault flag into a brush, red when set and green when clear, and gives null when
 * the flag itself is null; only the forward direction is supported.
 */
using System;

namespace NorroVia.Converters
{
    class FaultColorConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Both brushes are static, so they are created once and every binding through this
        /// converter receives the same brush instance.
        /// </summary>
        static System.Windows.Media.SolidColorBrush red = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
        static System.Windows.Media.SolidColorBrush green = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Green);

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool? fault = (bool?)value;
            if (fault == null) return null;
            if (fault == true)
            {
                return red;
            }
            else
            {
                return green;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
