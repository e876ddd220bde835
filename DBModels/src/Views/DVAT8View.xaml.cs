/*
 * Code-behind for a control bound to a DVAT8ViewModel: its button passes the bound view model to
 * the application's svm.Select with all four flags false, and double-clicking a panel opens a
 * debug window on the same DataContext, but only while the App's Cheat flag is set.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using DBModels.ViewModels;
using NorroVia;

using NorroVia.ViewModels;

namespace DBModels.Views
{
    /// <summary>
    /// Interaction logic for DVAT8View.xaml
    /// </summary>
    public partial class DVAT8View : UserControl
    {
        public DVAT8View()
        {
            InitializeComponent();
        }

        private void DVAT8Panel2_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if ((Application.Current as App).Cheat == true)
            {
                DVAT8DebugView v = new DVAT8DebugView();
                // Sharing the DataContext binds the debug window to this same view model object.
                v.DataContext = this.DataContext;
                v.Show();
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            DVAT8ViewModel vm = this.DataContext as DVAT8ViewModel;

            // Nothing is selected while the DataContext is unset or of another type.
            if (vm != null)
                (Application.Current as App).svm.Select(vm,
                    false,
                    false,
                    false,
                    false);
        }
    }
}
