using System;

namespace UsbBurner.Utils
{
    /// <summary>
    /// Talks to the bootloader device through the HID port: passes on its arrival and removal,
    /// sends the view's reports and moves fuState on the device's answers.
    ///
    /// The answers (input reports) are laid out as
    ///   byte 0: report ID 0x03
    ///   byte 1: the command answered (0x64, 0x6E, 0x65, 0x6F or 0xF0)
    ///   byte 2: result, 0x00 = acknowledged (ok), any other value = not acknowledged
    /// and they mean:
    ///   03 64 00  flash erased after the program start  -> WAITERASE       becomes PROGRAM
    ///   03 6E 00  ready after the verify start           -> WAITVERIFYERASE becomes VERIFY
    ///   03 65 00  a program burst was written            -> WAITPROG        becomes PROGRAM
    ///   03 6F 00  a verify burst matches the flash       -> WAITVERIFY      becomes VERIFY
    ///   03 6F xx  (xx not 00) a verify burst differs     -> VERIFY or WAITVERIFY becomes VERIFY_ERROR
    ///   03 F0 ..  the status reply (64 bytes or more), passed on through OnStatusRecieved
    /// Any other answer, or an answer in another state, moves nothing.
    /// </summary>
    public class UsbManager
    {
        const byte _AC26N_START_TRANSFER = 0x64;
        const byte _AC26N_DATA_TRANSFER = 0x65;
        const byte _AC26N_VERIFY_START_TRANSFER = 0x6E;
        const byte _AC26N_VERIFY_DATA_TRANSFER = 0x6F;
        const byte _GET_STATUS = 0xF0;
        const byte _ACK = 0x00;

        public delegate void ChangedEventHandler(object sender, EventArgs e);
        public delegate void StatusRecievedHandler(byte[] data);

        /// <summary>
        /// Raised with the UsbHidPort as sender; its DeviceFound tells which device it is.
        /// </summary>
        public event ChangedEventHandler OnSpecifiedDeviceFound;
        public event ChangedEventHandler OnDeviceRemoved;
        public event ChangedEventHandler OnDeviceArrived;
        public event StatusRecievedHandler OnStatusRecieved;

        public FirmwareUpgradeState fuState;
        /// <summary>
        /// Whether the last answer was acknowledged.
        /// </summary>
        public bool Ack;

        UsbLibrary.UsbHidPort _usbHidPort;

        public UsbManager(UsbLibrary.UsbHidPort usbHidPort)
        {
            _usbHidPort = usbHidPort;
            _usbHidPort.OnDeviceArrived += new EventHandler(usbHidPort_OnDeviceArrived);
            _usbHidPort.OnSpecifiedDeviceArrived += new EventHandler(usbHidPort_OnSpecifiedDeviceArrived);
            _usbHidPort.OnSpecifiedDeviceRemoved += new EventHandler(usbHidPort_OnSpecifiedDeviceRemoved);
            _usbHidPort.OnDataRecieved += new UsbLibrary.DataRecievedEventHandler(usbHidPort_OnDataRecieved);
        }

        /// <summary>
        /// Reports a device that was attached before the start (OnSpecifiedDeviceFound).
        /// </summary>
        public void CheckDevicePresent()
        {
            _usbHidPort.CheckDevicePresent();
        }

        /// <summary>
        /// Sends the first len bytes of buf as one output report. target is not part of the
        /// report (the view always passes 0).
        /// </summary>
        public void SendData(byte[] buf, int len, byte target)
        {
            byte[] report = new byte[len];
            Array.Copy(buf, report, len);
            _usbHidPort.SendData(report);
        }

        void usbHidPort_OnDeviceArrived(object sender, EventArgs e)
        {
            if (OnDeviceArrived != null)
                OnDeviceArrived(sender, e);
        }

        void usbHidPort_OnSpecifiedDeviceArrived(object sender, EventArgs e)
        {
            if (OnSpecifiedDeviceFound != null)
                OnSpecifiedDeviceFound(sender, e);
        }

        void usbHidPort_OnSpecifiedDeviceRemoved(object sender, EventArgs e)
        {
            if (OnDeviceRemoved != null)
                OnDeviceRemoved(sender, e);
        }

        void usbHidPort_OnDataRecieved(object sender, UsbLibrary.DataRecievedEventArgs args)
        {
            byte[] data = args.data;
            Ack = data[2] == _ACK;
            if (data[1] == _GET_STATUS)
            {
                if (OnStatusRecieved != null)
                    OnStatusRecieved(data);
                return;
            }
            FirmwareUpgradeState.FUState state = fuState.FuState;
            switch (data[1])
            {
                case _AC26N_START_TRANSFER:
                    if (Ack && state == FirmwareUpgradeState.FUState.WAITERASE)
                        fuState.FuState = FirmwareUpgradeState.FUState.PROGRAM;
                    break;
                case _AC26N_VERIFY_START_TRANSFER:
                    if (Ack && state == FirmwareUpgradeState.FUState.WAITVERIFYERASE)
                        fuState.FuState = FirmwareUpgradeState.FUState.VERIFY;
                    break;
                case _AC26N_DATA_TRANSFER:
                    if (Ack && state == FirmwareUpgradeState.FUState.WAITPROG)
                        fuState.FuState = FirmwareUpgradeState.FUState.PROGRAM;
                    break;
                case _AC26N_VERIFY_DATA_TRANSFER:
                    if (!Ack && (state == FirmwareUpgradeState.FUState.VERIFY || state == FirmwareUpgradeState.FUState.WAITVERIFY))
                        fuState.FuState = FirmwareUpgradeState.FUState.VERIFY_ERROR;
                    else if (Ack && state == FirmwareUpgradeState.FUState.WAITVERIFY)
                        fuState.FuState = FirmwareUpgradeState.FUState.VERIFY;
                    break;
            }
        }
    }
}
