using NorroVia.Models;
using NorroVia.ViewModels;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace NorroVia.Views
{
    /// <summary>
    /// Interaction logic for CommMsgListView.xaml
    /// </summary>
    public partial class CommMsgListView : Window
    {
        public CommMsgListView()
        {
            InitializeComponent();
            Icon = (System.Windows.Application.Current as App).svm.AppIconByVersion();
            
            // Assumes the grid defines at least five columns; a shorter column list makes this
            // index throw.
            CommDataGrid.Columns[4].Width = 400;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Requires DataContext to be the App instance; any other context makes the cast null
            // here.
            (DataContext as App).CommMessageClearList();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Owner must be set before the window is shown, so focus can return to it on close.
            Owner.Activate();
        }
    }
}
