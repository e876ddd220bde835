namespace NorroVia.Converters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using NorroVia.Models;

    /// <summary>
    /// IsFirmwareUpdated to the icon of a device whose firmware is older than the one available:
    /// the skin's icon "FirmwareUpgradeIcon", or no icon.
    /// </summary>
    public class FirmwareUpgradeIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as FirmwareVersionModel.ERevisionState?) == FirmwareVersionModel.ERevisionState.Old
                ? IconImage.Get("FirmwareUpgradeIcon") : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
