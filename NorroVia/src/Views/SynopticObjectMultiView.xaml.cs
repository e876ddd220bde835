/*
 * User control built from its XAML whose background is set to black after loading, overriding any
 * value the XAML gives.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using NorroVia.ViewModels;

namespace NorroVia.Views
{
    public partial class SynopticObjectMultiView : UserControl
    {
        public SynopticObjectMultiView()
        {
            InitializeComponent();
            this.Background = Brushes.Black;
        }
    }

}
