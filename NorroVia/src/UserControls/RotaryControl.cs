/*
 * Implements a templated rotary knob whose PART_Dial element turns with the pointer and can rest
 * on steps of SnapAngle degrees. A left press records the offset between the pointer's snapped
 * angle and the dial's angle. Each move advances the dial's snapped angle by how far the pointer's
 * snapped angle shifted, then picks a target angle and rotation state, and release starts a settle
 * animation toward a step. CompositionTarget_Rendering drives Angle toward that target with a
 * damped spring timed by a stopwatch. Every change to Angle rewrites the dial's transform and,
 * through coercion, SnapValue, while OnRender prints a label at each step.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;

namespace NorroVia.UserControls
{
    public class RotaryControl : Control
    {
        /// <summary>
        /// Spring constant and damping of the settle animation. With the defaults, the damping
        /// ratio is 17 / (2 * sqrt(1000)) ≈ 0.27, so the dial overshoots a little before it
        /// settles.
        /// </summary>
        public static readonly DependencyProperty SnapSpringStrengthProperty = DependencyProperty.Register("SnapSpringStrength", typeof(double), typeof(RotaryControl), new FrameworkPropertyMetadata(1000.0));
        public static readonly DependencyProperty SnapSpringDampingProperty = DependencyProperty.Register("SnapSpringDamping", typeof(double), typeof(RotaryControl), new FrameworkPropertyMetadata(17.0));
        /// <summary>
        /// Written by CoerceTheta whenever Angle is set; it holds the SnapValues string of the step
        /// the dial rests on, or is empty.
        /// </summary>
        public static readonly DependencyProperty SnapValueProperty = DependencyProperty.Register("SnapValue", typeof(string), typeof(RotaryControl), new FrameworkPropertyMetadata(string.Empty));
        public static readonly DependencyProperty AngleProperty = DependencyProperty.Register("Angle", typeof(double), typeof(RotaryControl), new FrameworkPropertyMetadata(0.0, new PropertyChangedCallback(ThetaChanged), new CoerceValueCallback(CoerceTheta)));
        /// <summary>
        /// The limits take effect only when RotationIsConstrained is true.
        /// CounterClockwiseMostAngle is also where step labels, snap lookups and the release snap
        /// start, and ClockwiseMostAngle (excluded) is where labels and the release snap stop.
        /// </summary>
        public static readonly DependencyProperty RotationIsConstrainedProperty = DependencyProperty.Register("RotationIsConstrained", typeof(bool), typeof(RotaryControl), new FrameworkPropertyMetadata(false));
        public static readonly DependencyProperty CounterClockwiseMostAngleProperty = DependencyProperty.Register("CounterClockwiseMostAngle", typeof(double), typeof(RotaryControl), new FrameworkPropertyMetadata(0.0));
        public static readonly DependencyProperty ClockwiseMostAngleProperty = DependencyProperty.Register("ClockwiseMostAngle", typeof(double), typeof(RotaryControl), new FrameworkPropertyMetadata(0.0));
        public static readonly DependencyProperty SnapAngleProperty = DependencyProperty.Register("SnapAngle", typeof(double), typeof(RotaryControl), new FrameworkPropertyMetadata(30.0));
        /// <summary>
        /// Degrees within which the dial counts as resting on a step when SnapValue is computed.
        /// </summary>
        public static readonly DependencyProperty SnapToValueToleranceProperty = DependencyProperty.Register("SnapToValueTolerance", typeof(double), typeof(RotaryControl), new FrameworkPropertyMetadata(2.0));
        /// <summary>
        /// When true, the dial leans slightly toward the pointer while held on a step, and follows
        /// the exact pointer angle between steps.
        /// </summary>
        public static readonly DependencyProperty CursorAttractsNearestSnapProperty = DependencyProperty.Register("CursorAttractsNearestSnap", typeof(bool), typeof(RotaryControl), new FrameworkPropertyMetadata(false));
        public static readonly DependencyProperty SnapToSnapAngleProperty = DependencyProperty.Register("SnapToSnapAngle", typeof(bool), typeof(RotaryControl), new FrameworkPropertyMetadata(true));
        /// <summary>
        /// With animation off, each frame step jumps Angle straight to the target.
        /// </summary>
        public static readonly DependencyProperty RotationIsAnimatedProperty = DependencyProperty.Register("RotationIsAnimated", typeof(bool), typeof(RotaryControl), new FrameworkPropertyMetadata(true));

        /// <summary>
        /// The default style key makes the theme style supply the template, which OnApplyTemplate
        /// then searches for PART_Dial and PART_Foreground.
        /// </summary>
        static RotaryControl()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(RotaryControl), new FrameworkPropertyMetadata(typeof(RotaryControl)));
        }

        private FrameworkElement _dial;
        private FrameworkElement _foreground;

        /// <summary>
        /// Pointer offsets from the center that are closer than this to zero get replaced in
        /// CalculatePointerThetaInDegrees, so the arctangent never divides by zero.
        /// </summary>
        const double offlimits = 0.001f;

        /// <summary>
        /// The press handler is attached only if PART_Dial exists, and the overlay is made
        /// invisible to hit testing so clicks reach what lies beneath it. Both tracked angles start
        /// from the current Angle, so the first drag does not jump. CoerceTheta is called for its
        /// side effect of filling SnapValue, and the transform is applied here because ThetaChanged
        /// ignored any Angle set before _dial was found.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _dial = this.Template.FindName("PART_Dial", this) as FrameworkElement;
            if (_dial != null)
            {
                _dial.RenderTransformOrigin = new Point(0.5, 0.5);
                this.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.dial_MouseLeftButtonDown);
            }
            _foreground = Template.FindName("PART_Foreground", this) as FrameworkElement;
            if (_foreground != null)
            {
                _foreground.IsHitTestVisible = false;
            }
            _snapTheta = _desiredTheta = Angle;
            CoerceTheta(this, Angle);
            if (_dial != null)
            {
                _dial.RenderTransform = new RotateTransform(Angle, 0.5, 0.5);
            }
        }

        public double SnapSpringStrength
        {
            get
            {
                return (double)GetValue(SnapSpringStrengthProperty);
            }
            set
            {
                SetValue(SnapSpringStrengthProperty, value);
            }
        }
        public double SnapSpringDamping
        {
            get
            {
                return (double)GetValue(SnapSpringDampingProperty);
            }
            set
            {
                SetValue(SnapSpringDampingProperty, value);
            }
        }
        public string SnapValue
        {
            get
            {
                return (string)GetValue(SnapValueProperty);
            }
            set
            {
                SetValue(SnapValueProperty, value);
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

        /// <summary>
        /// Leaves the value unchanged; it runs on every Angle assignment only to refresh SnapValue.
        /// </summary>
        static object CoerceTheta(DependencyObject d, object value)
        {
            RotaryControl ctrl = d as RotaryControl;
            if (ctrl != null)
            {
                double theta = (double)value;
                ctrl.SnapValue = ctrl.SnapValueFromSnapAngle(theta);

                return theta;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the label of the step at _snapTheta when newTheta is within SnapToValueTolerance
        /// of it, and empty otherwise. Steps are walked from CounterClockwiseMostAngle in SnapAngle
        /// increments, one per SnapValues string. With CCW 0, SnapAngle 30, values A, B, C and
        /// _snapTheta 60, an Angle of 61 yields C.
        /// </summary>
        string SnapValueFromSnapAngle(double newTheta)
        {
            if (Math.Abs(RotaryControl.DeltaBetween(newTheta, _snapTheta)) < SnapToValueTolerance)
            {
                double snapAngle = CounterClockwiseMostAngle;
                foreach (string snapValue in _snapValues)
                {
                    if (Math.Abs(RotaryControl.DeltaBetween(snapAngle, _snapTheta)) < SnapToValueTolerance)
                    {
                        return snapValue;
                    }
                    snapAngle = AddDeltaToTheta(snapAngle, SnapAngle);
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Replaces the dial's rotation on every Angle change; nothing happens until
        /// OnApplyTemplate has found PART_Dial.
        /// </summary>
        static void ThetaChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RotaryControl ctrl = d as RotaryControl;
            if (ctrl != null && ctrl._dial != null)
            {
                ctrl._dial.RenderTransform = new RotateTransform((double)e.NewValue, 0.5, 0.5);
            }
        }

        double ThetaAsRadians
        {
            get
            {
                return Angle * Math.PI / 180.0;
            }
        }

        public bool RotationIsConstrained
        {
            get
            {
                return (bool)GetValue(RotationIsConstrainedProperty);
            }
            set
            {
                SetValue(RotationIsConstrainedProperty, value);
            }
        }

        public double CounterClockwiseMostAngle
        {
            get
            {
                return (double)GetValue(CounterClockwiseMostAngleProperty);
            }
            set
            {
                SetValue(CounterClockwiseMostAngleProperty, value);
            }
        }

        public double ClockwiseMostAngle
        {
            get
            {
                return (double)GetValue(ClockwiseMostAngleProperty);
            }
            set
            {
                SetValue(ClockwiseMostAngleProperty, value);
            }
        }

        public double SnapAngle
        {
            get
            {
                return (double)GetValue(SnapAngleProperty);
            }
            set
            {
                SetValue(SnapAngleProperty, value);
            }
        }

        public double SnapToValueTolerance
        {
            get
            {
                return (double)GetValue(SnapToValueToleranceProperty);
            }
            set
            {
                SetValue(SnapToValueToleranceProperty, value);
            }
        }

        public bool CursorAttractsNearestSnap
        {
            get
            {
                return (bool)GetValue(CursorAttractsNearestSnapProperty);
            }
            set
            {
                SetValue(CursorAttractsNearestSnapProperty, value);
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

        public bool RotationIsAnimated
        {
            get
            {
                return (bool)GetValue(RotationIsAnimatedProperty);
            }
            set
            {
                SetValue(RotationIsAnimatedProperty, value);
            }
        }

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

        private StringCollection _snapValues = new StringCollection();

        /// <summary>
        /// Angle the dial would have if it moved only in whole steps with the pointer; each move
        /// advances it, and release uses it as the target.
        /// </summary>
        double _snapTheta;
        /// <summary>
        /// Target angle that the per-frame step drives Angle toward.
        /// </summary>
        double _desiredTheta;
        /// <summary>
        /// Signed offset between the pointer's snapped angle and _snapTheta at the last press or
        /// move. Only changes in this offset turn the dial, so grabbing the knob anywhere does not
        /// make it jump.
        /// </summary>
        double _prevTheta2PointerDelta;
        double _pointerSnapTheta;
        /// <summary>
        /// Spring velocity in degrees per second; prevTime is the stopwatch reading at the last
        /// frame.
        /// </summary>
        double angularVelocity;
        TimeSpan prevTime;

        /// <summary>
        /// Ends any animation by putting Angle at its target, then rounds the pointer angle to the
        /// nearest step. With SnapAngle 30, a pointer at 47 has remainder 17 &gt; 15 and rounds up
        /// to 60, and one at 350 rounds to 360, written as 0. Without snapping, the raw pointer
        /// angle is used.
        /// </summary>
        private void dial_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (IsEnabled)
            {
                Angle = _desiredTheta;
                _rotationState = RotationState.SnappedToSnapAngle;
                this.stopwatch = null;

                _snapTheta = Angle;

                double thetaPointerPoint = CalculatePointerThetaInDegrees(e.GetPosition(this));
                double curPointerSnapPoint = thetaPointerPoint - (thetaPointerPoint % SnapAngle);
                if ((thetaPointerPoint % SnapAngle) > (SnapAngle / 2))
                {
                    curPointerSnapPoint = curPointerSnapPoint + SnapAngle == 360 ? 0 : curPointerSnapPoint + SnapAngle;
                }
                if (!SnapToSnapAngle)
                {
                    curPointerSnapPoint = thetaPointerPoint;
                }
                // Storing the offset instead of setting Angle leaves the dial where it is until
                // the pointer moves.
                _prevTheta2PointerDelta = RotaryControl.DeltaBetween(curPointerSnapPoint, _snapTheta);
                // Capture keeps moves and the release coming here while the pointer is off the
                // control.
                this.CaptureMouse();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Signed shortest rotation from theta2 to theta1 in degrees, positive when theta1 lies
        /// clockwise of theta2. Each input is first mapped into [-180, 180). With opposite signs,
        /// the two magnitudes are added, wrapped if over 180, and given a sign. Examples: (10, 350)
        /// gives 20, (350, 10) gives -20 and (170, 190) gives -20.
        /// </summary>
        private static Double DeltaBetween(double theta1, double theta2)
        {
            if (theta1 < 0) theta1 += 360;
            if (theta2 < 0) theta2 += 360;
            double d1 = theta1 < 180 ? theta1 : theta1 - 360;
            double d2 = theta2 < 180 ? theta2 : theta2 - 360;
            double delta = 0;

            if (Math.Sign(d1) == Math.Sign(d2))
            {
                delta = d1 - d2;
            }
            else
            {
                if (d1 == 0)
                {
                    delta = -d2;
                }
                else if (d2 == 0)
                {
                    delta = d1;
                }
                else
                {
                    delta = Math.Abs(d1) + Math.Abs(d2);
                    int sign = 1;
                    if (d2 > d1)
                        sign = -1;

                    if (delta > 180)
                        delta -= 360;
                    delta = delta * sign;
                }
            }
            return delta;
        }

        /// <summary>
        /// Pointer angle around the center in [0, 360), with 0 at the top growing clockwise: the
        /// top gives about 0, the right about 90, the bottom about 180 and the left about 270.
        /// </summary>
        private double CalculatePointerThetaInDegrees(Point pt)
        {
            double pointCenterDeltaX = (pt.X - ActualWidth / 2);
            double pointCenterDeltaY = (ActualHeight / 2 - pt.Y); //compensating for y axis flipped in the UI

            // A near-zero offset is replaced by its sign, or by 1 when it is exactly zero, so the
            // ratio below stays finite; a pointer straight above the center thus gives atan(1/dy),
            // close to 0.
            if (Math.Abs(pointCenterDeltaX) < offlimits)
            {
                pointCenterDeltaX = (offlimits * Math.Sign(pointCenterDeltaX)) == 0 ? 1 : Math.Sign(pointCenterDeltaX);
            }
            if (Math.Abs(pointCenterDeltaY) < offlimits)
            {
                pointCenterDeltaY = (offlimits * Math.Sign(pointCenterDeltaY)) == 0 ? 1 : Math.Sign(pointCenterDeltaY);
            }

            double pointerAngle = Math.Atan(pointCenterDeltaX / pointCenterDeltaY);
            // Math.Atan covers only the upper half, so points below the center are moved into the
            // lower half by adding pi.
            if (pointCenterDeltaY < 0)
            {
                pointerAngle += Math.PI;
            }
            double pointerAngleInDegrees = pointerAngle * 180.0 / Math.PI;
            if (pointerAngleInDegrees < 0)
            {
                pointerAngleInDegrees += 360;
            }
            return pointerAngleInDegrees;
        }
        /// <summary>
        /// Starts the settle animation toward _snapTheta and frees the pointer. When SnapValues is
        /// not empty, the target is then replaced by the nearest step from
        /// CounterClockwiseMostAngle up to ClockwiseMostAngle (excluded), compared by plain
        /// subtraction without wrapping at 360. With steps 0..150 by 30, a target of 50 becomes 60.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (IsEnabled && IsMouseCaptured)
            {
                BeginAnimation(_snapTheta, RotationState.MouseUpAnimatingToSnapAngle);
                this.ReleaseMouseCapture();

                //find nearest snap value
                if (SnapValues.Count > 0)
                {
                    double minDelta = 360;
                    double value = 0;
                    for (double angle = CounterClockwiseMostAngle; angle < ClockwiseMostAngle; angle += SnapAngle)
                    {
                        double Tdelta = Math.Abs(this._desiredTheta - angle);
                        if (Tdelta < minDelta)
                        {
                            minDelta = Tdelta;
                            value = angle;
                        }
                    }
                    _desiredTheta = value;
                }
            }
        }

        /// <summary>
        /// Sets a new target and state and restarts timing. The initial velocity of 0.1 is above
        /// the 0.01 settle threshold, so the first frame does not end the animation at once.
        /// </summary>
        private void BeginAnimation(double desiredTheta, RotationState rotationState)
        {
            this._desiredTheta = desiredTheta;
            this._rotationState = rotationState;
            prevTime = new TimeSpan(0);
            angularVelocity = 0.1f;
            stopwatch = new Stopwatch();
            stopwatch.Start();
        }

        /// <summary>
        /// Sets target and state like BeginAnimation but drops the stopwatch, which leaves no time
        /// base for a frame step.
        /// </summary>
        private void StopAnimation(double desiredTheta, RotationState rotationState)
        {
            this._desiredTheta = desiredTheta;
            this._rotationState = rotationState;
            this.stopwatch = null;
        }

        /// <summary>
        /// States read by the frame step: the three Animating states run the spring, and the
        /// Snapped states copy the target directly. After MouseUpAnimatingToSnapAngle settles, the
        /// frame handler is detached.
        /// </summary>
        internal enum RotationState
        {
            AnimatingToSnapAngle,
            AnimatingToPointer,
            SnappedToSnapAngle,
            SnappedToPointer,
            MouseUpAnimatingToSnapAngle
        }
        private RotationState _rotationState = RotationState.SnappedToSnapAngle;

        /// <summary>
        /// Each captured move converts the pointer angle to its nearest step plus the signed
        /// remainder toNearestSnapDelta: with SnapAngle 30, a pointer at 40 gives step 30 and +10,
        /// and one at 47 gives step 60 and -13.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (IsEnabled && IsMouseCaptured)
            {
                double prevSnapTheta = _snapTheta;
                Point pt = e.GetPosition(this);
                double thisCenterX = pt.X - this.ActualWidth / 2;
                double thisCenterY = this.ActualHeight / 2;
                double pointerY = pt.Y;
                double thetaPointerPoint = CalculatePointerThetaInDegrees(e.GetPosition(this));
                _pointerSnapTheta = thetaPointerPoint - (thetaPointerPoint % SnapAngle);
                double toNearestSnapDelta = thetaPointerPoint % SnapAngle;
                if ((thetaPointerPoint % SnapAngle) > (SnapAngle / 2))
                {
                    _pointerSnapTheta = _pointerSnapTheta + SnapAngle == 360 ? 0 : _pointerSnapTheta + SnapAngle;
                    toNearestSnapDelta -= SnapAngle;
                }
                if (!SnapToSnapAngle)
                {
                    _pointerSnapTheta = thetaPointerPoint;
                }

                // Moving _snapTheta by the change in offset keeps the offset fixed. Example: with
                // an offset of 0 and the dial at 60, the pointer's step moving from 60 to 90 gives
                // an increment of 30 and sets _snapTheta to 90.
                double curDelta2PointerDelta = RotaryControl.DeltaBetween(_pointerSnapTheta, _snapTheta);
                double incrementalPointerDelta = curDelta2PointerDelta - this._prevTheta2PointerDelta;
                _snapTheta = AddDeltaToTheta(_snapTheta, incrementalPointerDelta); // after increment theta to pointer angle (snap) will be unchanged

                // Near a step (within a third of SnapAngle, 10 degrees at 30), the dial returns to
                // or stays on the step held before this move. With CursorAttractsNearestSnap, it
                // leans log10(|remainder| + 1) degrees toward the pointer, e.g. 1 degree at a
                // remainder of 9.
                if (SnapToSnapAngle && Math.Abs(toNearestSnapDelta) < SnapAngle / 3)
                {
                    if (_rotationState == RotationState.SnappedToPointer || _rotationState == RotationState.AnimatingToPointer)
                    {
                        BeginAnimation(prevSnapTheta, RotationState.AnimatingToSnapAngle);
                    }
                    else if (CursorAttractsNearestSnap && _rotationState != RotationState.AnimatingToSnapAngle)
                    {
                        this._desiredTheta = prevSnapTheta + Math.Log10(Math.Abs(toNearestSnapDelta) + 1) * (Math.Sign(toNearestSnapDelta));
                    }
                }
                else
                {
                    //must increament if control usercontrols rotated beond snap point
                    prevSnapTheta = AddDeltaToTheta(prevSnapTheta, incrementalPointerDelta + (CursorAttractsNearestSnap && SnapToSnapAngle ? toNearestSnapDelta : 0));
                    // Between steps, or with snapping off, the target follows the pointer. The
                    // increment is added, plus the remainder when attraction is on, so the dial
                    // tracks the exact pointer angle instead of its step. Leaving a snapped state
                    // starts a new animation; otherwise only the target moves.
                    if (_rotationState == RotationState.SnappedToSnapAngle || _rotationState == RotationState.AnimatingToSnapAngle)
                    {
                        BeginAnimation(prevSnapTheta, RotationState.AnimatingToPointer);
                    }
                    else
                    {
                        this._desiredTheta = prevSnapTheta;
                    }
                }
                // Recomputing the offset instead of keeping the old one absorbs any clamping by
                // AddDeltaToTheta, so when the pointer turns back after a limit, the dial turns
                // back with it at once.
                this._prevTheta2PointerDelta = RotaryControl.DeltaBetween(_pointerSnapTheta, _snapTheta);
            }
        }
        /// <summary>
        /// Adds delta and wraps the sum into [0, 360). When RotationIsConstrained, both limits are
        /// wrapped the same way, and a result outside the clockwise arc from
        /// CounterClockwiseMostAngle to ClockwiseMostAngle moves to the nearer limit. With limits
        /// 300 and 60, a result of 90 is 30 past 60 and 150 past 300, so it becomes 60.
        /// </summary>
        double AddDeltaToTheta(double theta, double delta)
        {
            double ret = theta + delta;
            ret = ret % 360;
            while (ret < 0)
            {
                ret += 360;
            }
            if (RotationIsConstrained)
            {
                double ccma = CounterClockwiseMostAngle;
                ccma = ccma % 360;
                while (ccma < 0)
                {
                    ccma += 360;
                }
                double cma = ClockwiseMostAngle;
                cma = cma % 360;
                while (cma < 0)
                {
                    cma += 360;
                }
                // The first test covers an arc shorter than 180 degrees, where a result is outside
                // if it is before one limit or past the other. The second covers a longer arc,
                // where it is outside only if both hold. Equal limits, as with both defaults of 0,
                // clamp nothing.
                if ((RotaryControl.DeltaBetween(ccma, cma) < 0 && (RotaryControl.DeltaBetween(ret, ccma) < 0 || RotaryControl.DeltaBetween(ret, cma) > 0)) ||
                RotaryControl.DeltaBetween(ccma, cma) > 0 && RotaryControl.DeltaBetween(ret, ccma) < 0 && RotaryControl.DeltaBetween(ret, cma) > 0)
                {
                    if (Math.Abs(RotaryControl.DeltaBetween(ret, ccma)) < Math.Abs(RotaryControl.DeltaBetween(ret, cma)))
                    {
                        ret = ccma;
                    }
                    else
                    {
                        ret = cma;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Per-frame step with the signature of a CompositionTarget.Rendering handler; it removes
        /// itself from that event when a release animation settles. In the Animating states, it
        /// integrates a damped spring toward _desiredTheta over the time since the last frame. With
        /// the defaults, a dial 30 degrees clockwise of its target, moving at 0.1, goes about 11.5
        /// degrees back in a 16 ms frame. In every other case, Angle is set to the target directly.
        /// </summary>
        void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            if (RotationIsAnimated && SnapToSnapAngle)
            {
                if (_rotationState == RotationState.AnimatingToSnapAngle || _rotationState == RotationState.AnimatingToPointer || _rotationState == RotationState.MouseUpAnimatingToSnapAngle)
                {
                    //delta between actual and target
                    double delta = RotaryControl.DeltaBetween(Angle, _desiredTheta);
                    double sign = 0;
                    if (delta != 0)
                        sign = delta / Math.Abs(delta);

                    TimeSpan curTime = stopwatch.Elapsed;
                    double elapsedSeconds = (curTime - prevTime).TotalSeconds;
                    // A negative interval skips the frame without touching velocity or prevTime.
                    if (elapsedSeconds < 0)
                    {
                        return;
                    }
                    prevTime = curTime;
                    // Spring force proportional to the shortest signed distance, minus damping
                    // proportional to velocity; the position uses the constant-acceleration step
                    // with the updated velocity.
                    double angularAccel = -SnapSpringStrength * delta - SnapSpringDamping * angularVelocity;
                    angularVelocity += angularAccel * elapsedSeconds;
                    Angle += angularVelocity * elapsedSeconds + 0.5 * angularAccel * elapsedSeconds * elapsedSeconds;

                    // Once slower than 0.01 degrees per second, the dial is placed exactly on the
                    // target and left in SnappedToSnapAngle, which later frames treat as a direct
                    // copy.
                    if (Math.Abs(angularVelocity) < 0.01f)
                    {
                        Angle = _desiredTheta;
                        if (_rotationState == RotationState.MouseUpAnimatingToSnapAngle)
                        {
                            CompositionTarget.Rendering -= CompositionTarget_Rendering;
                        }
                        _rotationState = RotationState.SnappedToSnapAngle;
                        this.stopwatch = null;
                    }
                }
                else
                {
                    Angle = _desiredTheta;
                }
            }
            else
            {
                Angle = _desiredTheta;
            }
        }


        /// <summary>
        /// Writes the SnapValues strings, or the step angles, on a circle whose radius is half the
        /// width, one per step from CounterClockwiseMostAngle up to ClockwiseMostAngle (excluded);
        /// labels on the left half are shifted left by their width.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            if (SnapToSnapAngle)
            {
                double angle = CounterClockwiseMostAngle;
                int snapIndex = 0;
                for (; angle < ClockwiseMostAngle; angle += SnapAngle)
                {
                    double realAngle = AngleConvert(angle);
                    double cos = Math.Cos(Math.PI / 180 * realAngle) * this.ActualWidth / 2;
                    double sin = Math.Sin(Math.PI / 180 * realAngle) * this.ActualWidth / 2;
                    double x = (this.ActualWidth / 2) + cos;
                    double y = (this.ActualHeight / 2) - sin;

                    string snapValue;
                    snapValue = SnapValues.Count > 0 ? SnapValues[snapIndex++] : angle.ToString();

                    FormattedText text = new FormattedText(snapValue,
                        System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                        new Typeface("Verdana"), 8, this.Foreground);

                    if (cos < 0)
                        x -= text.WidthIncludingTrailingWhitespace;

                    drawingContext.DrawText(text, new Point(x, y));
                }
            }
        }

        /// <summary>
        /// Converts a dial angle (0 at the top, clockwise) to a math angle (0 at the right,
        /// counterclockwise): 0 maps to 90 and 90 maps to 0.
        /// </summary>
        private double AngleConvert(double start)
        {
            return 90 - start;
        }

        /// <summary>
        /// Timing source for the spring; it is null while no animation runs.
        /// </summary>
        private Stopwatch stopwatch = new Stopwatch();
    }
}
