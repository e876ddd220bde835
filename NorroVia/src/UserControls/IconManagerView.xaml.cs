using System.Windows.Controls;

namespace NorroVia.UserControls
{
    /// <summary>
    /// Logique d'interaction pour IconManagerView.xaml
    /// </summary>
    public partial class IconManagerView : UserControl
    {
        /// <summary>
        /// Only loads the XAML, whose IconsPanel StackPanel holds the icons.
        /// </summary>
        public IconManagerView()
        {
            InitializeComponent();
        }
    }
}
