/*
 * Code-behind for the restore-last-session window, which only sets the window icon from the view
 * model's version-dependent icon.
 */
using System.Windows;

namespace NorroVia.Views
{
    /// <summary>
    /// Interaction logic for RestoreLastSessionView.xaml
    /// </summary>
    public partial class RestoreLastSessionView : Window
    {
        public RestoreLastSessionView()
        {
            InitializeComponent();
            Icon = ((Application.Current as App).svm.AppIconByVersion());
        }


        private void RestoreLastSessionView_Loaded(object sender, RoutedEventArgs e)
        {
            
        }


    }
}
