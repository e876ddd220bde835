using System.Windows.Controls;

namespace DBModels.Views
{
    /// <summary>
    /// Interaction logic for DorroFenSynopticObjectMultiView.xaml: the common presets of a
    /// selection of boxes.
    /// </summary>
    public partial class DorroFenSynopticObjectMultiView : UserControl
    {
        public DorroFenSynopticObjectMultiView()
        {
            InitializeComponent();
        }
    }
}
