namespace NorroVia.Converters
{
    using System;
    using System.Windows.Data;
    using System.Windows.Media;

    /// <summary>
    /// Converter to check if a situation is ignored or not
    /// </summary>
    public class IgnoredConverter : IValueConverter
    {
        /// <summary>
        /// Convert method
        /// </summary>
        /// <param name="value">Input boolean indicating if the situation is ignored or not</param>
        /// <param name="targetType">Useless argument</param>
        /// <param name="parameter">Useless argument</param>
        /// <param name="culture">Useless argument</param>
        /// <returns>data corresponding to the ignored attribute of the situation</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value throws rather than counting as not ignored, so the binding must always
            // supply a bool.
            if (value == null || string.IsNullOrEmpty(parameter as string))
            {
                throw new ArgumentException("Invalid arguments specified for the converter."); // Checking that the parameter is not null
            }

            // A value that is not a boxed bool throws InvalidCastException.
            bool ignored = (bool)value;

            switch (parameter.ToString())
            {
                ////string
                case "text":

                    // An ignored situation shows X; otherwise the padded dashes are shown.
                    return ignored ? "X" : " -- ";

                ////background color
                case "backgroundColor":

                    // Ignored rows get an opaque blue background and others a transparent one; a
                    // new brush is made on every call.
                    return ignored ? new SolidColorBrush(Color.FromArgb(0xff, 0x00, 0xa1, 0xff)) : new SolidColorBrush(Colors.Transparent);

                    ////font color
                case "fontColor":

                    // White text is used only on the blue ignored background, and black everywhere
                    // else.
                    return ignored ? new SolidColorBrush(Colors.White) : new SolidColorBrush(Colors.Black);

                default:
                    throw new ArgumentException("Invalid paramater specified for the converter."); // Invalid parameter
            }
        }

        /// <summary>
        /// Cannot convert back
        /// </summary>
        /// <param name="value">Dummy param</param>
        /// <param name="targetType">Dummy param</param>
        /// <param name="parameter">Dummy param</param>
        /// <param name="culture">Dummy param</param>
        /// <returns>Nothing</returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException("Cannot convert back");
        }
    }
}
