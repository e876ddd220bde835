/*
 * Code-behind for the router firmware upgrade window, whose DataContext is the
 * Utils.RouterFirmwareUpgrade state object; closing resets that state so a later upgrade starts
 * clean.
 */
using System.Windows;
using System.IO.Ports;
using System;
using NorroVia.Models;
using System.Drawing;

namespace NorroVia.Views
{
    public partial class RouterFirmwareUpgrade : Window
    {
        
        public RouterFirmwareUpgrade()
        {
            InitializeComponent();
            Icon = ((Application.Current as App).svm.AppIconByVersion());
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            (this.DataContext as Utils.RouterFirmwareUpgrade).LoadEnable = true;
            this.Close();
        }

        /// <summary>
        /// Resets progress on close: loading is re-enabled, Done is cleared and the sent-packet
        /// count goes back to 0.
        /// </summary>
        private void WindowClose(object sender, EventArgs e)
        {
            (this.DataContext as Utils.RouterFirmwareUpgrade).LoadEnable = true;
            (this.DataContext as Utils.RouterFirmwareUpgrade).Done = false;
            (this.DataContext as Utils.RouterFirmwareUpgrade).FirmwareUpgradeSentPackets = 0;
        }
    }
}
