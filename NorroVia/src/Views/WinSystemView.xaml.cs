using System.Windows;

namespace NorroVia.Views
{
    /// <summary>
    /// The objects of the system in a list, on the SynopticViewModel.
    /// </summary>
    public partial class WinSystemView : Window
    {
        public WinSystemView()
        {
            InitializeComponent();
            Icon = (Application.Current as App).svm.AppIconByVersion();
        }
    }
}
