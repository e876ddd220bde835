/*
 * Code-behind for a WPF user control whose constructor only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace NorroVia.Views
{
    public partial class ColorPickerView : UserControl
    {
        private int counter = 0;

        public ColorPickerView()
        {
            this.InitializeComponent();
         
        }
    }
}
