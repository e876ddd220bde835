/*
 * Turns one synchronization flag into one of four display values chosen by the parameter string:
 * text, background brush, tooltip or font weight.
 */
namespace NorroVia.Converters
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Media;

    public class SynchronizedSummaryConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            // A null, empty or non-string parameter throws straight out of Convert, as does an
            // unknown name at the end.
            if (string.IsNullOrEmpty(parameter as string))
            {
                throw new ArgumentException("Invalid arguments specified for the converter.");
            }

            bool isSynchronized = false;
            // A null value counts as not synchronized, so an unset source shows " ! " on yellow in
            // bold.
            if (value != null)
            {
                isSynchronized = (bool)value;
            }


            switch (parameter.ToString())
            {
                case "text": return isSynchronized ? "ok" : " ! ";
                // A new brush is created on each call rather than shared.
                case "backgroundColor": return isSynchronized ? new SolidColorBrush(Colors.Lime) : new SolidColorBrush(Colors.Yellow);
                case "toolTip": return isSynchronized ? "Synchronized" : "To Be Synchronized";
                case "fontWeight": return isSynchronized ? FontWeights.Normal : FontWeights.Bold;
            }

            throw new ArgumentException("Invalid paramater specified for the converter.");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
