/*
 * Window whose content and bindings come entirely from its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using NorroVia.ViewModels;

namespace NorroVia.Views
{
    public partial class SummarySettingsView : Window
    {
        public SummarySettingsView()
        {
            InitializeComponent();
        }
    }
}
