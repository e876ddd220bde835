using System.Windows;
using System.Windows.Controls;


using DBModels.ViewModels;
using NorroVia;

namespace DBModels.Views
{
    /// <summary>
    /// Interaction logic for AC26NView.xaml
    /// </summary>
    public partial class AC26NView : UserControl
    {
        public AC26NView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// This runs on Unloaded, so windows opened through the view model close along with this
        /// view.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            //('return all resources allocated to the ChannelWindows') !
            AC26NViewModel vm = this.DataContext as AC26NViewModel;
            // Without an AC26NViewModel there is nothing to close.
            if (vm != null)
            {
                vm.CloseOpenWindows();
            }
       }
    }
}
