/*
 * A manual test window: it parses a command from its text boxes, sends it into the chosen
 * controller's command queue and shows the queue's Success flag in green or red. Any parse or send
 * error goes to a message box.
 */
#region

using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using NorroVia.Models;
using NorroVia.ViewModels;

#endregion

namespace NorroVia.Views
{
    /// <summary>
    /// Interaction logic for CommTest.xaml
    /// </summary>
    public partial class CommTest : Window
    {
        /// <summary>
        /// One CommandModel is reused, and every click embeds new values into it.
        /// </summary>
        private CommandModel cmd = null;

        public CommTest()
        {
            InitializeComponent();
            cmd=new CommandModel();

        }

        private void Button_Click(object sender, RoutedEventArgs e) {
            try {

            // Data is comma-separated decimal bytes, so "1,2,255" becomes {1,2,255}; an item such
            // as "256" or an empty item throws, and the catch reports it.
            string[] vals = txbData.Text.Split(',');
            byte[] p = (from data in vals select Byte.Parse(data)).ToArray();
            cmd.Embed(Byte.Parse(txbLine.Text),
                Byte.Parse(txbSlave.Text),
                Byte.Parse(txbLen.Text),
                UInt16.Parse(txbCommand.Text),
                p, 20,0,3,1600,true);

  
            ControllerViewModel con = (System.Windows.Application.Current as App).svm.GetController(Byte.Parse(txbController.Text));
            con.CommandQueue.Enqueue(cmd, false, false);
            // Success is read right after Enqueue returns.
            bool result = con.CommandQueue.Success;
            lblResult.Content = result.ToString();
            if (result)
                lblResult.Foreground = Brushes.LightGreen;
            else
                lblResult.Foreground = Brushes.Red;
            } catch (Exception ex) {
                MessageBox.Show("Errore:" + ex.Message);
            }
        }
    }
}
