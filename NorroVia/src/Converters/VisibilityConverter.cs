/*
 * Turns a boolean into a Visibility, with Inverse flipping which value shows and either the
 * parameter or Collapse choosing how the element is hidden.
 */
namespace NorroVia.Converters
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    #region Converters
    public class VisibilityConverter : IValueConverter
    {
        public VisibilityConverter()
        {
            this.Collapse = false;
            this.Inverse = false;
        }

        public bool Collapse
        { get; set; }

        public bool Inverse
        { get; set; }

        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            bool booleanValue = (bool)value;

            // Since && binds tighter than ||, this is true when the flag differs from Inverse:
            // true shows with Inverse off, and false shows with Inverse on.
            if (booleanValue && !this.Inverse || !booleanValue && this.Inverse)
            {
                return Visibility.Visible;
            }
            // A non-null parameter must be a boxed Visibility and takes precedence over Collapse;
            // for example false with Collapse on and no parameter gives Collapsed.
            if (parameter == null)
            {
                return Collapse ? Visibility.Collapsed : Visibility.Hidden;
            }
            else
            {
                return (Visibility)parameter;
            }
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            var visibility = (Visibility)value;

            // Inverse is ignored here, so an inverted binding does not round-trip.
            if (visibility == Visibility.Visible)
            {
                return true;
            }
            else
            {
                // Both Hidden and Collapsed read back as false.
                return false;
            }
        }
    }
    #endregion
}
