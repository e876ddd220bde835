/*
 * A debug window whose icon comes from AppIconByVersion on the application's svm; DVAS1521View
 * opens it with its own data context.
 */
using System.Windows;

namespace DBModels.Views
{
    /// <summary>
    /// Interaction logic for DVAS1521DebugView.xaml
    /// </summary>
    public partial class DVAS1521DebugView : Window
    {
        public DVAS1521DebugView()
        {
            InitializeComponent();
            Icon = (Application.Current as NorroVia.App).svm.AppIconByVersion();
        }
    }
}
