/*
 * Window built from its XAML, whose constructor also takes its icon from the App's svm object.
 */
using System.Windows;
using System.Windows.Controls;
using NorroVia.ViewModels;
using DSP2;

namespace NorroVia.Views
{
    public partial class SummaryView : Window
    {
        public SummaryView()
        {
            InitializeComponent();
            this.Icon = (System.Windows.Application.Current as App).svm.AppIconByVersion();
        }
    }
}
