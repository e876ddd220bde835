namespace NorroVia.Converters
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;
    using NorroVia.Utils;

    /// <summary>
    /// An object's X (parameter 0) or Y (parameter 1) to its place on the canvas. A place written
    /// back (the object was moved) snaps to the grid (GridX, GridY) when SnapToGrid is on.
    /// </summary>
    public class CanvasPointConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double pos = (double)value;
            Models.Options2Model options = (Application.Current as App).Options2;
            if (!options.SnapToGrid)
                return pos;
            return PositionManager.SnapToGridCenter(pos, (int)parameter == 0 ? options.GridX : options.GridY);
        }
    }
}
