namespace NorroVia.Converters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    /// <summary>
    /// Converter to know if a string is null or empty
    /// </summary>
    public class IsNullOrEmptyStringConverter : IValueConverter
    {
        /// <summary>
        ///  intialize the status of the converter
        /// </summary>
        public IsNullOrEmptyStringConverter()
        {
            // By default the converter reports true for a null or empty string.
            this.Inverse = false;
        }

        /// <summary>
        /// Gets or sets a value indicating whether we want to reverse the result
        /// </summary>
        public bool Inverse { get; set; }

        /// <summary>
        /// Convert method
        /// </summary>
        /// <param name="value">String to check</param>
        /// <param name="targetType">Boolean type</param>
        /// <param name="parameter">Not used</param>
        /// <param name="culture">Not used</param>
        /// <returns>converted value</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a string or null. Any other type throws on the cast instead of
            // counting as non-empty.
            bool isNullOrEmpty = string.IsNullOrEmpty((string)value);

            // With Inverse set, this becomes a has-text check: "" gives false and "a" gives true.
            return this.Inverse ? !isNullOrEmpty : isNullOrEmpty;
        }

        /// <summary>
        /// Cannot Convert Back
        /// </summary>
        /// <param name="value">Dummy value</param>
        /// <param name="targetType">Dummy value</param>
        /// <param name="parameter">Dummy value</param>
        /// <param name="culture">Dummy value</param>
        /// <returns>Nothing</returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException("Cannot convert back");
        }
    }
}
