/*
 * Builds one menu-item list by running two other converters and joining their output, customized
 * algorithm items first and group items after. The parameter is an object array whose elements are
 * split between them, with element 4 going to both.
 */
namespace NorroVia.Converters
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Windows.Controls;
    using System.Windows.Data;

    class ViewsMenuItemsMultiConverter : System.Windows.Data.IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // The parameter must be an object array of at least five elements, or the cast or the
            // indexing below throws.
            var originalParameter = (object[])parameter;
            object[] newParameters = null;

            //Fetching customized algos
            newParameters = new object[] { originalParameter[0], originalParameter[1], originalParameter[2], originalParameter[4] };
            // This converter gets every binding value and parameter elements 0, 1, 2 and 4, and
            // its result must be a List<MenuItem>.
            List<MenuItem> customizedAlgos = (List<MenuItem>)new AlgoCustomListNameMultiConverter().Convert(values, targetType, newParameters, culture);

            //Fetching groups
            newParameters = new object[] { originalParameter[3], originalParameter[4] };
            GroupsCustomListNameConverter conv = new GroupsCustomListNameConverter();
            conv.FilterCommonGroupsIntoSelection = true;
            // The group converter sees only values[1], with elements 3 and 4, and has
            // FilterCommonGroupsIntoSelection switched on.
            List<MenuItem> groupsVm = (List<MenuItem>)conv.Convert(values[1], targetType, newParameters, culture);


            //Concat result
            List<MenuItem> result = new List<MenuItem>();

            foreach (MenuItem mi in customizedAlgos)
            {
                result.Add(mi);
            }

            foreach (MenuItem mi in groupsVm)
            {
                result.Add(mi);
            }

            return result;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

    }
}
