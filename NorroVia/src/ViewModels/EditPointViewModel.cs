using System;

namespace NorroVia.ViewModels
{
    /// <summary>
    /// The handle of a filter on the graph (EditPointView): the centre thumb moves the filter's
    /// frequency and gain (through the view, which converts the screen position), the side thumbs
    /// set its bandwidth. Dropping a thumb raises ReqSend.
    /// </summary>
    public class EditPointViewModel : ViewModelBase
    {
        /// <summary>
        /// Distance in pixels from the centre to a side thumb, for a normalized length of 0 and 1.
        /// </summary>
        private const double MIN_LEN = 8;
        private const double MAX_LEN = 60;

        private double centerX;
        private double centerY;
        private double len = MIN_LEN;
        private double minX = double.MinValue;
        private double maxX = double.MaxValue;
        private double minY = double.MinValue;
        private double maxY = double.MaxValue;

        public FilterViewModel Filter { get; set; }

        public double CenterX
        {
            get { return centerX; }
            set
            {
                if (value != centerX)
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
                if (value != centerY)
                {
                    centerY = value;
                    OnPropertyChanged("CenterY");
                }
            }
        }

        public double LeftX { get { return centerX - len; } }

        public double RightX { get { return centerX + len; } }

        /// <summary>
        /// Sets the distance of the side thumbs from a normalized length (0..1).
        /// </summary>
        public void SetNormalizedLen(double len)
        {
            this.len = MIN_LEN + len * (MAX_LEN - MIN_LEN);
            OnPropertyChanged("LeftX");
            OnPropertyChanged("RightX");
        }

        /// <summary>
        /// The screen rectangle of the plotted range, which the centre thumb cannot leave.
        /// </summary>
        public void SetMinMax(double leftX, double rightX, double topY, double bottomY)
        {
            minX = leftX;
            maxX = rightX;
            minY = topY;
            maxY = bottomY;
        }

        public void MoveCenter(double dx, double dy)
        {
            CenterX = Math.Min(Math.Max(centerX + dx, minX), maxX);
            CenterY = Math.Min(Math.Max(centerY + dy, minY), maxY);
        }

        /// <summary>
        /// A side thumb moved outwards by d pixels: the filter takes the bandwidth of the new
        /// length; the filter's Bw change comes back through SetNormalizedLen.
        /// </summary>
        public void MoveSide(double d)
        {
            double l = Math.Min(Math.Max(len + d, MIN_LEN), MAX_LEN);
            Filter.SetBwNormalized((l - MIN_LEN) / (MAX_LEN - MIN_LEN));
        }

        public void DragCompleted()
        {
            OnPropertyChanged("ReqSend");
        }
    }
}
