using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using DBModels.Models;

namespace DBModels.Converters
{
    /// <summary>
    /// FilterType to the visibility of the bandwidth handles: only a PEQ has a bandwidth.
    /// </summary>
    public class IsPEQConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value is NewFilterModel.EFilterType && (NewFilterModel.EFilterType)value == NewFilterModel.EFilterType.PEQ) ? Visibility.Visible : Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
