using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using NorroVia.Models;
using NorroVia.Properties;
using NorroVia.Utils;

namespace NorroVia.ViewModels
{
    /// <summary>
    /// The controllers of the session. ServerList holds the controllers that answered discovery.
    /// ConnectedControllers holds every controller the synoptic works with: those found by
    /// discovery (connected by their ConnectCommand), the USB router, the RS232 devices, and a
    /// stand-in without network for every controller id the workspace objects name. It also
    /// listens to the UDP status stream of the Ethernet controllers.
    /// The lists are changed on the UI thread only; other threads read copies taken under
    /// listLock.
    /// </summary>
    public class DiscoveryViewModel : ViewModelBase
    {
        #region private members
        private const int DISCOVERY_TIMEOUT = 2000;
        // An online Ethernet controller whose stream is silent for longer is asked for it again.
        private const int UDP_TIMEOUT = 6000;
        // The code holds no discovery datagram, so the plainest one consistent with the router's
        // system parameters is used. The request is the single byte HOST_CMD_GET_SYS_PARAMS
        // (0x0C). The reply is that command's reply (MAC 6, IP 4, mask 4, gateway 4, command port
        // u16 LE, stream port u16 LE, discovery port u16 LE, flags u16 LE), then what
        // ControllerModel keeps besides: brand u8, model u16 LE, and the name, 20 bytes ASCII
        // zero-padded as HOST 0x11 returns it. The endpoint is the IP with the command port.
        private const int NAME_LENGTH = 20;
        private const int REPLY_LENGTH = 29 + NAME_LENGTH;

        private ObservableCollection<ControllerViewModel> serverList = new ObservableCollection<ControllerViewModel>();
        private ObservableCollection<ControllerViewModel> connectedControllers = new ObservableCollection<ControllerViewModel>();
        private List<ControllerViewModel> rs232Candidates = new List<ControllerViewModel>();
        private Dictionary<ControllerViewModel, DateTime> lastUdp = new Dictionary<ControllerViewModel, DateTime>();
        private MacNameUtil macNames = new MacNameUtil();
        private object listLock = new object();
        private UdpClient udpStream;
        private bool udpWatchdogEnabled;
        private bool logStarted;
        #endregion

        /// <summary>
        /// Created with the synoptic; the first discovery starts at once.
        /// </summary>
        public DiscoveryViewModel()
        {
            Discovery();
        }

        #region lists
        public ObservableCollection<ControllerViewModel> ServerList
        {
            get { return serverList; }
        }

        public ObservableCollection<ControllerViewModel> ConnectedControllers
        {
            get { return connectedControllers; }
        }

        private ControllerViewModel[] Controllers()
        {
            lock (listLock)
            {
                return connectedControllers.ToArray();
            }
        }

        private ControllerViewModel[] Attached()
        {
            return Controllers().Where(x => x.IsDeviceAttached).ToArray();
        }

        private ControllerViewModel[] Ethernet()
        {
            return Attached().Where(x => x.ConnectionKind == SubnetModel.EConnectionKind.CON_TCP).ToArray();
        }

        private void OnUi(Action action)
        {
            if (Application.Current.Dispatcher.CheckAccess())
                action();
            else
                Application.Current.Dispatcher.BeginInvoke(action);
        }

        /// <summary>
        /// A stand-in with the same id gives its place to the controller.
        /// </summary>
        private void Add(ControllerViewModel cvm)
        {
            if (!connectedControllers.Contains(cvm))
            {
                ControllerViewModel standIn = connectedControllers.FirstOrDefault(x => x.ID == cvm.ID && x.Network == null);
                if (standIn != null)
                    Remove(standIn);
                lock (listLock)
                {
                    connectedControllers.Add(cvm);
                }
                cvm.PropertyChanged += Controller_PropertyChanged;
            }
            OnPropertyChanged("ConnectionStatus");
            OnPropertyChanged("IsOneOnline");
        }

        private void Remove(ControllerViewModel cvm)
        {
            lock (listLock)
            {
                connectedControllers.Remove(cvm);
            }
            cvm.PropertyChanged -= Controller_PropertyChanged;
        }

