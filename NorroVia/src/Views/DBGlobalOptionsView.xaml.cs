/*
 * Code-behind for the global options view; it only loads its XAML and has no logic of its own.
 */
namespace NorroVia.Views {
    using System.Windows;
    using System.Windows.Controls;


    /// <summary>
    /// Interaction logic for DBGlobalOptionsView.xaml
    /// </summary>
    public partial class DBGlobalOptionsView : System.Windows.Controls.UserControl {
        public DBGlobalOptionsView() {
            this.InitializeComponent();
        }


    }
}
