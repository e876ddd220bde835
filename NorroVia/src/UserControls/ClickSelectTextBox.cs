/*
 * A TextBox that selects all its text when clicked, focused or double-clicked. It rejects typed
 * characters other than digits, dots and minus signs. On Enter it pushes its Text binding to the
 * source and moves focus to the next element. Every handler is registered with handledEventsToo
 * set to true, so it still runs when another handler has already marked the event handled.
 */
namespace NorroVia.UserControls {
    public class ClickSelectTextBox : System.Windows.Controls.TextBox {
        public ClickSelectTextBox() {
            AddHandler(System.Windows.UIElement.PreviewMouseLeftButtonDownEvent, new System.Windows.Input.MouseButtonEventHandler(SelectivelyIgnoreMouseButton), true);
            AddHandler(System.Windows.UIElement.GotKeyboardFocusEvent, new System.Windows.RoutedEventHandler(SelectAllText), true);
            AddHandler(System.Windows.Controls.Control.MouseDoubleClickEvent, new System.Windows.RoutedEventHandler(SelectAllText), true);
            AddHandler(System.Windows.UIElement.PreviewTextInputEvent, new System.Windows.Input.TextCompositionEventHandler(TextBox_PreviewTextInput), true);
            AddHandler(System.Windows.UIElement.PreviewKeyDownEvent, new System.Windows.Input.KeyEventHandler(TextBox_PreviewKeyDown), true);
        }
        /// <summary>
        /// Walks up the visual tree from the clicked element to the nearest TextBox; if the
        /// original source is not a UIElement, nothing happens. Marking the event handled stops the
        /// TextBox's own mouse-down handling from placing the caret and undoing the selection.
        /// </summary>
        private static void SelectivelyIgnoreMouseButton(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            System.Windows.DependencyObject parent = e.OriginalSource as System.Windows.UIElement;
            while (parent != null && !(parent is System.Windows.Controls.TextBox)) {
                parent = System.Windows.Media.VisualTreeHelper.GetParent(parent);
            }
            if (parent != null) {
                System.Windows.Controls.TextBox textBox = (System.Windows.Controls.TextBox)parent;
                textBox.Focus();
                textBox.SelectAll();
                e.Handled = true;
            }
        }
        private static void SelectAllText(object sender, System.Windows.RoutedEventArgs e) {
            System.Windows.Controls.TextBox textBox = e.OriginalSource as System.Windows.Controls.TextBox;
            if (textBox != null) {
                textBox.SelectAll();
            }
        }
        private void TextBox_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e) {
            e.Handled = !IsTextAllowed(e.Text);
        }
        /// <summary>
        /// The pattern matches any run of characters other than 0-9, '.' and '-', and text with
        /// such a run is rejected. So "1.5" and "-3" pass but "1a" does not. The order of
        /// characters is not checked, so "--." passes.
        /// </summary>
        private static bool IsTextAllowed(string text) {
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^0-9.-]+");
            return !regex.IsMatch(text);
        }
        /// <summary>
        /// On Enter, the TextBox binding wins over the UpDown one if sender is both, because it is
        /// checked last. Focus moves on only when a binding was found and updated.
        /// </summary>
        private void TextBox_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            if (e.Key == System.Windows.Input.Key.Return) {
                UpDown upDown = sender as UpDown;
                System.Windows.Controls.TextBox textBox = sender as System.Windows.Controls.TextBox;
                System.Windows.Data.BindingExpression binding = null;
                if (upDown != null) {
                    binding = upDown.TextBox.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty);
                }
                if (textBox != null) {
                    binding = textBox.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty);
                }
                if (binding != null) {
                    binding.UpdateSource();
                    System.Windows.FrameworkElement element = e.OriginalSource as System.Windows.FrameworkElement;
                    if (element != null) {
                        element.MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next));
                    }
                }
            }
        }
    }

}