        /// <summary>
        /// Passes the controllers' changes on under the names SynopticViewModel listens to, and
        /// takes in the RS232 candidates once checked.
        /// </summary>
        private void Controller_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ControllerViewModel cvm = (ControllerViewModel)sender;
            switch (e.PropertyName)
            {
                case "State":
                    // Back online after a TCP restart: the watchdog it turned off runs again.
                    if (cvm.State == ControllerViewModel.EState.IDLE)
                        udpWatchdogEnabled = true;
                    OnPropertyChanged("State");
                    OnPropertyChanged("IsOneOnline");
                    break;
                case "ConnectionStatus":
                case "IsUsbDeviceAttached":
                    OnPropertyChanged("ConnectionStatus");
                    break;
                case "RouterFirmwareVersionString":
                    OnPropertyChanged("RouterFirmwareVersionString");
                    break;
                case "RS232CheckCompleted":
                    OnUi(() => RS232Checked(cvm));
                    break;
            }
        }

        /// <summary>
        /// Ids held by a controller with a network; the stand-ins' ids stay free, so the next
        /// controller takes one over.
        /// </summary>
        private List<byte> UsedIds()
        {
            lock (listLock)
            {
                return serverList.Concat(connectedControllers).Concat(rs232Candidates).Where(x => x.Network != null).Select(x => x.ID).ToList();
            }
        }

        public byte GetNewId()
        {
            List<byte> used = UsedIds();
            for (byte id = 0; id < 255; id++)
            {
                if (!used.Contains(id))
                    return id;
            }
            return 255;
        }

        public ControllerViewModel GetController(byte id)
        {
            return Controllers().FirstOrDefault(x => x.ID == id);
        }

        public ControllerViewModel GetConnectedController(byte id)
        {
            return GetController(id);
        }

        public ControllerViewModel GetControllerFromDiscovery(byte id)
        {
            lock (listLock)
            {
                return serverList.FirstOrDefault(x => x.ID == id);
            }
        }

        public ControllerViewModel GetUsbController()
        {
            return Controllers().FirstOrDefault(x => x.ConnectionKind == SubnetModel.EConnectionKind.CON_USB && x.IsUsbDeviceAttached);
        }

        /// <summary>
        /// Every controller id that the new objects name gets a stand-in when no controller has it.
        /// </summary>
        public void CheckConnectedControllers(IList newItems)
        {
            if (newItems == null)
                return;
            foreach (SynopticObjectModel model in newItems)
            {
                byte id = model.SlaveControllerID;
                OnUi(() =>
                {
                    if (!connectedControllers.Any(x => x.ID == id))
                        Add(new ControllerViewModel(new ControllerModel(id)));
                });
            }
        }
        #endregion

        #region connection status
        public bool ConnectionStatus
        {
            get { return Attached().Length > 0; }
        }

        public bool USBConnectionStatus
        {
            get { return GetUsbController() != null; }
        }

        public bool IsOneOnline()
        {
            return Controllers().Any(x => x.IsConnected);
        }

        public bool IsOneEthConnected()
        {
            return Ethernet().Length > 0;
        }

        public bool CheckAllCntrollerOnWait()
        {
            return Attached().All(x => x.GetNumDone);
        }

        public bool CheckAllRS232CntrollerOnWait()
        {
            lock (listLock)
            {
                return rs232Candidates.All(x => x.GetNumDone);
            }
        }

        public bool CheckAllCntrollerOnMatch()
        {
            return Attached().All(x => x.MatchArrived);
        }

        public bool CheckAllCntrollerOnMatchGo()
        {
            return Attached().All(x => x.MatchGoArrived);
        }

        public bool CheckAllCntrollerOnWaitForReset()
        {
            return Attached().All(x => x.WaitForResetReached);
        }
        #endregion

        #region scheduler
        /// <summary>
        /// Scans and registers the lines of every attached controller again.
        /// </summary>
        public void Reregister()
        {
            SynopticDataSource.PrepareToOnline();
            foreach (ControllerViewModel cvm in Attached())
            {
                cvm.AbortRequested = false;
                cvm.SchedulerStep(0);
                cvm.Reregister();
            }
        }

        /// <summary>
        /// Ends the exchange in progress: the sessions return at once and every controller stops.
        /// </summary>
        public void Abort()
        {
            foreach (ControllerViewModel cvm in Controllers())
            {
                cvm.AbortRequested = true;
                cvm.State = cvm.ConnectionKind == SubnetModel.EConnectionKind.CON_TCP ? ControllerViewModel.EState.STOP_TCP : ControllerViewModel.EState.STOP;
            }
        }

