/*
 * Code-behind for a user control whose button collapses it, hiding it without removing it.
 */
namespace NorroVia.Views
{
    using System.Windows;
    using System.Windows.Controls;
    using NorroVia.Models;

    public partial class AddObjectNewView : UserControl
    {
        
        public AddObjectNewView()
        {
            this.InitializeComponent();    
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Collapsed;
        }
    }
}
