/*
 * Two classes track a USB-attached controller and keep a ControllerViewModel for it.
 * UsbManagerModel checks for fixed vendor/product ID pairs, and CreateNetwork gives its existing
 * view model a new network from serial-style settings. WinUsbManagerModel opens a WinUSB device
 * listed under a fixed interface GUID and sorts its pipes into one read pipe and one write pipe.
 * Each time it adopts a device it replaces its ControllerViewModel with a new one whose
 * SubnetModel reads those pipes on a background task. The flow is Start, then Init, then
 * FindDevice, after which OnDeviceChange handles later attach and detach events; m_Device, the two
 * pipes and controllerViewModel are the state these steps share.
 */
namespace NorroVia.Models {
    public class UsbManagerModel : System.IDisposable {
        /// <summary>
        /// One older vendor/product pair and one newer vendor with two product IDs;
        /// IsUsbControllerAttached tests them in the order declared.
        /// </summary>
        internal const ushort IXVALIN_VENDOR_ID_OLD = 43690;
        internal const ushort IXVALIN_PRODUCT_ID_OLD = 48059;
        internal const ushort IXVALIN_VENDOR_ID = 9531;
        internal const ushort IXVALIN_PRODUCT_ID_C8 = 1;
        internal const ushort IXVALIN_PRODUCT_ID_C2 = 2;
        private NorroVia.ViewModels.ControllerViewModel controllerViewModel;
        private System.Windows.Threading.Dispatcher dispatcher;
        private bool disposed;
        internal NorroVia.ViewModels.ControllerViewModel ControllerVM { get { return controllerViewModel; } }
        /// <summary>
        /// Returns null when there is no controller view model, so callers must check before using
        /// the network.
        /// </summary>
        public NorroVia.Models.SubnetModel Network {
            get {
                if (controllerViewModel == null) {
                    return null;
                }
                return controllerViewModel.Network;
            }
        }
        /// <summary>
        /// Needs controllerViewModel to be set already, because nothing here creates it. It
        /// replaces the controller's network, sets the state to STOP, and then runs scheduler step
        /// 0.
        /// </summary>
        internal void CreateNetwork(NorroVia.Models.SubnetModel.EConnectionKind eConnectionKind, string p, int BaudRate, int Parity, int DataBits, int StopBits, int Handshake) {
            controllerViewModel.Network = new NorroVia.Models.SubnetModel(eConnectionKind, p, BaudRate, Parity, DataBits, StopBits, Handshake, controllerViewModel);
            controllerViewModel.State = NorroVia.ViewModels.ControllerViewModel.EState.STOP;
            controllerViewModel.SchedulerStep(0);
        }
        /// <summary>
        /// Stops at the first pair GetUSBDevice reports as present and returns false only if all
        /// three fail. The filled-in properties are reused between calls and never read.
        /// </summary>
        public bool IsUsbControllerAttached() {
            USBClassLibrary.USBClass.DeviceProperties properties = default(USBClassLibrary.USBClass.DeviceProperties);
            if (USBClassLibrary.USBClass.GetUSBDevice(IXVALIN_VENDOR_ID_OLD, IXVALIN_PRODUCT_ID_OLD, ref properties, true, true)) {
                return true;
            }
            if (USBClassLibrary.USBClass.GetUSBDevice(IXVALIN_VENDOR_ID, IXVALIN_PRODUCT_ID_C8, ref properties, true, true)) {
                return true;
            }
            if (USBClassLibrary.USBClass.GetUSBDevice(IXVALIN_VENDOR_ID, IXVALIN_PRODUCT_ID_C2, ref properties, true, true)) {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Only stores the dispatcher; Stop does nothing, so starting and stopping leave the view
        /// model alone.
        /// </summary>
        public void Start(System.Windows.Threading.Dispatcher _dis) {
            dispatcher = _dis;
        }
        public void Stop() { }
        /// <summary>
        /// The disposed flag makes later calls do nothing, so calling Dispose twice disposes the
        /// view model only once.
        /// </summary>
        public void Dispose() {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
        /// <summary>
        /// With disposing false only the flag is set; the view model is disposed and released only
        /// on the explicit Dispose path.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (!disposed) {
                if (disposing && controllerViewModel != null) {
                    controllerViewModel.Dispose();
                    controllerViewModel = null;
                }
                disposed = true;
            }
        }
    }

