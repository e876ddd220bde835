/*
 * User control whose content and bindings are defined entirely by its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using DSP2;
using NorroVia.ViewModels;

namespace NorroVia.Views
{
    public partial class SynopticObjectReferenceView : UserControl
    {
        public SynopticObjectReferenceView()
        {
            InitializeComponent();
        }
    }
}
