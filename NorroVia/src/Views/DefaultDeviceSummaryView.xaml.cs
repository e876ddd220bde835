/*
 * Keeps the rmsVumeter in step with the Zero property of the bound view model's Signal. When the
 * DataContext becomes a SynopticObjectViewModel with a non-null Signal, the control subscribes to
 * that signal and refreshes once, then refreshes again on each later Zero notification.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using NorroVia.Utils;
using NorroVia.ViewModels;

namespace NorroVia.Views
{
    /// <summary>
    /// Interaction logic for DefaultDeviceSummaryView.xaml
    /// </summary>
    public partial class DefaultDeviceSummaryView : UserControl
    {
        public DefaultDeviceSummaryView()
        {
            InitializeComponent();
            DataContextChanged += DefaultDeviceSummaryView_DataContextChanged;
        }

        private void DefaultDeviceSummaryView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Any other DataContext type, or null, leaves the control unsubscribed.
            var deviceViewModel = DataContext as SynopticObjectViewModel;
            if (deviceViewModel != null)
            {
                if (deviceViewModel.Signal != null)
                {
                    deviceViewModel.Signal.PropertyChanged += Signal_PropertyChanged;
                    // Refreshing now shows the current Zero value before any change notification
                    // arrives.
                    ZeroUpdate();
                }
            }
        }

        private void ZeroUpdate()
        {
            var deviceViewModel = DataContext as SynopticObjectViewModel;
            if (deviceViewModel != null)
            {
                ViewUtil.ZeroUpdate(deviceViewModel, this, rmsVumeter);
            }
        }

        void Signal_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Zero")
            {
                // A notification raised off the UI thread fails CheckAccess, so the refresh is
                // queued on the dispatcher instead of touching controls directly.
                if (!this.CheckAccess())
                {
                    this.Dispatcher.BeginInvoke(new Action(ZeroUpdate));
                    return;
                }
                ZeroUpdate();
            }
        }
    }
}
