using System.Windows;
using System.Windows.Controls;
using DBModels.ViewModels;

namespace DBModels.Views
{
    /// <summary>
    /// Interaction logic for DVAS2585View.xaml: the synoptic tile of the DVAS2585.
    /// </summary>
    public partial class DVAS2585View : UserControl
    {
        public DVAS2585View()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Selects this device in svm; no-op for a null or foreign DataContext.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as DVAS2585ViewModel;
            if (vm != null)
            {
                (Application.Current as NorroVia.App).svm.Select(vm);
            }
        }
    }
}
