/*
 * Code-behind for a window that loads its XAML and takes its icon from the application's
 * svm.AppIconByVersion.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace NorroVia.Views
{
    using NorroVia.Models;
    using NorroVia.ViewModels;

    public partial class AddObjectView : Window
    {
        public AddObjectView()
        {
            this.InitializeComponent();
            this.Icon = (Application.Current as App).svm.AppIconByVersion();
        }
    }
}
