/*
 * Chooses one of two brushes in a multi-binding: values[1] when the boolean in values[0] is true,
 * values[2] otherwise.
 */
namespace NorroVia.Converters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using System.Windows.Media;

    public class ProgressSliderColorConverter : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            bool optResult = (bool)value[0];

            // A value that is not a Brush becomes null through these as casts, while a non-boolean
            // values[0] throws on the cast above.
            Brush trueValueBrush = value[1] as Brush;
            Brush falseValueBrush = value[2] as Brush;

            if (optResult)
            {
                return trueValueBrush;
            }
            else
            {
                return falseValueBrush;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
