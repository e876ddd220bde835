/*
 * Code-behind for the DVADRK20M view, whose button hands the bound DVADRK20MViewModel to the
 * application's svm through Select.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DBModels.ViewModels;

namespace DBModels.Views
{
    /// <summary>
    /// Interaction logic for DVADRK20MView.xaml
    /// </summary>
    public partial class DVADRK20MView : UserControl
    {
        public DVADRK20MView()
        {
            InitializeComponent();
        }

        private void DVADRK20MPanel2_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var cheat = (Application.Current as NorroVia.App).Cheat;
 
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // For any other data context the as-cast gives null, so the click then selects
            // nothing.
            var vm = DataContext as DVADRK20MViewModel;
            if (vm != null)
            {
                (Application.Current as NorroVia.App).svm.Select(vm);
            }
        }

    }
}