        /// <summary>
        /// Goes offline: Ethernet controllers stop their stream first.
        /// </summary>
        public void Stop()
        {
            foreach (ControllerViewModel cvm in Attached())
                cvm.SchedulerStop();
        }

        /// <summary>
        /// Sends a multicast (command 13) to the slaves marked in each controller's multicast mask;
        /// a controller whose firmware has no multicast gets one unicast per slave instead.
        /// </summary>
        public void SendMulticast(CommandModel cmd)
        {
            foreach (ControllerViewModel cvm in Controllers())
            {
                if (!cvm.IsConnected || cvm.MulticastMask.All(x => x == 0))
                    continue;
                CommandModel multicast = new CommandModel(cmd);
                multicast.MulticastMask = cvm.MulticastMask;
                if (cvm.IsMulticast())
                {
                    cvm.CommandQueue.Enqueue(multicast, false, false);
                    continue;
                }
                for (byte line = 0; line < 8; line++)
                {
                    for (byte id = 0; id < 32; id++)
                    {
                        if ((cvm.MulticastMask[line] & (1u << id)) != 0)
                            cvm.CommandQueue.Enqueue(multicast.ToUnicast(line, (byte)(id + 1)), false, false);
                    }
                }
            }
        }

        /// <summary>
        /// Asks the object's controller which slaves applied the last multicast (read multicast,
        /// 0x0E).
        /// </summary>
        public void MultiCastGetStatus(SynopticObjectViewModel sovm)
        {
            ControllerViewModel cvm = sovm.GetController();
            cvm.AddCommand(cvm.MultiCastGetStatus());
        }

        /// <summary>
        /// The synoptic column of an object: eight per controller, one per line, the controllers in
        /// id order.
        /// </summary>
        public int GetColumn(SynopticObjectViewModel obj)
        {
            int index = Controllers().OrderBy(x => x.ID).ToList().FindIndex(x => x.ID == obj.ControllerID);
            return index * SynopticDataSource.NUM_LINES + obj.Line;
        }

        /// <summary>
        /// The synoptic x of column i, one grid step per column.
        /// </summary>
        public int GetColumnPos(int i)
        {
            return i * ((App)Application.Current).Options2.GridX;
        }
        #endregion

        #region USB and RS232
        /// <summary>
        /// A new session of the USB router takes the place, and the id, of the earlier session of
        /// the same router; otherwise the id saved for its MAC.
        /// </summary>
        public void AddUsbServer(ControllerViewModel cvm)
        {
            OnUi(() =>
            {
                ControllerViewModel old = connectedControllers.FirstOrDefault(x => x != cvm && x.ConnectionKind == SubnetModel.EConnectionKind.CON_USB && !x.IsUsbDeviceAttached && x.Mac.SequenceEqual(cvm.Mac));
                byte id = old != null ? old.ID : macNames.GetID(cvm.Mac);
                if (old != null)
                    Remove(old);
                if (id != 255 && !UsedIds().Contains(id))
                    cvm.ID = id;
                cvm.IsUsbDeviceAttached = true;
                Add(cvm);
            });
        }

        public void RemoveUsbServer(ControllerViewModel cvm)
        {
            OnUi(() =>
            {
                cvm.IsUsbDeviceAttached = false;
                Remove(cvm);
                OnPropertyChanged("ConnectionStatus");
            });
        }

        /// <summary>
        /// A port that may hold a device; it joins the controllers once its identity check finds
        /// one.
        /// </summary>
        public void AddRS232CandidateServer(ControllerViewModel client)
        {
            lock (listLock)
            {
                rs232Candidates.Add(client);
            }
            if (!connectedControllers.Contains(client))
                client.PropertyChanged += Controller_PropertyChanged;
        }

        public void AddRS232Server(ControllerViewModel client)
        {
            if (client.ID == 255)
                client.ID = GetNewId();
            client.IsRS232DeviceConnected = true;
            Add(client);
        }

