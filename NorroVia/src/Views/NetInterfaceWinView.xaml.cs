using System.Windows;

namespace NorroVia.Views
{
    /// <summary>
    /// Choice of the network interface (NetInterfacesViewModel).
    /// </summary>
    public partial class NetInterfaceWinView : Window
    {
        public NetInterfaceWinView()
        {
            InitializeComponent();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
