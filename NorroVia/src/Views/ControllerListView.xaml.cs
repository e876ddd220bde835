/*
 * Window listing controllers. It takes its title (app name plus " Controllers") and its icon from
 * the app's shared svm, and it returns activation to its owner on closing.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using NorroVia.ViewModels;

namespace NorroVia.Views
{
    /// <summary>
    /// Interaction logic for ControllerListView.xaml
    /// </summary>
    public partial class ControllerListView : Window
    {
        public ControllerListView()
        {
            InitializeComponent();
            Title = (System.Windows.Application.Current as App).svm.AppNameByVersion() + " Controllers";

            Icon = (System.Windows.Application.Current as App).svm.AppIconByVersion();

        }
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Owner must be set, or this call fails when the window closes.
            Owner.Activate();
        }
    }
}
