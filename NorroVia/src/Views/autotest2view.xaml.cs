/*
 * Window for an automatic test run: Return commits a text box's text to its binding, and closing
 * reactivates the owner and then calls Close on its AutoTestViewModel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

namespace NorroVia.Views
{
/// <summary>
/// Interaction logic for AutoTest2View.xaml
/// </summary>
public partial class AutoTest2View : Window
{
    public AutoTest2View()
    {

        InitializeComponent();

    }
    private void TextBox_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
        if (e.Key == System.Windows.Input.Key.Return)
        {
            TextBox tb = sender as TextBox;
            BindingExpression be = null;
            if (tb != null)
                be = tb.GetBindingExpression(TextBox.TextProperty);
            if (be != null)
                be.UpdateSource();
        }
    }
    /// <summary>
    /// Runs after Window_Closing, so the owner is activated twice; the view model's Close is only
    /// called once the window has closed.
    /// </summary>
    private void AutoTestClosed(object sender, EventArgs e)
    {
        this.Owner.Activate();
        (DataContext as NorroVia.ViewModels.AutoTestViewModel).Close();
    }

    private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
        this.Owner.Activate();
    }

}
}
