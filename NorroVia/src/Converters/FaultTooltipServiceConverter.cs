namespace NorroVia.Converters
{
    using System;
    using System.Windows.Data;

    /// <summary>
    /// Converter to display a warning when a fault is detected
    /// </summary>
    public class FaultTooltipServiceConverter : IMultiValueConverter
    {
        /// <summary>
        /// Convert inputs data into a boolean indicating if the situation is in fault or not
        /// </summary>
        /// <param name="values">individual data of the situation</param>
        /// <param name="targetType">Useless argument</param>
        /// <param name="parameter">Useless argument</param>
        /// <param name="culture">Useless argument</param>
        /// <returns>bollean indicating if the situation is in fault or not</returns>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The rule matches FaultColorMultiConverter: true when either flag is set, and the
            // first flag is checked first.
            object bo;

            try
            {
                // When the first flag is null the result is false, and values[1] is not read.
                if ((bool?)values[0] == null)
                {
                    bo = false;
                }
                else if ((bool)(bool?)values[0])
                {
                    bo = true;
                }
                else if ((bool)(bool?)values[1])
                {
                    bo = true;
                }
                else
                {
                    bo = false;
                }
            }
            catch
            {
                // Any unboxing failure gives false, so no warning is shown. This includes a null
                // second flag or fewer than two values.
                bo = false;
            }

            return bo;
        }

        /// <summary>
        /// Cannot convert back a boolean into a situation
        /// </summary>
        /// <param name="value">Dummy param</param>
        /// <param name="targetTypes">Dummy param</param>
        /// <param name="parameter">Dummy param</param>
        /// <param name="culture">Dummy param</param>
        /// <returns>Nothing</returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException("Cannot convert back");
        }
    }
}
