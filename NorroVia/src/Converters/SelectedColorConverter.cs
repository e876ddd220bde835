/*
 * Maps a selected flag to a highlight color and an unselected one to fully transparent.
 */
namespace NorroVia.Converters
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Media;

    public class SelectedColorConverter : IValueConverter
    {
        /// <summary>
        /// Both colors are static and shared by every instance, so each constructor run below
        /// rewrites selectedColor for all of them.
        /// </summary>
        private static Color selectedColor = Color.FromRgb(0, 167, 205);
        private static Color unselectedColor = Color.FromArgb(0, 0, 0, 0);

        /// <summary>
        /// Needs Application.Current to exist, and a SelectedColor resource that is not a Color
        /// makes the cast throw.
        /// </summary>
        public SelectedColorConverter()
        {
            if (Application.Current.Resources.Contains("SelectedColor"))
            {
                selectedColor = (Color)Application.Current.FindResource("SelectedColor");
            }
        }

        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            bool isSelected = (bool)value;

            if (isSelected)
            {
                return selectedColor;
            }
            else
            {
                return unselectedColor;
            }
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
