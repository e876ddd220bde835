using System.Windows;

namespace NorroVia.Views
{
    /// <summary>
    /// The registered devices that the system does not hold (MatchedPlusViewModel); Add puts one
    /// into the system.
    /// </summary>
    public partial class MatchedPlusWindowView : Window
    {
        public MatchedPlusWindowView()
        {
            InitializeComponent();
            Icon = (Application.Current as App).svm.AppIconByVersion();
        }
    }
}
