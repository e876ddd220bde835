using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;


namespace DBModels.Views
{
    /// <summary>
    /// Interaction logic for WaitWindow.xaml
    /// </summary>
    public partial class WaitWindow : Window
    {
        public WaitWindow()
        {
            InitializeComponent();

            // Icon comes from the application's svm; Application.Current must be NorroVia.App.
            Icon = (Application.Current as NorroVia.App).svm.AppIconByVersion();
        }
    }
}
