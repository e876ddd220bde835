/*
 * Forwards drags of a filter handle's three thumbs to the EditPointViewModel in DataContext. The
 * center thumb moves both ways, the side thumbs call MoveSide, and each drag's end calls
 * DragCompleted.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using NorroVia.ViewModels;

namespace NorroVia.Views
{
    /// <summary>
    /// Interaction logic for EditPointView.xaml: the three thumbs of a filter's handle.
    /// </summary>
    public partial class EditPointView : UserControl
    {
        public EditPointView()
        {
            InitializeComponent();
        }

        private EditPointViewModel vm
        {
            get { return DataContext as EditPointViewModel; }
        }

        private void th_center_DragDelta(object sender, DragDeltaEventArgs e)
        {
            vm.MoveCenter(e.HorizontalChange, e.VerticalChange);
        }

        private void th_left_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // The left thumb negates its change, so outward drags on either side give MoveSide the
            // same sign: left by -5 and right by +5 both pass +5.
            vm.MoveSide(-e.HorizontalChange);
        }

        private void th_right_DragDelta(object sender, DragDeltaEventArgs e)
        {
            vm.MoveSide(e.HorizontalChange);
        }

        private void th_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            vm.DragCompleted();
        }
    }
}
