/*
 * A debug window whose icon comes from AppIconByVersion on the application's svm; DVAS30View opens
 * it with its own data context.
 */
using System.Windows;

namespace DBModels.Views
{
    /// <summary>
    /// Interaction logic for DVAS30DebugView.xaml
    /// </summary>
    public partial class DVAS30DebugView : Window
    {
        public DVAS30DebugView()
        {
            InitializeComponent();
            Icon = (Application.Current as NorroVia.App).svm.AppIconByVersion();
        }
    }
}
