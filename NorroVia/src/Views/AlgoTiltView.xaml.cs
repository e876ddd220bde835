/*
 * Code-behind for a window that edits tilt algorithm settings. It wires the enabled state of two
 * UpDown controls, ud_angle and ud_distance, to an application-level Option.IsFilterEditable flag.
 * ud_distance also depends on the cb_editable checkbox. When an AlgorithmViewModel arrives as
 * DataContext, the view hooks both controls' drag events to static handlers on that view model
 * class. It then stores the view model in each control's Tag. Other handlers toggle a side column
 * and resize the window, commit text bindings on Enter, and clear the bindings when the window
 * closes.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NorroVia.Converters;
using NorroVia.ViewModels;
using TextBox = System.Windows.Controls.TextBox;
using System.Windows.Data;
using NorroVia.UserControls;
using System;

namespace NorroVia.Views
{
    /// <summary>
    /// Interaction logic for AlgoTiltView.xaml
    /// </summary>
    public partial class AlgoTiltView
    {
        public AlgoTiltView()
        {
            InitializeComponent();
            this.DataContextChanged += AlgoTiltView_DataContextChanged;
            // The source is the App object, so the path resolves on the application instance
            // rather than on the window's DataContext; this one Binding object feeds both
            // controls.
            Binding isFilterEditable = new Binding
                {
                    Path = new PropertyPath("Option.IsFilterEditable"),
                    Source =
                        Application.Current
                };
            ud_angle.SetBinding(UIElement.IsEnabledProperty, isFilterEditable);

            // The converter receives the application flag first and the checkbox state second, in
            // the order the bindings are added.
            MultiBinding distanceEnableBindingGroup = new MultiBinding();
            distanceEnableBindingGroup.Bindings.Add(isFilterEditable);
            Binding staticEditable = new Binding
            {
                Path = new PropertyPath("IsChecked"),
                Source = cb_editable
            };
            distanceEnableBindingGroup.Bindings.Add(staticEditable);
            distanceEnableBindingGroup.Converter = new AlgoOptionsAndEnabledConverter();
            ud_distance.SetBinding(UIElement.IsEnabledProperty, distanceEnableBindingGroup);
            
            // This requires Application.Current to be an App, since the cast result is
            // dereferenced without a null check.
            Icon = (Application.Current as App).svm.AppIconByVersion();
        }

        /// <summary>
        /// Attachment happens only when the new DataContext is an AlgorithmViewModel. The handlers
        /// are static members of that class, and the view model instance itself is placed in each
        /// control's Tag.
        /// </summary>
        void AlgoTiltView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            AlgorithmViewModel dc = DataContext as AlgorithmViewModel;
            if (dc != null)
            {
                ud_distance.DragStartedEvent += AlgorithmViewModel.dragStarted;
                ud_distance.DragCompletedEvent += AlgorithmViewModel.delayDragCompleted;
                ud_distance.Tag = dc;

                ud_angle.DragStartedEvent += AlgorithmViewModel.dragStarted;
                ud_angle.DragCompletedEvent += AlgorithmViewModel.delayDragCompleted;
                ud_angle.Tag = dc;
            }
        }

        private void expandButton_Click(object sender, RoutedEventArgs e)
        {
            // A positive ActualWidth means the column is showing, so this branch collapses it to
            // zero pixels and hides the list. The else branch restores an Auto width.
            if (expandableColumn.ActualWidth > 0.0F)
            {
                uc_listView.Visibility = Visibility.Hidden;
                expandableColumn.Width = new GridLength(0, GridUnitType.Pixel);
                expandButton.Content = ">>";
                
                UpdateLayout(); //add the handling of the actualWidth and actualHeight
                // Setting SizeToContent after the layout pass makes the window grow or shrink to
                // fit the changed column.
                SizeToContent =  SizeToContent.WidthAndHeight;
            }
            else
            {
                uc_listView.Visibility = Visibility.Visible;
                expandableColumn.Width = new GridLength(1, GridUnitType.Auto);
                expandButton.Content = "<<";

                UpdateLayout(); //add the handling of the actualWidth and actualHeight
                SizeToContent = SizeToContent.WidthAndHeight;
            }
        }

        /// <summary>
        /// When Enter is pressed, the text binding is pushed to its source immediately. An UpDown
        /// sender uses its inner TextBox, and a plain TextBox uses itself. Any other sender or key
        /// does nothing.
        /// </summary>
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            UpDown upDown = sender as UpDown;
            TextBox textBox = sender as TextBox;
            BindingExpression expr = null;
            if (e.Key == Key.Return)
            {
                if (upDown != null)
                {
                    expr = upDown.TextBox.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty);
                }
                if (textBox != null)
                {
                    expr = textBox.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty);
                }

                if (expr != null)
                {
                    expr.UpdateSource();
                }
            }
        }

        /// <summary>
        /// This is the same Enter-to-commit handling, limited to plain TextBox senders.
        /// </summary>
        private void TextBoxNameEntered(object sender, System.Windows.Input.KeyEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            BindingExpression expr = null;
            if (e.Key == Key.Return)
            {
                if (textBox != null)
                {
                    expr = textBox.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty);
                }

                if (expr != null)
                {
                    expr.UpdateSource();
                }
            }
        }

        /// <summary>
        /// The IsEnabled bindings to the App object and the checkbox are removed before closing.
        /// Focus then returns to Owner, which must be set.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            BindingOperations.ClearBinding(ud_angle, UIElement.IsEnabledProperty);
            BindingOperations.ClearBinding(ud_distance, UIElement.IsEnabledProperty);
            Owner.Activate();
        }
    }
}
