/*
 * Maps a gain in dB to a slider position in tenths and back, along four linear segments that give
 * the range above -10 dB the most travel. ConvertBack inverts each segment, so a position returns
 * the same gain rounded to 0.1 dB.
 */
using System;

namespace NorroVia.Converters
{
    [System.Windows.Data.ValueConversion(typeof(float), typeof(double))]
    public class GainConverter : System.Windows.Data.IValueConverter
    {
        private const float GAIN_MAX = 10.0f * 10;
        private const float GAIN_MIN = -32.5f * 10;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            float int_value = (float) value * 10;
            
            // From -10 dB upward the position is simply the gain in tenths, so +10 dB sits at 100.
            double ret = int_value;

            if (int_value < -60.0 * 10)
            {
                ret = (-30.0 * 10) + ((int_value + (60.0 * 10)) * 25.0 / (30.0 * 10));
            }
            else if (int_value < -40.0 * 10)
            {
                // Example: -50 dB gives -500 and a position of -250 + (-100 × 50 / 200) = -275;
                // ConvertBack takes -275 through its second segment to -40 + (-25 × 0.4) = -50 dB.
                ret = (-25.0 * 10) + ((int_value + (40.0 * 10)) * 50.0 / (20.0 * 10));
            }
            else if (int_value < -10.0 * 10)
            {
                ret = (-10.0 * 10) + ((int_value + 10.0f * 10) * 150.0 / (30.0 * 10));
            }

            return ret;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double slider_int_val = (double)value;

            float dBval = (float) Math.Round(slider_int_val / 10, 1);
            if (slider_int_val < -30.0 * 10)
            {
                dBval = (float)Math.Round(-6.0 * 10 + ((slider_int_val + (30.0 * 10)) * (30.0 / 25.0)), 1);
            }
            else if (slider_int_val < -25.0 * 10)
            {
                dBval = (float)Math.Round(-4.0 * 10 + ((slider_int_val + (25.0 * 10)) * (2.0 / 5.0)), 1);
            }
            else if (slider_int_val < -10.0 * 10)
            {
                dBval = (float)Math.Round(-1.0 * 10 + ((slider_int_val + (10.0 * 10)) * (3.0 / 15.0)), 1);
            }

            return dBval;
        }
    }
}
