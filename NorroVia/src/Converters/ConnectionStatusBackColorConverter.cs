/*
 * Picks the background brush for a connection status: dark red on error, green for any of the
 * three connected states, and null for everything else.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace NorroVia.Converters
{
    class ConnectionStatusBackColorConverter : IValueConverter
    {
        /// <summary>
        /// Static fields, so every binding that uses this converter shares the same two brush
        /// instances.
        /// </summary>
        private static SolidColorBrush red = new SolidColorBrush(Colors.DarkRed);
        private static SolidColorBrush green = new SolidColorBrush(Colors.Green);

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // value must be a boxed EConnectionStatus; any other type makes this cast throw.
            ViewModels.ControllerViewModel.EConnectionStatus val = (ViewModels.ControllerViewModel.EConnectionStatus)value;

            switch (val)
            {
                case ViewModels.ControllerViewModel.EConnectionStatus.ERROR:
                    return red;
                case ViewModels.ControllerViewModel.EConnectionStatus.RS232_CONNECTED:
                case ViewModels.ControllerViewModel.EConnectionStatus.TCP_CONNECTED:
                case ViewModels.ControllerViewModel.EConnectionStatus.USB_CONNECTED:
                    return green;
                default:
                    // Returning null leaves the target with no brush, so any status not listed
                    // above draws no background.
                    return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
