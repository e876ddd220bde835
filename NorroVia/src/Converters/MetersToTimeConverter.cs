using System;

namespace NorroVia.Converters
{
    public class MetersToTimeConverter : System.Windows.Data.IValueConverter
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
            double metersValue = (double)value;

            // The sound speed is in metres per second, so the result is milliseconds; e.g. 34.3 m
            // at 343 m/s gives 100 ms.
            double c = (System.Windows.Application.Current as App).Options2.SoundSpeed;
            return metersValue * 1000.0 / c;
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
            double meters = (double)value;

            // round to 96th of meters
            int fNew = (int)(meters * 96);
            // Truncation toward zero rather than rounding, e.g. 1.999 becomes 191/96 = 1.98958;
            // negatives move toward zero.
            meters = fNew / 96.0;

            double c = (System.Windows.Application.Current as App).Options2.SoundSpeed;
            // This multiplies by the speed, so the back conversion treats its input as the time
            // and returns a distance.
            return meters * c / 1000.0;
        }
        #endregion
    }//class MetersToTimeConverter

}
