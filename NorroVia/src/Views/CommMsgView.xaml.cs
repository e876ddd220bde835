/*
 * Code-behind that only loads this user control's XAML.
 */
using System.Windows.Controls;

namespace NorroVia.Views
{
    public partial class CommMsgView : UserControl
    {
        public CommMsgView()
        {
            InitializeComponent();
            
        }

    }
}
