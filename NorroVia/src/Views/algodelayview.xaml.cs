/*
 * Code-behind for a window where an AlgorithmViewModel's equalizer gain and delay are edited
 * through sliders and up-down controls. The constructor binds the enabled state of the delay
 * slider and delay up-down to a flag on the application object; the gain controls are not covered
 * by that binding. When the DataContext becomes an AlgorithmViewModel, each gain and delay control
 * gets drag start and completion handlers and a Tag holding that view model. Pressing Return
 * pushes typed text to its binding source, a button shows or hides the list column, and closing
 * clears the two bindings and reactivates the owner.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using NorroVia.UserControls;
using NorroVia.ViewModels;
using NorroVia.Utils;

namespace NorroVia.Views
{
/// <summary>
/// Interaction logic for AlgoDelayView.xaml
/// </summary>
public partial class AlgoDelayView : Window
{
    public AlgoDelayView()
    {
        InitializeComponent();
        // Handlers are wired when the DataContext changes because the view model is not known yet
        // at construction.
        DataContextChanged += new DependencyPropertyChangedEventHandler(AlgoDelayView_DataContextChanged);
        // With Source set to Application.Current, the path resolves Option.IsFilterEditable on the
        // App object rather than on the DataContext; one Binding instance feeds both controls.
        Binding isFEditableBinding = new Binding();
        isFEditableBinding.Path = new PropertyPath("Option.IsFilterEditable");
        isFEditableBinding.Source = Application.Current;
        EqualizerDelay.SetBinding(UIElement.IsEnabledProperty, isFEditableBinding);
        ud_delayMeters.SetBinding(UIElement.IsEnabledProperty, isFEditableBinding);
        // The cast assumes Application.Current is an App; any other type gives a null and a
        // NullReferenceException here.
        Icon = (System.Windows.Application.Current as App).svm.AppIconByVersion();
        ViewUtil.CreateSliderTickbar(EqualizerGain);
    }

    void AlgoDelayView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // Any DataContext that is not an AlgorithmViewModel, null included, is ignored and adds no
        // handlers.
        AlgorithmViewModel avm = DataContext as AlgorithmViewModel;
        if (avm != null)
        {
            Slider gainSlider = EqualizerGain;
            if (gainSlider != null)
            {
                // The handlers are static members of AlgorithmViewModel, so the Tag set below is
                // what ties this control to the current view model; gain and delay share the start
                // handler but differ on completion.
                gainSlider.AddHandler(System.Windows.Controls.Primitives.Thumb.DragStartedEvent,
                new System.Windows.Controls.Primitives.DragStartedEventHandler(
                        AlgorithmViewModel.dragStarted));
                gainSlider.AddHandler(System.Windows.Controls.Primitives.Thumb.DragCompletedEvent,
                new System.Windows.Controls.Primitives.DragCompletedEventHandler(
                        AlgorithmViewModel.gainDragCompleted));
                gainSlider.Tag = avm;

            }

            Slider delaySlider = EqualizerDelay;
            if (delaySlider != null)
            {
                delaySlider.AddHandler(System.Windows.Controls.Primitives.Thumb.DragStartedEvent,
                new System.Windows.Controls.Primitives.DragStartedEventHandler(
                        AlgorithmViewModel.dragStarted));
                delaySlider.AddHandler(System.Windows.Controls.Primitives.Thumb.DragCompletedEvent,
                new System.Windows.Controls.Primitives.DragCompletedEventHandler(
                        AlgorithmViewModel.delayDragCompleted));
                delaySlider.Tag = avm;

            }

            // The up-down controls expose their own drag events, so they are subscribed with +=
            // instead of AddHandler on Thumb routed events.
            ud_gain.DragStartedEvent +=
                    new System.Windows.Controls.Primitives.DragStartedEventHandler(AlgorithmViewModel.dragStarted);
            ud_gain.DragCompletedEvent += new System.Windows.Controls.Primitives.DragCompletedEventHandler(
                        AlgorithmViewModel.gainDragCompleted);
            ud_gain.Tag = avm;

            ud_delayMeters.DragStartedEvent +=
                    new System.Windows.Controls.Primitives.DragStartedEventHandler(AlgorithmViewModel.dragStarted);
            ud_delayMeters.DragCompletedEvent += new System.Windows.Controls.Primitives.DragCompletedEventHandler(
                        AlgorithmViewModel.delayDragCompleted);
            ud_delayMeters.Tag = avm;
        }
    }

    private void TextBox_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
        // The handler can be attached to an UpDown2, a TextBox or an UpDown; for UpDown2 the Text
        // binding is on its inner TextBox.
        UpDown2 ud2 = sender as UpDown2;
        TextBox tb = sender as TextBox;
        UpDown ud = sender as UpDown;
        BindingExpression be = null;
        if (e.Key == System.Windows.Input.Key.Return)
        {
            if (ud2 != null)
                be = ud2.TextBox.GetBindingExpression(TextBox.TextProperty);
            if (tb != null)
                be = tb.GetBindingExpression(TextBox.TextProperty);
            if (ud != null)
                be = ud.GetBindingExpression(TextBox.TextProperty);
            // On Return the typed text is written to the source at once, without the control
            // losing focus.
            if (be != null)
                be.UpdateSource();
        }
    }

    private void expandButton_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        // A column width above zero means the list is showing, so this branch collapses it.
        if (expandableColumn.ActualWidth > 0)
        {
            uc_listView.Visibility = Visibility.Collapsed;
            expandableColumn.Width = new GridLength(0, GridUnitType.Pixel);
            expandButton.Content = ">>";
            // Layout is updated before SizeToContent is set so the window is resized to the new
            // column width.
            this.UpdateLayout();
            this.SizeToContent = SizeToContent.WidthAndHeight;
        }
        else
        {
            uc_listView.Visibility = Visibility.Visible;
            expandableColumn.Width = new GridLength(1, GridUnitType.Auto);
            expandButton.Content = "<<";
            this.UpdateLayout();
            this.SizeToContent = SizeToContent.WidthAndHeight;
        }
    }

    private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
        // Removes the two IsEnabled bindings made in the constructor, which point at the
        // application object.
        BindingOperations.ClearBinding(EqualizerDelay, UIElement.IsEnabledProperty);
        BindingOperations.ClearBinding(ud_delayMeters, UIElement.IsEnabledProperty);
        // Owner must be set before the window is shown, or this throws.
        this.Owner.Activate();
    }

    private void TextBoxNameEntered(object sender, System.Windows.Input.KeyEventArgs e)
    {
        TextBox tb = sender as TextBox;
        BindingExpression be = null;
        // Same Return handling as TextBox_PreviewKeyDown, but only for plain TextBox senders.
        if (e.Key == System.Windows.Input.Key.Return)
        {

            if (tb != null)
                be = tb.GetBindingExpression(TextBox.TextProperty);
            if (be != null)
                be.UpdateSource();
        }
    }
}
}
