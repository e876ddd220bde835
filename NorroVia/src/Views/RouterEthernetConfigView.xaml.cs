/*
 * Code-behind for the router Ethernet settings dialog: it closes with DialogResult true and makes
 * the MAC field editable only when the App's MacCheat flag is set. Its helpers pack IP addresses
 * and 16-bit values into a byte buffer at a moving index, or read an IP back.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit;
using NorroVia.Interfaces;
using NorroVia.Models;
using NorroVia.Utils;
using System.Net;

namespace NorroVia.Views
{
    public partial class RouterEthernetConfigView : Window
    {
        public RouterEthernetConfigView()
        {
            InitializeComponent();
            Icon = ((Application.Current as App).svm.AppIconByVersion());
            if ((Application.Current as App).MacCheat == true)
            {
                tb_mac.IsReadOnly = false;
            }
            else
                tb_mac.IsReadOnly = true;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void ParseIp(string ip, ref byte[] buf, ref Byte startIndex)
        {

            IPAddress ipd;

            if (IPAddress.TryParse(ip, out ipd))
            {

                Byte[] ipdA = ipd.GetAddressBytes();
                foreach (Byte i in ipdA)
                {
                    buf[startIndex++] = i;
                }
            }
            else
                throw new Exception("wrong ip address");

        }

        private void ParseU16(string text, ref byte[] buf, ref Byte startIndex)
        {
            ushort value;

            if (ushort.TryParse(text, out value))
            {
                // BitConverter uses machine byte order, so on little-endian hardware 502 is
                // written as 0xF6 then 0x01, advancing the index by 2.
                byte[] bytes = BitConverter.GetBytes(value);
                foreach (Byte i in bytes)
                {
                    buf[startIndex++] = i;
                }
            }
            else
                throw new Exception("wrong u16");
        }

        /// <summary>
        /// Reads four bytes from index into dotted form and advances index by 4.
        /// </summary>
        private void BytesToIp(byte[] data, ref byte index, out string ip)
        {
            ip = data[index++] + "."
                + data[index++] + "."
                + data[index++] + "."
                + data[index++];
            return;
        }



    }
}
