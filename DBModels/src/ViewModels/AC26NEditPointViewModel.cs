using System;
using System.Windows.Controls.Primitives;

namespace DBModels.ViewModels
{
    /// <summary>
    /// The handle of one filter on the equalizer graph, in screen coordinates: the centre thumb
    /// moves frequency and gain (gain only where the filter has one), the side thumbs set the
    /// bandwidth. The view turns CenterX and CenterY into frequency and gain; a finished drag
    /// raises ReqSend so that the filter is sent.
    /// </summary>
    public class AC26NEditPointViewModel : ThumbDragHandler
    {
        /// <summary>
        /// Distance of a side thumb from the centre at the widest bandwidth.
        /// </summary>
        const double MAX_HALF_WIDTH = 60;

        private double centerX;
        private double centerY;
        private double halfWidth;
        private double minX, maxX, minY, maxY;

        public NewFilterViewModel Filter { get; set; }

        public double CenterX
        {
            get { return centerX; }
            set
            {
                if (centerX != value)
                {
                    centerX = value;
                    OnPropertyChanged("CenterX");
                    OnPropertyChanged("LeftX");
                    OnPropertyChanged("RightX");
                }
            }
        }

        public double CenterY
        {
            get { return centerY; }
            set
            {
                if (centerY != value)
                {
                    centerY = value;
                    OnPropertyChanged("CenterY");
                }
            }
        }

        public double LeftX
        {
            get { return centerX - halfWidth; }
        }

        public double RightX
        {
            get { return centerX + halfWidth; }
        }

        /// <summary>
        /// The area the centre thumb may move in: the graph between its lowest and highest
        /// frequency and between its highest (top) and lowest (bottom) gain.
        /// </summary>
        public void SetMinMax(double leftX, double rightX, double topY, double bottomY)
        {
            minX = leftX;
            maxX = rightX;
            minY = topY;
            maxY = bottomY;
        }

        /// <summary>
        /// Places the side thumbs for a bandwidth normalised to 0..1.
        /// </summary>
        public void SetNormalizedLen(double len)
        {
            halfWidth = len * MAX_HALF_WIDTH;
            OnPropertyChanged("LeftX");
            OnPropertyChanged("RightX");
        }

        public void Center_Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            CenterX = Math.Max(minX, Math.Min(maxX, CenterX + e.HorizontalChange));
            if (Filter.GainEnabled)
                CenterY = Math.Max(minY, Math.Min(maxY, CenterY + e.VerticalChange));
            Thumb_DragDelta(sender, e);
        }

        public void Left_Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            setHalfWidth(halfWidth - e.HorizontalChange);
            Thumb_DragDelta(sender, e);
        }

        public void Right_Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            setHalfWidth(halfWidth + e.HorizontalChange);
            Thumb_DragDelta(sender, e);
        }

        /// <summary>
        /// The filter's bandwidth follows; its change comes back through SetNormalizedLen.
        /// </summary>
        private void setHalfWidth(double hw)
        {
            Filter.SetBwNormalized(Math.Max(0, Math.Min(MAX_HALF_WIDTH, hw)) / MAX_HALF_WIDTH);
        }

        public override void Thumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            // The end of the drag first lets the equalizer send again (DisableSend), so that the
            // request is sent and not dropped.
            base.Thumb_DragCompleted(sender, e);
            OnPropertyChanged("ReqSend");
        }
    }
}
