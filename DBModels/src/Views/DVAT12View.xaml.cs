/*
 * Code-behind for the DVAT12 view, with three routes into the bound DVAT12ViewModel. One button
 * calls DetailViewOpen with this control, another selects the view model through the application's
 * svm, and a double-click opens a DVAT12DebugView when the app's Cheat flag is set.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DBModels.ViewModels;

namespace DBModels.Views
{
    /// <summary>
    /// Interaction logic for DVAT12View.xaml
    /// </summary>
    public partial class DVAT12View : UserControl
    {
        public DVAT12View()
        {
            InitializeComponent();
            DataContextChanged += DVAT12View_DataContextChanged;

        }

        private void DVAT12View_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
   
        }



        private void DVAT12Panel2_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var cheat = (Application.Current as NorroVia.App).Cheat;
           
            if (cheat)
            {
                var w = new DVAT12DebugView();
                // Assigning the data context before Show lets the debug window bind to the same
                // view model from its first display.
                w.DataContext = DataContext;
                w.Show();
            }
 
        }
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as ViewModels.DVAT12ViewModel;
            if (vm != null)
            {
                // Passes this control itself as the argument; nothing happens when the data
                // context is another type.
                vm.DetailViewOpen(this);
            }

        }



        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // For any other data context the cast is null and the click selects nothing.
            var vm = DataContext as DVAT12ViewModel;
            if (vm != null)
            {
                (Application.Current as NorroVia.App).svm.Select(vm);
            }
        }
 
    }
}
