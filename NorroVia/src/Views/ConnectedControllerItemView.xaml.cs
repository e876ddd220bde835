/*
 * Item control for a connected controller. After the XAML loads, the constructor sets the Ethernet
 * configuration button's caption and tooltip in code.
 */
#region

using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using NorroVia.UserControls;

#endregion

namespace NorroVia.Views
{
    /// <summary>
    /// Interaction logic for ConnectedControllerItemView.xaml
    /// </summary>
    public partial class ConnectedControllerItemView : UserControl
    {
        public ConnectedControllerItemView()
        {
            InitializeComponent();
            // The newline splits the caption over two lines.
            ethConfButton.Content = "Ethernet\nConfiguration";
            ethConfButton.ToolTip = "Sets the specific controller's ethernet configuration";
        }
    }
}
