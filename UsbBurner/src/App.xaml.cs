using System.Windows;

namespace UsbBurner
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The command line. Empty: full mode. Otherwise the simplified mode of FirmwareUpgradeView:
        /// Args[0] the program file, Args[2] the window title, Args[4] an optional notes file.
        /// </summary>
        public static string[] Args = new string[0];

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            Args = e.Args;
            UsbBurner.Utils.UsbManager usbManager = new UsbBurner.Utils.UsbManager(new UsbLibrary.UsbHidPort());
            UsbBurner.Views.FirmwareUpgradeView view = new UsbBurner.Views.FirmwareUpgradeView(usbManager);
            view.Show();
            // A device attached before the start is reported now that the view listens.
            usbManager.CheckDevicePresent();
        }
    }
}
