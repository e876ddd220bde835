using System.Windows;

namespace DBModels.Views
{
    /// <summary>
    /// Interaction logic for DVAT8DebugView.xaml: the status fields of the DVAT8, shown in cheat
    /// mode.
    /// </summary>
    public partial class DVAT8DebugView : Window
    {
        public DVAT8DebugView()
        {
            InitializeComponent();
            // The window icon follows the running app version, as given by svm.
            Icon = (Application.Current as NorroVia.App).svm.AppIconByVersion();
        }
    }
}
