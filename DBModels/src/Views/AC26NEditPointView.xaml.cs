/*
 * Configures a point-editing control from its view model once a data context is assigned. When the
 * context becomes an AC26NEditPointViewModel, the center thumb's style and template are chosen by
 * the filter's main type. The left, right and center thumbs are then wired to the view model's
 * drag handlers.
 */
using DBModels.Models;
using DBModels.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace DBModels.Views
{
    /// <summary>
    /// Interaction logic for AC26NEditPointView.xaml
    /// </summary>
    public partial class AC26NEditPointView : UserControl
    {
        public AC26NEditPointView()
        {
            InitializeComponent();
            // Setup waits for this event because the view model is assigned after construction.
            this.DataContextChanged += AC26NEditPointView_DataContextChanged;
        }

        private void AC26NEditPointView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            AC26NEditPointViewModel vm = this.DataContext as AC26NEditPointViewModel;
            // A null or other-typed context leaves the thumbs unstyled and unwired.
            if (vm == null) {
                return;
            }

            // Filter types other than STANDARD and XOVER keep the center thumb's XAML appearance.
            switch (vm.Filter.FilterMainType) {
                case NewFilterModel.EFilterMainType.STANDARD:
                    th_center.Style = (Style)this.FindResource("sizeAllThumbStyle");
                    th_center.Template = (ControlTemplate)this.FindResource("roundThumbTemplate");
                    break;
                case NewFilterModel.EFilterMainType.XOVER:
                    th_center.Style = (Style)this.FindResource("sizeWEThumbStyle");
                    th_center.Template = (ControlTemplate)this.FindResource("squareThumbTemplate");
                    break;
                default:
                    break;
            }

            // All three thumbs share the start and completion handlers and differ only in their
            // delta handler.
            th_left.DragStarted += vm.Thumb_DragStarted;
            th_left.DragDelta += vm.Left_Thumb_DragDelta;
            th_left.DragCompleted += vm.Thumb_DragCompleted;

            th_right.DragStarted += vm.Thumb_DragStarted;
            th_right.DragDelta += vm.Right_Thumb_DragDelta;
            th_right.DragCompleted += vm.Thumb_DragCompleted;

            th_center.DragStarted += vm.Thumb_DragStarted;
            th_center.DragDelta += vm.Center_Thumb_DragDelta;
            th_center.DragCompleted += vm.Thumb_DragCompleted;
        }
    }
}
