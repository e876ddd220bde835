/*
 * Builds a status tooltip from a multi-binding where values[0] is a nullable communication-fault
 * flag and values[1] a hardware-fault flag.
 */
namespace NorroVia.Converters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    public class TooltipFaultColorConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            object result;

            try
            {
                //values[0] = deviceVM.IsFaultCommunication
                bool? isFaultCommunication = (bool?)values[0];
                // A null communication state counts as OK, and values[1] is then not read.
                if (!isFaultCommunication.HasValue)
                {
                    result = "OK";
                }
                else if ((bool?)values[0] == true)
                {
                    // A communication fault takes precedence over a hardware fault, so the
                    // hardware flag matters only when values[0] is false.
                    result = "Communication Error";
                }
                else if ((bool?)values[1] == true)
                {
                    result = "Hardware Error, open the details for more info";
                }
                else
                {
                    result = "OK";
                }
            }
            catch
            {
                // Any failure, such as a non-boolean value, or a one-element array when values[0]
                // is false, also reads as OK.
                result = "OK";
            }

            return result;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
