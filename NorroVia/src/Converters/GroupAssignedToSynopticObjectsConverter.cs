namespace NorroVia.Converters
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Windows.Data;
    using NorroVia.Models;

    /// <summary>
    /// A group number to whether any object of the workspace is in that group.
    /// </summary>
    public class GroupAssignedToSynopticObjectsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int group = (int)value;
            return SynopticDataSource.ObjList.Any(x => x.Group == group);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
