using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace DBModels.Converters
{
    /// <summary>
    /// IsCurrent to the brush of a filter: this converter's own brushes when set, else the shared
    /// ones the views take from the skin.
    /// </summary>
    public class ColorIsCurrentConverter : IValueConverter
    {
        public static Brush current = Brushes.Blue;
        public static Brush notCurrent = Brushes.Gray;

        public Brush Current { get; set; }
        public Brush NotCurrent { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool && (bool)value)
                return Current ?? current;
            return NotCurrent ?? notCurrent;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
