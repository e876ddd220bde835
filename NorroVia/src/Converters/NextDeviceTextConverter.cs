using System;

namespace NorroVia.Converters
{
    class NextDeviceTextConverter : System.Windows.Data.IMultiValueConverter
    {
        #region IValueConverter Members
        /// <summary>
        /// Converts the val.
        /// </summary>
        /// <param name="val">The val.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The single-value form is not part of IMultiValueConverter and is used only when
            // called directly.
            bool root = (bool)value;
            if (root)
                return "next hierarchy root here (click to move)";
            else
                return "next device here (click to move)";
        }

        /// <summary>
        /// Converts the val back.
        /// </summary>
        /// <param name="val">The val.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion



        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // This default is returned when not dragging, when the item cannot indent, or when the
            // inputs are invalid.
            string text = "next device here (click to move)";

            try
            {
                // values[0] tells whether a drag is in progress and values[1] whether the item can
                // indent.
                bool dragging = (bool)values[0];
                bool canIndent = (bool)values[1];

                if (dragging)
                    if (canIndent)
                        text = "next device here, if not child (click to move)";
            }
            catch
            {
                ;
            }

            return text;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
