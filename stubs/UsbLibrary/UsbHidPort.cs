// Stand-in for the HID library (namespace UsbLibrary, UsbHidPort) and for the bootloader device behind it.
// No device is attached here: CheckDevicePresent finds nothing until Attach is called.
// Attach, Remove and ReceiveReport are what the real library does on its own when the device arrives,
// goes away or sends an input report; whoever plays the device (a test) calls them.
// SendData keeps every output report in SentReports instead of writing it to a device.
using System;
using System.Collections.Generic;

namespace UsbLibrary
{
    public class DataRecievedEventArgs : EventArgs
    {
        public byte[] data;

        public DataRecievedEventArgs(byte[] data)
        {
            this.data = data;
        }
    }

    public delegate void DataRecievedEventHandler(object sender, DataRecievedEventArgs args);

    public class UsbHidPort
    {
        /// <summary>
        /// Index of the attached bootloader device in the burner's device list, -1 while none is attached.
        /// </summary>
        public int DeviceFound = -1;
        public List<byte[]> SentReports = new List<byte[]>();

        public event EventHandler OnDeviceArrived;
        public event EventHandler OnSpecifiedDeviceArrived;
        public event EventHandler OnSpecifiedDeviceRemoved;
        public event DataRecievedEventHandler OnDataRecieved;

        public void CheckDevicePresent()
        {
            if (DeviceFound >= 0 && OnSpecifiedDeviceArrived != null)
                OnSpecifiedDeviceArrived(this, EventArgs.Empty);
        }

        public void SendData(byte[] report)
        {
            SentReports.Add(report);
        }

        /// <summary>
        /// A HID device arrives; deviceIndex is its place in the device list, or -1 for a device that is not a bootloader.
        /// </summary>
        public void Attach(int deviceIndex)
        {
            if (OnDeviceArrived != null)
                OnDeviceArrived(this, EventArgs.Empty);
            if (deviceIndex < 0)
                return;
            DeviceFound = deviceIndex;
            CheckDevicePresent();
        }

        public void Remove()
        {
            if (DeviceFound < 0)
                return;
            DeviceFound = -1;
            if (OnSpecifiedDeviceRemoved != null)
                OnSpecifiedDeviceRemoved(this, EventArgs.Empty);
        }

        /// <summary>
        /// The device sends an input report (byte 0 the report ID).
        /// </summary>
        public void ReceiveReport(byte[] report)
        {
            if (OnDataRecieved != null)
                OnDataRecieved(this, new DataRecievedEventArgs(report));
        }
    }
}
