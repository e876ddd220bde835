namespace NorroVia.Converters
{
    using System;
    using System.Windows.Data;

    /// <summary>
    /// Converter to calculate time into millisecond
    /// </summary>
    public class DelayTimeConverter : IValueConverter
    {
        /// <summary>
        /// Convert method
        /// </summary>
        /// <param name="value">input variable to convert (as UInt 32)</param>
        /// <param name="targetType">unused variable (for xclass)</param>
        /// <param name="parameter">unused variable (for xclass)</param>
        /// <param name="culture">unused variable (for xclass)</param>
        /// <returns>The converted value (double)</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed uint; null or another type throws.
            uint val = (uint)(value as uint?);
            // There are 96 samples per millisecond, so 9600 samples gives 100 ms.
            return 1.0 * val / (96.0);
        }

        /// <summary>
        /// Convert back method
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>The converted value (uint)</returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double ms = (double)(value as double?);
            // The cast truncates fractions: 1.5 ms gives 144 samples, and 0.01 ms gives 0.
            return (uint)(ms*96);
        }
    }
}
