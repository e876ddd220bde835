/*
 * Code-behind for a dialog whose two buttons set DialogResult to true or false, which closes a
 * window shown with ShowDialog. Pressing Enter in a TextBox pushes its text into the bound source
 * straight away.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace NorroVia.Views
{
    /// <summary>
    /// Interaction logic for AutoTestView.xaml
    /// </summary>
    public partial class AutoTestView
    {
        public AutoTestView()
        {
            InitializeComponent();
            Icon = (Application.Current as App).svm.AppIconByVersion();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// The commit happens on Enter, so the source gets the value without waiting for the
        /// binding's usual update trigger. Senders that are not a TextBox, or text boxes with no
        /// Text binding, are ignored.
        /// </summary>
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                TextBox textBox = sender as TextBox;
                BindingExpression expr = null;
                if (textBox != null)
                {
                    expr = textBox.GetBindingExpression(TextBox.TextProperty);
                }
                if (expr != null)
                {
                    expr.UpdateSource();
                }
            }    
        }
    }
}
