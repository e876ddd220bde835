/*
 * Turns a match status into one of four display properties for the same cell, chosen by the
 * converter parameter: a short text label, a background brush, a font brush or a font size. Every
 * brush returned is a new instance. Statuses without their own case, NOT_MATCHED_PLUS and NONE
 * among them, fall to each inner default branch. Only the forward direction is supported.
 */
using System;

namespace NorroVia.Converters
{
    public class MatchedConverter : System.Windows.Data.IValueConverter
    {
        #region IValueConverter Members
        /// <summary>
        /// Converts the val.
        /// </summary>
        /// <param name="val">The val.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null status, or a parameter that is not a non-empty string, throws
            // ArgumentException before the cast below is attempted.
            if(value == null || string.IsNullOrEmpty(parameter as string))
            {
                throw new ArgumentException("Invalid arguments specified for the converter.");
            }

            // A value of another type fails this unboxing cast with an InvalidCastException rather
            // than the ArgumentException above.
            NorroVia.Models.SynopticObjectModel.EMatchStatus matchStatus = (NorroVia.Models.SynopticObjectModel.EMatchStatus)value;

            // The parameter match is exact and case-sensitive, so "Text" or "text " reaches the
            // outer default branch and throws.
            switch (parameter.ToString())
            {
                case "text":
                    switch (matchStatus)
                    {
                        case NorroVia.Models.SynopticObjectModel.EMatchStatus.MATCHED:
                            return "yes";
                        case NorroVia.Models.SynopticObjectModel.EMatchStatus.NOT_MATCHED_MINUS:
                            return " - ";
                        case NorroVia.Models.SynopticObjectModel.EMatchStatus.NOT_MATCHED_DIFFERENT:
                            return "diff";
                        default:
                            // NOT_MATCHED_PLUS, NONE and any other status all show " + ", spaces
                            // included.
                            return " + ";
                    }
                case "backgroundColor":
                    switch(matchStatus)
                    {
                        case NorroVia.Models.SynopticObjectModel.EMatchStatus.MATCHED:
                            return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Green);
                        case NorroVia.Models.SynopticObjectModel.EMatchStatus.NOT_MATCHED_MINUS:
                            return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
                        case NorroVia.Models.SynopticObjectModel.EMatchStatus.NOT_MATCHED_DIFFERENT:
                            return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Yellow);
                        default:
                            // Blue is the default background, so a NONE status looks the same as
                            // NOT_MATCHED_PLUS.
                            return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Blue);
                    }
                case "fontColor":
                    switch(matchStatus)
                    {
                        case NorroVia.Models.SynopticObjectModel.EMatchStatus.MATCHED:
                            return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
                        case NorroVia.Models.SynopticObjectModel.EMatchStatus.NOT_MATCHED_MINUS:
                            return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
                        case NorroVia.Models.SynopticObjectModel.EMatchStatus.NOT_MATCHED_DIFFERENT:
                            // Only NOT_MATCHED_DIFFERENT gets black text, set against its yellow
                            // background; every other status uses white.
                            return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Black);
                        default:
                            return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
                    }
                case "fontSize":
                    switch(matchStatus)
                    {
                        case NorroVia.Models.SynopticObjectModel.EMatchStatus.MATCHED:
                            // Every status returns the same boxed int 11, so the status never
                            // changes the size.
                            return 11;
                        case NorroVia.Models.SynopticObjectModel.EMatchStatus.NOT_MATCHED_MINUS:
                            return 11;
                        case NorroVia.Models.SynopticObjectModel.EMatchStatus.NOT_MATCHED_DIFFERENT:
                            return 11;
                        default:
                            return 11;
                    }
                default:
                    // An unknown parameter throws instead of returning a default value.
                    throw new ArgumentException("Invalid paramater specified for the converter.");
            }
        }

        /// <summary>
        /// Converts the val back.
        /// </summary>
        /// <param name="val">The val.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)    
        {
            // A TwoWay binding through this converter would throw here whenever the target writes
            // back.
            throw new NotImplementedException();
        }

        #endregion
    }
}
