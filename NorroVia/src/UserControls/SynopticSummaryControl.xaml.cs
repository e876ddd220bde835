using System;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Data;
using NorroVia.ViewModels;

namespace NorroVia.UserControls
{
    /// <summary>
    /// One row per object of the synoptic; the rows are read again when SynopticViewModel raises
    /// "SummaryUpdate".
    /// </summary>
    public partial class SynopticSummaryControl : UserControl
    {
        public SynopticSummaryControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The DataContext must be the SynopticViewModel. Removes before adding, so calling it
        /// twice keeps one subscription.
        /// </summary>
        public void AttachListener()
        {
            SynopticViewModel svm = (SynopticViewModel)DataContext;
            svm.PropertyChanged -= svm_PropertyChanged;
            svm.PropertyChanged += svm_PropertyChanged;
        }

        /// <summary>
        /// Call while the SynopticViewModel is still the DataContext.
        /// </summary>
        public void Clear()
        {
            SynopticViewModel svm = DataContext as SynopticViewModel;
            if (svm != null)
                svm.PropertyChanged -= svm_PropertyChanged;
        }

        void svm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SummaryUpdate")
                Dispatcher.BeginInvoke(new Action(() => CollectionViewSource.GetDefaultView(((SynopticViewModel)sender).SynopticObjects).Refresh()));
        }
    }
}
