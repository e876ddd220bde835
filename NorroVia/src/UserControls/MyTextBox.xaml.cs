/*
 * TextBox subclass whose preview-mouse-down override only calls the base behaviour.
 */
using System.Windows;
using System.Windows.Input;

namespace NorroVia.UserControls
{
    public class MyTextBox : System.Windows.Controls.TextBox
    {
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);
        }
    }
}
