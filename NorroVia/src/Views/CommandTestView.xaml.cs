using System;
using System.Linq;
using System.Windows;
using NorroVia.Models;
using NorroVia.ViewModels;

namespace NorroVia.Views
{
    /// <summary>
    /// Sends one command typed by the user to a controller (the router itself, not a bridged
    /// device) and shows the reply.
    /// </summary>
    public partial class CommandTestView : Window
    {
        public CommandTestView()
        {
            InitializeComponent();
        }

        private void Send_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Data is comma-separated decimal bytes; an empty box sends none.
                byte[] data = txbData.Text.Trim().Length == 0 ? new byte[0] : txbData.Text.Split(',').Select(x => Byte.Parse(x.Trim())).ToArray();
                CommandModel cmd = new CommandModel();
                Array.Copy(data, cmd.Data, data.Length);
                cmd.Pdu.command = UInt16.Parse(txbCommand.Text);
                cmd.Pdu.length = (byte)data.Length;
                cmd.Pdu.retry = 0;
                cmd.Pdu.pcSendTimeout = 1000;
                cmd.Pdu.Description = "command test";
                cmd.IsGeneric = true;
                cmd.UserFunc = Reply;
                ControllerViewModel con = (Application.Current as App).svm.GetController(Byte.Parse(txbController.Text));
                con.CommandQueue.Enqueue(cmd);
                tbResult.Text = "sent";
            }
            catch (Exception ex)
            {
                tbResult.Text = "Error: " + ex.Message;
            }
        }

        /// <summary>
        /// Runs on the controller's thread.
        /// </summary>
        private void Reply(ApplicationModel.EApplicationReply i, PDU receive, ControllerViewModel sender, SynopticObjectModel target)
        {
            string text = i.ToString();
            if (receive != null)
                text += ": " + string.Join(",", receive.data.Take(receive.length));
            Dispatcher.BeginInvoke(new Action(() => tbResult.Text = text));
        }
    }
}
