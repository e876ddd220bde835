using System.Windows.Controls;

namespace DBModels.Views
{
    /// <summary>
    /// Interaction logic for AC26NCmpChn.xaml: the strip of one channel above the compressors,
    /// bound by AC26NCmpChnsPanel.
    /// </summary>
    public partial class AC26NCmpChn : UserControl
    {
        public AC26NCmpChn()
        {
            InitializeComponent();
        }
    }
}
