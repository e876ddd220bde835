/*
 * Code-behind for the DVAS1521 view. A double-click handler opens a debug window only when the
 * application's Cheat flag is set, and a button selects the bound view model through the app's
 * svm.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DBModels.ViewModels;

namespace DBModels.Views
{
    /// <summary>
    /// Interaction logic for DVAS1521View.xaml
    /// </summary>
    public partial class DVAS1521View : UserControl
    {
        public DVAS1521View()
        {
            InitializeComponent();
        }

        private void DVAS1521Panel2_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var cheat = (Application.Current as NorroVia.App).Cheat;
            if (cheat)
            {
                var w = new DVAS1521DebugView();
                // The debug window shares this view's data context, so it shows the same view
                // model instance.
                w.DataContext = DataContext;
                w.Show();
            }
 
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // For any other data context the cast is null and the click selects nothing.
            var vm = DataContext as DVAS1521ViewModel;
            if (vm != null)
            {
                (Application.Current as NorroVia.App).svm.Select(vm);
            }
        }

    }
}
