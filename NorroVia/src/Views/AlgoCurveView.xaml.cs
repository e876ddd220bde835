/*
 * Code-behind for a window that edits an AlgorithmViewModel through three UpDown controls for
 * angle, group size and distance, plus a collapsible list column. The constructor binds the
 * UpDowns' enabled state to Option.IsFilterEditable on the application object, and closing the
 * window clears that binding. When the DataContext becomes an AlgorithmViewModel, each UpDown's
 * drag start and drag end go to static handlers on that view model class. Enter in a text box
 * commits its text to the binding.
 */
namespace NorroVia.Views
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;
    using NorroVia.Models;
    using NorroVia.UserControls;

    public partial class AlgoCurveView : Window
    {
        public AlgoCurveView()
        {
            this.InitializeComponent();

            this.DataContextChanged += new DependencyPropertyChangedEventHandler(AlgoCurveView_DataContextChanged);

            // The source is the App instance itself, so the path resolves Option on it and follows
            // its changes for as long as the binding lives.
            var condition = new Binding();
            condition.Path = new PropertyPath("Option.IsFilterEditable");
            condition.Source = System.Windows.Application.Current;
            this.ud_angle.SetBinding(UIElement.IsEnabledProperty, condition); 
            this.ud_groupBy.SetBinding(UIElement.IsEnabledProperty, condition);
            this.ud_distance.SetBinding(UIElement.IsEnabledProperty, condition);


            this.Icon = (Application.Current as App).svm.AppIconByVersion();
        }

        void AlgoCurveView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var avm = this.DataContext as ViewModels.AlgorithmViewModel;
            if (avm != null)
            {
                // The handlers are static, so each control's Tag carries the view model instance
                // alongside them; a DataContext of any other type leaves the controls unhooked.
                this.ud_groupBy.DragStartedEvent += new DragStartedEventHandler(ViewModels.AlgorithmViewModel.dragStarted);
                this.ud_groupBy.DragCompletedEvent += new DragCompletedEventHandler(ViewModels.AlgorithmViewModel.delayDragCompleted);
                this.ud_groupBy.Tag = avm;

                this.ud_angle.DragStartedEvent += new DragStartedEventHandler(ViewModels.AlgorithmViewModel.dragStarted);
                this.ud_angle.DragCompletedEvent += new DragCompletedEventHandler(ViewModels.AlgorithmViewModel.delayDragCompleted);
                this.ud_angle.Tag = avm;
                this.ud_distance.DragStartedEvent += new DragStartedEventHandler(ViewModels.AlgorithmViewModel.dragStarted);
                this.ud_distance.DragCompletedEvent += new DragCompletedEventHandler(ViewModels.AlgorithmViewModel.delayDragCompleted);
                this.ud_distance.Tag = avm;

            }
        }

        private void expandButton_Click(object sender, RoutedEventArgs e)
        {
            // An ActualWidth above zero means the column is showing, so this branch hides it.
            if (expandableColumn.ActualWidth > 0)
            {
                uc_listView.Visibility = Visibility.Collapsed;
                expandableColumn.Width = new GridLength(0, GridUnitType.Pixel);
                this.expandButton.Content = ">>";
                // Layout is updated first so the new column width is measured. SizeToContent is
                // set again because WPF drops it to Manual once the user resizes the window.
                this.UpdateLayout();
                this.SizeToContent = SizeToContent.WidthAndHeight;


            }
            else
            {
                uc_listView.Visibility = Visibility.Visible;
                expandableColumn.Width = new GridLength(1, GridUnitType.Auto);
                this.expandButton.Content = "<<";
                this.UpdateLayout();
                this.SizeToContent = SizeToContent.WidthAndHeight;
            }

        }
        

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            UpDown ud = sender as UpDown;
            TextBox tb = sender as TextBox;
            BindingExpression bexp = null;
            if (e.Key == Key.Return)
            {
                if (ud != null)
                    bexp = ud.TextBox.GetBindingExpression(TextBox.TextProperty);
                if (tb != null)
                    bexp = tb.GetBindingExpression(TextBox.TextProperty);

                if (bexp != null)
                    bexp.UpdateSource();
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Detaches the three IsEnabled bindings to the application object set up in the
            // constructor; Owner must be set, as it is activated next.
            BindingOperations.ClearBinding(this.ud_angle, IsEnabledProperty);
            BindingOperations.ClearBinding(this.ud_groupBy, IsEnabledProperty);
            BindingOperations.ClearBinding(this.ud_distance, IsEnabledProperty);
            Owner.Activate();
        }

        private void TextBoxNameEntered(object sender, KeyEventArgs e)
        {
            TextBox curTextBox = sender as TextBox;
            BindingExpression bexp = null;
            if (e.Key == Key.Return)
            {
                if (curTextBox != null)
                    bexp = curTextBox.GetBindingExpression(TextBox.TextProperty);
                if (bexp != null)
                    bexp.UpdateSource();
            }
        }
    }
}
