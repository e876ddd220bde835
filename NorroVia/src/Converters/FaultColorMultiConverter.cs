namespace NorroVia.Converters
{
    using System;
    using System.Windows.Data;
    using System.Windows.Media;

    /// <summary>
    /// Converter to change color of a situation while dealing with a fault
    /// </summary>
    public class FaultColorMultiConverter : IMultiValueConverter
    {
        /// <summary>
        /// colors when warning
        /// </summary>
        private static SolidColorBrush red = new SolidColorBrush(Colors.Red);

        /// <summary>
        /// colors when warning (and algorithm)
        /// </summary>
        private static SolidColorBrush purple = new SolidColorBrush(Color.FromRgb(23, 120, 255));

        /// <summary>
        /// default color when OK
        /// </summary>
        private static Brush bg = null;

        /// <summary>
        /// Gets default color when OK
        /// </summary>
        private static Brush Bg
        {
            // The brush is cached on first successful lookup. Until the resource exists this
            // returns null, and later replacement of the resource is not seen.
            get
            {
                if ((bg == null) && (App.Current.Resources.Contains("UserControlBackgroundBrush")))
                {
                    bg = (Brush)App.Current.FindResource("UserControlBackgroundBrush");
                }

                return bg;
            }
        }

        /// <summary>
        /// Convert multiple data into a color of an initial situation
        /// </summary>
        /// <param name="values">all individual data informations</param>
        /// <param name="targetType">not used</param>
        /// <param name="parameter">not used</param>
        /// <param name="culture">not used</param>
        /// <returns>The color to apply</returns>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            object col;

            // Both values are read as nullable bools. A failed cast, a missing second value or a
            // null second flag lands in the catch and gives the background brush.
            try
            {
                if (!(bool?)values[0] == null)
                {
                    col = (SolidColorBrush)App.Current.FindResource("UserControlBackgroundBrush");
                }
                else if ((bool)(bool?)values[0])
                {
                    // The first flag wins over the second: when both are true the result is the
                    // blue brush, not red.
                    col = purple;
                }
                else if ((bool)(bool?)values[1])
                {
                    col = red;
                }
                else
                {
                    col = (Brush)App.Current.FindResource("UserControlBackgroundBrush");
                }
            }

            catch
            {
                // This uses FindResource directly rather than the cached Bg property, so a missing
                // resource throws here.
                col = (Brush)App.Current.FindResource("UserControlBackgroundBrush");
            }

            return col;
        }

        /// <summary>
        /// Cannot convert the color back into a situation
        /// </summary>
        /// <param name="value">Useless argument</param>
        /// <param name="targetTypes">Useless argument</param>
        /// <param name="parameter">Useless argument</param>
        /// <param name="culture">Useless argument</param>
        /// <returns>it is not possible to convert a color into a situation</returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException("Cannot convert back");
        }
    }
}
