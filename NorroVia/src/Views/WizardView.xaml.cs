using System.Windows;

namespace NorroVia.Views
{
    /// <summary>
    /// Start window: new, load, restore, scan or quick start, on the SynopticViewModel commands.
    /// </summary>
    public partial class WizardView : Window
    {
        public WizardView()
        {
            InitializeComponent();
            Icon = (Application.Current as App).svm.AppIconByVersion();
        }
    }
}
