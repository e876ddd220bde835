/*
 * Converts between a speed of sound and a temperature with the linear relation speed = 331.4 +
 * 0.62 * temperature.
 */
namespace NorroVia.Converters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    class SoundSpeedTemperatureConverter : IValueConverter
    {
        // Sound Speed to Channel Temperature
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double soundSpeed = (UInt16)value;

            // The result is truncated toward zero to one decimal: 343 gives 187.09..., the cast
            // gives 187, then 18.7.
            return(int)( ((soundSpeed - 331.4) / (0.62) * 10) ) / 10.0;
        }

        // Channel Temperature to Sound Speed
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double temperature = Double.Parse((string)value);

            return 331.4 + 0.62 * temperature;
        }
    }
}
