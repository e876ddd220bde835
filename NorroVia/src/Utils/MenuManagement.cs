/*
 * Builds a menu header of the quoted name and the count in parentheses, e.g. "Hall" and 4 give
 * 'Hall' (4); a null name becomes empty quotes.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace NorroVia.Utils
{
    static class MenuManagement
    {
        #region methods
        #region dynamic LampGroups & Scenarios menu items handling methods

        public static string FormatGroupsFuncsMenuItemHeader(string name, int slavesCount)
        {
            try
            {
                return "'" + name + "'" + " (" + slavesCount.ToString() + ")";
            }
            catch(Exception)
            {
            }
            return null;
        }
        #endregion
        #endregion
    }
}
