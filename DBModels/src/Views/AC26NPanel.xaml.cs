using System.Windows;
using System.Windows.Controls;
using DBModels.ViewModels;

namespace DBModels.Views
{
    /// <summary>
    /// Interaction logic for AC26NPanel.xaml
    /// </summary>
    public partial class AC26NPanel : UserControl
    {
        public AC26NPanel()
        {
            this.InitializeComponent();
            // DataContext is still unset in the constructor, so the background is applied here
            // when the model arrives.
            DataContextChanged += AC26NPanel_DataContextChanged;

        }

        private void AC26NPanel_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            AC26NViewModel vm = DataContext as AC26NViewModel;
            // A null or foreign DataContext leaves background and panel height unchanged.
            if (vm == null)
            {
                return;
            }

            Background = vm.MainBackground;
            //I have to make some space for the communication panel , because in special cases it is to big 
            commPanel.Height = 122;

        }


    }
}
