/*
 * A user control whose code-behind only loads the layout defined in its XAML, adding no behaviour
 * of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace DBModels.Views
{
    /// <summary>
    /// Interaction logic for DVADRK20MPanel2.xaml
    /// </summary>
    public partial class DVADRK20MPanel2 : UserControl
    {
        public DVADRK20MPanel2()
        {
            InitializeComponent();
        }

        private void DVADRK20MPanel2_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

        }
    }
}
