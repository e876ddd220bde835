// Stand-in for the USB driver library (namespace USBClassLibrary) and for this machine's USB devices.
// The devices are read from the text file named by the environment variable USBCLASS_DEVICES,
// one a line: "VID PID CLASS [description]", VID and PID in hex. No variable or no file: no devices.
// Device-change notification (RegisterForDeviceChange, the USBDeviceAttached/USBDeviceRemoved events)
// never fires here: no device is plugged in or out while the program runs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace USBClassLibrary
{
    public partial class USBClass
    {
        public struct DeviceProperties
        {
            public string DeviceClass;
        }

        public class USBDeviceEventArgs : EventArgs
        {
        }

        public delegate void USBDeviceEventHandler(object sender, USBDeviceEventArgs e);

        public event USBDeviceEventHandler USBDeviceAttached;
        public event USBDeviceEventHandler USBDeviceRemoved;

        /// <summary>Registers the window for device-change messages; there are none here.</summary>
        public bool RegisterForDeviceChange(bool register, IntPtr windowHandle)
        {
            return true;
        }

        static string DevicesFile
        {
            get { return Environment.GetEnvironmentVariable("USBCLASS_DEVICES"); }
        }

        static List<string> ReadDevices()
        {
            string file = DevicesFile;
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
                return new List<string>();
            return new List<string>(File.ReadAllLines(file));
        }

        static bool Match(string line, uint vid, uint pid, out string[] fields)
        {
            fields = line.Split(new[] { ' ', '\t' }, 4, StringSplitOptions.RemoveEmptyEntries);
            uint v, p;
            return fields.Length >= 3
                && uint.TryParse(fields[0], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out v)
                && uint.TryParse(fields[1], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out p)
                && v == vid && p == pid;
        }

        public static bool GetUSBDevice(uint vid, uint pid, ref DeviceProperties dp, bool getCOMPort, bool connect)
        {
            dp = default(DeviceProperties);
            foreach (string line in ReadDevices())
            {
                string[] fields;
                if (Match(line, vid, pid, out fields))
                {
                    dp.DeviceClass = fields[2];
                    return true;
                }
            }
            return false;
        }

        public static bool RemoveUSBDevice(uint vid, uint pid, ref DeviceProperties dp, string deviceClass, string label)
        {
            List<string> lines = ReadDevices();
            int removed = lines.RemoveAll(line =>
            {
                string[] fields;
                return Match(line, vid, pid, out fields) && string.Equals(fields[2], deviceClass, StringComparison.OrdinalIgnoreCase);
            });
            if (removed > 0)
                File.WriteAllLines(DevicesFile, lines.ToArray());
            return removed > 0;
        }
    }
}
