namespace NorroVia.Converters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    /// <summary>
    /// An object's AlgorithmStatus, non-empty when functions are applied to it: the skin's icon
    /// "algorithm", or no icon.
    /// </summary>
    public class AlgoIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !string.IsNullOrWhiteSpace(value as string) ? IconImage.Get("algorithm") : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
