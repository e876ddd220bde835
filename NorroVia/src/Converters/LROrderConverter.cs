/*
 * Translates a stored value of 2 or 4 to a selector index 0 or 1 and back again.
 */
using System;

namespace NorroVia.Converters
{
    class LROrderConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Unboxing throws if the value is null or not an int.
            int what = (int)value;
            switch (what)
            {
                case 2:
                  return 0;
                case 4:
                    return 1;
                // 3 has no index of its own and shows as 0, so a round trip turns 3 into 2; any
                // other unknown value does the same.
                case 3:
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
                    return 4;
                // Indices other than 0 or 1 write back 2.
                default:
                    return 2;
            }
        }
    }
}
