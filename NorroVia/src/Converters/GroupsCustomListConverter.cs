namespace NorroVia.Converters
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Data;
    using NorroVia.Models;
    using NorroVia.ViewModels;

    /// <summary>
    /// Converter to get a list of the adapted groups to a selection
    /// </summary>
    internal class GroupsCustomListConverter : IValueConverter
    {
        /// <summary>
        /// Gets or sets a value indicating whether converter will bring directly in selection the common groups of situations selected or not
        /// </summary>
        public bool FilterCommonGroupsIntoSelection { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public GroupsCustomListConverter()
        {
            this.FilterCommonGroupsIntoSelection = false;
        }

        /// <summary>
        /// Convert method
        /// </summary>
        /// <param name="value">Input value, situation list</param>
        /// <param name="targetType">Useless argument</param>
        /// <param name="parameter">Useless argument</param>
        /// <param name="culture">Useless argument</param>
        /// <returns>Matching list of groups</returns>
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Indices are added in ascending order starting at 1, so index 0 and TOT_GROUPS itself
            // are never listed.
            List<int> matchInSelection = new List<int>();

            // The value must be a List of SynopticObjectViewModel. Any other type leaves this
            // null, and the Count calls below throw.
            List<SynopticObjectViewModel> soVMList = value as List<SynopticObjectViewModel>;

            GroupAssignedToSynopticObjectsConverter converter = new GroupAssignedToSynopticObjectsConverter();

            for (int groupIndex = 1; groupIndex < ApplicationModel.TOT_GROUPS; groupIndex++)
            {
                // Only groups that the assignment converter reports as true become candidates.
                if ((bool)converter.Convert(groupIndex, targetType, null, culture))
                {
                    bool match = false;

                    // When true, keep the groups that every selected object belongs to; when
                    // false, keep those that none belongs to. With an empty selection both counts
                    // are 0, so every candidate group matches in either mode.
                    if (this.FilterCommonGroupsIntoSelection)
                    {
                        match = soVMList.Count(x => x.Group == groupIndex) == soVMList.Count;
                    }
                    else
                    {
                        match = soVMList.Count(x => x.Group != groupIndex) == soVMList.Count;
                    }

                    if (match)
                    {
                        matchInSelection.Add(groupIndex);
                    }
                }
            }

            return matchInSelection;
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
