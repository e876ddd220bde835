/*
 * Two converters between text and IPAddress that run in opposite directions: StringIPConverter
 * turns text into an address, StringToIPConverter turns an address into text.
 */
namespace NorroVia.Converters
{
    using System;
    using System.Globalization;
    using System.Net;
    using System.Windows.Data;

    class StringIPConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string val = (string)value;
            // Parse throws on null or malformed text, so a bad string raises an exception out of
            // Convert.
            return IPAddress.Parse(val);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            IPAddress val = (IPAddress)value;
            return val.ToString();
        }
    }

    class StringToIPConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            IPAddress val = (IPAddress)value;
            return val.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string val = (string)value;
            IPAddress address = null;
            // TryParse leaves address null when the text is not an address, so the source receives
            // null; short IPv4 forms such as "10" do parse, as 0.0.0.10.
            IPAddress.TryParse(val, out address);
            return address;
        }
    }
}
