/*
 * Turns a bool override flag into either a short text marker or a background brush, chosen by the
 * converter parameter.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace NorroVia.Converters
{
    public class BypassOverrideConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value, or a parameter that is not a non-empty string, throws; so does any
            // string other than the two cases below.
            if (value == null || string.IsNullOrEmpty(parameter as string)) throw new ArgumentException("Invalid arguments specified for the converter.");

            bool isOverride = (bool)value;
            string param = parameter.ToString();
            switch (param)
            {
                case "text":
                    // True yields the single letter O; false yields a dash placeholder padded with
                    // spaces.
                    if (isOverride) return "O";
                    return " -- ";
                case "backgroundColor":
                    // A new brush is created on each call, so every bound element gets its own
                    // instance.
                    if (isOverride) return new SolidColorBrush(Colors.Orange);
                    else return new SolidColorBrush(Colors.Transparent);
                default:
                    throw new ArgumentException("Invalid paramater specified for the converter.");
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
