/*
 * Picks the "concert" or "soundcheck" application resource for a bool flag and returns its
 * ToString text, logging at debug level when the lookup fails.
 */
using NorroVia.Utils;
using System;

namespace NorroVia.Converters
{
    class IsModeConcertIconConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string retValue = null;
            // The unboxing cast sits outside the try, so a null or non-bool value throws to the
            // caller instead of being logged.
            bool cond = (bool)value;

            try
            {
                if (cond)
                {
                    retValue = (System.Windows.Application.Current as App).FindResource("concert").ToString();
                }
                else
                {
                    retValue = (System.Windows.Application.Current as App).FindResource("soundcheck").ToString();
                }
            }
            catch (Exception ex)
            {
                (System.Windows.Application.Current as App).Log.Log("risorsa non trovata " + retValue + ":" + ex.Message, KindStringPair.EKind.DEBUG);
            }
            // After a failed lookup retValue is still null, so the binding receives null.
            return retValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
