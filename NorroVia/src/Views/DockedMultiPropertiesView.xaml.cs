using System.Windows.Controls;

namespace NorroVia.Views
{
    /// <summary>
    /// The "Properties" pane: SynopticViewModel fills MultiPanel with the common properties view
    /// and one view per plug-in type, and shows the one that fits the selection.
    /// </summary>
    public partial class DockedMultiPropertiesView : UserControl
    {
        public DockedMultiPropertiesView()
        {
            InitializeComponent();
        }
    }
}
