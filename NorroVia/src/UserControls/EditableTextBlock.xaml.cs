/*
 * A text display that the user switches into editing by double-clicking, unless IsEditable is
 * false. Entering edit mode through the IsInEditMode property saves the current MyText. Return
 * pushes the edited text to its binding source and leaves edit mode. Escape leaves edit mode and
 * puts the saved text back. Losing focus also ends editing but keeps the edited text.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace NorroVia.UserControls
{
	/// <summary>
	/// Interaction logic for EditableTextBlock.xaml
	/// </summary>
	public partial class EditableTextBlock : UserControl
    {
        public static readonly DependencyProperty MyTextProperty = DependencyProperty.Register(
            "MyText", typeof(string), typeof(EditableTextBlock), new PropertyMetadata(""));
        /// <summary>
        /// A plain CLR property rather than a dependency property, so it gives no change
        /// notification and cannot be the target of a binding.
        /// </summary>
        public Brush ForeColor { get; set; }
        public string MyText
        {
            set { SetValue(MyTextProperty, value); }
            get { return (string)GetValue(MyTextProperty); }
        }

        public static readonly DependencyProperty IsEditableProperty = DependencyProperty.Register("IsEditable", typeof(bool), 
            typeof(EditableTextBlock), new PropertyMetadata(true));
        public bool IsEditable
        {
            set { SetValue(IsEditableProperty, value); }
            get { return (bool)GetValue(IsEditableProperty); }
        }

        public static readonly DependencyProperty IsInEditModeProperty = DependencyProperty.Register("IsInEditMode", typeof(bool),
            typeof(EditableTextBlock), new PropertyMetadata(false));
        public bool IsInEditMode
        {
            // WPF bindings and XAML set the value through SetValue directly, so this guard and the
            // oldText snapshot run only when code assigns the property.
            set 
            {
                if (IsEditable)
                {
                    if (value)
                        this.oldText = MyText;
                    SetValue(IsInEditModeProperty, value); 
                }
            }
            // Reports false whenever IsEditable is false, even if true was stored earlier.
            get { return IsEditable && (bool)GetValue(IsInEditModeProperty); }
        }

        /// <summary>
        /// Snapshot taken on entering edit mode through the setter; Escape restores it.
        /// </summary>
        private string oldText;

		public EditableTextBlock()
		{
			this.InitializeComponent();
		}

        public void mainControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            IsInEditMode = true;
        }

        private void TextBox_Loaded(object sender, RoutedEventArgs e)
        {
            TextBox textbox = sender as TextBox;
            textbox.Focus();
            // Selecting everything lets the user's first keystroke replace the whole text.
            textbox.SelectAll();
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Ends editing without restoring oldText, so lost focus does not cancel the edit.
            if (IsInEditMode)
                IsInEditMode = false;
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (e.Key == Key.Return)
            {
                BindingExpression bindingExpression = textBox.GetBindingExpression(TextBox.TextProperty);
                // Pushes the text box's current text to the binding source explicitly, so Return
                // commits it whatever the binding's update trigger is.
                bindingExpression.UpdateSource();
                IsInEditMode = false;
                // Leaving the event unhandled lets Return keep routing to parent elements.
                e.Handled = false;
            }
            else if (e.Key == Key.Escape)
            {                
                IsInEditMode = false;
                MyText = oldText;
                // Marking Escape handled stops parent elements from also reacting to it.
                e.Handled = true;
            }
        }
	}
}
