using System;

namespace NorroVia.Converters
{
    public class FirmwareTooltipConverter : System.Windows.Data.IValueConverter
    {
        #region Implementation of System.Windows.Data.IValueConverter
        /// <summary>
        /// Converts a value. 
        /// </summary>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null source is treated as Unk, giving the "Unknown firmware version" text.
            NorroVia.Models.FirmwareVersionModel.ERevisionState firmwareRevState = NorroVia.Models.FirmwareVersionModel.ERevisionState.Unk;
            if (value != null)
            {
                firmwareRevState = (NorroVia.Models.FirmwareVersionModel.ERevisionState)value;
            }
            // The three tooltips match the green, purple and red states of FirmwareColorConveter
            // for the same revision.
            switch (firmwareRevState)
            {
                case NorroVia.Models.FirmwareVersionModel.ERevisionState.New:
                    return "Newer firmware version\nPlease update the dvaNetwork program";
                case NorroVia.Models.FirmwareVersionModel.ERevisionState.Old:
                    return "Old firmware version\nPlease upgrade the device by 'Advanced-->Devices Firmware Upgrade' menu item";
                case NorroVia.Models.FirmwareVersionModel.ERevisionState.Unk:
                    return "Unknown firmware version";
                // Any state other than New, Old or Unk counts as up to date.
                default:
                    return "Up To Date";
            }
        }

        /// <summary>
        /// Converts a value. 
        /// </summary>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }


        #endregion
    }
}
