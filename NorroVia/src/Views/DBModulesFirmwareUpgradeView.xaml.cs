/*
 * Window for the module firmware upgrade, which closes on its Close button; its title and icon
 * come from the app's shared view-model.
 */
using System.Windows;

namespace NorroVia.Views
{
    /// <summary>
    /// Interaction logic for DBModulesFirmwareUpgradeView.xaml
    /// </summary>
    public partial class DBModulesFirmwareUpgradeView : Window
    {
        public DBModulesFirmwareUpgradeView()
        {
            InitializeComponent();
            Title = (Application.Current as App).svm.AppNameByVersion() + " Modules Firmware Upgrade";
            Icon = (Application.Current as App).svm.AppIconByVersion();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
