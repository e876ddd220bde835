namespace NorroVia.Converters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    /// <summary>
    /// Class CheckBoxValueConverter.
    /// </summary>
    internal class CheckBoxValueConverter : IValueConverter
    {
        /// <summary>
        /// Converts the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>this converted boolean.</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The parameter text must parse as a bool ("True" or "False", any case); other text
            // throws FormatException.
            bool test = bool.Parse(parameter.ToString());
            // This is XNOR, true when the value equals the parameter. For example, value false
            // with "False" gives true.
            return !((bool)value ^ test);
        }

        /// <summary>
        /// Converts the back.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>this boolean.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool test = bool.Parse(parameter.ToString());
            // The formula is its own inverse. A checked box with "False" writes false, and with
            // "True" writes true.
            return !((bool)value ^ test);
        }
    }
}
