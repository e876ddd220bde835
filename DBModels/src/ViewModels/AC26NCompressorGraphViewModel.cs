/*
 * Models a two-threshold dynamics curve on a canvas as four control points, each kept both in
 * pixels (the Center properties) and in dB (P0dB–P3dB) through linear axis mappings. Point 1 and
 * point 2 form the right-hand segment, whose slope m2 is m1 divided by the ratio. Point 0 and
 * point 3 form the left-hand segment, whose slope m3 is m1 times the second ratio, and m1 is the
 * slope between points 0 and 1. InitPoints builds the points from the CompressorViewModel's
 * thresholds, ratios and post gain, Thumb_DragDelta moves them as thumbs are dragged, UpdatePoints
 * rebuilds the pixels from the stored dB points, and QUpdate shifts the curve vertically. Every
 * centre setter clamps against bounds and neighbouring points, so the order in which points are
 * assigned decides the result.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Runtime.Serialization;

using NorroVia.ViewModels;

namespace DBModels.ViewModels
{
    /// <summary>
    /// Only the [DataMember] fields take part in the data contract: the eight centre coordinates,
    /// the slopes and the offsets. Bounds, canvas size, dB ranges and the dB points are not
    /// serialized.
    /// </summary>
    [DataContract()]
    public class AC26NCompressorGraphViewModel : ThumbDragHandler
    {
        private const float _xOffset = 0f;

        /// <summary>
        /// Supplies the thresholds, ratios and post gain that InitPoints reads; InitPoints holds
        /// its DisableSend flag true while it places the points.
        /// </summary>
        private CompressorViewModel _cmpVm;
        private bool _isInitialized;

        /// <summary>
        /// Pixel coordinates, with y growing downward, so a smaller Y means a higher dB level. The
        /// setters keep point 0 left of and below point 1.
        /// </summary>
        [DataMember()]
        private double _centerX0;
        [DataMember()]
        private double _centerY0;
        [DataMember()]
        private double _centerX1;
        [DataMember()]
        private double _centerY1;
        [DataMember()]
        private double _centerX2;
        [DataMember()]
        private double _centerY2;
        [DataMember()]
        private double _centerX3;
        [DataMember()]
        private double _centerY3;

        /// <summary>
        /// Canvas size in pixels used by every conversion; setting Width or Height neither moves
        /// points nor raises notifications.
        /// </summary>
        private double _width;
        private double _height;

        /// <summary>
        /// dB images of the centres, recomputed by each centre setter and read back by UpdatePoints
        /// to rebuild the pixel positions.
        /// </summary>
        private Point _p0dB;
        private Point _p1dB;
        private Point _p2dB;
        private Point _p3dB;

        /// <summary>
        /// Pixel bounds applied by the centre setters; QUpdate shifts the Y1 and Y2 bounds, and
        /// UpdatePoints rebuilds them.
        /// </summary>
        private double _y1Min;
        private double _y1Max;
        private double _x1Min;
        private double _x1Max;
        private double _y0Min;
        private double _y0Max;
        private double _x0Min;
        private double _x0Max;
        private double _y2Min;
        private double _y2Max;
        private double _x3Min;
        private double _x3Max;
        private double _ratioMin;
        private double _ratioMax;

        /// <summary>
        /// dB axis window mapped onto the canvas; DBXmin alone is a float.
        /// </summary>
        private float _dBxmin;
        private double _dBymin;
        private double _dBxmax;
        private double _dBymax;

        private double _xTick;
        private double _yTick;
        /// <summary>
        /// Slopes in pixels of rise per pixel of x; a 300x300 canvas gives mRef = Height/Width = 1,
        /// the diagonal.
        /// </summary>
        [DataMember()]
        private double _m1;
        [DataMember()]
        private double _m2;
        [DataMember()]
        private double _m3;
        [DataMember()]
        private double _mRef;
        /// <summary>
        /// Post gain in dB; QUpdate stores the new value here after shifting the curve, and
        /// centerY0Update/centerY1Update lift points by it.
        /// </summary>
        [DataMember()]
        private double _q;
        [DataMember()]
        private double _q1;
        [DataMember()]
        private double _q2;
        [DataMember()]
        private double _q3;
        /// <summary>
        /// Three-element array reused by DrawPolyline for points 0, 1 and 2.
        /// </summary>
        private Point[] _points;

        public bool IsInitialized
        {
            get
            {
                return _isInitialized;
            }
            set
            {
                if (_isInitialized != value)
                {
                    _isInitialized = value;
                }
            }
        }
        /// <summary>
        /// Clamped to [X0Min, CenterX1]; the upper clamp runs last, so it wins if the bounds cross.
        /// Equal assignments return early without clamping or notifying.
        /// </summary>
        public double CenterX0
        {
            get
            {
                return _centerX0;
            }
            set
            {
                if (_centerX0 != value)
                {
                    if (value < _x0Min)
                        value = _x0Min;
                    if (value > (_centerX1 - 0))
                        value = _centerX1 - 0;

                    _centerX0 = value;

                    _p0dB = PointTodB(_centerX0, _centerY0, _width, _height);

                    OnPropertyChanged("CenterX0");
                }
            }
        }
        /// <summary>
        /// The lower pixel bound is CenterY1, so point 0 can never sit above point 1 on screen.
        /// </summary>
        public double CenterY0
        {
            get
            {
                return _centerY0;
            }
            set
            {
                if (_centerY0 != value)
                {
                    if (value < (_centerY1 + 0))
                        value = (_centerY1 + 0);
                    if (value > _y0Max)
                        value = _y0Max;

                    _centerY0 = value;

                    _p0dB = PointTodB(_centerX0, _centerY0, _width, _height);

                    OnPropertyChanged("CenterY0");
                }
            }
        }
        /// <summary>
        /// Clamped to [CenterX0, Width], so point 1 stays right of point 0 and on the canvas.
        /// </summary>
        public double CenterX1
        {
            get
            {
                return _centerX1;
            }
            set
            {
                if (_centerX1 != value)
                {
                    if (value < (_centerX0 + 0))
                        value = (_centerX0 + 0);
                    if (value > _width)
                        value = _width;

                    _centerX1 = value;

                    _p1dB = PointTodB(_centerX1, _centerY1, _width, _height);

                    OnPropertyChanged("CenterX1");
                }
            }
        }
        /// <summary>
        /// While CenterY0 holds the constructor's 0, Y1Max is the lower-screen limit; otherwise
        /// point 1 may not drop below point 0.
        /// </summary>
        public double CenterY1
        {
            get
            {
                return _centerY1;
            }
            set
            {
                if (_centerY1 != value)
                {
                    if (value < _y1Min)
                        value = _y1Min;
                    if (_centerY0 == 0)
                    {
                        if (value > _y1Max)
                            value = _y1Max;
                    }
                    else
                    {
                        if (value > (_centerY0 - 0))
                            value = (_centerY0 - 0);
                    }

                    _centerY1 = value;

                    _p1dB = PointTodB(_centerX1, _centerY1, _width, _height);

                    OnPropertyChanged("CenterY1");
                }
            }
        }
        /// <summary>
        /// Kept on the canvas horizontally; InitPoints puts it at the pixel of DBXmax.
        /// </summary>
        public double CenterX2
        {
            get
            {
                return _centerX2;
            }
            set
            {
                if (_centerX2 != value)
                {
                    if (value < 0)
                        value = 0;
                    if (value > _width)
                        value = _width;

                    _centerX2 = value;

                    _p2dB = PointTodB(_centerX2, _centerY2, _width, _height);

                    OnPropertyChanged("CenterX2");
                }
            }
        }
        /// <summary>
        /// Clamped to [Y2Min, Y2Max]; P2Update sets Y2Max so the segment from point 1 is at least
        /// as steep as a RatioMax slope allows.
        /// </summary>
        public double CenterY2
        {
            get
            {
                return _centerY2;
            }
            set
            {
                if (_centerY2 != value)
                {
                    if (value < _y2Min)
                        value = _y2Min;
                    if (value > _y2Max)
                        value = _y2Max;

                    _centerY2 = value;

                    _p2dB = PointTodB(_centerX2, _centerY2, _width, _height);

                    OnPropertyChanged("CenterY2");
                }
            }
        }
        /// <summary>
        /// Clamped to [X3Min, X3Max]; P3Update sets X3Max from RatioMax.
        /// </summary>
        public double CenterX3
        {
            get
            {
                return _centerX3;
            }
            set
            {
                if (_centerX3 != value)
                {
                    if (value < _x3Min)
                        value = _x3Min;
                    if (value > _x3Max)
                        value = _x3Max;

                    _centerX3 = value;

                    _p3dB = PointTodB(_centerX3, _centerY3, _width, _height);

                    OnPropertyChanged("CenterX3");
                }
            }
        }
        /// <summary>
        /// Kept on the canvas vertically; InitPoints puts it at the pixel of DBYmin, the bottom
        /// edge.
        /// </summary>
        public double CenterY3
        {
            get
            {
                return _centerY3;
            }
            set
            {
                if (_centerY3 != value)
                {
                    if (value < 0)
                        value = 0;
                    if (value > _height)
                        value = _height;

                    _centerY3 = value;

                    _p3dB = PointTodB(_centerX3, _centerY3, _width, _height);

                    OnPropertyChanged("CenterY3");
                }
            }
        }
        /// <summary>
        /// Plain store; the conversions read the new value from the next call on.
        /// </summary>
        public double Width
        {
            get
            {
                return _width;
            }
            set
            {
                if (value != _width)
                    _width = value;
            }
        }
        public double Height
        {
            get
            {
                return _height;
            }
            set
            {
                if (_height != value)
                    _height = value;
            }
        }

        /// <summary>
        /// Clamps each coordinate into the dB window. The centre setters write _p0dB directly, so
        /// this clamp only applies to outside assignments; the same holds for P1dB–P3dB.
        /// </summary>
        public Point P0dB
        {
            get
            {
                return _p0dB;
            }
            set
            {
                if (_p0dB != value)
                {
                    if (value.X > DBXmax)
                        value.X = DBXmax;
                    if (value.Y > DBYmax)
                        value.Y = DBYmax;
                    if (value.X < DBXmin)
                        value.X = DBXmin;
                    if (value.Y < DBYmin)
                        value.Y = DBYmin;
                    _p0dB = value;
                }
            }
        }
        public Point P1dB
        {
            get
            {
                return _p1dB;
            }
            set
            {
                if (_p1dB != value)
                {
                    if (value.X > DBXmax)
                        value.X = DBXmax;
                    if (value.Y > DBYmax)
                        value.Y = DBYmax;
                    if (value.X < DBXmin)
                        value.X = DBXmin;
                    if (value.Y < DBYmin)
                        value.Y = DBYmin;
                    _p1dB = value;
                }
            }
        }
        public Point P2dB
        {
            get
            {
                return _p2dB;
            }
            set
            {
                if (_p2dB != value)
                {
                    if (value.X > DBXmax)
                        value.X = DBXmax;
                    if (value.Y > DBYmax)
                        value.Y = DBYmax;
                    if (value.X < DBXmin)
                        value.X = DBXmin;
                    if (value.Y < DBYmin)
                        value.Y = DBYmin;
                    _p2dB = value;
                }
            }
        }
        public Point P3dB
        {
            get
            {
                return _p3dB;
            }
            set
            {
                if (_p3dB != value)
                {
                    if (value.X > DBXmax)
                        value.X = DBXmax;
                    if (value.Y > DBYmax)
                        value.Y = DBYmax;
                    if (value.X < DBXmin)
                        value.X = DBXmin;
                    if (value.Y < DBYmin)
                        value.Y = DBYmin;
                    _p3dB = value;
                }
            }
        }
        /// <summary>
        /// Plain stored bounds; the centre setters read these fields when clamping.
        /// </summary>
        public double Y1Min
        {
            get
            {
                return _y1Min;
            }
            set
            {
                if (_y1Min != value)
                    _y1Min = value;
            }
        }
        public double Y1Max
        {
            get
            {
                return _y1Max;
            }
            set
            {
                if (_y1Max != value)
                    _y1Max = value;
            }
        }
        public double X1Min
        {
            get
            {
                return _x1Min;
            }
            set
            {
                if (_x1Min != value)
                    _x1Min = value;
            }
        }
        public double X1Max
        {
            get
            {
                return _x1Max;
            }
            set
            {
                if (_x1Max != value)
                    _x1Max = value;
            }
        }
        public double Y0Min
        {
            get
            {
                return _y0Min;
            }
            set
            {
                if (_y0Min != value)
                    _y0Min = value;
            }
        }
        public double Y0Max
        {
            get
            {
                return _y0Max;
            }
            set
            {
                if (_y0Max != value)
                    _y0Max = value;
            }
        }
        public double X0Min
        {
            get
            {
                return _x0Min;
            }
            set
            {
                if (_x0Min != value)
                    _x0Min = value;
            }
        }
        public double X0Max
        {
            get
            {
                return _x0Max;
            }
            set
            {
                if (_x0Max != value)
                    _x0Max = value;
            }
        }
        public double Y2Min
        {
            get
            {
                return _y2Min;
            }
            set
            {
                if (_y2Min != value)
                    _y2Min = value;
            }
        }
        public double Y2Max
        {
            get
            {
                return _y2Max;
            }
            set
            {
                if (_y2Max != value)
                    _y2Max = value;
            }
        }
        public double X3Min
        {
            get
            {
                return _x3Min;
            }
            set
            {
                if (_x3Min != value)
                    _x3Min = value;
            }
        }
        public double X3Max
        {
            get
            {
                return _x3Max;
            }
            set
            {
                if (_x3Max != value)
                    _x3Max = value;
            }
        }

        public double RatioMin
        {
            get
            {
                return _ratioMin;
            }
            set
            {
                if (_ratioMin != value)
                    _ratioMin = value;
            }
        }
        /// <summary>
        /// RatioMax divides in P2Update, P3Update and UpdatePoints; because these are doubles, a
        /// value of 0 gives infinite bounds rather than an exception.
        /// </summary>
        public double RatioMax
        {
            get
            {
                return _ratioMax;
            }
            set
            {
                if (_ratioMax != value)
                    _ratioMax = value;
            }
        }

        public float DBXmin
        {
            get
            {
                return _dBxmin;
            }
            set
            {
                if (_dBxmin != value)
                    _dBxmin = value;
            }
        }
        public double DBYmin
        {
            get
            {
                return _dBymin;
            }
            set
            {
                if (_dBymin != value)
                    _dBymin = value;
            }
        }
        public double DBXmax
        {
            get
            {
                return _dBxmax;
            }
            set
            {
                if (_dBxmax != value)
                    _dBxmax = value;
            }
        }
        public double DBYmax
        {
            get
            {
                return _dBymax;
            }
            set
            {
                if (_dBymax != value)
                    _dBymax = value;
            }
        }
        public double XTick
        {
            get
            {
                return _xTick;
            }
            set
            {
                if (_xTick != value)
                    _xTick = value;
            }
        }
        public double YTick
        {
            get
            {
                return _yTick;
            }
            set
            {
                if (_yTick != value)
                    _yTick = value;
            }
        }

        /// <summary>
        /// The slope setters raise no notification; m2Update and m3Update raise "m2" and "m3"
        /// themselves.
        /// </summary>
        public double m1
        {
            get
            {
                return _m1;
            }
            set
            {
                if (_m1 != value)
                    _m1 = value;
            }
        }
        public double m2
        {
            get
            {
                return _m2;
            }
            set
            {
                if (_m2 != value)
                    _m2 = value;
            }
        }
        public double m3
        {
            get
            {
                return _m3;
            }
            set
            {
                if (_m3 != value)
                    _m3 = value;
            }
        }
        public double mRef
        {
            get
            {
                return _mRef;
            }
            set
            {
                if (_mRef != value)
                    _mRef = value;
            }
        }
        public double q
        {
            get
            {
                return _q;
            }
            set
            {
                if (_q != value)
                    _q = value;
            }
        }
        public double q1
        {
            get
            {
                return _q1;
            }
            set
            {
                if (_q1 != value)
                    _q1 = value;
            }
        }
        public double q2
        {
            get
            {
                return _q2;
            }
            set
            {
                if (_q2 != value)
                    _q2 = value;
            }
        }
        public double q3
        {
            get
            {
                return _q3;
            }
            set
            {
                if (_q3 != value)
                    _q3 = value;
            }
        }

        /// <summary>
        /// Returns the same array instance each time; DrawPolyline refills it in place before
        /// raising "ComPoints".
        /// </summary>
        public Point[] ComPoints
        {
            get
            {
                return _points;
            }
            set
            {
                if (_points != value)
                    _points = value;
            }
        }

        /// <summary>
        /// Slopes start at 1 and all positions and bounds at 0. InitPoints divides by Width and
        /// maps through the dB ranges, so Width, Height and those ranges need values before it
        /// runs.
        /// </summary>
        public AC26NCompressorGraphViewModel(CompressorViewModel cmpVm)
        {
            _cmpVm = cmpVm;
            _centerX0 = 0;
            _centerY0 = 0;
            _centerX1 = 0;
            _centerY1 = 0;
            _centerX2 = 0;
            _centerY2 = 0;
            _centerX3 = 0;
            _centerY3 = 0;
            _x1Min = 0;
            _y1Min = 0;
            _x1Max = 0;
            _y1Max = 0;
            _x0Min = 0;
            _y0Min = 0;
            _x0Max = 0;
            _y0Max = 0;
            _y2Min = 0;
            _y2Max = 0;
            _x3Min = 0;
            _x3Max = 0;
            m1 = 1;
            m2 = 1;
            m3 = 1;
            q1 = 0;
            q2 = 0;
            q3 = 0;
            q = 0;
            _isInitialized = false;

            _points = new Point[3];
        }
        /// <summary>
        /// Routes each drag by thumb name. The sender is expected to be a Thumb: "as" yields null
        /// otherwise, and reading Name then throws.
        /// </summary>
        public override void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            Thumb tb = sender as Thumb;
            switch (tb.Name)
            {
                case "ThresholdThumb":
                    // A threshold drag redraws only when point 1's x actually moved; clamping can
                    // absorb the whole offset. P2Update then re-places point 2 so the right-hand
                    // slope stays m2 from the new point 1.
                    if (P1UpdateByDrag(e.HorizontalChange))
                    {
                        P2Update();
                        DrawPolyline();
                    }
                    break;
                case "RatioThumb":
                    // The ratio thumb uses vertical movement, moving point 2 up or down.
                    m2Update(e.VerticalChange, 0);
                    DrawPolyline();
                    break;
                case "ThresholdThumb2":
                    // The second threshold moves point 0, and P3Update re-places point 3 to keep
                    // slope m3.
                    if (P0UpdateByDrag(e.HorizontalChange))
                    {
                        P3Update();
                        DrawPolyline();
                    }
                    break;
                case "RatioThumb2":
                    // The second ratio thumb uses horizontal movement, sliding point 3 along the
                    // bottom.
                    m3Update(e.HorizontalChange, 0);
                    DrawPolyline();
                    break;
                default:
                    break;
            }
            // The base handler runs after the points are updated.
            base.Thumb_DragDelta(sender, e);
        }

        /// <summary>
        /// Only points 0, 1 and 2 go into the polyline; point 3 is kept apart.
        /// </summary>
        public void DrawPolyline()
        {
            _points[0] = new Point(_centerX0, _centerY0);
            _points[1] = new Point(_centerX1, _centerY1);
            _points[2] = new Point(_centerX2, _centerY2);

            OnPropertyChanged("ComPoints");
        }

        /// <summary>
        /// The parameters shadow the fields, so the passed width is used while the dB range comes
        /// from fields. With a -60..0 dB range and width 300, -20 dB maps to 40*300/60 = 200 px.
        /// </summary>
        public double dBToPointX(float dBX, double _width, double _height)
        {
            return (((dBX - _dBxmin) * _width) / (_dBxmax - _dBxmin));
        }

        /// <summary>
        /// Y is flipped so higher dB is higher on screen. With range -60..0 and height 300, -20 dB
        /// maps to 300 - 200 = 100 px.
        /// </summary>
        public double dBToPointY(float dBY, double _width, double _height)
        {
            return _height - (((dBY - _dBymin) * _height) / (_dBymax - _dBymin));
        }

        public Point dBToPoint(Point pt, double _width, double _height)
        {
            return new Point()
            {
                X = this.dBToPointX((float)pt.X, _width, _height),
                Y = this.dBToPointY((float)pt.Y, _width, _height)
            };
        }

        /// <summary>
        /// Inverse of dBToPointX, narrowed to float. With the same numbers, 200 px gives -60 +
        /// 200*60/300 = -20 dB.
        /// </summary>
        public float PointTodBX(double pointX, double _width, double _height)
        {
            return (float)(_dBxmin + (pointX * (_dBxmax - _dBxmin)) / _width);
        }

        /// <summary>
        /// 100 px gives 0 - 100*60/300 = -20 dB, undoing dBToPointY.
        /// </summary>
        public float PointTodBY(double pointY, double _width, double _height)
        {
            return (float)(_dBymax - (pointY * (_dBymax - _dBymin)) / _height);
        }

        public Point PointTodB(double x, double y, double _width, double _height)
        {
            return new Point()
            {
                X = PointTodBX(x, _width, _height),
                Y = PointTodBY(y, _width, _height),
            };
        }

        /// <summary>
        /// Places the points in dependency order: point 1, then point 2 from it, then point 0,
        /// which is clamped against point 1, then point 3 from point 0, and finally the post-gain
        /// shift.
        /// </summary>
        public void InitPoints()
        {
            _cmpVm.DisableSend = true;
            // All three slopes start on the canvas diagonal, so before the ratios apply, output
            // equals input.
            this.mRef = this.Height / this.Width;
            this.m1 = this.mRef;
            this.m2 = this.mRef;
            this.m3 = this.mRef;
            this.X1Min = 0;
            this.Y1Min = 0;
            this.Y1Max = this.Height;
            CenterX1 = dBToPointX(_cmpVm.CMPthreshold, this.Width, this.Height);
            // Point 1 is put on the diagonal at the threshold's x; CenterY0 is still 0 here, so
            // Y1Max = Height bounds it.
            CenterY1 = this.Height - this.CenterX1 * this.m2;
            this.Y2Min = 0;
            // m2 = m1/ratio. For example, on a 300x300 canvas with point 1 at (200,100) and a
            // ratio of 4, m2 = 0.25 and point 2's Y becomes 100 - 100*0.25 = 75.
            m2Update(_cmpVm.CMPratio, 1);
            // The x is set after P2Update, which already computed Y as if point 2 were at the
            // right edge.
            this.CenterX2 = this.dBToPointX((float)this.DBXmax, this.Width, this.Height);
            this.X0Min = 0d;
            this.Y0Min = 0d;
            this.Y0Max = this.Height;
            CenterX0 = dBToPointX(_cmpVm.CMPthreshold2, this.Width, this.Height);
            // Point 0 lands on the same diagonal; its setter clamps it to lie no higher than point
            // 1.
            CenterY0 = this.Height - this.CenterX0 * this.m1;
            this.X3Min = 0;
            // m3 = m1*ratio2. With point 0 at (100,200), height 300 and a ratio2 of 2, point 3's x
            // is 100 - 100/2 = 50.
            m3Update(_cmpVm.CMPratio2, 1);
            this.CenterY3 = this.dBToPointY((float)this.DBYmin, this.Width, this.Height);
            this.IsInitialized = true;
            // Applies the post gain as a shift from 0 dB; IsInitialized is set just before this
            // call.
            QUpdate(_cmpVm.CMPPostGain, 0);
            _cmpVm.DisableSend = false;
        }

        /// <summary>
        /// Rebuilds pixel positions and bounds from the stored dB points for the current canvas and
        /// dB ranges, then derives the slopes from the results.
        /// </summary>
        public void UpdatePoints()
        {
            Point pt;
            pt = new Point();
            // Pixel y of the level q. With range -60..0, height 300 and q = -12, the offset is
            // 12*300/60 = 60.
            double dBYoffset = (this.DBYmax - this.q) * this.Height / (this.DBYmax - this.DBYmin);
            //center 1
            this.X1Min = 0d;
            this.Y1Min = dBYoffset;
            // X1Min is 0 just above, so this is always Height.
            this.Y1Max = this.Height - this.mRef * this.X1Min;
            // Fields are written directly, so the clamps in the setters are skipped here.
            pt = this.dBToPoint(this.P1dB, this.Width, this.Height);
            this._centerX1 = pt.X;
            this._centerY1 = pt.Y;
            OnPropertyChanged("CenterX1");
            OnPropertyChanged("CenterY1");
            //center 0
            this.X0Min = 0d;
            this.Y0Min = dBYoffset;
            this.Y0Max = this.Height - this.mRef * this.X0Min;
            pt = this.dBToPoint(this.P0dB, this.Width, this.Height);
            this._centerX0 = pt.X;
            this._centerY0 = pt.Y;
            OnPropertyChanged("CenterX0");
            OnPropertyChanged("CenterY0");
            //center 2
            this.Y2Min = dBYoffset;
            // Depends on CenterY1 and CenterX1 just rebuilt, so center 1 has to come first.
            this.Y2Max = this.CenterY1 - this.mRef * (this.Width - this.CenterX1) / this.RatioMax;
            pt = this.dBToPoint(this.P2dB, this.Width, this.Height);
            this._centerX2 = pt.X;
            this._centerY2 = pt.Y;
            OnPropertyChanged("CenterX2");
            OnPropertyChanged("CenterY2");
            //center 3
            this.X3Min = 0d;
            // Depends on point 0 just rebuilt; this is the same formula as in P3Update.
            X3Max = this.CenterX0 - (this.Height - this.CenterY0) / this.mRef / this.RatioMax;
            pt = this.dBToPoint(this.P3dB, this.Width, this.Height);
            this._centerX3 = pt.X;
            this._centerY3 = pt.Y;
            OnPropertyChanged("CenterX3");
            OnPropertyChanged("CenterY3");

            // Slopes come from the rebuilt points; where two x values coincide, the double
            // division yields infinity or NaN instead of throwing.
            this.m3 = (this.CenterY3 - this.CenterY0) / (this.CenterX0 - this.CenterX3);
            this.m1 = (this.CenterY0 - this.CenterY1) / (this.CenterX1 - this.CenterX0);
            this.m2 = (this.CenterY1 - this.CenterY2) / (this.CenterX2 - this.CenterX1);
        }

        /// <summary>
        /// Same mapping as PointTodBX, but it uses the width field and returns a double.
        /// </summary>
        public double XCoordTransform(double value)
        {
            return (_dBxmin + (value * (_dBxmax - _dBxmin)) / _width);
        }

        /// <summary>
        /// Shifts the curve by the gain change converted to pixels. With range 60 dB, height 300,
        /// new = 6 and old = 0, diffDBY is 30 and the points rise 30 px.
        /// </summary>
        public void QUpdate(double newVal, double oldVal)
        {
            double diffDBY = (newVal - oldVal) * _height / (_dBymax - _dBymin);
            // CenterY0 may not rise above CenterY1, and CenterY1 may not drop below CenterY0. So
            // for an upward shift point 1 moves first, and for a downward shift point 0 moves
            // first; the other order would clamp the leading point at its partner's old position.
            if (diffDBY > 0)
                this.CenterY1 -= diffDBY;
            this.CenterY0 -= diffDBY;
            if (diffDBY <= 0)
                this.CenterY1 -= diffDBY;
            // The bounds move by the same amount, so later clamps follow the shifted curve.
            this.Y1Max -= diffDBY;
            this.Y1Min -= diffDBY;
            this.Y2Max -= diffDBY;
            this.Y2Min -= diffDBY;
            // CenterY2 moves after Y2Min and Y2Max, so it is clamped against the shifted bounds.
            this.CenterY2 -= diffDBY;

            q = newVal;
            DrawPolyline();
        }

        /// <summary>
        /// dir 1 takes a ratio value, while any other dir treats the argument as a vertical drag
        /// offset.
        /// </summary>
        public void m2Update(double ratioValue, int dir)
        {
            if (dir == 1)
            {
                // A ratio of 4 with m1 = 1 gives m2 = 0.25, a right-hand segment a quarter as
                // steep.
                this.m2 = this.m1 / ratioValue;
                this.P2Update();
                OnPropertyChanged("m2");
            }
            else
            {
                // In the drag path, m2 is measured from the current points before point 2 moves by
                // the offset; the guard skips the division when both points share an x.
                if (_centerX1 != _centerX2)
                {
                    this.m2 = (_centerY1 - _centerY2) / (_centerX2 - _centerX1);
                    P2UpdateByDrag(ratioValue);
                    OnPropertyChanged("m2");
                }
            }
        }

        public void m3Update(double ratioValue2, int dir)
        {
            if (dir == 1)
            {
                // The lower segment gets steeper as ratio2 grows: m1 = 1 with ratio2 = 2 gives m3
                // = 2.
                m3 = m1 * ratioValue2;
                P3Update();
                OnPropertyChanged("m3");
            }
            else
            {
                // Same pattern as m2Update: the slope is measured from the current points, then
                // point 3 moves by the horizontal offset.
                if (_centerX0 != _centerX3)
                {
                    m3 = (_centerY3 - _centerY0) / (_centerX0 - _centerX3);
                    P3UpdateByDrag(ratioValue2);
                    OnPropertyChanged("m3");
                }
            }
        }

        /// <summary>
        /// Y2Max is the y that slope m1/RatioMax reaches at the right edge. With point 1 at
        /// (200,100), width 300, m1 = 1 and RatioMax = 20, it is 95; point 2 is then placed with
        /// slope m2 and clamped to that limit.
        /// </summary>
        public void P2Update()
        {
            this._y2Max = this._centerY1 - (this._width - this._centerX1) * this.m1 / this.RatioMax;
            this.CenterY2 = this._centerY1 - (this._width - this._centerX1) * this.m2;
        }

        public void P2UpdateByDrag(double yValue)
        {
            // The result is clamped to [Y2Min, Y2Max] by the setter.
            this.CenterY2 += yValue;
        }

        /// <summary>
        /// Converts dB to pixels the same way as dBToPointX; the return value reports whether x
        /// changed after clamping, and only then is y recomputed.
        /// </summary>
        public bool P0UpdateBySlider(float dBValue)
        {
            double oldVal = this.CenterX0;
            this.CenterX0 = (dBValue - _dBxmin) * _width / (_dBxmax - _dBxmin);
            // An unchanged x, such as a value held at a clamp limit, leaves y alone.
            if (oldVal == this.CenterX0)
                return false;
            this.centerY0Update();
            return true;
        }

        public bool P0UpdateByDrag(double xValue)
        {
            double oldVal = this.CenterX0;
            this.CenterX0 += xValue;
            if (oldVal == this.CenterX0)
                return false;
            this.centerY0Update();
            return true;
        }

        public bool P1UpdateBySlider(float dBValue)
        {
            double oldVal = this.CenterX1;
            this.CenterX1 = (dBValue - _dBxmin) * _width / (_dBxmax - _dBxmin);
            if (oldVal == this.CenterX1)
                return false;
            this.centerY1Update();
            return true;
        }

        public bool P1UpdateByDrag(double xValue)
        {
            double oldVal = this.CenterX1;
            this.CenterX1 += xValue;
            if (oldVal == this.CenterX1)
                return false;
            this.centerY1Update();
            return true;
        }
        /// <summary>
        /// Puts point 1 on the line of slope m1 from the bottom-left corner, lifted by q. With
        /// height 300, x = 200, m1 = 1, q = 6 and range 60, Y = 300 - 200 - 30 = 70.
        /// </summary>
        private void centerY1Update()
        {
            this.CenterY1 = this._height - this.CenterX1 * this.m1 - (this._q / (this._dBymax - this._dBymin) * this._height);
        }

        private void centerY0Update()
        {
            this.CenterY0 = this._height - this.CenterX0 * this.m1 - (this._q / (this._dBymax - this._dBymin) * this._height);
        }
        /// <summary>
        /// The setter clamps the result to [X3Min, X3Max].
        /// </summary>
        public void P3UpdateByDrag(double xValue)
        {
            this.CenterX3 += xValue;
        }

        /// <summary>
        /// Point 3 is where a line from point 0 with slope m3 meets the bottom edge. X3Max uses
        /// slope m1*RatioMax: with point 0 at (100,200), height 300, m1 = 1 and RatioMax = 20, the
        /// limit is 100 - 100/20 = 95.
        /// </summary>
        public void P3Update()
        {
            this._x3Max = this._centerX0 - (this._height - this._centerY0) / this.m1 / this.RatioMax;
            this.CenterX3 = this._centerX0 - (this._height - this._centerY0) / this.m3;
        }
        /// <summary>
        /// clone VM contents
        /// </summary>
        /// <param name="src"></param>
        public void CopyFrom(AC26NCompressorGraphViewModel src)
        {
            // Copies through the setters, so each value is clamped against this instance's own
            // bounds and neighbours at the moment it is assigned. CenterX0, for example, is
            // limited by this instance's current CenterX1 before that is copied. Only positions,
            // slopes and q are copied.
            CenterX0     = src.CenterX0;
            CenterY0     = src.CenterY0;
            CenterX1     = src.CenterX1;
            CenterY1     = src.CenterY1;
            CenterX2     = src.CenterX2;
            CenterY2     = src.CenterY2;
            CenterX3     = src.CenterX3;
            CenterY3     = src.CenterY3;
            m1           = src.m1;
            m2           = src.m2;
            m3           = src.m3;
            q            = src.q;
        }
    }
}
