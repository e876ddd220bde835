/*
 * Translates between a stored value of 2, 3 or 4 and a zero-based selector index 0, 1 or 2, in
 * both directions, so a control bound through it shows and writes back the stored value.
 */
using System;

namespace NorroVia.Converters
{
    class EllipticOrderConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The unboxing cast throws if the bound value is null or not a boxed int.
            int what = (int)value;
            switch (what)
            {
                case 2:
                  return 0;
                case 3:
                    return 1;
                case 4:
                    return 2;
                // Any value outside 2 to 4 shows as index 0, the same as 2, so writing it back
                // stores 2.
                default:
                    return 0;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int what = (int)value;
            switch (what)
            {
                case 0:
                    return 2;
                case 1:
                    return 3;
                case 2:
                    return 4;
                default:
                    return 2;
            }
        }
    }
}
