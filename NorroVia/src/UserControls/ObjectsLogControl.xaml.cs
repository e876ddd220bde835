using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;
using NorroVia.ViewModels;

namespace NorroVia.UserControls
{
    /// <summary>
    /// The device log counters of the objects SynopticViewModel.LogTableView selected. A read log
    /// reply raises "Line" on its object, and the grid reads the counters again.
    /// </summary>
    public partial class ObjectsLogControl : UserControl
    {
        List<SynopticObjectViewModel> listened = new List<SynopticObjectViewModel>();

        public ObjectsLogControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The DataContext must be the SynopticViewModel.
        /// </summary>
        public void AttachListener()
        {
            SynopticViewModel svm = (SynopticViewModel)DataContext;
            svm.PropertyChanged -= svm_PropertyChanged;
            svm.PropertyChanged += svm_PropertyChanged;
            ListenObjects(svm);
        }

        /// <summary>
        /// Call while the SynopticViewModel is still the DataContext.
        /// </summary>
        public void Clear()
        {
            SynopticViewModel svm = DataContext as SynopticViewModel;
            if (svm != null)
                svm.PropertyChanged -= svm_PropertyChanged;
            foreach (SynopticObjectViewModel sovm in listened)
                sovm.PropertyChanged -= sovm_PropertyChanged;
            listened.Clear();
        }

        void ListenObjects(SynopticViewModel svm)
        {
            foreach (SynopticObjectViewModel sovm in listened)
                sovm.PropertyChanged -= sovm_PropertyChanged;
            listened = new List<SynopticObjectViewModel>(svm.LogSelectionObjects);
            foreach (SynopticObjectViewModel sovm in listened)
                sovm.PropertyChanged += sovm_PropertyChanged;
        }

        void svm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "LogSelectionObjects")
                ListenObjects((SynopticViewModel)sender);
        }

        void sovm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Line")
                Dispatcher.BeginInvoke(new Action(() => logGrid.Items.Refresh()));
        }
    }
}
