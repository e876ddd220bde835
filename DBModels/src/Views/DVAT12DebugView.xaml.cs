/*
 * A debug window whose icon comes from AppIconByVersion on the application's svm; DVAT12View opens
 * it with its own data context.
 */
using System.Windows;

namespace DBModels.Views
{
    /// <summary>
    /// Interaction logic for DVAT12DebugView.xaml
    /// </summary>
    public partial class DVAT12DebugView : Window
    {
        public DVAT12DebugView()
        {
            InitializeComponent();
            Icon = (Application.Current as NorroVia.App).svm.AppIconByVersion();
        }
    }
}
