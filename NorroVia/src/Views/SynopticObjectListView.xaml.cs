/*
 * User control whose content is defined by its XAML, with no added code-behind logic.
 */
using System.Windows;
using System.Windows.Controls;
using NorroVia.ViewModels;

namespace NorroVia.Views
{
    public partial class SynopticObjectListView : UserControl
    {
        public SynopticObjectListView()
        {
            InitializeComponent();
        }
    }
}
