/*
 * Sets the panel background from an AC26NViewModel when one becomes its DataContext. Any other
 * DataContext leaves the background as it was.
 */
using DBModels.ViewModels;
using NorroVia;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Utils = DBModels.Utils.Utilities;

namespace DBModels.Views
{
    /// <summary>
    /// Interaction logic for AC26NPanel2.xaml
    /// </summary>
    public partial class AC26NPanel2 : UserControl
    {
        public AC26NPanel2()
        {
            this.InitializeComponent();
            DataContextChanged += AC26NPanel2_DataContextChanged;

        }

        private void AC26NPanel2_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            AC26NViewModel vm = DataContext as AC26NViewModel;
            if (vm == null)
            {
                return;
            }

            Background = vm.MainBackground;
        }

        private void AC26NPanel2_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Casts the running application to App to read its Cheat flag.
            App app = App.Current as App;
            bool cheat = app.Cheat;
        }
    }
}
