/*
 * A user control whose code-behind only loads the layout defined in its XAML; its Loaded handler
 * adds no work.
 */
using System.Windows;
using System.Windows.Controls;

namespace DBModels.Views
{
    /// <summary>
    /// Logique d'interaction pour DVAS1521Panel.xaml
    /// </summary>
    public partial class DVAS1521Panel : UserControl
    {
        public DVAS1521Panel()
        {
            InitializeComponent();
      
            
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

    }
}
