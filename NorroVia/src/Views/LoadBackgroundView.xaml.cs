/*
 * Fixed-size window that shows the application icon and is centered on the screen.
 */
using System.Windows;
using System.Windows.Controls;

namespace NorroVia.Views
{
    /// <summary>
    /// Logica di interazione per LoadBackgroundView.xaml
    /// </summary>
    public partial class LoadBackgroundView : Window
    {
        public LoadBackgroundView()
        {
            this.InitializeComponent();
            this.Icon = (System.Windows.Application.Current as App).svm.AppIconByVersion();
            // These settings are applied in code after InitializeComponent, so they override any
            // values the XAML gives for them.
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            this.ResizeMode = System.Windows.ResizeMode.NoResize;
            this.WindowStyle = System.Windows.WindowStyle.SingleBorderWindow;
        }
    }
}
