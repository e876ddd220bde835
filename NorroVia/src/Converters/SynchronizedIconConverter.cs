namespace NorroVia.Converters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    /// <summary>
    /// IsEqualizerSynchronized to the icon of an equalizer still to be sent (false; null is
    /// unknown): the skin's icon "NotSynchronizedIcon", or no icon.
    /// </summary>
    public class SynchronizedIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as bool?) == false ? IconImage.Get("NotSynchronizedIcon") : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
