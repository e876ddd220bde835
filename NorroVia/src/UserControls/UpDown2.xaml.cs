/*
 * A numeric spin-box control edits a double Value through a text box, up and down buttons, and
 * mouse dragging on the text box. The text box Text is bound two-way to Value through a shared
 * converter, a float validation rule and the current StringFormat, and the binding is rebuilt
 * whenever that format changes. A press on the text box captures the mouse and starts a drag that
 * changes Value by the pointer offset until the button is released or capture is lost. A press and
 * release with no movement instead focuses the text box for typing. Drag start and end are
 * reported through the two public events.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using NorroVia.Utils;
using System.Windows.Input;
using NorroVia.Converters;
using NorroVia.Models;
using System.Text.RegularExpressions;
using System.Windows.Media;


namespace NorroVia.UserControls
{
    /// <summary>
    /// Interaction logic for UpDown2.xaml
    /// </summary>
    public partial class UpDown2 : UserControl
    {
        /// <summary>
        /// Static, so every instance shares one converter in its binding.
        /// </summary>
        private static UpDownInfConverter converter = new UpDownInfConverter();

        private ValidationRule floatValidation = new FloatValidationRule();

        /// <summary>
        /// Value is the only value the text box binding reads and writes, and the buttons and drag
        /// both write to it.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
           DependencyProperty.Register("Value", typeof(double), typeof(UpDown2), new UIPropertyMetadata(0.0));

        public static readonly DependencyProperty StepProperty =
           DependencyProperty.Register("Step", typeof(double), typeof(UpDown2), new UIPropertyMetadata(0.01));

        public static readonly DependencyProperty MinValueProperty =
            DependencyProperty.Register("MinValue", typeof(double), typeof(UpDown2), new UIPropertyMetadata(Double.MinValue));

        public static readonly DependencyProperty MaxValueProperty =
            DependencyProperty.Register("MaxValue", typeof(double), typeof(UpDown2), new UIPropertyMetadata(Double.MaxValue));

        /// <summary>
        /// When set, the up and down buttons move this slider by its SmallChange instead of
        /// changing Value by Step.
        /// </summary>
        public static readonly DependencyProperty StepLinkProperty =
            DependencyProperty.Register("StepLink", typeof(Slider), typeof(UpDown2), new UIPropertyMetadata(null));




        public event DragStartedEventHandler DragStartedEvent;
        public event DragCompletedEventHandler DragCompletedEvent;
        /// <summary>
        /// Recreated by each CreateBinding call, so it must not be used before the constructor has
        /// called CreateBinding.
        /// </summary>
        private ToolTip tooltip;

        private string stringFormat;

        private string um;

        /// <summary>
        /// The Value at the moment of the press, so each move computes the new value from the drag
        /// origin rather than adding up small increments.
        /// </summary>
        private double startVal;

        /// <summary>
        /// True from a press on the text box until release or lost capture, and MouseMove only
        /// changes Value while it is set.
        /// </summary>
        bool move;

        /// <summary>
        /// Set by any move during a press, and tells the release handler whether the gesture was a
        /// drag or a plain click.
        /// </summary>
        bool moved;

        private Point start = new Point();

        public UpDown2()
        {
            InitializeComponent();

            value_tb.Cursor = Cursors.ScrollAll;

            //default values
            stringFormat = "F3";
            Step = 0.01;
            um = null;
            // Must run after InitializeComponent, because it binds value_tb and creates the
            // tooltip that the mouse handlers open.
            CreateBinding();
        }

        public string StringFormat
        {
            get { return stringFormat; }
            set
            {
                if (value != this.stringFormat)
                {
                    this.stringFormat = value;
                    // The binding's StringFormat is fixed once it is applied, so a new format
                    // needs a new binding.
                    CreateBinding();
                }
            }
        }

        public TextBox TextBox
        {
            get { return value_tb; }

        }

        public double Step
        {
            get { return (double)GetValue(StepProperty); }
            set { SetValue(StepProperty, value); }
        }

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public double MinValue
        {
            get { return (double)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }

        public double MaxValue
        {
            get { return (double)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        public Slider StepLink
        {
            get { return (Slider)GetValue(StepLinkProperty); }
            set { SetValue(StepLinkProperty, value); }
        }

        public string UM
        {
            get { return um; }
            set
            {
                if (um != value)
                {
                    um = value;
                }
            }
        }

        private void UpButton_Click(object sender, RoutedEventArgs e)
        {
            if (StepLink != null)
            {
                Slider slider = StepLink;
                if (slider != null)
                {
                    slider.Value = slider.Value + slider.SmallChange;
                }
            }
            else
            {
                // Clamps at MaxValue, for example Value 0.995, Step 0.01 and MaxValue 1.0 give
                // 1.005, which is not below the maximum, so Value becomes 1.0.
                if (Value + Step < MaxValue)
                    Value = Value + Step;
                else
                    Value = MaxValue;
            }
        }

        private void DownButton_Click(object sender, RoutedEventArgs e)
        {
            if (StepLink != null)
            {
                Slider slider = StepLink;
                if (slider != null)
                {
                    slider.Value = slider.Value - slider.SmallChange;
                }
            }
            else
            {
                // Mirrors the up button and clamps at MinValue instead of stepping past it.
                if (Value - Step > MinValue)
                    Value = Value - Step;
                else
                    Value = MinValue;
            }
        }

        private void value_tb_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Capture keeps MouseMove events coming to the text box while the pointer is outside
            // it.
            Mouse.Capture(value_tb);
            tooltip.IsOpen = true;
            start = e.GetPosition(value_tb);
            startVal = this.Value;
            move = true;
            moved = false;
            // Marking the press handled keeps the text box from placing a caret or starting a text
            // selection, so the press starts a drag instead.
            e.Handled = true;
            if (DragStartedEvent != null)
            {
                DragStartedEvent(this, new DragStartedEventArgs(0, 0));
            }
        }

        private void value_tb_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Mouse.Capture(null);
            move = false;
            if (DragCompletedEvent != null)
            {
                DragCompletedEvent(this, new DragCompletedEventArgs(0, 0, false));
            }
        }

        private void value_tb_MouseMove(object sender, MouseEventArgs e)
        {
            if (move)
            {
                moved = true;
                double val;
                Point pos = e.GetPosition(value_tb);
                double px = pos.X - start.X;
                // Y is negated because screen Y grows downward, so dragging right or up both raise
                // the value.
                double py = -pos.Y + start.Y;
                double drag = px + py;
                // Fifty pixels of drag equal one Step, for example Step 0.01 and a drag of 100 px
                // right give startVal + 0.02, which the lines below clamp to MinValue and
                // MaxValue.
                val = startVal + drag * Step / 50;
                if (val < MinValue)
                    Value = MinValue;
                else if (val > MaxValue)
                    Value = MaxValue;
                else
                    Value = val;
            }
        }

        private void value_tb_LostMouseCapture(object sender, MouseEventArgs e)
        {
            // A capture lost before the button is released still ends the drag.
            if (move)
            {
                move = false;
                tooltip.IsOpen = false;
                if (DragCompletedEvent != null)
                {
                    DragCompletedEvent(this, new DragCompletedEventArgs(0, 0, false));
                }
            }
        }

        private void value_tb_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // move is cleared before capture is released, so the LostMouseCapture that the release
            // raises sees move false and does not report drag completion a second time.
            move = false;
            Mouse.Capture(null);
            tooltip.IsOpen = false;
            // A press with no movement is a click, so the drag cursor is removed and the text is
            // focused and selected for typing. LostFocus restores the cursor.
            if (!moved)
            {
                value_tb.Cursor = null;
                value_tb.Focus();
                value_tb.SelectAll();
            }
            if (DragCompletedEvent != null)
            {
                DragCompletedEvent(this, new DragCompletedEventArgs(0, 0, false));
            }
        }

        private void value_tb_LostFocus(object sender, RoutedEventArgs e)
        {
            value_tb.Cursor = System.Windows.Input.Cursors.ScrollAll;
        }



        /// <summary>
        /// Walks up the visual tree from the clicked element to the nearest TextBox. If that box
        /// lacks keyboard focus, the click only focuses it and is marked handled.
        /// </summary>
        private static void SelectivelyIgnoreMouseButton(object sender, MouseButtonEventArgs e)
        {
            // Find the TextBox
            DependencyObject parent = e.OriginalSource as UIElement;
            while (parent != null && !(parent is TextBox))
                parent = VisualTreeHelper.GetParent(parent); if (parent != null)
            {
                var textBox = (TextBox)parent; if (!textBox.IsKeyboardFocusWithin)
                {
                    // If the text box is not yet focused, give it the focus and
                    // stop further processing of this click event.
                    textBox.Focus();
                    e.Handled = true;
                }
            }
        }


        private static void SelectAllText(object sender, RoutedEventArgs e)
        {
            var textBox = e.OriginalSource as TextBox;
            if (textBox != null)
                textBox.SelectAll();
        }



        private void value_tb_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                FrameworkElement fe = sender as FrameworkElement;
                if (fe != null)
                {
                    // Reloading the text from Value drops what was typed. This runs before focus
                    // moves away, because a focus change would commit the text to Value.
                    var bindingExpression = value_tb.GetBindingExpression(TextBox.TextProperty);
                    if (bindingExpression != null)
                        bindingExpression.UpdateTarget();
                    // Moving focus to the up button ends editing and fires LostFocus, which brings
                    // back the drag cursor.
                    UpButton.Focus();
                }
            }
        }



        private void value_tb_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Typed characters are checked one composition at a time, and handling the event drops
            // the rejected text.
            e.Handled = !IsTextAllowed(e.Text);
        }

        private static bool IsTextAllowed(string text)
        {
            // Matches any run of characters other than digits, '.' and '-', so "1.5" passes and
            // "1e" is rejected.
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^0-9.-]+"); //regex that matches disallowed text
            return !regex.IsMatch(text);
        }

        private void CreateBinding()
        {

            //Create a binding object in code behind

            Binding b = new Binding();
            b.Source = this;
            b.Path = new PropertyPath("Value");
            b.Mode = BindingMode.TwoWay;
            b.StringFormat = stringFormat;
            b.Converter = converter;
            b.ValidationRules.Add(floatValidation);
            // The enum value is cast to int and passed to the converter as its parameter.
            b.ConverterParameter = (int)EqualizerModel.GAIN_MIN;
            // Clears any earlier binding so that repeated calls leave exactly one binding on Text.
            this.value_tb.ClearValue(TextBox.TextProperty);
            this.value_tb.SetBinding(TextBox.TextProperty, b);
            tooltip = new ToolTip();
            tooltip.Content = "drag to change the value";
        }
    }
}
