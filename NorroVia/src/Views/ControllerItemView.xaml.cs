/*
 * Item control for a controller whose constructor loads the XAML and then sets the ethTb element's
 * text to "ETH".
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace NorroVia.Views
{
    /// <summary>
    /// Interaction logic for ControllerItemView.xaml
    /// </summary>
    public partial class ControllerItemView : UserControl
    {
        public ControllerItemView()
        {
            InitializeComponent();
            ethTb.Text = "ETH";
        }
    }
}
