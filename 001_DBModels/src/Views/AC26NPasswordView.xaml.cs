using System.Windows;

namespace DBModels.Views
{
    /// <summary>
    /// Interaction logic for AC26NPasswordView.xaml: asks for the password that locks or unlocks
    /// the processor (at most 8 characters).
    /// </summary>
    public partial class AC26NPasswordView : Window
    {
        public AC26NPasswordView()
        {
            InitializeComponent();
            pwdBox.Focus();
        }

        public string Password
        {
            get { return pwdBox.Password; }
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
