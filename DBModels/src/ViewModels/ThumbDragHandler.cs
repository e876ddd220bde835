using System.Windows.Controls.Primitives;
using NorroVia.ViewModels;

namespace DBModels.ViewModels
{
    /// <summary>
    /// A view model moved by thumbs: the drag handlers of the view pass each drag on through the
    /// ThumbDrag*Event events, to which the owning tool listens.
    /// </summary>
    public abstract class ThumbDragHandler : ViewModelBase
    {
        public event DragStartedEventHandler ThumbDragStartedEvent;
        public event DragDeltaEventHandler ThumbDragDeltaEvent;
        public event DragCompletedEventHandler ThumbDragCompletedEvent;

        public virtual void Thumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            if (ThumbDragStartedEvent != null)
                ThumbDragStartedEvent(sender, e);
        }

        public virtual void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            if (ThumbDragDeltaEvent != null)
                ThumbDragDeltaEvent(sender, e);
        }

        public virtual void Thumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            if (ThumbDragCompletedEvent != null)
                ThumbDragCompletedEvent(sender, e);
        }
    }
}