        private void RS232Checked(ControllerViewModel client)
        {
            lock (listLock)
            {
                if (!rs232Candidates.Remove(client))
                    return;
            }
            if (client.RS232Found)
            {
                AddRS232Server(client);
            }
            else
            {
                if (!connectedControllers.Contains(client))
                    client.PropertyChanged -= Controller_PropertyChanged;
                client.CloseRS232();
            }
        }

        public void CloseRS232()
        {
            foreach (ControllerViewModel cvm in Controllers().Where(x => x.ConnectionKind == SubnetModel.EConnectionKind.CON_RS232))
                cvm.CloseRS232();
        }
        #endregion

        #region discovery
        /// <summary>
        /// Sends the discovery request to ServerAddress:DiscoveryPort from the settings and takes
        /// the replies that come within DISCOVERY_TIMEOUT.
        /// </summary>
        public void Discovery()
        {
            Task.Factory.StartNew(DiscoveryTask);
        }

        private void DiscoveryTask()
        {
            IPEndPoint server = new IPEndPoint(IPAddress.Parse(Settings.Default.ServerAddress), Settings.Default.DiscoveryPort);
            using (UdpClient udp = new UdpClient(0))
            {
                udp.EnableBroadcast = true;
                udp.Client.ReceiveTimeout = DISCOVERY_TIMEOUT;
                try
                {
                    udp.Send(new byte[] { ApplicationModel.HOST_CMD_GET_SYS_PARAMS }, 1, server);
                    while (true)
                    {
                        IPEndPoint remote = new IPEndPoint(IPAddress.Any, 0);
                        byte[] reply = udp.Receive(ref remote);
                        if (reply.Length >= REPLY_LENGTH)
                            OnUi(() => ServerFound(reply));
                    }
                }
                catch (SocketException)
                {
                    // the receive timeout ends the discovery
                }
            }
        }

        /// <summary>
        /// A controller seen before (same MAC) gets its new endpoint unless connected; a new one
        /// takes the id saved for its MAC, or a free one, and joins both lists.
        /// </summary>
        private void ServerFound(byte[] reply)
        {
            byte[] mac = reply.Take(6).ToArray();
            IPAddress ip = new IPAddress(reply.Skip(6).Take(4).ToArray());
            IPEndPoint ep = new IPEndPoint(ip, BitConverter.ToUInt16(reply, 18));
            ushort streamPort = BitConverter.ToUInt16(reply, 20);
            string name = Encoding.ASCII.GetString(reply, 29, NAME_LENGTH).Replace("\0", String.Empty);

            ControllerViewModel cvm = serverList.FirstOrDefault(x => x.Mac.SequenceEqual(mac));
            if (cvm == null)
            {
                byte id = macNames.GetID(mac);
                if (id == 255 || UsedIds().Contains(id))
                    id = GetNewId();
                cvm = new ControllerViewModel(new ControllerModel(ep, new TimeSpan(), streamPort, mac, id, reply[26], BitConverter.ToUInt16(reply, 27)));
                cvm.Network = new SubnetModel(SubnetModel.EConnectionKind.CON_TCP, cvm);
                lock (listLock)
                {
                    serverList.Add(cvm);
                }
                Add(cvm);
            }
            else if (!cvm.IsDeviceAttached)
            {
                cvm.Ep = ep;
                cvm.GetModel().UDPPort = streamPort;
            }
            cvm.RemoteName = name;
            macNames.AddMac(mac, name, cvm.ID, ip);
            ((App)Application.Current).Log.Log("discovered controller " + name + " at " + ep.ToString(), KindStringPair.EKind.DEBUG);
        }

        public void MacNameSave(ref string path)
        {
            macNames.Save(ref path);
        }

        public void MacNameLoad(ref string path)
        {
            macNames.Load(ref path);
        }
        #endregion

        #region UDP stream
        /// <summary>
        /// Listens on UdpPort from the settings. Each datagram is one status record of the
        /// Ethernet controller it comes from, [line, rows, then per row flag, slave, length, data],
        /// and is applied by SynopticViewModel.StatusApply.
        /// </summary>
        public void StartUdpStreamListening()
        {
            udpWatchdogEnabled = true;
            UdpClient client;
            lock (listLock)
            {
                if (udpStream != null)
                    return;
                client = udpStream = new UdpClient(Settings.Default.UdpPort);
            }
            Task.Factory.StartNew(() => UdpStreamTask(client), TaskCreationOptions.LongRunning);
        }

