/*
 * Combines two bound Visibility values into one: the target is Visible only when both inputs are
 * Visible, otherwise Hidden, or Collapsed when the Collapse property is set, for example on the
 * converter resource in XAML.
 */
using System;


namespace NorroVia.Converters
{
    public class MultiVisibilityConverter : System.Windows.Data.IMultiValueConverter
    {
        public MultiVisibilityConverter()
        {
            // Defaults to Hidden, so a hidden element still keeps its layout space.
            this.Collapse = false;
        }

        #region System.Windows.Data.IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // Only the first two entries are read; any extra bound values are ignored.
                System.Windows.Visibility A1 = (System.Windows.Visibility)values[0];
                System.Windows.Visibility A2 = (System.Windows.Visibility)values[1];

                if (A1 == System.Windows.Visibility.Visible && A2 == System.Windows.Visibility.Visible)
                {
                    return System.Windows.Visibility.Visible;
                }
                else
                {
                    if (Collapse)
                    {
                        return System.Windows.Visibility.Collapsed;
                    }
                    else
                    {
                        return System.Windows.Visibility.Hidden;
                    }
                }
            }
            catch
            {
                // A failed cast, an unset value or fewer than two values all land here and make
                // the target Visible rather than hidden.
                return System.Windows.Visibility.Visible;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public bool Collapse { get; set; }
        #endregion
    }
}
