using NorroVia.Utils;
using System;
using System.Windows.Data;

namespace NorroVia.Converters
{
    public class GroupToStringConverter : IValueConverter
    {
        /// <summary>
        /// Group 0 always shows as "-", whatever the parameter is.
        /// </summary>
        private string GroupToString(int group, object param)
        {
            if (group == 0) return "-";

            // Any non-null parameter asks for the full name; when no full name is stored, the
            // short name is used.
            if (param != null)
            {
                string val = GroupNameManager.GetName(group);
                if (val != null)
                {
                    return val;
                }
            }
            return GroupNameManager.GroupToShortName(group);
        }

        #region IValueConverter Members
        /// <summary>
        /// Converts the object.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // An int array produces a string array of the same length, element by element, with
            // the same rules as for a single group.
            if (value.GetType() == typeof(int[]))
            {
                int [] array = (int [])value;
                int length = array.Length;
                string[] strings = new string[length];
                for (int i = 0; i < length; i++)
                {
                    strings[i] = GroupToString(array[i], parameter);
                }
                return strings;
            }
            else
            { // if the parameter is not null, return the full name
                // A null value throws here, because GetType is called on it first.
                return GroupToString((int)value, parameter);
            }
        }//Convert



        /// <summary>
        /// Converts the object back.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only the first character is used, so a full name converts back through its initial
            // letter; an empty string throws.
            string val = (string)value;

            if (val == "-") return 0;

            return GroupNameManager.ShortNameToGroup(val[0]);
        }
        #endregion
    }//class GroupToStringConverter
}
