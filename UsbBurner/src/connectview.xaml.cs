/*
 * A window that shows a fixed, numbered checklist for finishing a firmware update over USB,
 * writing it into a label when it is built and closing when its button handler runs.
 */
using System.Windows;
using System.Windows.Controls;

namespace UsbBurner.Views
{
    /// <summary>
    /// Interaction logic for ConnectView.xaml
    /// </summary>
    public partial class ConnectView : Window
    {

        public ConnectView()
        {
            // Has to run before lblContent is used below, because it loads the markup and creates
            // the named controls.
            InitializeComponent();
            string content = "";

            content = "To complete the firmware's update, follow these steps:\n\n";
            content += "1 --> Disconnetc USB cable\n";
            content += "2 --> Connect Amplifier to AC Power Mains via power cable\n";
            content += "3 --> Turn ON the amplifier and wait for LED 'Ready' is turned on\n";
            content += "4 --> Turn OFF the amplifier and disconnect power cable\n";
            content += "5 --> The amplifier is ready to connect\n";
            content += "6 --> Set the 'DSP' Preset to position 0\n";
            content += "7 --> Connect amplifier to PC via USB cable\n";

            // The newline characters put each numbered step on its own line.
            this.lblContent.Content = content;
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            // Closes the window without setting a DialogResult.
            this.Close();
        }
    }
}
