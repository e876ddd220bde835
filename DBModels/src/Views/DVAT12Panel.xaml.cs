using System.Windows;
using System.Windows.Controls;

namespace DBModels.Views
{
    /// <summary>
    /// Logique d'interaction pour DVAT12Panel.xaml
    /// </summary>
    public partial class DVAT12Panel : UserControl
    {
        /// <summary>
        /// Property panel for the device; its layout comes wholly from the XAML.
        /// </summary>
        public DVAT12Panel()
        {
            InitializeComponent();
        }
    }
}
