/*
 * User control that shows an algorithm summary and commits a text box's typed name to its binding
 * source when Return is pressed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace NorroVia.Views
{
/// <summary>
/// Interaction logic for AlgorithmSummaryView.xaml
/// </summary>
public partial class AlgorithmSummaryView : UserControl
{
    public AlgorithmSummaryView()
    {
        InitializeComponent();
    }
    private void TextBoxNameEntered(object sender,System.Windows.Input.KeyEventArgs e)
    {
        TextBox tb = sender as TextBox;
        BindingExpression be = null;
        // Other keys are ignored, so the binding updates at its usual trigger; Return forces
        // UpdateSource at once without leaving the box.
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
