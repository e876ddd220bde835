/*
 * Turns two bound values, a byte error status at index 0 and a ushort fault number at index 1,
 * into either a status label or a brush, chosen by the string converter parameter "text",
 * "backgroundColor" or "fontColor". Only fault number 19 reads the status. Any other fault number
 * gives a neutral result: "--", the themed background resource, or white text. Conversion is
 * one-way.
 */
namespace NorroVia.Converters
{
    using System;
    using System.Windows.Data;
    using System.Windows.Media;

    /// <summary>
    /// Converter that calculate the error state of an evacuation
    /// </summary>
    public class EvacErrorConverter : IMultiValueConverter
    {
        /// <summary>
        /// Conversion method
        /// </summary>
        /// <param name="values">error data of the monosituation</param>
        /// <param name="targetType">type to convert</param>
        /// <param name="parameter">particular option of the converter</param>
        /// <param name="culture">culture of the application</param>
        /// <returns>converted value</returns>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Checking that the parameter is not null
            if (string.IsNullOrEmpty(parameter as string))
            {
                // A null or empty parameter, or one that is not a string, fails here before any
                // value is read.
                throw new ArgumentException("Invalid arguments specified for the converter.");
            }

            // These two brushes are parsed anew on every call, even when the "text" case needs no
            // brush.
            BrushConverter brushConverter = new BrushConverter();
            SolidColorBrush orange = (SolidColorBrush)brushConverter.ConvertFromString("#FF6400");
            SolidColorBrush yellow = (SolidColorBrush)brushConverter.ConvertFromString("#FFD20A");

            ushort faultnumber;
            byte errorstatus;

            try
            {
                // Unboxing needs a boxed ushort exactly. An int, null or unset value, or an array
                // shorter than two, throws here.
                faultnumber = (ushort)values[1];
            }
            catch (Exception)
            {
                // This fallback is returned for every parameter, so a brush target can receive the
                // string "--".
                return "--";
            }

            switch (parameter.ToString())
            {
                case "text":

                    if (faultnumber == 19)
                    {
                        // This unbox is outside the try block, so values[0] must be a boxed byte
                        // or the exception reaches the binding.
                        errorstatus = (byte)values[0];
                        // Status 2 is the error case, and 1 and 3 share the overridden case.
                        // Status 0 and any other value read as OK; for example, status 5 gives
                        // "OK".
                        switch (errorstatus)
                        {
                            case 0:
                                return "OK";
                            case 2:
                                return "ERROR";
                            case 1:
                            case 3:
                                return "OVERRIDED";
                            default:
                                return "OK";
                        }
                    }
                    else
                    {
                        return "--";
                    }

                case "backgroundColor":

                    if (faultnumber == 19)
                    {
                        errorstatus = (byte)values[0];
                        switch (errorstatus)
                        {
                            case 0:
                                return new SolidColorBrush(Colors.Transparent);
                            case 2:
                                return orange; // ERROR -> other color
                            case 1:
                            case 3:
                                return yellow; // OVERRIDED
                            default:
                                return new SolidColorBrush(Colors.Transparent);
                        }
                    }
                    else
                    {
                        // FindResource throws if the application has no
                        // "UserControlBackgroundBrush" resource.
                        return (SolidColorBrush)System.Windows.Application.Current.FindResource("UserControlBackgroundBrush");
                    }

                case "fontColor":

                    if (faultnumber == 19)
                    {
                        errorstatus = (byte)values[0];
                        switch (errorstatus)
                        {
                            // White text sits on the transparent and orange backgrounds, and black
                            // text on the yellow one.
                            case 0:
                                return new SolidColorBrush(Colors.White);
                            case 2:
                                return new SolidColorBrush(Colors.White);
                            case 1:
                            case 3:
                                return new SolidColorBrush(Colors.Black);
                            default:
                                return new SolidColorBrush(Colors.White);
                        }
                    }
                    else
                    {
                        return new SolidColorBrush(Colors.White);
                    }

                // This is reached only after the fault number unboxed. With an unknown parameter
                // and a bad values[1], the method returns "--" and does not throw.
                default:

                    // Invalid parameter
                    throw new ArgumentException("Invalid paramater specified for the converter.");
            }
        }

        /// <summary>
        /// Cannot Convert Back
        /// </summary>
        /// <param name="value">Dummy param</param>
        /// <param name="targetTypes">Dummy param</param>
        /// <param name="parameter">Dummy param</param>
        /// <param name="culture">Dummy param</param>
        /// <returns>Nothing</returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException("Cannot convert back");
        }
    }
}
