/*
 * Window whose content and behaviour are defined entirely in its XAML.
 */
using System.Windows;
using NorroVia.ViewModels;

namespace NorroVia.Views
{
    public partial class SynopticObjectDebugView : Window
    {
        public SynopticObjectDebugView()
        {
            InitializeComponent();
        }
    }
}
