namespace NorroVia.Converters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    /// <summary>
    /// Shows "-inf" when the value is within 0.001 of the int floor passed as the parameter;
    /// otherwise shows one decimal.
    /// </summary>
    class UpDownInfConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double val = (double)value;

            // The parameter must be a boxed int; a string from XAML throws here.
            if (Math.Abs(val - (int)parameter) < 0.001)
            {
                return "-inf";
            }
            else
            {
                // en-GB keeps the decimal point as "." whatever the user's locale is.
                CultureInfo myCult = new CultureInfo("en-GB", false);
                return val.ToString("f1", myCult);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // "-inf" cannot be parsed back and throws here, and any other text is parsed with the
            // same en-GB culture that Convert formats with.
            return Double.Parse((string)value, new CultureInfo("en-GB", false));
        }
    }
}
