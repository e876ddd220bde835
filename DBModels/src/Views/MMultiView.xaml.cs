using System.Windows.Controls;

namespace DBModels.Views
{
    /// <summary>
    /// Interaction logic for MMultiView.xaml: the common engine controls of a selection of
    /// motorised arrays.
    /// </summary>
    public partial class MMultiView : UserControl
    {
        public MMultiView()
        {
            InitializeComponent();
        }
    }
}
