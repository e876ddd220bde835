using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using NorroVia.Models;
using NorroVia.ViewModels;

namespace NorroVia.Views
{
    /// <summary>
    /// Detail window of one object: the object's detail view in column 0 (added by
    /// SynopticViewModel) and its equalizer in column 1, shown by the detail view's ExpandButton.
    /// </summary>
    public partial class ObjectDetailView : Window
    {
        /// <summary>
        /// Set for a window showing a retrieved status: closing it sends nothing to the device.
        /// </summary>
        public bool dontAskForCompactStatus;

        /// <summary>
        /// Set when the equalizer column has just been given its width, so the next resize keeps it.
        /// </summary>
        public bool FirstResize { get; set; }

        EqualizerViewModel eqvm;

        public ObjectDetailView()
        {
            InitializeComponent();
            Icon = (Application.Current as App).svm.AppIconByVersion();
        }

        /// <summary>
        /// A grouped object's equalizer is the group's, edited in the group view, so it shows none.
        /// </summary>
        public void InsertEqViewIntoObjDetailView(SynopticObjectViewModel sovm)
        {
            if (sovm.Group != 0)
                RemoveEq();
            else
                InsertEq(sovm.Equalizer);
        }

        /// <summary>
        /// An object bound to a shared custom equalizer is edited in that function's view.
        /// </summary>
        public void InsertCustomEqViewIntoObjDetailView(SynopticObjectViewModel sovm)
        {
            if (sovm.CustomEqId != null)
                RemoveEq();
            else
                InsertEq(sovm.CustomEqualizer);
        }

        void InsertEq(EqualizerViewModel vm)
        {
            RemoveEq();
            EqualizerView3 view = new EqualizerView3(vm);
            EqualizerPlaceHolder.Child = view;
            eqvm = vm;
            vm.DrawFilterLayer(view.m_filter);
        }

        public void RemoveEq()
        {
            if (eqvm != null)
                eqvm.RemoveFilterLayer();
            eqvm = null;
            EqualizerPlaceHolder.Child = null;
        }

        /// <summary>
        /// The equalizer column follows the window size, except right after it was opened.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Grid grid = Content as Grid;
            if (!FirstResize && EqualizerPlaceHolder.Visibility == Visibility.Visible)
                grid.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Star);
            FirstResize = false;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (Owner != null)
                Owner.Activate();
        }

        /// <summary>
        /// The object forgets its window, so the next open creates a new one, and the device stops
        /// sending its detail (verbose) status.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            RemoveEq();
            SynopticObjectViewModel sovm = DataContext as SynopticObjectViewModel;
            if (sovm != null && sovm.DetailView == this)
            {
                sovm.DetailView = null;
                ControllerViewModel ctrl = sovm.GetController();
                if (!dontAskForCompactStatus && ctrl != null)
                    ctrl.CommandQueue.Enqueue(new CommandModel(sovm.Line, sovm.ID, (byte)AlgoEntryModel.EIndex.VerboseStatus, (ushort)VerboseStatusModel.EIndex.DetailModality, new byte[] { (byte)VerboseStatusModel.EDetailModality.Off }));
            }
        }
    }
}
