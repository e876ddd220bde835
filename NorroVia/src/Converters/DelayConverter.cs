namespace NorroVia.Converters
{
    using System;
    using System.Windows.Data;

    /// <summary>
    /// Converter to calculate time into meter
    /// </summary>
    public class DelayConverter : IValueConverter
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
            // The sound speed is read on every call, so an options change applies at the binding's
            // next evaluation.
            ushort sndSpeed = ((App.Current) as App).Options2.SoundSpeed;
            // The value must be a boxed uint; null or another type throws.
            uint val = (uint)(value as uint?);
            // Samples at 96000 per second are converted to metres. For example, 9600 samples at
            // 340 m/s is 0.1 s, which gives 34 m.
            return 1.0 * val * sndSpeed / (96000.0);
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
            double sndSpeed = ((App.Current) as App).Options2.SoundSpeed;

            double meter = (double)(value as double?);
            // The cast truncates toward zero: 34 m at 340 m/s gives 9600 samples, and 34.005 m
            // also gives 9600.
            return (uint)(meter * 96000 / sndSpeed);
        }
    }
}
