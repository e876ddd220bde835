/*
 * Dialog window for entering a group name, which its button closes with a true result.
 */
using System.Windows;
using System.Windows.Controls;
using NorroVia.ViewModels;
namespace NorroVia.Views
{
    /// <summary>
    /// Interaction logic for GroupNameWinView.xaml
    /// </summary>
    public partial class GroupNameWinView : Window
    {
        public GroupNameWinView()
        {
            this.InitializeComponent();
            this.Icon = (System.Windows.Application.Current as App).svm.AppIconByVersion();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // When the window was shown with ShowDialog, setting DialogResult closes it and makes
            // ShowDialog return true.
            this.DialogResult = true;
        }
    }
}
