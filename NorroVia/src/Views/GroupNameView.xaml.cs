using System.Windows;
using System.Windows.Controls;
namespace NorroVia.Views
{
    /// <summary>
    /// Interaction logic for GroupNameView.xaml
    /// </summary>
    public partial class GroupNameView : UserControl
    {
        /// <summary>
        /// Only loads the XAML layout; no handlers are defined here.
        /// </summary>
        public GroupNameView()
        {
            this.InitializeComponent();
        }
    }
}
