using System;

namespace NorroVia.Converters
{
    public class IsConnectedEnableConverter : System.Windows.Data.IValueConverter
    {
        #region IValueConverter Members
        /// <summary>
        /// Converts the object.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The parameter must be "True" or "False" in any case, otherwise Parse throws; null
            // throws as well.
            bool com = bool.Parse(parameter.ToString());

            // The result is true when value equals the parameter, so "False" inverts the flag and
            // "True" passes it through.
            return !((bool)value ^ com);
        }//Convert

        /// <summary>
        /// Converts the object back.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool com = bool.Parse(parameter.ToString());

            // Equality with the parameter is its own inverse, so the back conversion is the same
            // expression.
            return !((bool)value ^ com);
        }
        #endregion
    }//class IsConnectedEnableConverter

}
