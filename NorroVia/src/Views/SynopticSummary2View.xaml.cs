/*
 * Window that shows a given SynopticViewModel through uc_summary. It tells uc_summary to attach
 * its listener at construction, and to clear when summary_closed runs, which also drops the
 * DataContext.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using NorroVia.ViewModels;

namespace NorroVia.Views
{
    public partial class SynopticSummary2View : Window
    {
        public SynopticSummary2View(SynopticViewModel vm)
        {
            InitializeComponent();

            this.DataContext = vm;

            uc_summary.AttachListener();
            this.Icon = (System.Windows.Application.Current as App).svm.AppIconByVersion();
        }

        void summary_closed(object sender, EventArgs e)
        {
            uc_summary.Clear();
            this.DataContext = null;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Reactivates the owning window as this one closes, so Owner must be set.
            this.Owner.Activate();
        }

    }
}
