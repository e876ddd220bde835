namespace NorroVia.Converters
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Shapes;
    using NorroVia.Models;
    using NorroVia.Utils;
    using NorroVia.ViewModels;

    /// <summary>
    /// Converter to get a list of the adapted groups to a selection, with a parameter to display it in a ContextMenu object
    /// </summary>
    public class GroupsCustomListNameConverter : IValueConverter
    {
        /// <summary>
        /// Gets or sets a value indicating whether converter will bring directly in selection the common groups of situations selected or not
        /// </summary>
        public bool FilterCommonGroupsIntoSelection { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public GroupsCustomListNameConverter()
        {
            this.FilterCommonGroupsIntoSelection = false;
        }
        
        /// <summary>
        /// Convert method
        /// </summary>
        /// <param name="value">Input value, situation list</param>
        /// <param name="targetType">Useless argument</param>
        /// <param name="parameter">Command, CommandTarget</param>
        /// <param name="culture">Useless argument</param>
        /// <returns>Matching list of groups adapted to ContextMenu</returns>
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            List<int> matchInSelection = new List<int>();

            List<SynopticObjectViewModel> soVMList = value as List<SynopticObjectViewModel>;

            // This is null for an empty selection, and then "openg" items carry a null command
            // parameter.
            SynopticObjectViewModel oneSoVM = soVMList.FirstOrDefault();

            GroupNameViewModel groupVM = null;

            GroupAndNumberConverter converterLabel = new GroupAndNumberConverter();

            // The filtering is delegated with this converter's mode, so both converters yield the
            // same group indices.
            matchInSelection = (List<int>)new GroupsCustomListConverter() { FilterCommonGroupsIntoSelection = this.FilterCommonGroupsIntoSelection }.Convert(value, targetType, null, culture);

            // The parameter must be an object array with the command at index 0 and the target at
            // index 1. A missing array or a non-command first element throws.
            object[] commands = parameter as object[];
            List<MenuItem> listmi = new List<MenuItem>();
            MenuItem mi = null;
            Rectangle rect;
            Binding menuItemHeader;
            
            RoutedUICommand cmd = (RoutedUICommand)commands[0];
            // A target that is not an IInputElement becomes null here rather than throwing.
            IInputElement cmdTarget = commands[1] as IInputElement;

            foreach (int i in matchInSelection)
            {
                groupVM = GroupNameManager.GetGroupName(i);
                mi = new MenuItem();
                mi.Command = cmd;
                mi.CommandTarget = cmdTarget;

                // the command parameter is the synoptic object viewmodel (only one object! to sync both menuitems at the same time) :
                // ... for open group set => use SO VM
                // ... otherwise => use a group object built with the group id
                if (cmd.Name == "openg")
                {
                    mi.CommandParameter = oneSoVM;
                }
                else
                {
                    mi.CommandParameter = new SynopticObjectGroup(null, i);
                }

                // The header is a binding rather than a fixed string, so a renamed group updates
                // the menu. GroupAndNumberConverter receives the group index as its parameter.
                menuItemHeader = new Binding();
                menuItemHeader.Source = groupVM;
                menuItemHeader.Path = new System.Windows.PropertyPath("Name");
                // the converter parameter is the group id
                menuItemHeader.Converter = converterLabel;
                menuItemHeader.ConverterParameter = i;

                mi.SetBinding(HeaderedItemsControl.HeaderProperty, menuItemHeader);

                // Each item gets its own swatch rectangle, because one visual element can have
                // only one parent.
                rect = new Rectangle();
                rect.Width = 16;
                rect.Height = 16;
                rect.Fill = GroupDataSource.GetVmGroupBrush(i);
                rect.Stroke = Brushes.Black;
                rect.StrokeThickness = 1;
                rect.RadiusX = 2;
                rect.RadiusY = 2;

                mi.Icon = rect;

                listmi.Add(mi);
            }

            return listmi;
        }

        /// <summary>
        /// Cannot Convert Back
        /// </summary>
        /// <param name="value">Dummy value</param>
        /// <param name="targetType">Dummy value</param>
        /// <param name="parameter">Dummy value</param>
        /// <param name="culture">Dummy value</param>
        /// <returns>Nothing</returns>
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException("Cannot convert back");
        }
    }
}
