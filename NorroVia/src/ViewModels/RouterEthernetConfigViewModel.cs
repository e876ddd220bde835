/*
 * Holds a router's Ethernet settings for editing. It also encodes them into a
 * set-system-parameters command and decodes them from a controller's reply. Init reads a byte
 * block into the bound properties. SendMessage calls ToBuffer to lay the same properties back out,
 * queues the command on the ControllerViewModel, and lets SetSysParamsAnswerCallback report the
 * outcome. Both directions share one layout: three leading bytes, three MAC bytes, three IPv4
 * addresses, three 16-bit ports, and a 16-bit flag word only when the router firmware version is
 * above 12.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using NorroVia.Models;
using NorroVia.Commands;
using System.Net;
using NorroVia.Utils;
using System.Windows;

namespace NorroVia.ViewModels
{
    class RouterEthernetConfigViewModel : ViewModelBase
    {
        /// <summary>
        /// Defaults shown until Init loads the controller's values; the MAC default has the three
        /// parts that ToBuffer requires.
        /// </summary>
        IPAddress serverAddress = IPAddress.Parse("192.168.0.1");
        IPAddress subnetMask = IPAddress.Parse("255.255.255.0");
        IPAddress serverGateway = IPAddress.Parse("192.168.0.1");
        UInt16 cmdPort = 1025;
        UInt16 streamPort = 1026;
        UInt16 discoveryPort = 1027;
        string macAddress = "00:00:00";
        /// <summary>
        /// Bit 0 of the optional flag word; Init tests it and ToBuffer sets it from DHCP.
        /// </summary>
        const UInt16 DHCP_ENABLED = 0x0001;

        bool dhcp;
        string controllerName;
        public bool DHCP
        {
            get
            {
                return dhcp;
            }

            set
            {
                if (value != dhcp)
                {
                    dhcp = value;
                    OnPropertyChanged("DHCP");
                }
            }
        }

        public string ControllerName
        {
            get
            {
                return controllerName;
            }

            set
            {
                if (value != controllerName)
                {
                    controllerName = value;
                    OnPropertyChanged("ControllerName");
                }
            }
        }

        public IPAddress ServerAddress
        {
            get
            {
                return serverAddress;
            }

            set
            {
                // IPAddress does not overload the != operator, so this compares references: a
                // freshly parsed equal address, as Init produces, still counts as a change and
                // raises PropertyChanged.
                if (value != serverAddress)
                {
                    serverAddress = value;
                    OnPropertyChanged("ServerAddress");
                }
            }
        }

        public IPAddress SubnetMask
        {
            get
            {
                return subnetMask;
            }

            set
            {
                if (value != subnetMask)
                {
                    subnetMask = value;
                    OnPropertyChanged("SubnetMask");
                }
            }
        }

        public IPAddress ServerGateway
        {
            get
            {
                return serverGateway;
            }

            set
            {
                if (value != serverGateway)
                {
                    serverGateway = value;
                    OnPropertyChanged("ServerGateway");
                }
            }
        }

        public UInt16 CmdPort
        {
            get
            {
                return cmdPort;
            }

            set
            {
                if (value != cmdPort)
                {
                    cmdPort = value;
                    OnPropertyChanged("CmdPort");
                }
            }
        }

        public UInt16 StreamPort
        {
            get
            {
                return streamPort;
            }

            set
            {
                if (value != streamPort)
                {
                    streamPort = value;
                    OnPropertyChanged("StreamPort");
                }
            }
        }

        public UInt16 DiscoveryPort
        {
            get
            {
                return discoveryPort;
            }

            set
            {
                if (value != discoveryPort)
                {
                    discoveryPort = value;
                    OnPropertyChanged("DiscoveryPort");
                }
            }
        }
        public string MacAddress
        {
            get
            {
                return macAddress;
            }

            set
            {
                if (value != macAddress)
                {
                    macAddress = value;
                    OnPropertyChanged("MacAddress");
                }
            }
        }

        /// <summary>
        /// Writes the outgoing parameter block into buf from index and leaves index at the byte
        /// count written. With firmware above 12 that is 26 bytes (3 leading + 3 MAC + 12 address +
        /// 6 port + 2 flag), otherwise 24.
        /// </summary>
        private void ToBuffer(byte[] buf, ref byte index, ControllerViewModel sender)
        {
            String[] macs = MacAddress.Split(':');
            int mac;
            // These three fixed bytes fill the positions that Init skips when decoding.
            buf[index++] = 0xD4;
            buf[index++] = 0x1C;
            buf[index++] = 0x1C;
            foreach (String macPart in macs)   /// mac address // enough to discover controllers
            {
                // Each colon-separated part is read as hex and cast to one byte, so "0A" gives
                // 0x0A; a non-hex part makes Parse throw.
                mac = System.Int32.Parse(macPart, System.Globalization.NumberStyles.HexNumber);
                buf[index++] = (byte)mac;
            }
            // The check assumes index started at 0: three leading bytes plus exactly three MAC
            // parts reach 6. A MAC such as "00:11" or "00:11:22:33" throws here before any command
            // is built.
            if(index != 6)
                throw new Exception("wrong mac address");
            ParseIp(ServerAddress, ref buf, ref index);
            ParseIp(SubnetMask, ref buf, ref index);
            ParseIp(ServerGateway, ref buf, ref index);
            // Ports go through BitConverter, so their byte order follows the host machine
            // (little-endian on x86 and x64); Init reads them back the same way.
            ParseU16(CmdPort, ref buf, ref index);
            ParseU16(StreamPort, ref buf, ref index);
            ParseU16(DiscoveryPort, ref buf, ref index);
            // The flag word is written under the same firmware condition Init uses when reading,
            // keeping both layouts aligned.
            if (sender != null && sender.RouterFirmwareVersion > 12)
            {
                ushort param = 0;
                if (DHCP)
                    param |= DHCP_ENABLED;
                ParseU16(param, ref buf, ref index);
            }
        }

        /// <summary>
        /// Copies the address bytes in network order, one per position, advancing startIndex; for
        /// an IPv4 address that is four bytes.
        /// </summary>
        private void ParseIp(IPAddress addr, ref byte[] buf, ref byte startIndex)
        {
            byte[] addrB = addr.GetAddressBytes();
            foreach (byte p in addrB)
                buf[startIndex++] = p;
        }

        private void ParseU16(UInt16 port, ref byte[] buf, ref byte startIndex)
        {
            byte[] portB = BitConverter.GetBytes(port);
            foreach (byte p in portB)
                buf[startIndex++] = p;
        }

        /// <summary>
        /// Handles the controller's reply to the set-parameters command. The application's Wait
        /// flag is cleared first, so it ends whichever message follows. Any reply other than OK is
        /// reported as a write error.
        /// </summary>
        public void SetSysParamsAnswerCallback(ApplicationModel.EApplicationReply i,
            PDU receive, ControllerViewModel sender, SynopticObjectModel target)
        {
            (Application.Current as App).svm.Wait = false;
            switch (i)
            {
                case ApplicationModel.EApplicationReply.OK:
                    MessageBox.Show("Restart the Controller",
                        (Application.Current as App).svm.AppNameByVersion(),
                        MessageBoxButton.OK,
                         MessageBoxImage.Information);
                    break;
                default:
                    MessageBox.Show("Error writing data, please retry",
                        (Application.Current as App).svm.AppNameByVersion(),
                        MessageBoxButton.OK,
                         MessageBoxImage.Exclamation);
                    break;
            }
        }
        
        /// <summary>
        /// Builds the set-parameters PDU from the current properties and queues it on sender.
        /// ToBuffer runs first, so a malformed MAC address throws before the router name is set or
        /// anything is queued.
        /// </summary>
        public void SendMessage(ControllerViewModel sender)
        {
            int bufSize = 250; /// buffer size max
            byte[] buf = new byte[bufSize];
            byte length = 0;
            ToBuffer(buf, ref length, sender);
            PDU pdu = new PDU();
            pdu.address = 1;// write params to memeory:
            pdu.command = ApplicationModel.HOST_CMD_SET_SYS_PARAMS;
            // Only the bytes ToBuffer produced count as payload (26 with firmware above 12),
            // although all 250 buffer bytes are copied into the PDU data.
            pdu.length = length;
            buf.CopyTo(pdu.data, 0);
            CommandModel csm = new CommandModel(pdu);
            csm.IsGeneric = true;
            csm.Pdu.pcSendTimeout = 4000;
            // The reply is routed to SetSysParamsAnswerCallback, which clears the wait state and
            // shows the result.
            csm.UserFunc = SetSysParamsAnswerCallback;

            // The router name goes through its own call, only when the controller reports support,
            // before the parameter command is queued.
            if (sender.IsControlNameSupported())
            {
                sender.SetRouterName(controllerName);
            }
            sender.AddCommand(csm);
        }

        /// <summary>
        /// Decodes a parameter block from the controller into the properties, each setter raising
        /// PropertyChanged. data must hold at least 24 bytes, or 26 when sender's firmware is above
        /// 12; a shorter array makes the reads throw.
        /// </summary>
        internal void Init(byte[] data, ControllerViewModel sender)
        {
            byte index = 0;
            index++;// dService
            index++;//  dNetThread
            index++;//  dFunctionEsclave

            byte mac0 = data[index++];
           byte mac1 = data[index++];
           byte mac2 = data[index++];
      
            // Each MAC byte becomes two uppercase hex digits, so 0x0A, 0x1B, 0x2C give "0A:1B:2C",
            // the three-part form ToBuffer parses back.
            MacAddress = mac0.ToString("X2") + ":" + mac1.ToString("X2") + ":" + mac2.ToString("X2");

            String ip;
            BytesToIp(data, ref index, out ip);
            ServerAddress = IPAddress.Parse(ip);
            BytesToIp(data, ref index, out ip);
            SubnetMask = IPAddress.Parse(ip);
            BytesToIp(data, ref index, out ip);
            ServerGateway = IPAddress.Parse(ip);
            CmdPort = BitConverter.ToUInt16(data, index);
            index += 2;
            StreamPort = BitConverter.ToUInt16(data, index);
            index += 2;
            DiscoveryPort = BitConverter.ToUInt16(data, index);
            index += 2;
            // DHCP is reset first, so with older firmware, whose block has no flag word, it always
            // ends up off.
            DHCP = false;
            if (sender != null && sender.RouterFirmwareVersion > 12)
            {
                UInt16 param = BitConverter.ToUInt16(data, index);
                index += 2;
                // Only bit 0 is read: a flag word of 0x0003 makes DHCP true and the other bit is
                // ignored.
                DHCP = (param & DHCP_ENABLED) == DHCP_ENABLED;
            }
        }

        private void BytesToIp(Byte[] data, ref byte index, out string ip)
        {
            string[] sIp = new string[] 
            {
                data[index++].ToString(),
                ".",
                data[index++].ToString(),
                ".",
                data[index++].ToString(),
                ".",
                data[index++].ToString()
            };
            ip = string.Concat(sIp);
        }
    }
}
