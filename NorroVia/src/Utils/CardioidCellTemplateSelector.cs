/*
 * Chooses a cell template: SubTemplate for a synoptic object flagged IsSub, and NotSubTemplate for
 * any other object or for a null item.
 */
using System.Windows;
using System.Windows.Controls;

using NorroVia.ViewModels;

namespace NorroVia.Utils
{
    public class CardioidCellTemplateSelector : DataTemplateSelector
    {
        public DataTemplate SubTemplate { get; set; }
        public DataTemplate NotSubTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {

            if (item == null)
            {
                return NotSubTemplate;
            }
            else
            {
                // Items must be SynopticObjectViewModel; any other type makes this cast throw.
                SynopticObjectViewModel so = (SynopticObjectViewModel)item;

                if (so.IsSub)
                    return SubTemplate;
                else
                    return NotSubTemplate;
            }
        }
    }
}
