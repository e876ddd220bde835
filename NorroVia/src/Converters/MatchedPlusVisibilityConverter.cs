using NorroVia.Utils;
using NorroVia.Views;
using System;

namespace NorroVia.Converters
{
    class MatchedPlusVisibilityConverter : System.Windows.Data.IMultiValueConverter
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
        public object Convert1(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            System.Windows.Visibility insVisible = (System.Windows.Visibility)(value);
            if (insVisible == System.Windows.Visibility.Visible)
            {
                return System.Windows.Visibility.Visible;
            }
            else
            {
                foreach (System.Windows.Window win in (System.Windows.Application.Current as App).Windows)
                {
                    if (win.GetType() == typeof(MatchedPlusWindowView))
                    {
                        return System.Windows.Visibility.Visible;
                    }
                }
                return System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// True gives Visible and false gives Hidden, so the element keeps its layout space.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool val = (bool)value;
            if (val)
                return System.Windows.Visibility.Visible;
            else
                return System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Converts the values.
        /// </summary>
        /// <param name="values">The values.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns></returns>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Four values are expected: two bools, a Visibility and a bool; only the first two
            // decide the result.
            try
            {
                bool androVisible = (bool)values[0];
                bool innerVisible = (bool)values[1];
                System.Windows.Visibility refreshVisible = (System.Windows.Visibility)values[2];
                bool onlyOne = (bool)values[3];

                if (androVisible)
                    return System.Windows.Visibility.Visible;

                if (innerVisible)
                    return System.Windows.Visibility.Visible;

                return System.Windows.Visibility.Hidden;
            }
            catch
            {
                return System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// Converts the values back.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetTypes">The target types.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns></returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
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
    }//class MatchedPlusVisibilityConverter
}
