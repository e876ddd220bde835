using System;

namespace NorroVia.Converters
{
    public class FirmwareColorConveter : System.Windows.Data.IValueConverter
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
            // A null source is treated as Unk, so an unset revision shows purple instead of
            // nothing.
            NorroVia.Models.FirmwareVersionModel.ERevisionState firmwareRevState = NorroVia.Models.FirmwareVersionModel.ERevisionState.Unk;
            if (value != null)
            {
                firmwareRevState = (NorroVia.Models.FirmwareVersionModel.ERevisionState)value;
            }
            // A new brush is created on every call, unlike the shared brushes of the fault and
            // mute converters.
            switch (firmwareRevState)
            {
                case NorroVia.Models.FirmwareVersionModel.ERevisionState.New:
                    return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Green);
                case NorroVia.Models.FirmwareVersionModel.ERevisionState.Old:
                    return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
                case NorroVia.Models.FirmwareVersionModel.ERevisionState.Unk:
                    return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Purple);
                // Values outside New, Old and Unk return null, which leaves the target without a
                // brush.
                default:
                    return null;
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
