/*
 * Rotary knob that turns a dial part as the user drags the mouse and draws optional labels around
 * it. Mouse-down captures the mouse and records the start point and angle. Each move then turns
 * the drag distance into a new Angle, snapped to the step grid when SnapValues has entries. The
 * Angle property callback rotates the dial, and mouse-up releases capture and ends the drag.
 * OnRender draws one label per step between MinAngle and MaxAngle when SnapToSnapAngle is set.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace NorroVia.UserControls
{
    /// <summary>
    /// Logique d'interaction pour MyRotaryView.xaml
    /// </summary>
    public partial class MyRotaryView : UserControl
    {

        /// <summary>
        /// The default is cast to double because the metadata default must match the registered
        /// type exactly. ThetaChanged runs on each change to apply the rotation.
        /// </summary>
        public static readonly DependencyProperty AngleProperty = DependencyProperty.Register("Angle", typeof(double), typeof(MyRotaryView), new FrameworkPropertyMetadata((double)0, ThetaChanged));
        /// <summary>
        /// Only turns label drawing on or off in OnRender; snapping while dragging depends on
        /// SnapValues instead.
        /// </summary>
        public static readonly DependencyProperty SnapToSnapAngleProperty = DependencyProperty.Register("SnapToSnapAngle", typeof(bool), typeof(MyRotaryView), new FrameworkPropertyMetadata(false));
        /// <summary>
        /// Labels shown at each step; a non-empty collection also makes dragging snap.
        /// </summary>
        private StringCollection _snapValues = new StringCollection();
        /// <summary>
        /// True between a left-button press on an enabled control and the release that frees the
        /// capture; mouse moves are ignored otherwise.
        /// </summary>
        private bool move;
        /// <summary>
        /// Angle at the moment the drag began; each move adds the total drag offset to it instead
        /// of adding to the previous move.
        /// </summary>
        private double startVal;
        private FrameworkElement _dial;
        private Point startPoint;
        private int margin;
        #region Constructor
        //--------------------------------------------------------------------------------------------
        /// <summary>
        /// Initialize an instance of the UserControl.
        /// </summary>
        public MyRotaryView()
        {
            InitializeComponent();

            // The dial is rotated about its own center through RenderTransformOrigin.
            _dial = PART_Dial;
            _dial.RenderTransformOrigin = new Point(0.5, 0.5);

            MouseLeftButtonDown += new MouseButtonEventHandler(dial_MouseLeftButtonDown);
            MouseMove += new MouseEventHandler(MyRotaryView_MouseMove);
        }
        #endregion Constructor

        #region Public Methods
        //--------------------------------------------------------------------------------------------
        /// <summary>
        /// Gets or Sets the MinAngle.
        /// </summary>
        public double MinAngle { get; set; }

        /// <summary>
        /// Gets or Sets the MaxAngle.
        /// </summary>
        public double MaxAngle { get; set; }

        /// <summary>
        /// Gets or Sets the StepAngle.
        /// </summary>
        public double StepAngle { get; set; }
        #endregion Public Methods

        #region Private Methods
        //--------------------------------------------------------------------------------------------
        private void MyRotaryView_MouseMove(object sender, MouseEventArgs e)
        {
            // Plain CLR properties, unlike Angle, so they cannot be the target of a binding.
            if (move)
            {
                Point pos = e.GetPosition(this);
                double dx = pos.X - startPoint.X;
                double dy = -pos.Y + startPoint.Y;
                // Right and upward drags both count as positive, at one degree per pixel: moving
                // 10 px right and 5 px up from the start adds 15 degrees.
                double dot = dx + dy;
                double newAngle = startVal + dot;
                if (SnapValues.Count > 0)
                {
                    // When snapping, the drag is scaled by a quarter of a step per pixel before
                    // rounding. With StepAngle 30 and a 10 px drag from 0, newAngle is 75.
                    newAngle = startVal + dot * StepAngle / 4;

                    // Picks the grid value MinAngle + k*StepAngle below MaxAngle that is closest
                    // to newAngle. With the 75 above and grid 0..330 by 30, 60 and 90 are both 15
                    // away; the strict < keeps the first, 60. If no grid value is within 360, or
                    // the grid is empty, the result stays 0.
                    double minVal = 360;
                    double minAngle = 0;
                    for (double i = MinAngle; i < MaxAngle; i += StepAngle)
                    {
                        var delta = Math.Abs(newAngle - i);
                        if (delta < minVal)
                        {
                            minVal = delta;
                            minAngle = i;
                        }
                    }
                    newAngle = minAngle;
                }

                Angle = newAngle;
            }
        }
        /// <summary>
        /// Gets or Sets the list of values that should be displayed around the rotary view. When the
        /// list is not empty, the angle snaps to the step angles.
        /// </summary>
        public StringCollection SnapValues
        {
            get { return _snapValues; }
            set { _snapValues = value; }
        }


        /// <summary>
        /// Gets or sets the value, really represented by the angle of the rotor
        /// </summary>
        public double Angle
        {
            get { return (double)GetValue(AngleProperty); }
            set { SetValue(AngleProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the values at the step angles are drawn around the dial
        /// </summary>
        public bool SnapToSnapAngle
        {
            get { return (bool)GetValue(SnapToSnapAngleProperty); }
            set { SetValue(SnapToSnapAngleProperty, value); }
        }



        //--------------------------------------------------------------------------------------------
        private static void ThetaChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Rebuilds the dial's rotation from the new value. The null check covers Angle
            // changing before the constructor has stored the dial.
            if (d is MyRotaryView)
            {
                MyRotaryView r = d as MyRotaryView;
                if (r._dial != null)
                {
                    r._dial.RenderTransform = new RotateTransform((double)e.NewValue, 0.5, 0.5);
                }
            }
        }

        //--------------------------------------------------------------------------------------------
        private void dial_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (IsEnabled == true)
            {
                // Capturing the mouse keeps move and up events coming while the pointer is outside
                // the control.
                this.CaptureMouse();
                e.Handled = true;
                startPoint = e.GetPosition(this);
                startVal = Angle;
                move = true;
            }
        }

        //--------------------------------------------------------------------------------------------
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            // Only a release that ends this control's capture stops the drag.
            if (IsEnabled == true && IsMouseCaptured == true)
            {
                this.ReleaseMouseCapture();
                move = false;
            }
        }

        /// <summary>
        /// Turns a knob angle, measured clockwise from the top, into a math angle, measured
        /// counter-clockwise from the positive x axis: 0 gives 90 (top) and 90 gives 0 (right).
        /// </summary>
        private double AngleConvert(double start)
        {
            return 90 - start;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            if (SnapToSnapAngle == true)
            {
                double angle = MinAngle;

                int i = 0;

                // Both offsets use the width as radius, 2 px outside half the width, so labels lie
                // on a circle.
                double width = this.ActualWidth - margin;
                double height = this.ActualHeight - margin;

                while (angle < MaxAngle)
                {

                    var degree = AngleConvert(angle);
                    var offsetX = Math.Cos(Math.PI / 180 * degree) * (width / 2 + 2);
                    var offsetY = Math.Sin(Math.PI / 180 * degree) * (width / 2 + 2);

                    double x = width / 2 + offsetX;
                    // Y is subtracted because screen Y grows downward while the trigonometric
                    // offset grows upward.
                    double y = height / 2 - offsetY;

                    // With SnapValues set, it needs at least one entry per step from MinAngle to
                    // MaxAngle, or indexing runs past its end.
                    string val = SnapValues.Count > 0 ? SnapValues[i] : angle.ToString();


                    // the test formated text for width measurement
                    FormattedText formattedText = new FormattedText(
                        val
                        , System.Globalization.CultureInfo.CurrentUICulture
                        , FlowDirection.LeftToRight
                        , new Typeface("Verdana")
                        , 8
                        , Foreground)
                    ;
                    // Labels on the left half end at the circle point instead of starting there,
                    // so their text does not overlap the dial. Every label is also centered
                    // vertically on the point.
                    if (offsetX < 0)
                    {
                        x -= formattedText.WidthIncludingTrailingWhitespace;
                    }

                    y -= formattedText.Height / 2;

                    // actually draw it into place
                    drawingContext.DrawText(formattedText, new Point(x, y));

                    // step
                    angle += StepAngle;
                    i++;

                }


            }
        }

        protected override Size MeasureOverride(Size constraint)
        {
            return base.MeasureOverride(constraint);
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            Size final = base.ArrangeOverride(arrangeBounds);
            // The arranged size is enlarged by margin on both axes, while MeasureOverride reports
            // the base size unchanged.
            final.Height += margin;
            final.Width += margin;
            return final;
        }



        #endregion Private Methods
    }
}
