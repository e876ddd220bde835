using System.Windows;
using System.Windows.Controls;
using DBModels.ViewModels;

namespace DBModels.Views
{
    /// <summary>
    /// Interaction logic for DVAS1518View.xaml: the synoptic tile of the DVAS1518.
    /// </summary>
    public partial class DVAS1518View : UserControl
    {
        public DVAS1518View()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Selects this device in svm; no-op for a null or foreign DataContext.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as DVAS1518ViewModel;
            if (vm != null)
            {
                (Application.Current as NorroVia.App).svm.Select(vm);
            }
        }
    }
}
