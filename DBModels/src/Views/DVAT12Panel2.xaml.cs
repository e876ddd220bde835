/*
 * A panel where releasing the mouse over a text block asks the bound DVAT12ViewModel to run
 * SendFactoryDefault(true).
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DBModels.Views
{
    /// <summary>
    /// Logique d'interaction pour DVAT12Panel2.xaml
    /// </summary>
    public partial class DVAT12Panel2 : UserControl
    {
        public DVAT12Panel2()
        {
            InitializeComponent();
        }

        private void DVAT12Panel2_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

        }

        private void TextBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Any other data context makes the cast null, so the mouse-up is then ignored rather
            // than throwing.
            var vm = DataContext as ViewModels.DVAT12ViewModel;
            if (vm != null)
                vm.SendFactoryDefault(true);
        }
    }
}
