/*
 * Implements a code-behind dial that rotates its PART_Dial element as the user drags the mouse
 * around the control's center. A left-button press captures the mouse, stores the pointer as a
 * vector from the center and raises StartDial. Each move during a drag measures the signed angle
 * between the last and current vectors, accumulates a scaled value clamped to MinValue..MaxValue,
 * adds the angle to Angle and raises Dial. Release or loss of capture raises EndDial. Setting
 * Angle triggers its property-changed callback, which replaces the dial's RotateTransform, and
 * when SnapToSnapAngle is true OnRender writes a text label beside each StepAngle step from
 * MinAngle up to MaxAngle.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace NorroVia.UserControls
{
    public partial class Rotary2View : UserControl
    {
        /// <summary>
        /// All three events bubble, so a parent can handle them for any Rotary2View inside it; Dial
        /// fires on every drag move, StartDial on press and EndDial when the drag ends.
        /// </summary>
        public static readonly RoutedEvent DialEvent = EventManager.RegisterRoutedEvent("Dial", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Rotary2View));
        public static readonly RoutedEvent StartDialEvent = EventManager.RegisterRoutedEvent("StartDial", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Rotary2View));
        public static readonly RoutedEvent EndDialEvent = EventManager.RegisterRoutedEvent("EndDial", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Rotary2View));

        public event RoutedEventHandler Dial
        {
            add { AddHandler(DialEvent, value); }
            remove { RemoveHandler(DialEvent, value); }
        }
        void RaiseDialEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(Rotary2View.DialEvent);
            RaiseEvent(newEventArgs);
        }

        public event RoutedEventHandler StartDial
        {
            add { AddHandler(StartDialEvent, value); }
            remove { RemoveHandler(StartDialEvent, value); }
        }
        void RaiseStartDialEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(Rotary2View.StartDialEvent);
            RaiseEvent(newEventArgs);
        }
        public event RoutedEventHandler EndDial
        {
            add { AddHandler(EndDialEvent, value); }
            remove { RemoveHandler(EndDialEvent, value); }
        }
        void RaiseEndDialEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(Rotary2View.EndDialEvent);
            RaiseEvent(newEventArgs);
        }

        /// <summary>
        /// True from an enabled left press until the drag ends; mouse moves rotate the dial only
        /// while it is set.
        /// </summary>
        private bool move = false;
        /// <summary>
        /// Length of startPoint, used as a divisor in the cosine; it is never left below 0.001, so
        /// the division stays finite.
        /// </summary>
        private Double startLen = 1;
        /// <summary>
        /// Angle at the last processed drag position; each move adds its own increment to this.
        /// </summary>
        public double startVal;
        /// <summary>
        /// Signed degrees turned between the last two drag positions, positive clockwise on screen;
        /// it is zeroed when the accumulated value reaches a limit.
        /// </summary>
        public double deltaAngle;
        /// <summary>
        /// Value units gained per degree turned: a 90 degree sweep at the default 0.004 adds 0.36
        /// to valoreAttuale.
        /// </summary>
        private double sensibility = 0.004;
        public double MinAngle { get; set; }
        public double MaxAngle { get; set; }
        public double StepAngle { get; set; }

        private double maxValue;
        public double MaxValue
        {
            get
            {
                return maxValue;
            }
            set
            {
                maxValue = value;
            }
        }

        private double minValue;
        public double MinValue
        {
            get
            {
                return minValue;
            }
            set
            {
                minValue = value;
            }
        }

        /// <summary>
        /// Value accumulated over drags and kept within minValue..maxValue; with both limits left
        /// at 0, every move is clamped and Angle stays put.
        /// </summary>
        public double valoreAttuale;
       
        public double Sensibility {
            get {
                return sensibility;
            }
            set {
                sensibility = value;
            }
        }

        /// <summary>
        /// Turns the pointer's travel around the center into an angle. The dot product of the
        /// previous and current center-relative vectors gives the unsigned angle, and the cross
        /// product gives its direction.
        /// </summary>
        private void Rotary2View_MouseMove(object sender, MouseEventArgs e)
        {
            if (move)
            {
                Point mPos = e.GetPosition(this);
                // Positions are made relative to the control's center so that angles are measured
                // around it.
                mPos.X -= ActualWidth / 2;
                mPos.Y -= ActualHeight / 2;

                double len = Math.Sqrt((mPos.X * mPos.X) + (mPos.Y * mPos.Y));
                // A pointer exactly on the center has no direction, so it is replaced by the unit
                // vector pointing right to keep the division below finite.
                if (len < 0.001)
                {
                    mPos.X = 1;
                    mPos.Y = 0;
                    len = Math.Sqrt((mPos.X * mPos.X) + (mPos.Y * mPos.Y));
                }
                // Rounding can push the ratio just past 1 or -1, where Math.Acos returns NaN, so
                // the ratio is clamped first.
                double cosA = ((mPos.X * startPoint.X) + (mPos.Y * startPoint.Y)) / (len * startLen);
                
                if (cosA > 1)
                {
                    cosA = 1;
                    deltaAngle = 0;
                }
                else if (cosA < -1)
                {
                    cosA = -1;
                    deltaAngle = 180;
                }
                else
                    deltaAngle = Math.Acos(cosA) / Math.PI * 180;

                // A NaN cosine, from a non-finite position, falls through both clamps and is
                // caught here.
                if (Double.IsNaN(deltaAngle))
                    deltaAngle = 0;

                // Screen y grows downward, so a negative cross product means clockwise travel.
                // Example: from (1,0) to (0,1) the cross product is -1, so deltaAngle stays +90,
                // matching the clockwise sense of a positive RotateTransform angle.
                double crossP = mPos.X * startPoint.Y - mPos.Y * startPoint.X;

                if (crossP > 0)
                    deltaAngle = -deltaAngle;

                valoreAttuale += deltaAngle * sensibility;

                // At a limit deltaAngle is zeroed, so the dial stops turning while the pointer
                // keeps moving past it.
                if (valoreAttuale >= maxValue)
                {
                    valoreAttuale = maxValue;
                    deltaAngle = 0;
                }
                if (valoreAttuale <= minValue)
                {
                    valoreAttuale = minValue;
                    deltaAngle = 0;
                }
              
                // Setting Angle runs ThetaChanged, which rotates the dial, before Dial is raised,
                // so handlers see the new angle.
                Angle = startVal + deltaAngle;

                RaiseDialEvent();

                // The current position becomes the reference for the next move. Each move
                // therefore measures only its own increment, and a full circle can be swept
                // without the cosine wrapping.
                startPoint = mPos;
                startVal = Angle;

                startLen = Math.Sqrt((startPoint.X * startPoint.X) + (startPoint.Y * startPoint.Y));
                if (startLen < 0.001)
                {
                    this.startPoint.X = 1;
                    this.startPoint.Y = 0;
                    startLen = Math.Sqrt((startPoint.X * startPoint.X) + (startPoint.Y * startPoint.Y));
                }

            }
        }
        /// <summary>
        /// Linear drag mapping in which travel to the right plus upward travel become degrees. With
        /// SnapValues filled, the travel is scaled by StepAngle/4 and the result snapped to the
        /// nearest step in MinAngle..MaxAngle (MaxAngle excluded). Example: startVal 0, StepAngle
        /// 30 and 10 px to the right give 75, which ties between 60 and 90; it takes 60, because
        /// only a strictly smaller difference replaces the first match.
        /// </summary>
        private void Rotary2View_MouseMove_prev(object sender, MouseEventArgs e)
        {
            if (move)
            {
                Point mPos = e.GetPosition(this);
                double delta = (mPos.X - startPoint.X) + (-mPos.Y + startPoint.Y);
                double newAngle = this.startVal + delta;

                if (SnapValues.Count > 0)
                {
                    newAngle = this.startVal + delta * StepAngle / 4;
                    
                    double minDelta = 360;
                    double value = 0;
                    // StepAngle must be positive for this loop to end.
                    for (double angle = MinAngle; angle < MaxAngle; angle += StepAngle)
                    {
                        double Tdelta = Math.Abs(newAngle - angle);
                        if (Tdelta < minDelta)
                        {
                            minDelta = Tdelta;
                            value = angle;
                        }
                    }
                    newAngle = value;
                }
                Angle = newAngle;
            }
        }

        /// <summary>
        /// Labels drawn by OnRender, one string per step, in order; when the collection is empty,
        /// the step angle itself is printed.
        /// </summary>
        public StringCollection SnapValues
        {
            get
            {
                return this._snapValues;
            }
            set
            {
                this._snapValues = value;
            }
        }

        public double Angle
        {
            get
            {
                return (double)GetValue(AngleProperty);
            }
            set
            {
                SetValue(AngleProperty, value);
            }
        }

        public bool SnapToSnapAngle
        {
            get
            {
                return (bool)GetValue(SnapToSnapAngleProperty);
            }
            set
            {
                SetValue(SnapToSnapAngleProperty, value);
            }
        }

        /// <summary>
        /// ThetaChanged rotates the dial whenever Angle changes, whether by dragging or by a
        /// binding.
        /// </summary>
        public static readonly DependencyProperty AngleProperty = DependencyProperty.Register("Angle", typeof(double), typeof(Rotary2View), new FrameworkPropertyMetadata((double)0, new PropertyChangedCallback(ThetaChanged)));
        /// <summary>
        /// Turns the step labels in OnRender on; the drag handling does not read it.
        /// </summary>
        public static readonly DependencyProperty SnapToSnapAngleProperty = DependencyProperty.Register("SnapToSnapAngle", typeof(bool), typeof(Rotary2View), new FrameworkPropertyMetadata(false));

        private StringCollection _snapValues = new StringCollection();

        /// <summary>
        /// The PART_Dial element, which is rotated about its center.
        /// </summary>
        private FrameworkElement _dial;

        private Point startPoint;

        /// <summary>
        /// The rotation origin is set to the element's middle, so every RotateTransform from
        /// ThetaChanged turns the dial about its center.
        /// </summary>
        public Rotary2View()
        {
            InitializeComponent();
            _dial = PART_Dial;
            _dial.RenderTransformOrigin = new Point(0.5, 0.5);
            MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.dial_MouseLeftButtonDown);
            MouseMove += new System.Windows.Input.MouseEventHandler(Rotary2View_MouseMove);
        }

        /// <summary>
        /// Builds a new RotateTransform on each change; changes made before the constructor assigns
        /// _dial are ignored.
        /// </summary>
        private static void ThetaChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Rotary2View ctrl = d as Rotary2View;
            if (ctrl != null && ctrl._dial != null)
            {
                ctrl._dial.RenderTransform = new RotateTransform((double)e.NewValue, 0.5, 0.5);
            }
        }

        /// <summary>
        /// Pixels subtracted from the label circle's size in OnRender and added to the arranged
        /// size.
        /// </summary>
        private int margin;
        /// <summary>
        /// Capturing the mouse keeps moves and the release coming to this control even when the
        /// pointer leaves it, and marking the event handled stops it from bubbling further. The
        /// press position becomes the first reference vector, with the same center guard as in the
        /// move handler.
        /// </summary>
        private void dial_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (IsEnabled)
            {
                this.CaptureMouse();
                e.Handled = true;
                this.startPoint = e.GetPosition(this);
                startVal = this.Angle;
                move = true;
                startPoint.X -= ActualWidth / 2;
                startPoint.Y -= ActualHeight / 2;
                startLen = Math.Sqrt((startPoint.X * startPoint.X) + (startPoint.Y * startPoint.Y));

                if (startLen < 0.001)
                {
                    startPoint.X = 1;
                    startPoint.Y = 0;
                    startLen = Math.Sqrt((startPoint.X * startPoint.X) + (startPoint.Y * startPoint.Y));
                }

                RaiseStartDialEvent();
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);

            // Only a drag that holds the capture ends here. move is cleared before the release, so
            // OnLostMouseCapture, which the release reaches, does not raise EndDial a second time.
            if (IsEnabled && IsMouseCaptured)
            {
                move = false;
                this.ReleaseMouseCapture();
                RaiseEndDialEvent();
            }
        }

        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);

            // A capture lost before the button is released still ends the drag.
            if (move)
            {
                move = false;
                RaiseEndDialEvent();
            }
        }

        /// <summary>
        /// Converts a dial angle (zero at the top, growing clockwise) into a math angle (zero at
        /// the right, growing counterclockwise): 0 becomes 90 (top) and 90 becomes 0 (right).
        /// </summary>
        private double AngleConvert(double start)
        {
            return 90 - start;
        }

        /// <summary>
        /// Places each label just outside the dial, on a circle whose radius is half the width plus
        /// 2, starting at MinAngle.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            if (SnapToSnapAngle)
            {
                double angle = MinAngle;
                int snapIndex = 0;
                double actualWidth = this.ActualWidth - margin;
                double actualHeight = this.ActualHeight - margin;
                for (; angle < MaxAngle; angle += StepAngle)
                {
                    double realAngle = AngleConvert(angle);
                    double  cos = Math.Cos(Math.PI / 180 * realAngle) * (actualWidth / 2 + 2);
                    double  sin = Math.Sin(Math.PI / 180 * realAngle) * (actualWidth / 2 + 2);
                    double x = (actualWidth / 2) + cos;
                    double y = (actualHeight / 2)- sin;

                    string snapValue;
                    snapValue = SnapValues.Count > 0 ? SnapValues[snapIndex++] : angle.ToString();

                    FormattedText text = new FormattedText(snapValue,
                        System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                        new Typeface("Verdana"), 8, this.Foreground);

                    // Labels on the left half are shifted left by their width, so they end at the
                    // circle instead of running over the dial; every label is centered vertically
                    // on its point.
                    if (cos < 0)
                        x -= text.WidthIncludingTrailingWhitespace;
                    y-= text.Height/2;

                    drawingContext.DrawText(text, new Point(x, y));
                }
            }
        }

        protected override Size MeasureOverride(Size constraint)
        {
            return base.MeasureOverride(constraint);
        }
        /// <summary>
        /// Adds margin to both arranged dimensions.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            Size s = base.ArrangeOverride(arrangeBounds);
            s.Height += margin;
            s.Width += margin;
            return s;
        }
    }
}
