using System;

namespace NorroVia.Converters
{
    public class MatchIconConverter : System.Windows.Data.IValueConverter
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
            NorroVia.Models.SynopticObjectModel.EMatchStatus matchStatus = (NorroVia.Models.SynopticObjectModel.EMatchStatus)value;

            switch (matchStatus)
            {
                case NorroVia.Models.SynopticObjectModel.EMatchStatus.MATCHED:
                    return System.Windows.Application.Current.FindResource("MatchOK");
                case NorroVia.Models.SynopticObjectModel.EMatchStatus.NOT_MATCHED_DIFFERENT:
                    return System.Windows.Application.Current.FindResource("MatchDIFF");
                case NorroVia.Models.SynopticObjectModel.EMatchStatus.NOT_MATCHED_MINUS:
                    return System.Windows.Application.Current.FindResource("MatchMinus");
                case NorroVia.Models.SynopticObjectModel.EMatchStatus.NOT_MATCHED_PLUS:
                    return System.Windows.Application.Current.FindResource("MatchPlus");
                case NorroVia.Models.SynopticObjectModel.EMatchStatus.NONE:
                    return null;
                default:
                    return System.Windows.Application.Current.FindResource("MatchOK");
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
