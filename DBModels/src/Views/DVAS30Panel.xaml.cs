/*
 * A user control whose code-behind only loads the layout defined in its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace DBModels.Views
{
    /// <summary>
    /// Logique d'interaction pour DVAS30Panel.xaml
    /// </summary>
    public partial class DVAS30Panel : UserControl
    {
        public DVAS30Panel()
        {
            InitializeComponent();
            
        }

     

    }
}