    public class WinUsbManagerModel {
        private const string MsgErrorCaption = "WinUSB Test Error";
        private const string MsgHexValue = "Invalid hex value.";
        private const string MsgInvalidGuid = "Invalid GUID.";
        private const string MsgInvalidTimeout = "Timeout value invalid.";
        private const string MsgAttach = "Attached";
        private const string MsgDetach = "Detached";
        private const string MsgFound = "Device attached.";
        private const string MsgNotFound = "Device not found.";
        private const string MsgDetached = "Device detached.";
        private const string MsgOpenError = "Unable to open device: ";
        internal const ushort IXVALIN_VENDOR_ID_OLD = 43690;
        internal const ushort IXVALIN_PRODUCT_ID_OLD = 48059;
        internal const ushort IXVALIN_VENDOR_ID = 9531;
        internal const ushort IXVALIN_PRODUCT_ID_C8 = 1;
        internal const ushort IXVALIN_PRODUCT_ID_C2 = 2;
        private const string TipGuid = "Cut and paste the GUID from the driver INF file";
        private const string TipFind = "Look for USB devices with this GUID";
        private const string TipLength = "Maximum number of bytes to read";
        private const string TipType = "bmRequestType field. Common values:\n0 = device\n1 = interface\n2 = endpoint";
        private const string TipRequest = "bRequest field. Common values:\n0 = Get Status\n1 = Clear Feature\n3 = Set Feature\n6 = Get Descriptor\n7 = Set Descriptor\n8 = Get Configuration\n9 = Set Configuration\nA = Get Interface\nB = Set Interface";
        private const string TipValue = "wValue field. For descriptors:\n100 = Device Descriptor\n200 = Configuration Descriptor\n30x = String Descriptor x";
        private const string TipIndex = "wIndex field. For string descriptors, language ID.";
        private const string TipReadUseShortPacket = "When True, a short packet indicates all data has been sent, and \nthe read operation is terminated.\n\nWhen False, reading continues after receiving a short packet until \nthe specified number of bytes are received or the read times out.";
        private const string TipWriteUseShortPacket = "When True, a write operation that is a multiple of the maximum \npacket size for the endpoint is terminated with a zero-length packet.\n\nWhen False, a zero-length packet is never added to a write operation. \nThe USB device must know in advance the size of the transfer, or the \nlength must never be a multiple of the maximum packet size.";
        private const string TipEndpoint = "Endpoint for data transfer";
        private const string TipDirection = "Direction of transfer";
        private const string TipTransfer = "Execute data transfer";
        private const string TipOutData = "Data to send, as hex bytes";
        private const string TipClearBuf = "Clear read buffer";
        private const string TipReadTimeout = "Time to wait for read data";
        /// <summary>
        /// Given to every SubnetModel built in UserDeviceAttach as its timeout.
        /// </summary>
        private uint TIME_OUT = 5000;
        /// <summary>
        /// m_WinUsb lists the devices for the GUID and raises DeviceChange. m_Device is the opened
        /// device or null. readPipe and writePipe hold the pipes picked in DeviceAttached(dev).
        /// </summary>
        private WinUsbNet.WinUsbManager m_WinUsb;
        private WinUsbNet.UsbDevice m_Device;
        private WinUsbNet.PipeStream readPipe;
        private WinUsbNet.PipeStream writePipe;
        private const uint WD_USB_CYCLE_PORT = 2;
        private NorroVia.ViewModels.ControllerViewModel controllerViewModel;
        private bool disposed;
        /// <summary>
        /// Clears m_Device first, so during discovery and later attach events no device counts as
        /// current.
        /// </summary>
        public void Init() {
            DeviceDetached();
            FindDevice();
        }
        /// <summary>
        /// Disposes any earlier manager before building a new one, so only one manager raises
        /// DeviceChange. If construction throws, the error is logged and the method returns without
        /// subscribing. Devices already present are handled here by DeviceAttached, and the handler
        /// is attached only after that.
        /// </summary>
        private void FindDevice() {
            try {
                System.Guid guid = new System.Guid("32D64EA8-D8D2-452B-95CD-6FD8D32BD197");
                if (m_WinUsb != null) {
                    m_WinUsb.Dispose();
                }
                m_WinUsb = new WinUsbNet.WinUsbManager(guid);
            } catch {
                LogMsg(MsgInvalidGuid, WinUsbManagerModel.MsgType.MSG_Err);
                return;
            }
            // With at least one listed device, each is tried in turn; otherwise "Device not found"
            // is logged.
            if (m_WinUsb.UsbDevices.Count != 0) {
                DeviceAttached();
            } else {
                LogMsg(MsgNotFound, WinUsbManagerModel.MsgType.MSG_Info);
            }
            m_WinUsb.DeviceChange += OnDeviceChange;
        }
        /// <summary>
        /// Goes through the devices in list order and stops at the first one that opens. If none
        /// opens, m_Device keeps whatever value it had.
        /// </summary>
        private void DeviceAttached() {
            foreach (WinUsbNet.UsbDevice dev in m_WinUsb.UsbDevices) {
                if (DeviceAttached(dev)) {
                    return;
                }
            }
        }
        /// <summary>
        /// An open failure is logged and returns false, so the caller tries the next device. On
        /// success m_Device is set before UserDeviceAttach, which reads its name. A pipe that only
        /// reads becomes readPipe and one that only writes becomes writePipe. Two-way pipes are
        /// skipped, and if there are several of one kind the last one wins. Neither field is
        /// cleared first, so a device without one kind of pipe keeps the previous device's pipe.
        /// </summary>
        private bool DeviceAttached(WinUsbNet.UsbDevice dev) {
            try {
                dev.Open();
            } catch (System.Exception ex) {
                LogMsg(MsgOpenError + ex.Message, WinUsbManagerModel.MsgType.MSG_Err);
                return false;
            }
            m_Device = dev;
            foreach (WinUsbNet.PipeStream pipe in m_Device.PipeStreams) {
                if (pipe != null) {
                    if (pipe.CanRead && !pipe.CanWrite) {
                        readPipe = pipe;
                    } else if (pipe.CanWrite && !pipe.CanRead) {
                        writePipe = pipe;
                    }
                }
            }
            LogMsg(MsgFound, WinUsbManagerModel.MsgType.MSG_Info);
            UserDeviceAttach();
            return true;
        }
        private void DeviceDetached() {
            m_Device = null;
        }
        private void LogMsg(string strMsg, WinUsbManagerModel.MsgType type) { }
        /// <summary>
        /// Null data is ignored and count is capped at the array length. For example, bytes {0x0A,
        /// 0xFF} with count 5 are capped to 2 and logged as "0A FF ".
        /// </summary>
        private void LogData(byte[] arbData, int count, WinUsbManagerModel.MsgType type) {
            if (arbData == null) {
                return;
            }
            if (count > arbData.Length) {
                count = arbData.Length;
            }
            if (count > 0) {
                string text = "";
                for (int i = 0; i < count; i++) {
                    text = text + arbData[i].ToString("X2") + " ";
                }
                LogMsg(text, type);
            }
        }
        /// <summary>
        /// An attach event is adopted only when no device is current; otherwise it is just logged.
        /// A detach event matters only when its device equals m_Device by ==. Then the controller
        /// is torn down, m_Device is cleared, and any devices still listed are tried again.
        /// </summary>
        private void OnDeviceChange(object sender, WinUsbNet.DeviceChangeEventArgs e) {
            App app = System.Windows.Application.Current as App;
            app.Log.Log("winusbmanager: device change :" + e.IsAttach.ToString() + e.UsbDevice.DeviceName + e.UsbDevice.GetHashCode().ToString(), NorroVia.Utils.KindStringPair.EKind.DEBUG);
            string myDevice;
            if (m_Device == null) {
                myDevice = "null";
            } else {
                myDevice = m_Device.GetHashCode().ToString();
            }
            app.Log.Log("mydev: " + myDevice, NorroVia.Utils.KindStringPair.EKind.DEBUG);
            if (e.IsAttach) {
                if (m_Device == null) {
                    DeviceAttached(e.UsbDevice);
                    return;
                }
                app.Log.Log("winusbmanager: already attached", NorroVia.Utils.KindStringPair.EKind.DEBUG);
                return;
            }
            if (e.UsbDevice == m_Device) {
                UserDeviceDetach();
                DeviceDetached();
                LogMsg(MsgDetached, WinUsbManagerModel.MsgType.MSG_Info);
                if (m_WinUsb.UsbDevices.Count != 0) {
                    DeviceAttached();
                }
            }
        }
        internal NorroVia.ViewModels.ControllerViewModel ControllerVM { get { return controllerViewModel; } }
        public NorroVia.Models.SubnetModel Network {
            get {
                if (controllerViewModel == null) {
                    return null;
                }
                return controllerViewModel.Network;
            }
        }
        /// <summary>
        /// Same three-pair check as UsbManagerModel.IsUsbControllerAttached.
        /// </summary>
        public bool IsUsbControllerAttached() {
            USBClassLibrary.USBClass.DeviceProperties properties = default(USBClassLibrary.USBClass.DeviceProperties);
            if (USBClassLibrary.USBClass.GetUSBDevice(IXVALIN_VENDOR_ID_OLD, IXVALIN_PRODUCT_ID_OLD, ref properties, true, true)) {
                return true;
            }
            if (USBClassLibrary.USBClass.GetUSBDevice(IXVALIN_VENDOR_ID, IXVALIN_PRODUCT_ID_C8, ref properties, true, true)) {
                return true;
            }
            if (USBClassLibrary.USBClass.GetUSBDevice(IXVALIN_VENDOR_ID, IXVALIN_PRODUCT_ID_C2, ref properties, true, true)) {
                return true;
            }
            return false;
        }
        public void Start() {
            Init();
        }
        /// <summary>
        /// Remembers whether the old view model was in ROUTER_FIRMWARE_UPGRADE_PAUSE before
        /// retiring it. The old one is marked detached and never to attach again, its network is
        /// reset, and it hides the router firmware message box if the upgrade was paused. The new
        /// view model gets an ID from the discovery view model.
        /// </summary>
        private void UserDeviceAttach() {
            App app = System.Windows.Application.Current as App;
            bool upgradePaused = false;
            if (controllerViewModel != null && controllerViewModel.State == NorroVia.ViewModels.ControllerViewModel.EState.ROUTER_FIRMWARE_UPGRADE_PAUSE) {
                upgradePaused = true;
            }
            if (controllerViewModel != null) {
                app.Log.Log("killing usb cvm", NorroVia.Utils.KindStringPair.EKind.DEBUG);
                controllerViewModel.IsUsbDeviceAttached = false;
                controllerViewModel.NeverAttachAgain();
                controllerViewModel.Network.Reset();
                if (upgradePaused) {
                    controllerViewModel.ShowRouterFUMsgBox = false;
                }
            }
            byte id = app.svm.DiscoveryVM.GetNewId();
            controllerViewModel = new NorroVia.ViewModels.ControllerViewModel(new NorroVia.Models.ControllerModel(id));
            // Reads the four hex characters after "vid_" and "pid_" in the lower-cased device
            // name. For example, "...vid_1234&pid_abcd..." gives Vid 0x1234 and Pid 0xABCD. A
            // match at position 0 is skipped. Fewer than four remaining characters make Substring
            // throw, and non-hex text makes Parse throw.
            string deviceName = m_Device.DeviceName.ToLower();
            int index = deviceName.IndexOf("vid_");
            if (index > 0) {
                controllerViewModel.Vid = ushort.Parse(deviceName.Substring(index + 4, 4), System.Globalization.NumberStyles.HexNumber);
            }
            index = deviceName.IndexOf("pid_");
            if (index > 0) {
                controllerViewModel.Pid = ushort.Parse(deviceName.Substring(index + 4, 4), System.Globalization.NumberStyles.HexNumber);
            }
            controllerViewModel.AbortRequested = false;
            // The network must be assigned before the read task starts, because Network reads it
            // through the new controllerViewModel. The task is registered with the app through
            // AddTask2.
            controllerViewModel.Network = new NorroVia.Models.SubnetModel(readPipe, writePipe, TIME_OUT, controllerViewModel, this);
            System.Threading.Tasks.Task readTask = System.Threading.Tasks.Task.Factory.StartNew(Network.WinUsbRead);
            int taskIndex = app.AddTask2(readTask);
            app.Log.Log("Task index (usb)" + taskIndex.ToString(), NorroVia.Utils.KindStringPair.EKind.DEBUG);
            // A paused firmware upgrade resumes on the new view model; otherwise the normal MAC
            // query and attach sequence runs.
            if (upgradePaused) {
                controllerViewModel.State = NorroVia.ViewModels.ControllerViewModel.EState.ROUTER_FIRMWARE_UPGRADE;
                controllerViewModel.IsUsbDeviceAttached = true;
                controllerViewModel.ThreadStart();
                return;
            }
            controllerViewModel.AskForMacAndAttach();
        }
        /// <summary>
        /// Needs controllerViewModel to be non-null. The ROUTER_FIRMWARE_UPGRADE_PAUSE state is
        /// left unchanged, so the next UserDeviceAttach can see it and resume the upgrade; any
        /// other state becomes STOP_1. Pending commands are cleared and readPipe is dropped, but
        /// writePipe is kept.
        /// </summary>
        private void UserDeviceDetach() {
            (System.Windows.Application.Current as App).Log.Log("usb userdevice detouched", NorroVia.Utils.KindStringPair.EKind.DEBUG);
            if (controllerViewModel.State != NorroVia.ViewModels.ControllerViewModel.EState.ROUTER_FIRMWARE_UPGRADE_PAUSE) {
                controllerViewModel.State = NorroVia.ViewModels.ControllerViewModel.EState.STOP_1;
            }
            controllerViewModel.IsUsbDeviceAttached = false;
            controllerViewModel.NeverAttachAgain();
            controllerViewModel.CommandQueue.Clear();
            Network.Reset();
            readPipe = null;
        }
        /// <summary>
        /// Same one-time disposal as UsbManagerModel: the view model is disposed and released only
        /// once.
        /// </summary>
        public void Dispose() {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing) {
            if (!disposed) {
                if (disposing && controllerViewModel != null) {
                    controllerViewModel.Dispose();
                    controllerViewModel = null;
                }
                disposed = true;
            }
        }
        /// <summary>
        /// Stops the USB read loop before aborting the pipes. If either abort throws, the method
        /// returns at once, leaving the device open and not reattached. Otherwise the device is
        /// closed and DeviceAttached reopens the first listed device that opens, which builds a new
        /// view model and read task.
        /// </summary>
        public void ResetDevice() {
            App app = System.Windows.Application.Current as App;
            app.Message("USB resetting device");
            Network.StopUsbRead();
            if (readPipe != null) {
                try {
                    readPipe.Abort();
                } catch {
                    return;
                }
            }
            if (writePipe != null) {
                try {
                    writePipe.Abort();
                } catch {
                    return;
                }
            }
            if (m_Device != null && m_Device.IsOpen) {
                m_Device.Close();
            }
            DeviceAttached();
            app.Message("usb device reset end");
        }
        /// <summary>
        /// ToString returns only Name, so wherever the item is shown as text only the name appears;
        /// PipeId is carried along with it.
        /// </summary>
        private class EndpointItem {
            public string Name;
            public int PipeId;
            public EndpointItem(string name, int pipeId) {
                Name = name;
                PipeId = pipeId;
            }
            public override string ToString() { return Name; }
        }

        /// <summary>
        /// Categories passed to LogMsg and LogData.
        /// </summary>
        private enum MsgType : int {
            MSG_Info = 0,
            MSG_In = 1,
            MSG_Out = 2,
            MSG_Err = 3,
        }

    }

}
