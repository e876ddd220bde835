/*
 * Watches for USB device arrival and removal through the main window's message loop. When serial
 * auto-connect is enabled, it opens or closes serial connections for the matching COM ports. Init
 * hooks the window, creates the USBClass watcher and routes its events to the attach and remove
 * handlers. Those handlers query WMI for ports of the known device types, compare the result with
 * portList, connect new ports or disconnect vanished ones, and only then re-raise the event to
 * this class's subscribers.
 */
using System;
using System.Linq;
using System.Management;
using System.Runtime.Serialization.Json;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;

using USBClassLibrary;
using System.Collections.Generic;
using NorroVia.ViewModels;
using NorroVia.Models;

namespace NorroVia.Utils
{
    public sealed class USBPortManager
    {
        private static USBClass USBPort;
        private static List<USBClass.DeviceProperties> USBDeviceProperties = new List<USBClass.DeviceProperties>();
        /// <summary>
        /// Ports connected by the attach handler and not yet removed; both handlers match entries
        /// by port name, so a port is connected only once.
        /// </summary>
        public static List<NorroVia.Utils.WMIManager.USBPortInfo> portList = new List<WMIManager.USBPortInfo>();
        
        public static event USBClass.USBDeviceEventHandler USBDeviceAttached;
        public static event USBClass.USBDeviceEventHandler USBDeviceRemoved;

        private static void notifyUSBDeviceAttached(object sender, USBClass.USBDeviceEventArgs e)
        {
            if (USBDeviceAttached != null)
            {
                USBDeviceAttached(sender, e);
            }
        }

        private static void notifyUSBDeviceRemoved(object sender, USBClass.USBDeviceEventArgs e)
        {
             if (USBDeviceRemoved != null)
            {
                USBDeviceRemoved(sender, e);
            }
        }

        public static bool AutoConnect
        {
            get { return (Application.Current as App).Options2.SerialPortAutoConnect; }
        }

        public static void Init(Window win)
        {

            // Init needs a window whose handle already exists, because both the message hook and
            // the device-change registration use its HwndSource.
            HwndSource source = PresentationSource.FromVisual(win) as HwndSource;
            source.AddHook(WndProc);

            USBPort = new USBClass();
            USBPort.USBDeviceAttached += new USBClass.USBDeviceEventHandler(USBPort_USBDeviceAttached);
            USBPort.USBDeviceRemoved += new USBClass.USBDeviceEventHandler(USBPort_USBDeviceRemoved);
            USBPort.RegisterForDeviceChange(true, source.Handle);
            if (AutoConnect)
            {
                // Calling the attach handler directly connects ports already plugged in at
                // startup; subscribers then receive a null sender and null event args.
                USBPort_USBDeviceAttached(null, null);
            }
        }

        private static void USBPort_USBDeviceAttached(object sender, USBClass.USBDeviceEventArgs e)
        {
            (Application.Current as App).Log.Log("port manager: usb device attached", KindStringPair.EKind.DEBUG);
            // Without auto-connect the event is only passed on.
            if (!AutoConnect)
            {
                notifyUSBDeviceAttached(sender, e);
                return;
            }
            USBCheckDeviceConnectionDelegate del = new USBCheckDeviceConnectionDelegate(USBCheckDeviceConnection);
            // The WMI query runs synchronously on this thread (delegate BeginInvoke is not
            // supported on .NET).
            List<WMIManager.USBPortInfo> portList2 = del();
            // A null list means no device type in TypeDataSource has both a VID and a PID, so
            // nothing is connected.
            if (portList2 == null)
            {
                notifyUSBDeviceAttached(sender, e);
                return;
            }
                
            foreach (WMIManager.USBPortInfo port in portList2)
            {
                // Ports already in portList are skipped, so a repeated attach event does not
                // reconnect them.
                if (portList.FirstOrDefault(x => x.Port == port.Port) == null)
                {
                    // Each new port is connected at 115200 baud with 8 data bits, one stop bit and
                    // parity 0, through a fresh view model that holds only that port name.
                    SerialPortSetupViewModel spsvm = new SerialPortSetupViewModel();
                    spsvm.PortNames = new string[] { port.Port };
                    spsvm.PortIndex = 0;
                    spsvm.Parity = 0;
                    spsvm.StopBits = 1;
                    spsvm.DataBits = 8;
                    spsvm.BaudRate = 115200;
                    spsvm.Connect(port);
                    portList.Add(port);
                }
            }
            notifyUSBDeviceAttached(sender, e);
        }

        private static void USBPort_USBDeviceRemoved(object sender, USBClass.USBDeviceEventArgs e)
        {
            (Application.Current as App).Log.Log("port manager: usb device removed", KindStringPair.EKind.DEBUG);

            if (!AutoConnect)
            {
                notifyUSBDeviceRemoved(sender, e);
                return;
            }

            USBCheckDeviceConnectionDelegate del = new USBCheckDeviceConnectionDelegate(USBCheckDeviceConnection);
            List<WMIManager.USBPortInfo> portList2 = del();

            // Disconnects every tracked port that WMI no longer reports. After RemoveAt the index
            // steps back, so the element that moved into slot i is checked next.
            for (int i = 0; i < portList.Count; i++)
            {
                WMIManager.USBPortInfo port = portList[i];
                {
                    if (portList2.FirstOrDefault(x => x.Port == port.Port) == null)
                    {
                        // The disconnect goes through a new view model built with the same
                        // settings, not the one used to connect.
                        SerialPortSetupViewModel spsvm = new SerialPortSetupViewModel();
                        spsvm.PortNames = new string[] { port.Port };
                        spsvm.PortIndex = 0;
                        spsvm.Parity = 0;
                        spsvm.StopBits = 1;
                        spsvm.DataBits = 8;
                        spsvm.BaudRate = 115200;
                        spsvm.Disconnect();
                        portList.RemoveAt(i);
                        i--;
                    }
                }
            }
            notifyUSBDeviceRemoved(sender, e);
        }

        private delegate List<WMIManager.USBPortInfo> USBCheckDeviceConnectionDelegate();

        /// <summary>
        /// Runs the WMI COM port query for each device type with a nonzero VID and PID. Each result
        /// replaces the previous one, so the list for the last such type is returned, or null when
        /// there is none.
        /// </summary>
        private static List<WMIManager.USBPortInfo> USBCheckDeviceConnection()
        {
            List<WMIManager.USBPortInfo> portList2 = null;
            var types = TypeDataSource.DataSource.Where(x => ((x.PID != 0) && (x.VID != 0)));
            foreach (TypeDataSource.TypeData td in types)
            {
                portList2 = WMIManager.COMPortInfo.GetCOMPortsInfo(td.VID, td.PID);
            }
            return portList2;
        }

        private static bool USBTryMyDeviceConnection(uint myDeviceVID, uint myDevicePID, ref USBClass.DeviceProperties USBDeviceProperties)
        {
            // Use Overload 3, which by default connects to device after it has been found.
            if (USBClass.GetUSBDevice(myDeviceVID, myDevicePID, ref USBDeviceProperties, true, true))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Copies each window message into a Windows Forms Message so USBClass can detect device
        /// changes. handled stays false, so WPF and any other hooks still see the message.
        /// </summary>
        private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            System.Windows.Forms.Message m = new System.Windows.Forms.Message();
            m.HWnd = hwnd;
            m.LParam = lParam;
            m.Msg = msg;
            m.WParam = wParam;

            USBPort.ProcessWindowsMessage(ref m);

            handled = false;

            return IntPtr.Zero;
        }
    }
}
