using System.Windows.Controls;

namespace DBModels.Views
{
    /// <summary>
    /// Interaction logic for CommonCummication.xaml: the device's mute, solo, fault and equalizer
    /// sync indicators, bound by AC26NCommPanel.
    /// </summary>
    public partial class CommonCummication : UserControl
    {
        public CommonCummication()
        {
            InitializeComponent();
        }
    }
}
