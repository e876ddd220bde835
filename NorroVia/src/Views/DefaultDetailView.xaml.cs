using System.Windows.Controls;

namespace NorroVia.Views
{
    /// <summary>
    /// Detail view of an object whose plug-in gives none. ExpandButton opens the equalizer column
    /// of the detail window.
    /// </summary>
    public partial class DefaultDetailView : UserControl
    {
        public DefaultDetailView()
        {
            InitializeComponent();
        }
    }
}
