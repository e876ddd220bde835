/*
 * Code-behind for the auto-test control window: it sets the application icon, and on close it
 * calls Close on the AutoTestViewModel data context.
 */
using System;
using System.Windows;
using NorroVia.ViewModels;

namespace NorroVia.Views
{
    /// <summary>
    /// Interaction logic for AutoTestControlView.xaml
    /// </summary>
    public partial class AutoTestControlView
    {
        public AutoTestControlView()
        {
            InitializeComponent();
            Icon = (Application.Current as App).svm.AppIconByVersion();
        }

        private void AutoTestClosed(Object sender, EventArgs e)
        {
            (DataContext as AutoTestViewModel).Close();
        }
    }
}
