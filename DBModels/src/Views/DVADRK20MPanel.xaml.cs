/*
 * Code-behind for a panel that copies the text of tbDemoTime and tbInterDemosTime into a
 * DVADRK20MViewModel in two cases: when the data context becomes one, and on each later edit of
 * either box. A separate TextChanged filter rewrites a box's text so that it holds only a signed
 * decimal number, then puts the caret back.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DBModels.ViewModels;

namespace DBModels.Views
{
    /// <summary>
    /// Interaction logic for DVADRK20MPanel.xaml
    /// </summary>
    public partial class DVADRK20MPanel : UserControl
    {
        public DVADRK20MPanel()
        {
            InitializeComponent();
            DataContextChanged += DVADRK20MPanel_DataContextChanged;
        }
        private void Popup_Opened(object sender, EventArgs e)
        {
        }
        private void textBox1_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            int selectionStart = textBox.SelectionStart;
            int selectionLength = textBox.SelectionLength;
            string newText = String.Empty;
            int count = 0;
            int index = 0;
            foreach (Char c in textBox.Text.ToCharArray())
            {
                // The filter keeps digits and control characters, one '.' or ',' that is not
                // first, and a '-' only if it is first. The index counts the original characters,
                // so "-1.2.3" becomes "-1.23" and ".5" becomes "5".
                if (Char.IsDigit(c) || Char.IsControl(c) || ((c == '.' || c == ',') && count == 0 && index != 0) || (c == '-' && index == 0))
                {
                    newText += c;
                    if (c == '.' || c == ',')
                        count += 1;
                }
                index++;
            }
            textBox.Text = newText;
            // Filtering can only shorten the text, so the saved caret is clamped to the new
            // length: caret 5 in "12a34" gives "1234" with caret 4.
            textBox.SelectionStart = (selectionStart <= textBox.Text.Length) ? selectionStart : textBox.Text.Length;
        }
 
 
        private void DVADRK20MPanel_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Pushing the boxes' current text at once gives the view model what is already shown;
            // any other context type is ignored.
            var vm = DataContext as ViewModels.DVADRK20MViewModel;
            if (vm != null)
            {
                vm.DemoTime = tbDemoTime.Text;
                vm.InterDemosTime = tbInterDemosTime.Text;
            }
        }
 

        private void tbInterDemosTime_TextChanged(object sender, TextChangedEventArgs e)
        {
            var vm = DataContext as ViewModels.DVADRK20MViewModel;
            if (vm != null)
            {
                vm.InterDemosTime = tbInterDemosTime.Text;
            }
        }

        private void tbDemoTime_TextChanged(object sender, TextChangedEventArgs e)
        {
            var vm = DataContext as ViewModels.DVADRK20MViewModel;
            if (vm != null)
            {
                vm.DemoTime = tbDemoTime.Text;
            }
        }

 
    }
}