        private void UdpStreamTask(UdpClient client)
        {
            App app = (App)Application.Current;
            try
            {
                while (true)
                {
                    IPEndPoint remote = new IPEndPoint(IPAddress.Any, 0);
                    byte[] record = client.Receive(ref remote);
                    if (logStarted)
                        app.Log.Log("udp " + remote.ToString() + ": " + BitConverter.ToString(record), KindStringPair.EKind.DEBUG);
                    ControllerViewModel cvm = Controllers().FirstOrDefault(x => x.ConnectionKind == SubnetModel.EConnectionKind.CON_TCP && x.Ep.Address.Equals(remote.Address));
                    if (cvm == null)
                        continue;
                    lock (lastUdp)
                    {
                        lastUdp[cvm] = DateTime.Now;
                    }
                    app.svm.StatusApplyDecoupled(record, 0, cvm.ID);
                }
            }
            catch (SocketException)
            {
                // closing the socket ends the loop
            }
            catch (ObjectDisposedException)
            {
            }
        }

        /// <summary>
        /// Stream datagrams are also written to the log from now on.
        /// </summary>
        public void LogStart()
        {
            logStarted = true;
            StartUdpStreamListening();
        }

        /// <summary>
        /// Asks every Ethernet controller for its stream (HOST 0x09 [1]).
        /// </summary>
        public void UdpRead()
        {
            foreach (ControllerViewModel cvm in Ethernet())
                cvm.UdpRead();
        }

        public void UdpStart()
        {
            StartUdpStreamListening();
            UdpRead();
        }

        public void UdpStop()
        {
            udpWatchdogEnabled = false;
            RouterUdpStop(null);
        }

        /// <summary>
        /// Queues the stream stop (HOST 0x09 [0]) on every Ethernet controller, del getting the
        /// reply.
        /// </summary>
        public void RouterUdpStop(CommandModel.UserSessionDelegate del)
        {
            foreach (ControllerViewModel cvm in Ethernet())
                cvm.RouterUdpStopCmd(del);
        }

        public void UdpSetBandwidth(ushort val)
        {
            foreach (ControllerViewModel cvm in Ethernet())
                cvm.SetUdpBandwidth(val);
        }

        /// <summary>
        /// The watchdog stays off until the stream is listened to again or a controller is back
        /// in IDLE.
        /// </summary>
        public void UdpWatchdogDisable()
        {
            udpWatchdogEnabled = false;
        }

        /// <summary>
        /// Run by the UDP watchdog: Elapsed of each online Ethernet controller becomes the time
        /// since its last datagram, and after UDP_TIMEOUT its stream is asked for again.
        /// </summary>
        public void CheckUdp()
        {
            if (!udpWatchdogEnabled)
                return;
            DateTime now = DateTime.Now;
            foreach (ControllerViewModel cvm in Ethernet().Where(x => x.State == ControllerViewModel.EState.IDLE))
            {
                DateTime last;
                lock (lastUdp)
                {
                    if (!lastUdp.TryGetValue(cvm, out last))
                        last = lastUdp[cvm] = now;
                }
                cvm.Elapsed = now - last;
                if (cvm.Elapsed.TotalMilliseconds > UDP_TIMEOUT)
                {
                    ((App)Application.Current).Log.Log("Controller " + (cvm.ID + 1).ToString() + ": no status stream, requesting it again", KindStringPair.EKind.DEBUG);
                    lock (lastUdp)
                    {
                        lastUdp[cvm] = now;
                    }
                    cvm.UdpRead();
                }
            }
        }

        /// <summary>
        /// On exit: the Ethernet connections are closed as a user disconnect, every scheduler and
        /// USB reader stops, and the stream socket is closed.
        /// </summary>
        public void CleanExit()
        {
            udpWatchdogEnabled = false;
            foreach (ControllerViewModel cvm in Controllers())
            {
                if (cvm.TcpIsConnected)
                {
                    cvm.ReconnectAllowed = false;
                    cvm.Stop();
                }
                cvm.ThreadStop();
                cvm.StopUsbRead();
            }
            lock (listLock)
            {
                if (udpStream != null)
                    udpStream.Close();
                udpStream = null;
            }
        }
        #endregion
    }
}
