/*
 * A WPF numeric spinner. A text box is two-way bound to the Value dependency property through
 * FormatNumberConverter and FloatValidationRule. The up and down buttons either nudge a linked
 * Slider by its SmallChange or change Value by Step, clamped to MinValue and MaxValue. Step is
 * added in linear mode and used as a factor in log mode. Pressing on the text box starts a drag
 * that recomputes Value from the value at press time. A press without movement instead focuses the
 * box for typing, and DragStartedEvent and DragCompletedEvent bracket each press.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Controls.Primitives;
using NorroVia.Utils;
using NorroVia.Converters;

namespace NorroVia.UserControls {
  /// <summary>
  /// Lógica de interacción para UpDown.xaml
  /// </summary>
  public partial class UpDown: UserControl {
    public event DragStartedEventHandler DragStartedEvent;
    public event DragCompletedEventHandler DragCompletedEvent;
    /// <summary>
    /// Static, so every UpDown's binding shares one converter instance.
    /// </summary>
    private static FormatNumberConverter converter = new FormatNumberConverter();
    /// <summary>
    /// Each control has one rule instance, which is added again to every rebuilt binding.
    /// </summary>
    private ValidationRule floatValidation = new FloatValidationRule();


    public static readonly DependencyProperty ValueProperty =
        DependencyProperty.Register("Value", typeof(double), typeof(UpDown),
        new UIPropertyMetadata(0.0));

    public static readonly DependencyProperty StepProperty =
        DependencyProperty.Register("Step", typeof(double), typeof(UpDown),
        new UIPropertyMetadata(0.01));

    public static readonly DependencyProperty MinValueProperty =
        DependencyProperty.Register("MinValue", typeof(double), typeof(UpDown),
        new UIPropertyMetadata(double.MinValue));

    public static readonly DependencyProperty MaxValueProperty =
        DependencyProperty.Register("MaxValue", typeof(double), typeof(UpDown),
        new UIPropertyMetadata(double.MaxValue));

    public static readonly DependencyProperty StepLinkProperty =
        DependencyProperty.Register("StepLink", typeof(Slider), typeof(UpDown),
        new UIPropertyMetadata(null));

    string stringFormat;
    /// <summary>
    /// Setting a different format rebuilds the whole binding so the text picks up the new
    /// StringFormat; setting the same string does nothing.
    /// </summary>
    public string StringFormat {
      get { return stringFormat; }
      set {
        if (value != stringFormat) {
          stringFormat = value;
          CreateBinding();
        }
      }
    }

    public TextBox TextBox {
      get { return value_tb; }
    }

    /// <summary>
    /// Clearing Text first removes the previous binding, so repeated calls leave exactly one
    /// binding on the text box.
    /// </summary>
    void CreateBinding() {
      Binding b = new Binding();
      b.Source = this;
      b.Path = new PropertyPath("Value");
      b.Mode = BindingMode.TwoWay;
      b.StringFormat = stringFormat;
      b.Converter = converter;
      b.ValidationRules.Add(floatValidation);
      value_tb.ClearValue(TextBox.TextProperty);
      value_tb.SetBinding(TextBox.TextProperty, b);
    }

    public double Step {
      get { return (double)GetValue(StepProperty); }
      set { SetValue(StepProperty, value); }
    }

    public double Value {
      get { return (double)GetValue(ValueProperty); }
      set { SetValue(ValueProperty, value); }
    }

    public double MinValue {
      get { return (double)GetValue(MinValueProperty); }
      set { SetValue(MinValueProperty, value); }
    }

    public double MaxValue {
      get { return (double)GetValue(MaxValueProperty); }
      set { SetValue(MaxValueProperty, value); }
    }

    Point start = new Point();
    /// <summary>
    /// The field is set directly rather than through StringFormat, so the binding is built only
    /// once, after the defaults are in place; "F3" shows three decimals.
    /// </summary>
    public UpDown() {
      InitializeComponent();
      value_tb.Cursor = Cursors.ScrollAll;
      stringFormat = "F3";
      Step = 0.01;
      um = null;
      CreateBinding();
      tooltip = new ToolTip();
      tooltip.Content = "drag to change the value";
    }

    public Slider StepLink {
      get { return (Slider)GetValue(StepLinkProperty); }
      set { SetValue(StepLinkProperty, value); }
    }

    string um;
    public string UM {
      set {
        if (um != value) {
          um = value;
        }
      }
      get { return um; }
    }

    bool isLog = false;
    /// <summary>
    /// In log mode Step is a factor, so Up raises the value only when Step exceeds 1. For example,
    /// Value 2 with Step 1.5 goes up to 3 and down to about 1.333.
    /// </summary>
    public bool IsLog {
      set { isLog = value; }
      get { return isLog; }
    }

    /// <summary>
    /// With StepLink set, only the slider moves and Value is left to whatever links them. In linear
    /// mode, Value 0.995 with Step 0.01 and MaxValue 1 gives 1.005, which is not below 1, so Value
    /// becomes exactly 1.
    /// </summary>
    private void UpButton_Click(object sender, RoutedEventArgs e) {
      if (StepLink != null) {
        Slider s = StepLink;
        if (s != null) {
          s.Value += s.SmallChange;
        }
      } else if (isLog) {
        double t = Value * Step;
        if (t < MaxValue) Value = t;
        else Value = MaxValue;
      } else {
        if (Value + Step < MaxValue) {
          Value += Step;
        } else Value = MaxValue;
      }
    }

    /// <summary>
    /// Mirrors UpButton_Click: it subtracts in linear mode, divides in log mode and clamps to
    /// MinValue.
    /// </summary>
    private void DownButton_Click(object sender, RoutedEventArgs e) {
      if (StepLink != null) {
        Slider s = StepLink;
        if (s != null) {
          s.Value -= s.SmallChange;
        }
      } else if (isLog) {
        double t = Value / Step;
        if (t < MinValue) Value = MinValue;
        else Value = t;
      } else {
        if (Value - Step > MinValue) {
          Value -= Step;
        } else Value = MinValue;
      }
    }

    double startVal;
    /// <summary>
    /// move is true while a drag is in progress; moved records whether the pointer moved since the
    /// press, which separates a click from a drag.
    /// </summary>
    bool move, moved;
    ToolTip tooltip;
    private void value_tb_PreviewMouseDown(object sender, MouseButtonEventArgs e) {
      // Capture keeps move events arriving after the pointer leaves the box, and marking the press
      // handled keeps the TextBox from placing its caret.
      Mouse.Capture(value_tb);
      tooltip.IsOpen = true;
      start = e.GetPosition(value_tb);
      // Each move recomputes from this start value rather than adding to the current one, so
      // rounding does not build up during a drag.
      startVal = Value;
      move = true;
      moved = false;
      e.Handled = true;
      DragStartedEventHandler handler = DragStartedEvent;
      if (handler != null) handler(this, new DragStartedEventArgs(0, 0));
    }

    private void value_tb_MouseUp(object sender, MouseButtonEventArgs e) {
      Mouse.Capture(null);
      move = false;
      DragCompletedEventHandler handler = DragCompletedEvent;
      if (handler != null) handler(this, new DragCompletedEventArgs(0, 0, false));
    }

    private void value_tb_MouseMove(object sender, MouseEventArgs e) {
      if (move) {
        moved = true;
        double t;
        Point now = e.GetPosition(value_tb);
        // Rightward and upward motion both count as positive, so 100 px right plus 50 px up gives
        // drag = 150; a diagonal down-left drag cancels out.
        double drag = (now.X - start.X) + ((-now.Y) + (start.Y));
        // In log mode every 1000 px of drag multiplies the start value by ten, so drag = 150 gives m
        // = 10^0.15, about 1.41.
        double m = Math.Pow(10, drag / 1000.0);
        if (isLog) {
          t = startVal * m;
        } else {
          // In linear mode 100 px of drag moves the value by one Step, so with Step 0.01 a drag of
          // 150 adds 0.015.
          t = startVal + (drag * Step / 100);
        }
        // Clamps the result to the range; for example, a linear drag that computes -0.3 with
        // MinValue 0 gives 0.
        if (t < MinValue) Value = MinValue;
        else if (t > MaxValue) Value = MaxValue;
        else Value = t;
      }
    }

    private void value_tb_LostMouseCapture(object sender, MouseEventArgs e) {
      // A capture lost before the button is released still ends the drag.
      if (move) {
        move = false;
        tooltip.IsOpen = false;
        DragCompletedEventHandler handler = DragCompletedEvent;
        if (handler != null) handler(this, new DragCompletedEventArgs(0, 0, false));
      }
    }

    private void value_tb_PreviewMouseUp(object sender, MouseButtonEventArgs e) {
      // move is cleared before releasing capture, so the LostMouseCapture handler, which runs on
      // release, skips its own DragCompleted.
      move = false;
      Mouse.Capture(null);
      tooltip.IsOpen = false;
      // A press and release with no movement switches to editing: the default cursor, keyboard
      // focus and the whole text selected. LostFocus later puts the drag cursor back.
      if (!moved) {
        value_tb.Cursor = null;
        value_tb.Focus();
        value_tb.SelectAll();
      }
      DragCompletedEventHandler handler = DragCompletedEvent;
      if (handler != null) handler(this, new DragCompletedEventArgs(0, 0, false));
    }

    private void value_tb_LostFocus(object sender, RoutedEventArgs e) {
      value_tb.Cursor = Cursors.ScrollAll;
    }

    /// <summary>
    /// Walks up the visual tree from the clicked element to the nearest TextBox. If one is found,
    /// it gets focus and the click is marked handled.
    /// </summary>
    static void SelectivelyIgnoreMouseButton(object sender, MouseButtonEventArgs e) {
      DependencyObject parent = e.OriginalSource as UIElement;
      while (parent != null && !(parent is TextBox))
        parent = VisualTreeHelper.GetParent(parent);
      if (parent != null) {
        var textBox = (TextBox)parent;
        textBox.Focus();
        e.Handled = true;
      }
    }

    static void SelectAllText(object sender, RoutedEventArgs e) {
      var textBox = e.OriginalSource as TextBox;
      if (textBox != null)
        textBox.SelectAll();
    }

    private void value_tb_PreviewKeyDown(object sender, KeyEventArgs e) {
      // On Escape, UpdateTarget reloads the text from Value, which discards the typing, and focus
      // then moves to DownButton.
      if (e.Key == Key.Escape) {
        FrameworkElement fe = sender as FrameworkElement;
        if (fe != null) {
          BindingExpression be = value_tb.GetBindingExpression(TextBox.TextProperty);
          if (be != null) {
            be.UpdateTarget();
          }
          DownButton.Focus();
        }
      }
    }

    private void value_tb_PreviewTextInput(object sender, TextCompositionEventArgs e) {
      // Only typed characters are checked, one composition at a time, so an ordering such as
      // "1-2.3" still gets through and is left to the validation rule.
      e.Handled = !IsTextAllowed(e.Text);
    }

    private static bool IsTextAllowed(string text) {
      // The pattern matches any run of characters other than digits, '.' and '-', so "12" is
      // allowed and "1e" is rejected.
      Regex regex = new Regex("[^0-9.-]+"); //regex that matches disallowed text
      return !regex.IsMatch(text);
    }
  }
}
