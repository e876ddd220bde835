/*
 * Runs one controller link (USB, TCP or RS232) as a state machine driven by MainTask, a
 * long-running background loop. Each pass applies the pending state in StateUpdate, then handles
 * that state, usually by dequeuing one CommandModel and passing it to ToRouterChunk (router
 * commands) or BridgeChunk (commands embedded for a slave). UI commands and reply callbacks
 * (UserFunc) only queue work and request states through the State setter. A request takes effect
 * on the worker's next pass, so the last request made before that pass wins. Startup runs
 * FIRMWARE_CHECK, registration, GET_NUM, GET_ID with per-slave reads, IDLE_0, MATCH and MATCH_GO,
 * and ends in IDLE. The TCP side uses async connect and read callbacks, a keep-alive loop and
 * limited reconnects, and feeds received bytes into the same Network packet parser used for USB.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Threading;
using NorroVia.Models;
using NorroVia.Utils;
using NorroVia.Commands;
using NorroVia.Views;
using System.Collections.ObjectModel;
using System.Threading;
using System.Net.Sockets;
using System.Net;
using System.Threading.Tasks;
using System.Reflection;
using System.IO;
using NorroVia.Interfaces;
using System.Net.NetworkInformation;

namespace NorroVia.ViewModels
{
    public partial class ControllerViewModel : ViewModelBase, IDisposable, IFirmwareUpgrade
    {

        #region private members
        /// <summary>
        /// StartupExtendedStatus re-reads a status of the wrong type until a slave's
        /// ExtendedStatusErrorCount reaches this value. When the count equals it exactly, the
        /// slave's extended state feature is removed and no further re-read is queued.
        /// </summary>
        private const int EXTENDED_STATUS_MAX_ERRORS = 15;
        /// <summary>
        /// ManageRegStatus counts each registering-status reply in skipManageRegStatus and only
        /// logs replies while the count is at or below this value. SetNextState resets the count
        /// whenever WAIT_FOR_REGISTRATION is requested, so the third reply after that request is
        /// the first one acted on.
        /// </summary>
        private const int STATUS_TO_SKIP = 2;

        /// <summary>
        /// Size of the TCP receive buffer. It is read once, by the initializer of the buffer field,
        /// so changing it later does not resize the buffer of an existing instance.
        /// </summary>
        private static int BUFFER_SIZE = 1024;

        #endregion

        #region delegate commands
        private DelegateCommand routerIdentifyCommand;


        /// <summary>
        /// The DelegateCommand is created on first access and cached, so every binding gets the
        /// same instance.
        /// </summary>
        public ICommand RouterIdentifyCommand
        {
            get
            {
                if (routerIdentifyCommand == null)
                {
                    routerIdentifyCommand = new DelegateCommand(RouterIdentify);
                }
                return routerIdentifyCommand;
            }
        }

        /// <summary>
        /// Builds a generic router command with no payload, no retry and a 1000 ms send timeout,
        /// and addresses it to the router (address 1). AddCommand moves a stopped controller to
        /// CMD_QUEUE, so the command is sent even when the scheduler is idle in STOP or STOP_TCP.
        /// </summary>
        private void RouterIdentify()
        {
            var cmd = new CommandModel();
            cmd.Pdu.command = ApplicationModel.HOST_CMD_ROUTER_IDENTIFY;
            cmd.Pdu.length = 0;
            cmd.Pdu.retry = 0;
            cmd.IsGeneric = true;
            cmd.Pdu.pcSendTimeout = 1000;
            cmd.Pdu.address = 1;//to router
            cmd.Pdu.Description = "host identify";

            // SchedulerStop sets AbortRequested and RouterGetIdentityChunk reads it, so the flag
            // is cleared before new work is queued.
            AbortRequested = false;
            AddCommand(cmd);
        }

        private DelegateCommand routerSetLogCommand;

        public ICommand RouterSetLogCommand
        {
            get
            {
                if (routerSetLogCommand == null)
                {
                    routerSetLogCommand = new DelegateCommand(RouterSetLog);
                }
                return routerSetLogCommand;
            }
        }

        private void RouterSetLog()
        {
            // Data byte 1 asks the router to start logging; RouterResetLog sends the same command
            // with 0.
            RouterSetLog(1);
        }

        private DelegateCommand routerResetLogCommand;

        public ICommand RouterResetLogCommand
        {
            get
            {
                if (routerResetLogCommand == null)
                {
                    routerResetLogCommand = new DelegateCommand(RouterResetLog);
                }
                return routerResetLogCommand;
            }
        }

        private void RouterResetLog()
        {
            RouterSetLog(0);
        }

        /// <summary>
        /// Sends HOST_CMD_ROUTER_SET_LOG with the single byte param as payload.
        /// </summary>
        private void RouterSetLog(byte param)
        {
            var cmd = new CommandModel();
            cmd.Pdu.command = ApplicationModel.HOST_CMD_ROUTER_SET_LOG;
            cmd.Pdu.length = 1;
            cmd.Pdu.data[0] = param;
            cmd.Pdu.retry = 0;
            cmd.IsGeneric = true;
            cmd.Pdu.pcSendTimeout = 1000;
            cmd.Pdu.address = 1;//to router
            cmd.Pdu.Description = "host set log";

            // The command is only queued here; the router has not answered yet when the code below
            // runs.
            AddCommand(cmd);
            // When logging is switched on, the discovery view model starts its own log at once,
            // without waiting for the router's reply.
            if (param == 1)
                ((App)Application.Current).svm.DiscoveryVM.LogStart();

        }

        private LogModel log;

        private DelegateCommand firmwareUpgradeCommand;


        public ICommand FirmwareUpgradeCommand
        {
            get
            {
                if (firmwareUpgradeCommand == null)
                {
                    firmwareUpgradeCommand = new DelegateCommand(FirmwareUpgrade, FirmwareUpgradeCanExecute);
                }
                return firmwareUpgradeCommand;
            }
        }

        /// <summary>
        /// The upgrade command is enabled only while a TcpClient exists and reports Connected, so
        /// it stays disabled for USB and RS232 links.
        /// </summary>
        private bool FirmwareUpgradeCanExecute()
        {
            return tcpClient != null && tcpClient.Connected;
        }

        /// <summary>
        /// Lets the user pick an .rdu file, has FirmwareUpgradeManager load it into PacketList, and
        /// then queues every packet plus a final reset through FirmwareUpgradePrepare.
        /// </summary>
        private void FirmwareUpgrade()
        {
            var dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Filter = "NorroVia Firmware Upgrade (*.rdu) |*.rdu";

            // The dialog opens in a FirmwareUpgrade folder next to the running assembly.
            var folder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)
                + Path.DirectorySeparatorChar + "FirmwareUpgrade";
            dialog.InitialDirectory = folder;

            // ShowDialog returns a nullable bool, so both false and null count as cancel.
            if (dialog.ShowDialog() == true)
            {
                FirmwareUpgradeManager mng = new FirmwareUpgradeManager();
                mng.FirmwareUpgrade(dialog.FileName);
                FirmwareUpgradeInit();
                FirmwareUpgradePrepare(mng);
            }

        }

        private DelegateCommand muteCommand;

        public ICommand MuteCommand
        {
            get
            {
                if (muteCommand == null)
                {
                    // Mute and Unmute share MuteUnmuteCanExecute, so both are enabled only while
                    // IsDeviceAttached is true.
                    muteCommand = new DelegateCommand(Mute, MuteUnmuteCanExecute);
                }
                return muteCommand;
            }
        }

        private DelegateCommand connectCommand;

        public ICommand ConnectCommand
        {
            get
            {
                if (connectCommand == null)
                {
                    connectCommand = new DelegateCommand(Connect);
                }
                return connectCommand;
            }
        }

        private void Mute()
        {
            Mute(true);
        }

        /// <summary>
        /// Builds the broadcast mute datagram. The header fields P, Controller and Counter are
        /// zero, SUB is 0xFF and Cmd is CMD_SET_MUTE. It is wrapped in a CMD_SEND_MULTICAST router
        /// command with a 9-byte payload, one retry and a 1000 ms timeout.
        /// </summary>
        private CommandModel CreateMuteCommand(bool isMute)
        {
            var cmd = new CommandModel();
            cmd.Data[(int)CommandModel.DatagramEnum.P] = 0x00;
            cmd.Data[(int)CommandModel.DatagramEnum.SUB] = 0xff;
            cmd.Data[(int)CommandModel.DatagramEnum.Controller] = 0x00;
            cmd.Data[(int)CommandModel.DatagramEnum.Counter] = 0x00;
            cmd.Data[(int)CommandModel.DatagramEnum.Cmd] = ApplicationModel.CMD_SET_MUTE;
            // The four argument bytes are all 0xFF to mute and all zero to unmute.
            if (isMute)
            {
                cmd.Data[(int)CommandModel.DatagramEnum.Arg1] = 0xff;
                cmd.Data[(int)CommandModel.DatagramEnum.Arg2] = 0xff;
                cmd.Data[(int)CommandModel.DatagramEnum.Arg3] = 0xff;
                cmd.Data[(int)CommandModel.DatagramEnum.Arg4] = 0xff;
            }
            else
            {
                cmd.Data[(int)CommandModel.DatagramEnum.Arg1] = 0x00;
                cmd.Data[(int)CommandModel.DatagramEnum.Arg2] = 0x00;
                cmd.Data[(int)CommandModel.DatagramEnum.Arg3] = 0x00;
                cmd.Data[(int)CommandModel.DatagramEnum.Arg4] = 0x00;
            }
            // IDLE in MainTask looks for CMD_SEND_MULTICAST and switches to CHECK_MULTICAST to
            // follow the slaves' acknowledgements of this command.
            cmd.Pdu.command = ApplicationModel.CMD_SEND_MULTICAST;
            cmd.Pdu.length = 9;
            cmd.Pdu.retry = 1;
            cmd.Pdu.pcSendTimeout = 1000;
            cmd.IsGeneric = true;
            cmd.Pdu.Description = "send mute multicast";

            return cmd;
        }

        /// <summary>
        /// function that is internally called after the a mute command has been sent to the Controllers
        /// the function then interrupt the scheduler (if a command is sent to the Controller the state 
        /// automatically switch to IDLE)
        /// </summary>
        /// <param name="i">the application reply</param>
        /// <param name="receive">the PDU received</param>
        /// <param name="sender">the Controller that sent the PDU</param>
        /// <param name="target">the target object</param>
        public void StopAfterMute(ApplicationModel.EApplicationReply i,
            PDU receive, ControllerViewModel sender, SynopticObjectModel target)
        {
            // The reply value is ignored, so success, error or a busy report all end by requesting
            // STOP.
            State = ControllerViewModel.EState.STOP;
        }

        /// <summary>
        /// function that is internally called after the a mute command has been sent to the Controllers
        /// the function then restart the scheduler (if a command is sent to the Controller the state 
        /// automatically switch to IDLE)
        /// </summary>
        /// <param name="i">the application reply</param>
        /// <param name="receive">the PDU received</param>
        /// <param name="sender">the Controller that sent the PDU</param>
        /// <param name="target">the target object</param>
        public void ContinueAfterMute(ApplicationModel.EApplicationReply i,
            PDU receive, ControllerViewModel sender, SynopticObjectModel target)
        {
            // As in StopAfterMute, the reply value is ignored; any reply requests IDLE.
            State = ControllerViewModel.EState.IDLE;
        }

        /// <summary>
        /// function that is internally called after the a "system restart" command 
        /// has been sent to the Controllers.
        /// The ControllerViewModel sets the schedulers state to EState.MUTE_CHECK_SLAVES and reinitilize it.
        /// </summary>
        /// <param name="i">the application reply</param>
        /// <param name="receive">the PDU received</param>
        /// <param name="sender">the Controller that sent the PDU</param>
        /// <param name="target">the target object</param>
        public void BackFromRestart(ApplicationModel.EApplicationReply i,
            PDU receive, ControllerViewModel sender, SynopticObjectModel target)
        {
            // MUTE_CHECK_SLAVES makes MainTask poll the registering status with IDLE as the
            // target, so the scheduler returns to IDLE rather than GET_NUM once every line is
            // registered.
            State = ControllerViewModel.EState.MUTE_CHECK_SLAVES;
            SchedulerStep(0);
        }


        /// <summary>
        /// Raises PropertyChanged only when the value actually changes.
        /// </summary>
        public bool MuteCheckSlaves { 
            get => muteCheckSlaves;
            set {
                if (value != muteCheckSlaves)
                {
                    muteCheckSlaves = value;
                    OnPropertyChanged("MuteCheckSlaves");
                }
            } 
        }
        /// <summary>
        /// Queues the mute, preceded by a router restart when MuteCheckSlaves is set. The restart's
        /// callback is BackFromRestart. The mute's callback returns the scheduler to STOP or IDLE,
        /// depending on the state at the moment Mute was called.
        /// </summary>
        private void Mute(bool isMute)
        {
            var muteCmd = CreateMuteCommand(isMute);
            
            if (MuteCheckSlaves)
            {
                var svm = ((App)Application.Current).svm;
                // Raises the busy count of the synoptic view model. StateUpdate lowers it again
                // when the controller enters STOP, STOP_1 or STOP_TCP.
                svm.WaitCountInc();

                // The restart is marked generic and addressed to the router, so every scheduler
                // state that drains generic commands sends it through ToRouterChunk.
                var stopThenMuteCmd = new CommandModel(ApplicationModel.HOST_CMD_SYSTEM_RESTART, 0, 0, 0, 0, 0, 0, 0);
                stopThenMuteCmd.Pdu.address = 1;
                stopThenMuteCmd.IsGeneric = true;
                stopThenMuteCmd.UserFunc = BackFromRestart;

                // State is sampled here, before either command has run, so the callback chosen
                // reflects the state when the user pressed Mute.
                if (State == ControllerViewModel.EState.STOP || State == ControllerViewModel.EState.STOP_TCP)
                {
                    //after the mute we stop again                    
                    muteCmd.UserFunc = StopAfterMute;
                }
                else
                {
                    //after the mute we restart everything                    
                    muteCmd.UserFunc = ContinueAfterMute;
                }
                stopThenMuteCmd.Pdu.Description = "host restart";

                // The restart is queued ahead of the mute.
                AddCommand(stopThenMuteCmd);
                AddCommand(muteCmd);
            }
            else
            {
                AddCommand(muteCmd);
            }
        }

        private DelegateCommand unmuteCommand;

        public ICommand UnmuteCommand
        {
            get
            {
                if (unmuteCommand == null)
                {
                    unmuteCommand = new DelegateCommand(Unmute, MuteUnmuteCanExecute);
                }
                return unmuteCommand;
            }
        }

        /// <summary>
        /// Mute and unmute are only offered while a physical or network link is up.
        /// </summary>
        private bool MuteUnmuteCanExecute()
        {
            return IsDeviceAttached;
        }

        private void Unmute()
        {
            Mute(false);
        }


        private DelegateCommand networkConfigurationCommand;

        public ICommand NetworkConfigurationCommand
        {
            get
            {
                if (networkConfigurationCommand == null)
                {
                    networkConfigurationCommand = new DelegateCommand(NetworkConfiguration, NetworkConfigurationCanExecute);
                }
                return networkConfigurationCommand;
            }
        }

        private bool NetworkConfigurationCanExecute()
        {
            // Network configuration requires an attached device that IsControl6 or IsControl8
            // recognises.
            return IsDeviceAttached && (IsControl6() || IsControl8());
        }

        /// <summary>
        /// Returns Hidden rather than Collapsed, so the control keeps its layout space when not
        /// shown.
        /// </summary>
        public Visibility NetworkConfigurationVisibility
        {
            get
            {
                if (IsControl8())
                    return Visibility.Visible;
                if (IsControl6())
                    return Visibility.Visible;
                return Visibility.Hidden;
            }
        }

        /// <summary>
        /// Reads the router's system parameters first; the dialog opens only from the reply
        /// handlers.
        /// </summary>
        private void NetworkConfiguration()
        {
            RouterNetConfigShow();
        }

        /// <summary>
        /// svm.Wait stays set until the reply handler opens the dialog, or clears it when the read fails.
        /// </summary>
        internal void RouterNetConfigShow()
        {
            // The read goes to the router (address 1) with an empty payload and a 1000 ms timeout.
            // Its reply reaches RouterGotSysData_new on the scheduler thread.
            PDU cmd = new PDU();
            byte addr = 0x01;
            cmd.address = addr; //to router
            cmd.command = ApplicationModel.HOST_CMD_GET_SYS_PARAMS;
            cmd.length = 0;
            cmd.pcSendTimeout = 1000;
            var qc = new CommandModel(cmd);
            qc.IsGeneric = true;
            qc.UserFunc = RouterGotSysData_new;

            // Clears a previous abort request so the queued read is not skipped by code that
            // checks the flag.
            AbortRequested = false;

            AddCommand(qc);

            ((App)Application.Current).svm.Wait = true;
            ((App)Application.Current).svm.BusyMessageAdd("Reading Net Config");
        }

        /// <summary>
        /// On an OK reply with data, builds a RouterEthernetConfigViewModel from the payload and
        /// copies its server address, ports and DHCP flag into the application settings. When the
        /// controller supports names, it queues a name read whose reply continues in
        /// RouterGotSysData1. Otherwise it calls RouterGotSysData1 directly with NOTIMPLEMENTED so
        /// that no name is parsed.
        /// </summary>
        private void RouterGotSysData_new(ApplicationModel.EApplicationReply i,
    PDU receive, ControllerViewModel sender, SynopticObjectModel target)
        {
            var queryName = false;
            // recvm is cleared first, so a failed read leaves it null and the UI step closes the
            // wait overlay instead of opening a dialog with old data.
            recvm = null;
            switch (i)
            {
                case ApplicationModel.EApplicationReply.OK:
                    ((App)Application.Current).svm.BusyMessageAdd("Net Config OK");
                    if (receive != null)
                    {
                        recvm = new RouterEthernetConfigViewModel();
                        recvm.Init(receive.data, sender);
                        // The settings are saved immediately, so they are written even if the user
                        // later cancels the dialog.
                        Properties.Settings.Default["ServerAddress"] = recvm.ServerAddress.ToString();
                        Properties.Settings.Default["TcpPort"] = (int)recvm.CmdPort;
                        Properties.Settings.Default["UdpPort"] = (int)recvm.StreamPort;
                        Properties.Settings.Default["DiscoveryPort"] = (int)recvm.DiscoveryPort;
                        Properties.Settings.Default["DHCP"] = recvm.DHCP;
                        Properties.Settings.Default.Save();
                        if (sender.IsControlNameSupported())
                        {
                            sender.GetRouterName(RouterGotSysData1);
                            queryName = true;
                        }
                    }
                    break;
            }
            // When a name read was queued, its callback finishes the chain, so returning here
            // avoids opening the dialog twice.
            if (queryName)
                return;
            // NOTIMPLEMENTED keeps UIRouterGotSysData1 out of its OK branch, which would try to
            // decode a name from the null reply.
            RouterGotSysData1(ApplicationModel.EApplicationReply.NOTIMPLEMENTED, null, sender, null);
        }

        /// <summary>
        /// Reply callbacks run on the scheduler thread. This method moves the work to the UI
        /// thread: directly when already there, otherwise with a non-blocking BeginInvoke.
        /// </summary>
        private void RouterGotSysData1(ApplicationModel.EApplicationReply i,
    PDU receive, ControllerViewModel sender, SynopticObjectModel target)
        {
            //we need to invoke this on the UI Thread...
            if (Application.Current.Dispatcher.CheckAccess())
            {
                //we are on the UI Thread...invoke the update ui version and return so we don't run the rest of this code
                UIRouterGotSysData1(i, receive, sender);

                return;
            }
            else
            {
                // BeginInvoke returns at once, so the scheduler thread is not held while the
                // dialog is open.
                Application.Current.Dispatcher.BeginInvoke(new Action<ApplicationModel.EApplicationReply, PDU, ControllerViewModel>(UIRouterGotSysData1), i, receive, sender);
            }
        }

        /// <summary>
        /// Runs on the UI thread. On an OK name reply it fills in the controller name. It then
        /// shows the modal configuration dialog, and when the user confirms, sends the edited
        /// settings through recvm.SendMessage.
        /// </summary>
        private void UIRouterGotSysData1(ApplicationModel.EApplicationReply i,
     PDU receive, ControllerViewModel sender)
        {
            switch (i)
            {
                case ApplicationModel.EApplicationReply.OK:
                    // The whole data array is decoded as ASCII and NUL characters are removed, so
                    // a padded "Hall\0\0\0" becomes "Hall".
                    var str = System.Text.Encoding.ASCII.GetString(receive.data);
                    recvm.ControllerName = str.Replace("\0", String.Empty);
                    break;
            }
            // A null recvm means the parameter read failed, so only the busy overlay is closed.
            if (recvm == null)
            {
                ((App)Application.Current).svm.Wait = false;
                return;
            }
            RouterEthernetConfigView View = new RouterEthernetConfigView();
            // The name label and text box are shown only for controllers whose firmware supports
            // names, and collapsed otherwise.
            if (sender.IsControlNameSupported())
            {
                View.tb_controllerName.Visibility = Visibility.Visible;
                View.tbx_controllerName.Visibility = Visibility.Visible;
            }
            else
            {
                View.tb_controllerName.Visibility = Visibility.Collapsed;
                View.tbx_controllerName.Visibility = Visibility.Collapsed;
            }
            View.DataContext = recvm;
            ((App)Application.Current).svm.Wait = false;
            // ShowDialog blocks the UI thread until the dialog closes; true means the user
            // confirmed.
            if (View.ShowDialog() == true)
            {
                recvm.SendMessage(sender);
                ((App)Application.Current).svm.Wait = true;
                ((App)Application.Current).svm.BusyMessageAdd("writing system data");
            }
        }
        #endregion
        #region thread handling

        /// <summary>
        /// Starts MainTask unless one is already counted as running, in which case the running loop
        /// is simply kept alive by setting mainRunning again. LongRunning asks the default
        /// scheduler for a dedicated thread, since the loop blocks for long periods.
        /// </summary>
        public void ThreadStart()
        {
            // mainCounter is incremented by MainTask itself on entry and decremented in its
            // finally block.
            if (mainCounter > 0)
            {
                ((App)Application.Current).Log.Log("(" + (this.ID + 1).ToString() + ") main thread already running", KindStringPair.EKind.DEBUG);
                mainRunning = true;
                return;
            }

            ((App)Application.Current).Log.Log("(" + (this.ID + 1).ToString() + ") main thread start", KindStringPair.EKind.DEBUG);
            mainRunning = true;
            var task = Task.Factory.StartNew(MainTask, TaskCreationOptions.LongRunning);
            // The task is registered with App so the application can track it.
            var idx = ((App)Application.Current).AddTask(task);
            ((App)Application.Current).Log.Log("Task index (cvm)" + idx, KindStringPair.EKind.DEBUG);
        }

        /// <summary>
        /// Only clears the loop flag; MainTask leaves after finishing its current pass, including
        /// any chunk that is still blocking.
        /// </summary>
        public void ThreadStop()
        {
            ((App)Application.Current).Log.Log("(" + (this.ID + 1).ToString() + ") main thread stop", KindStringPair.EKind.DEBUG);
            mainRunning = false;
        }

        public void StopUsbRead()
        {
            if (Network != null)
                Network.StopUsbRead();
        }

        #endregion thread handling

        #region Public Properties

        public WMIManager.USBPortInfo Port
        {
            // Holds the USB port description stored by CheckRS232.
            get { return port; }
        }

        public Visibility IsFirwareUpgradeVisible
        {
            get
            {
                // Model 24 is the value IsControl6 also tests; every other model hides the
                // firmware upgrade control.
                if (mdl.Model == 24)//control 6
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public Visibility IsNetworkConfigurationVisible
        {
            get
            {
                // Uses the same model 24 test as IsFirwareUpgradeVisible.
                if (mdl.Model == 24)//control 6
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The UI thread sets the flag and the scheduler thread reads it. The lockTaken form of
        /// Monitor.Enter makes sure Exit runs only when the lock was actually acquired.
        /// </summary>
        public bool AbortRequested
        {
            get
            {
                bool lockTaken = false;
                bool val;
                try
                {
                    Monitor.Enter(abortLock, ref lockTaken);
                    val = abortReq;
                }
                finally
                {
                    if (lockTaken)
                        Monitor.Exit(abortLock);
                }
                return val;
            }
            set
            {
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(abortLock, ref lockTaken);
                    abortReq = value;
                }
                finally
                {
                    if (lockTaken)
                        Monitor.Exit(abortLock);
                }
            }
        }

        public string CommPort
        {
            get
            {
                // Returns an empty string when there is no Network or no serial port.
                if (Network != null && Network._SerialPort != null)
                    return Network._SerialPort.PortName;
                return "";
            }
        }

        /// <summary>
        /// Stored without raising PropertyChanged.
        /// </summary>
        public bool IsInEdit
        {
            get { return isInEdit; }
            set
            {
                if (isInEdit != value)
                {
                    isInEdit = value;
                }
            }
        }

        public bool ReconnectAllowed
        {
            get { return reconnectAllowed; }
            set
            {
                if (value != reconnectAllowed)
                {
                    reconnectAllowed = value;
                }
            }
        }

        public bool PreviouslyAttached
        {
            get { return previouslyAttached; }
            set
            {
                if (previouslyAttached != value)
                {
                    previouslyAttached = value;
                }
            }
        }

        public string GetStringID()
        {
            // IDs are zero-based internally and shown one-based: ID 0 gives "(1)".
            return "(" + (ID + 1).ToString() + ")";
        }

        /// <summary>
        /// Changing the ID swaps IDs with whichever controller already holds the new value. For
        /// example, if this controller is 2 and another is 5, setting 5 makes this one 5 and the
        /// other 2. The other controller is looked up in the discovery list and in the connected
        /// list, but only in the lists that contain this controller.
        /// </summary>
        public byte ID
        {
            get { return mdl.ID; }
            set
            {
                byte oldId = ID;
                ControllerViewModel discoveryController = null;
                ControllerViewModel connectedController = null;
                // Both lookups run before mdl.ID changes; after the change they would find this
                // controller.
                if (((App)Application.Current).svm.DiscoveryVM.ServerList.Contains(this))
                    discoveryController = ((App)Application.Current).svm.DiscoveryVM.GetControllerFromDiscovery(value);
                if (((App)Application.Current).svm.DiscoveryVM.ConnectedControllers.Contains(this))
                    connectedController = ((App)Application.Current).svm.DiscoveryVM.GetConnectedController(value);

                if (value != ID)
                {
                    // Moving away from 255 is not treated as a project change, so the first ID
                    // assignment does not mark the project modified.
                    if (ID != 255)
                        ((App)Application.Current).svm.Changed = true;
                    mdl.ID = value;
                    OnPropertyChanged("ID");
                    OnPropertyChanged("Name");
                    ((App)Application.Current).Log.Log("1. controller " + mdl.GetHashCode().ToString("x") + " id:" + value.ToString(), KindStringPair.EKind.DEBUG);
                    if (discoveryController != null)
                    {
                        // The partner's model is written directly, bypassing its ID setter, so no
                        // further swap is triggered; FireControllerID then refreshes its bindings.
                        discoveryController.mdl.ID = oldId;
                        discoveryController.FireControllerID();
                        ((App)Application.Current).Log.Log("2. controller " + discoveryController.mdl.GetHashCode().ToString("x") + " id:" + oldId.ToString(), KindStringPair.EKind.DEBUG);
                    }
                    if (connectedController != null)
                    {
                        connectedController.mdl.ID = oldId;
                        connectedController.FireControllerID();
                        ((App)Application.Current).Log.Log("3. controller " + connectedController.mdl.GetHashCode().ToString("x") + " id:" + oldId.ToString(), KindStringPair.EKind.DEBUG);
                    }
                }
                else
                {
                    ((App)Application.Current).Log.Log("0. controller " + mdl.GetHashCode().ToString("x") + " id:" + value.ToString(), KindStringPair.EKind.DEBUG);
                }
            }
        }
        #endregion Public Properties
        #region Public Variables
        /// <summary>
        /// Guards abortReq between the UI thread and the scheduler thread.
        /// </summary>
        private object abortLock = new object();
        private bool abortReq;

        protected bool isInEdit;
        protected bool reconnectAllowed;
        protected bool previouslyAttached;
        #region temporary membres
        /// <summary>
        /// Slave count per controller line (eight lines). GetNumNodesChunk fills it, and GET_ID,
        /// GetStatusChunk and the Slave0..Slave7 bindings read it.
        /// </summary>
        private int[] tempObjPerLine = new int[8];
        #endregion
        #endregion
        #region Private Merbers
        /// <summary>
        /// Counts Reconnect attempts. TcpConnected resets it on success, and Reconnect resets it
        /// after the fifth failure.
        /// </summary>
        private int reconnectNumber;
        private ControllerModel mdl;
        /// <summary>
        /// Pending commands for this controller. Producers on any thread enqueue, and MainTask
        /// dequeues one command per pass in most states.
        /// </summary>
        private LimitedQueue<CommandModel> commandQueue;

        private WMIManager.USBPortInfo port;

        /// <summary>
        /// Shared between the system-parameter reply handler and the UI step that shows the dialog.
        /// </summary>
        private RouterEthernetConfigViewModel recvm;
        private bool muteCheckSlaves;

        private bool isEvacOn;
        private Visibility matchedVisibility;

        private EState stateBackup;
        /// <summary>
        /// The applied state. StateUpdate on the scheduler thread writes it, as do a few direct
        /// writes during firmware upgrades that skip logging and notifications.
        /// </summary>
        private EState state;
        /// <summary>
        /// connecting and disconnecting feed TcpStatus. connecting is claimed under connectLock in
        /// DoConnect and cleared by the connect callbacks.
        /// </summary>
        private bool connecting;
        private bool disconnecting;
        private TcpClient tcpClient;
        private NetworkStream stream;
        public Window ownerWindow;
        private int schedulerLock;
        /// <summary>
        /// Number of registering-status replies seen since WAIT_FOR_REGISTRATION was last
        /// requested; compared with STATUS_TO_SKIP.
        /// </summary>
        private int skipManageRegStatus;
        private int conta0;
        private int conta1;
        private int conta2;
        private bool start;
        /// <summary>
        /// Consecutive BUSY replies in ToRouterChunk. On the tenth, the busy condition is reported
        /// and the count starts again.
        /// </summary>
        private int torouterlatecount;
        /// <summary>
        /// Milliseconds summed while FPS display is active; divides the frame count in MainTask.
        /// </summary>
        internal double TotElapsed;
        private DateTime prevTime;
        private bool mainRunning;
        private int mainCounter;
        /// <summary>
        /// MainTask passes since the loop started; reset to 0 at each start.
        /// </summary>
        private int framecount;
        /// <summary>
        /// The last CMD_SEND_MULTICAST sent from IDLE; RouterAnswerMulticast and MulticastToUnicast
        /// work against its mask and timeout.
        /// </summary>
        private CommandModel currentMulticastCommand;
        /// <summary>
        /// stepLock and lockMainCounter are separate locks. lockMainCounter guards the increment of
        /// mainCounter in MainTask.
        /// </summary>
        private object stepLock = new object();
        private object lockMainCounter = new object();
        #endregion
        #region Public Methods

        /// <summary>
        /// constructor for the viewmodel. It is initialized at the boot. At start
        /// this function creates a new ControllerModel class
        /// </summary>
        /// <param name="_mdl"></param>
        public ControllerViewModel(ControllerModel _mdl)
        {
            // The queue is given this controller as its owner.
            this.commandQueue = new LimitedQueue<CommandModel>(-1, this);
            this.mdl = _mdl;
            // The State setter only records a pending state, so the applied state stays at its
            // default, DONT_CARE, until MainTask runs StateUpdate.
            this.State = ControllerViewModel.EState.STOP_1;
            this.MatchedVisibility = Visibility.Collapsed;
            this.AddedFlag = false;
            this.RemoteName = "---";
            this.previouslyAttached = false;
            // Fresh instances start with no reconnect attempts counted and are not marked as
            // previously attached.
            this.reconnectNumber = 0;
        }
        /// <summary>
        /// Pairs a SubnetModel with the NetworkStream it should use.
        /// </summary>
        private class NetworkParams
        {
            public SubnetModel Network { get; set; }
            public NetworkStream Stream { get; set; }
            public NetworkParams(SubnetModel _mdl, NetworkStream _st)
            {
                this.Network = _mdl;
                this.Stream = _st;
            }
        }
        #region public binding properties

        /// <summary>
        /// binded ip endpoint
        /// </summary>
        public IPEndPoint Ep
        {
            get { return mdl.Ep; }
            set
            {
                // IPEndPoint does not overload !=, so this is a reference comparison; a new
                // endpoint equal in value still replaces the old one and raises the notification.
                if (value != this.Ep)
                {
                    mdl.Ep = value;
                    OnPropertyChanged("Ep");
                }
            }
        }

        /// <summary>
        /// binded mac address 
        /// </summary>
        public byte[] Mac
        {
            get { return mdl.Mac; }
            set
            {
                // Arrays compare by reference, so a new array with identical bytes is still stored
                // and announced.
                if (value != this.Mac)
                {
                    mdl.Mac = value;
                    OnPropertyChanged("Mac");
                }
            }
        }

        /// <summary>
        /// binded time a controller has been unreachable via udp
        /// </summary>
        public TimeSpan Elapsed
        {
            get { return mdl.Elapsed; }
            set
            {
                if (value != this.Elapsed)
                {
                    // Also notifies ElapsedMilliseconds, which is derived from the same value.
                    mdl.Elapsed = value;
                    OnPropertyChanged("Elapsed");
                    OnPropertyChanged("ElapsedMilliseconds");
                }
            }
        }

        /// <summary>
        /// binded elapsedmilliseconds read for debug purposes
        /// </summary>
        public Int32 ElapsedMilliseconds
        {
            get
            {
                // Adds only the Seconds and Milliseconds components: 3.250 s gives 3 * 1000 + 250
                // = 3250.
                var span = mdl.Elapsed;
                return span.Milliseconds + mdl.Elapsed.Seconds * 1000;
            }

        }

        /// <summary>
        /// return the controller model containing the controller queue of commands 
        /// that this controller has to execute
        /// </summary>
        public LimitedQueue<CommandModel> CommandQueue
        {
            // The same queue instance lives for the whole lifetime of the controller; other code
            // clears it but never replaces it.
            get { return commandQueue; }
        }


        #region temporary representation of the number of slaves foreach controller output
        public int[] TempObjPerLine
        {
            get
            {
                // Returns the live array, so callers writing into it change what the Slave
                // properties report; RefreshSlaveNumber must be called to update bindings.
                return tempObjPerLine;
            }
            set
            {
                // Replacing the array raises no notification.
                tempObjPerLine = value;

            }
        }

        /// <summary>
        /// Slave0..Slave7 read the array directly and have no setters, so this is the only place
        /// their bindings are told to refresh.
        /// </summary>
        private void RefreshSlaveNumber()
        {
            OnPropertyChanged("Slave0");
            OnPropertyChanged("Slave1");
            OnPropertyChanged("Slave2");
            OnPropertyChanged("Slave3");
            OnPropertyChanged("Slave4");
            OnPropertyChanged("Slave5");
            OnPropertyChanged("Slave6");
            OnPropertyChanged("Slave7");
        }

        public int Slave0
        {
            // Each SlaveN property is the count for line N (zero-based) in tempObjPerLine.
            get { return tempObjPerLine[0]; }
        }

        public int Slave1
        {
            get { return tempObjPerLine[1]; }
        }

        public int Slave2
        {
            get { return tempObjPerLine[2]; }
        }

        public int Slave3
        {
            get { return tempObjPerLine[3]; }
        }

        public int Slave4
        {
            get
            {
                return tempObjPerLine[4];
            }
        }

        public int Slave5
        {
            get { return tempObjPerLine[5]; }
        }

        public int Slave6
        {
            get { return tempObjPerLine[6]; }
        }

        public int Slave7
        {
            get { return tempObjPerLine[7]; }
        }
        #endregion

        /// <summary>
        /// represent the state of the evac procedure every time the app connects
        /// to a controller
        /// </summary>
        public bool IsEvacOn
        {
            // Also raises IsEvacOff, so bindings of the inverse property refresh together.
            get { return isEvacOn; }
            set
            {
                if (value != isEvacOn)
                {
                    isEvacOn = value;
                    OnPropertyChanged("IsEvacOn");
                    OnPropertyChanged("IsEvacOff");
                }
            }
        }
        #endregion

        /// <summary>
        /// callback function called after the host read evac procedure command
        /// </summary>
        /// <param name="i">the application reply</param>
        /// <param name="receive">the PDU received</param>
        /// <param name="sender">the Controller that sent the PDU</param>
        /// <param name="target">the target object</param>
        void EvacReadCallback(ApplicationModel.EApplicationReply i, PDU receive, ControllerViewModel sender, SynopticObjectModel target)
        {
            // Only an OK reply changes the flag; data byte 1 means on and any other value means
            // off. Errors leave the previous value.
            if (i == ApplicationModel.EApplicationReply.OK)
            {
                if (receive.data[0] == 1)
                    IsEvacOn = true;
                else
                    IsEvacOn = false;
            }
        }

        /// <summary>
        /// read the evac procedure command
        /// </summary>
        internal void EvacRead()
        {
            // Reads the evacuation setting from the router (address 1); EvacReadCallback stores
            // the answer in IsEvacOn.
            PDU cmd = new PDU();
            byte addr = 0x01;
            cmd.address = addr; //to router
            cmd.command = ApplicationModel.HOST_CMD_EVAC_READ;
            var qc = new CommandModel(cmd);
            qc.IsGeneric = true;
            qc.UserFunc = EvacReadCallback;
            AddCommand(qc);
        }

        /// <summary>
        /// evac procedure command
        /// </summary>
        internal void EvacOnOff(byte on)
        {
            // Writes the evacuation flag as a single data byte.
            PDU cmd = new PDU();
            byte addr = 0x01;
            cmd.address = addr; //to router
            cmd.command = ApplicationModel.HOST_CMD_EVAC_WRITE;
            cmd.length = 1;
            cmd.data[0] = on;
            var qc = new CommandModel(cmd);
            qc.IsGeneric = true;
            qc.Pdu.Description = "host evac write";
            AddCommand(qc);
            // A read is queued right after the write, so IsEvacOn ends up showing the value the
            // router reports rather than the value requested.
            EvacRead();
        }

        internal void EvacStore()
        {
            // Sends HOST_CMD_EVAC_STORE to the router with no callback; the result is not checked.
            PDU cmd = new PDU();
            byte addr = 0x01;
            cmd.address = addr; //to router
            cmd.command = ApplicationModel.HOST_CMD_EVAC_STORE;
            var qc = new CommandModel(cmd);
            qc.IsGeneric = true;
            qc.Pdu.Description = "host evac store";
            AddCommand(qc);
        }

        internal void SetUdpBandwidth(ushort kbit_sec)
        {
            // BitConverter uses the machine's byte order; on a little-endian PC 1000 kbit/s gives
            // data[0] = 0xE8 and data[1] = 0x03.
            byte[] bytes = BitConverter.GetBytes(kbit_sec);
            PDU cmd = new PDU();
            byte addr = 0x01;
            cmd.length = 1;
            cmd.address = addr; //to router
            cmd.command = ApplicationModel.HOST_CMD_SET_UDP_BW;
            cmd.data[0] = bytes[0];
            cmd.data[1] = bytes[1];
            var qc = new CommandModel(cmd);
            qc.IsGeneric = true;
            qc.Pdu.Description = "host set udp bw";
            AddCommand(qc);
        }

        public static ObservableCollection<string> Controllers
        {
            get
            {
                // Names are held in a static collection indexed by controller ID and shared by all
                // controllers.
                return ControllerNameManager.ControllerName;
            }
        }

        public string RemoteName
        {
            get
            {
                return mdl.RemoteName;
            }
            set
            {
                if (value != RemoteName)
                {
                    mdl.RemoteName = value;
                    OnPropertyChanged("RemoteName");
                }
            }
        }

        public string Name
        {
            get
            {
                // The name is looked up by current ID, so after an ID swap each controller shows
                // the name stored at its new ID.
                return ControllerNameManager.ControllerName[ID];
            }
            set
            {
                if (value != Name)
                {
                    ControllerNameManager.ControllerName[ID] = value;
                    OnPropertyChanged("Name");
                    ((App)Application.Current).svm.sovm_SummaryFiring();
                }
            }
        }

        /// <summary>
        /// Startup handshake flags. GetNumNodesChunk sets GetNumDone, MainTask sets MatchArrived
        /// and MatchGoArrived, and RouterCheckIdentityChunk sets ControllerChecked and RS232Found.
        /// Reregister and CheckRS232 reset the first three.
        /// </summary>
        public bool GetNumDone { get; set; }

        public bool MatchArrived { get; set; }
        public bool MatchGoArrived { get; set; }

        public bool CheckIDArrived { get; set; }

        public bool RS232Found { get; set; }

        public bool ControllerChecked { get; set; }

        public Visibility MatchedVisibility
        {
            get { return matchedVisibility; }
            set
            {
                // Raises PropertyChanged only on a real change.
                if (matchedVisibility != value)
                {
                    matchedVisibility = value;
                    OnPropertyChanged("MatchedVisibility");
                }
            }
        }

        /// <summary>
        /// Plain auto-properties with no change notification.
        /// </summary>
        public bool ConnectFlag { get; set; }
        public bool AddedFlag { get; set; }

        /// <summary>
        /// Guards nextState between SetNextState, which any thread may call, and StateUpdate on the
        /// scheduler thread.
        /// </summary>
        private object nextStateLock = new object();

        /// <summary>
        /// Applies the pending state at the start of each MainTask pass and keeps the shared busy
        /// counter in step. Entering WAIT_FOR_REGISTRATION or RS232_SET_ID increments it. Entering
        /// STOP, STOP_1 or STOP_TCP decrements it and, once MatchArrived is set, marks this
        /// controller's synoptic objects offline. Leaving MATCH_GO decrements it. Finally the
        /// pending value is cleared.
        /// </summary>
        private void StateUpdate()
        {
            // DONT_CARE is the "nothing pending" marker.
            if (nextState != EState.DONT_CARE)   // if EState.DONT_CARE means don't change state
            {
                // Requesting the state that is already applied changes nothing except clearing the
                // pending value.
                if (state != nextState)
                {
                    EState old = state;
                    state = nextState;
                    var str = "set status (" + (this.ID + 1).ToString() + ") " + old.ToString() + "->" + state.ToString();

                    ((App)Application.Current).Log.Log(str, KindStringPair.EKind.DEBUG);

                    // Notifications are raised on the scheduler thread.
                    OnPropertyChanged("State");
                    OnPropertyChanged("IsConnected");

                    switch (state)
                    {
                        case EState.WAIT_FOR_REGISTRATION:
                        case EState.RS232_SET_ID:
                            ((App)Application.Current).svm.WaitCountInc();
                            break;
                        case EState.STOP:
                        case EState.STOP_1:
                        case EState.STOP_TCP:
                            ((App)Application.Current).svm.WaitCountDec();
                            // Objects are taken offline only after matching, since before that
                            // they are not yet bound to this controller's live data.
                            if (MatchArrived)
                            {
                                var svs = from x in ((App)Application.Current).svm.SynopticObjects
                                          where x.ControllerID == this.ID
                                          select x;
                                foreach (SynopticObjectViewModel som in svs)
                                    som.Offline();
                            }
                            break;
                        case EState.IDLE:
                            break;
                        case EState.RS232:
                            break;
                        case EState.AX8042_WAIT:
                            break;
                        default:
                            break;
                    }
                    switch (old)
                    {

                        // Leaving MATCH_GO, for whatever next state, lowers the busy count once.
                        case EState.MATCH_GO:
                            ((App)Application.Current).svm.WaitCountDec();
                            break;
                        default:
                            break;
                    }
                }
                // The pending value is cleared under the same lock SetNextState uses.
                lock (nextStateLock)
                {
                    nextState = EState.DONT_CARE;
                }
            }
        }

        /// <summary>
        /// Writes only record a pending state; MainTask applies it on its next pass. The value is
        /// compared with the applied state, so requesting the state already applied is ignored even
        /// when another state is pending. For example, applied IDLE with STOP pending, then State =
        /// IDLE, still ends in STOP.
        /// </summary>
        public EState State
        {
            set
            {
                var oldState = this.state;
                if (this.state != value)
                {
                    // WAIT_FOR_REGISTRATION may not move to TCP_RESTART; the request is logged and
                    // dropped.
                    if( (oldState==EState.WAIT_FOR_REGISTRATION) &&
                        (value == EState.TCP_RESTART))
                    {
                        string str = "try to set status (" + this.ID + ") "
                            + this.state.ToString() + "->" + value.ToString() + " - not allowed";
                        ((App)Application.Current).Log.Log(str, KindStringPair.EKind.DEBUG);
                        return;
                    }
                    SetNextState(value);
                }
            }

            // Returns the applied state, so a write followed by a read in the same pass still sees
            // the old value.
            get { return state; }
        }

        public enum ETcpStatus
        {
            DISCONNECTED,
            CONNECTING,
            CONNECTED,
            DISCONNECTING
        }

        public enum EState
        {
            /// <summary>
            /// DONT_CARE is the first member, so it is the default of both state and nextState and
            /// doubles as the "no pending change" value.
            /// </summary>
            DONT_CARE,
            CURRENT_SYNOPTIC_BACKUP,
            FIRMWARE_CHECK,
            START,
            GET_NUM,
            GET_ID,
            IDLE_0,
            IDLE,
            STOP,
            STOP_1,
            DEREGISTERING,
            FIRMWARE_UPGRADE_START,
            FIRMWARE_UPGRADE,
            FIRMWARE_UPGRADE_TCP,
            FIRMWARE_UPGRADE_WAIT_FOR_RESET,
            FIRMWARE_UPGRADE_RESET,
            ROUTER_FIRMWARE_UPGRADE,
            ROUTER_FIRMWARE_UPGRADE_PAUSE,
            WAIT_FOR_REGISTRATION,
            STOP_TCP,
            TCP_REQ_DISCONNECT,
            TCP_REQ_OFFLINE,
            TCP_RESTART,
            MATCH,
            CMD_QUEUE,
            DEBUG,
            RS232,
            AX8042_WAIT,
            RS232_SET_ID,
            RS232_CHECK_ID,
            WAIT_FOR_CHECK_ID,
            CHECK_ID,
            WAIT_END_CHECK_ID,
            WAIT_FOR_ID,
            CHECK_MULTICAST,
            MULTICAST_TO_UNICAST,
            STOP_WHEN_FINISHED,
            WAIT,
            WAIT_FOR_STARTUP,
            MATCH_GO,
            MUTE_CHECK_SLAVES
        }



        public ETcpStatus TcpStatus
        {
            get
            {
                // Checked in order: no client, connect in progress, disconnect in progress, then
                // the socket's own Connected flag.
                if (tcpClient == null)
                    return ETcpStatus.DISCONNECTED;
                if (connecting)
                    return ETcpStatus.CONNECTING;
                if (disconnecting)
                    return ETcpStatus.DISCONNECTING;
                if (tcpClient == null)
                    return ETcpStatus.DISCONNECTED;
                if (tcpClient.Connected)
                    return ETcpStatus.CONNECTED;
                return ETcpStatus.DISCONNECTED;
            }
        }

        /// <summary>
        /// Called after every change to the connection flags so the three dependent bindings
        /// refresh together.
        /// </summary>
        private void TcpStatusChanged()
        {
            var msg = "tcp status (" + ID.ToString() + ") " + TcpStatus.ToString();
            ((App)Application.Current).Log.Log(msg, KindStringPair.EKind.DEBUG);
            OnPropertyChanged("TcpStatus");
            OnPropertyChanged("ConnectionStatus");
            OnPropertyChanged("TcpIsConnected");
        }

        /// <summary>
        /// Set by NeverAttachAgain; while set, IsUsbDeviceAttached refuses to become true.
        /// </summary>
        private bool never;
        /// <summary>
        /// Set by Stop and cleared by ConnectionOk. While set, the read callback logs no fault and
        /// shows no disconnect box, and ConnectionStatus reports DISCONNECTED instead of ERROR.
        /// </summary>
        private bool tcpStopRequested;
        private object connectLock = new object();
        private object reconnectLock = new object();

        /// <summary>
        /// Reads the socket's Connected flag, which reflects the last send or receive rather than a
        /// live check.
        /// </summary>
        public bool TcpIsConnected { get { if (TcpClient == null) { return false; } return TcpClient.Client.Connected; } }

        public TcpClient TcpClient
        {
            get { return tcpClient; }
            set
            {
                if (value != tcpClient)
                {
                    // Raises notifications only when a different client object is stored; Dispose
                    // and a few paths write the field directly without them.
                    tcpClient = value;
                    OnPropertyChanged("TcpClient");
                    OnPropertyChanged("TcpIsConnected");
                }
            }
        }

        public SubnetModel Network { get; set; }
        public SubnetModel.EConnectionKind ConnectionKind
        {
            get
            {
                // No Network means no link kind at all.
                if (Network != null)
                    return Network.connectionKind;
                else
                    return SubnetModel.EConnectionKind.CON_NONE;
            }
        }


        /// <summary>
        /// User-requested disconnect. The stop flag is set first, so the read callback that fires
        /// when the socket closes treats the close as intended. Then STOP is requested, the
        /// keep-alive loop is told to end, the client is closed and the scheduler loop is told to
        /// exit.
        /// </summary>
        internal void Stop()
        {
            tcpStopRequested = true;
            disconnecting = true;
            TcpStatusChanged();
            var app = (App)Application.Current;
            State = ControllerViewModel.EState.STOP;
            app.Log.Log("req stop tcp connection", KindStringPair.EKind.DEBUG);
            keepAliveRunning = false;
            TcpClient.Close();

            ThreadStop();
        }

        internal void DoConnect()
        {
            // Another connected controller with the same MAC means the device is already open; if
            // it is attached over USB, the Ethernet connect is refused.
            var CntrolAlreadyconnected = ((App)Application.Current).svm.DiscoveryVM.ConnectedControllers.FirstOrDefault(x => x != this && x.Mac.SequenceEqual(Mac));
            if (CntrolAlreadyconnected != null)
                if (CntrolAlreadyconnected.IsUsbDeviceAttached)
                {
                    ((App)Application.Current).Log.Log("Already connected via usb. Unplug it to use ethernet", KindStringPair.EKind.INFO);
                    return;
                }

            NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();
            var alreadyConnecting = false;
            // The test and set of connecting happen under one lock, so only one caller starts a
            // connect; the connect callbacks clear the flag again.
            lock (connectLock)
            {
                if (connecting)
                    alreadyConnecting = true;
                connecting = true;
            }
            if (!(alreadyConnecting))
            {
                var allWorking = true;
                foreach (NetworkInterface n in adapters)
                {
                    if (n.NetworkInterfaceType == NetworkInterfaceType.Loopback || n.NetworkInterfaceType == NetworkInterfaceType.Tunnel)
                    {
                        continue;
                    }
                    allWorking &= (n.OperationalStatus == OperationalStatus.Up);
                }
                // A previous abort request is cleared so the new session's startup is not cut
                // short.
                AbortRequested = false;

                TcpStatusChanged();

                var app = (App)Application.Current;
                if (NetInterfaceManager.UseThis)
                {
                    // Port 0 lets the OS pick any free local port while binding to the chosen
                    // adapter address.
                    IPEndPoint ipLocEp = new IPEndPoint(NetInterfaceManager.CurAddress, 0);
                    TcpClient = new TcpClient(ipLocEp);
                }
                else
                {
                    TcpClient = new TcpClient();
                }
                try
                {
                    // The busy count raised here is lowered in ConnectCallback when the attempt
                    // finishes.
                    app.svm.WaitCountInc();
                    ConnectStartDelegate();
                }
                catch (Exception)
                { }
            }
        }

        /// <summary>
        /// Acts as a toggle: a connected controller is disconnected with reconnects disabled, and
        /// anything else starts a connect.
        /// </summary>
        internal void Connect()
        {
            var app = (Application.Current as App);
            if (TcpClient != null && TcpClient.Connected)
            {
                ReconnectAllowed = false;
                Stop();
            }
            else
            {
                DoConnect();
            }
        }

        private bool reconnecting;
        private bool keepAliveRunning;

        /// <summary>
        /// Starts at most one reconnect attempt at a time; a call is ignored while one is in flight
        /// or when the client is connected. After five attempts the counter resets and reconnect is
        /// switched off, so the sixth call only logs a warning. A successful connection resets the
        /// counter in TcpConnected.
        /// </summary>
        private void Reconnect()
        {
            lock (reconnectLock)
            {
                if (reconnecting)
                {
                    ((App)Application.Current).Log.Log("busy tcp reconnect", KindStringPair.EKind.DEBUG);
                    return;
                }
                if (tcpClient.Connected)
                {
                    ((App)Application.Current).Log.Log("already connected", KindStringPair.EKind.DEBUG);
                    return;
                }


                // The flag is claimed inside the lock so a concurrent caller sees it before this
                // attempt starts.
                reconnecting = true;
            }
            try
            {
                if (this.reconnectNumber < 5)
                {
                    this.reconnectNumber += 1;
                    ((App)Application.Current).Log.Log("Reconnect attempt # " + reconnectNumber.ToString(), KindStringPair.EKind.INFO);

                    // A new TcpClient is made for each attempt, bound to the chosen adapter when
                    // NetInterfaceManager.UseThis is set.
                    if (NetInterfaceManager.UseThis)
                    {
                        IPEndPoint ipLocEp = new IPEndPoint(NetInterfaceManager.CurAddress, 0);
                        TcpClient = new TcpClient(ipLocEp);
                    }
                    else
                    {
                        TcpClient = new TcpClient();
                    }
                    ((App)Application.Current).Log.Log("trying to reconnect", KindStringPair.EKind.DEBUG);
                    // The callback receives the client, but ReConnectCallback reads the field.
                    tcpClient.BeginConnect(Ep.Address, Ep.Port, ReConnectCallback, tcpClient);
                }
                else
                {
                    ((App)Application.Current).Log.Log("Maximum number of reconnect attempts reached. Please Check the network status", KindStringPair.EKind.WARNING);
                    this.reconnectNumber = 0;
                    // The field is written directly, so no notification is raised.
                    this.reconnectAllowed = false;
                    lock (reconnectLock)
                    {
                        reconnecting = false;
                    }
                }
            }
            catch (Exception e)
            {
                ((App)Application.Current).Log.Log("exception reconnecting " + e.ToString(), KindStringPair.EKind.DEBUG);
                // The in-flight flag is released on any failure so a later attempt can run.
                lock (reconnectLock)
                {
                    reconnecting = false;
                }
                TcpStatusChanged();
            }
        }

        /// <summary>
        /// On success, restarts reading and keep-alive through TcpConnected and, when the scheduler
        /// reports connected, queues the command that restarts the router's UDP stream. Unlike
        /// ConnectionOk, it neither resets State nor starts MainTask, so the scheduler carries on
        /// where it was.
        /// </summary>
        private void ReConnectCallback(IAsyncResult ar)
        {
            if (tcpClient.Connected)
            {
                connecting = false;
                TcpStatusChanged();
                TcpConnected();
                lock (reconnectLock)
                {
                    reconnecting = false;
                }

                if (IsConnected)
                {
                    RouterUdpStart();

                }
            }
            else
            {
                lock (reconnectLock)
                {
                    reconnecting = false;
                }
            }
        }

        /// <summary>
        /// Starts the async connect when the client is not already connected; any exception from
        /// BeginConnect clears connecting so a later DoConnect can try again.
        /// </summary>
        private void ConnectStartDelegate()
        {

            try
            {
                if (!tcpClient.Connected)
                    tcpClient.BeginConnect(Ep.Address, Ep.Port, ConnectCallback, tcpClient);
            }
            catch
            {
                connecting = false;
                TcpStatusChanged();

            }
        }

        /// <summary>
        /// Common setup after any successful connect. It clears the reconnect counter, resets the
        /// keep-alive timer, takes the stream and issues the first read; readCallback issues each
        /// following read. When a Network is present, it also starts the keep-alive loop.
        /// </summary>
        private void TcpConnected()
        {
            this.reconnectNumber = 0;
            var cl = tcpClient;
            if (Network != null)
                Network.TcpKeepAliveReset();
            stream = cl.GetStream();
            // Reads go into the shared buffer and complete in readCallback.
            stream.BeginRead(buffer, 0, buffer.Length, readCallback, null);

            if (Network != null)
                Task.Factory.StartNew(KeepAliveThread);


            ((App)Application.Current).Log.Log("tcp connected (" + (this.ID + 1).ToString() + ")", KindStringPair.EKind.DEBUG);
        }

        /// <summary>
        /// First connect only: clears the stop flag, refreshes the product name, allows reconnects
        /// and starts I/O. A router upgrade paused for the cable reconnect is resumed; otherwise
        /// the firmware check starts the normal startup sequence on MainTask.
        /// </summary>
        private void ConnectionOk()
        {
            tcpStopRequested = false;
            FireProductNameChanged();
            this.ReconnectAllowed = true;

            TcpConnected();
            // RouterAnswer writes ROUTER_FIRMWARE_UPGRADE_PAUSE straight into the applied state,
            // so this check sees it.
            if (State == EState.ROUTER_FIRMWARE_UPGRADE_PAUSE)
            {
                State = EState.ROUTER_FIRMWARE_UPGRADE;
            }
            else
            {
                State = EState.FIRMWARE_CHECK;
                ThreadStart();
            }

            ((App)Application.Current).svm.DiscoveryVM.StartUdpStreamListening();
        }

        /// <summary>
        /// Every 2 s, once Network.TcpKeepAliveTimer has passed and Network.GetBusy() returns true,
        /// resets the timer and writes the keep-alive bytes directly to the stream. If the write
        /// fails, it either starts a reconnect or leaves the loop. Any exception releases Network
        /// and ends the loop. Stop ends it by clearing keepAliveRunning.
        /// </summary>
        private void KeepAliveThread()
        {
            keepAliveRunning = true;
            while (keepAliveRunning)
            {
                var now = DateTime.Now;
                if (now > Network.TcpKeepAliveTimer)
                {
                    try
                    {
                        // The write only happens while GetBusy() returns true, and each path out
                        // of this block calls SetFree.
                        if (Network.GetBusy())
                        {
                            Network.TcpKeepAliveReset();
                            if (!KeepAliveLowLevel())
                            {
                                Network.SetFree();
                                TcpStatusChanged();

                                if (((App)Application.Current).Options2.TcpReconnect && ReconnectAllowed)
                                {
                                    ((App)Application.Current).Log.Log("tcp reconnect (keep alive)", KindStringPair.EKind.DEBUG);
                                    Reconnect();
                                }
                                else
                                {
                                    IgnoreConnectedSlaves();
                                    break;
                                }
                            }
                            Network.SetFree();
                        }
                    }
                    catch (Exception)
                    {
                        Network.SetFree();
                        TcpStatusChanged();
                        break;
                    }
                }
                // Sleeping 2 s bounds how late a keep-alive can be after the timer expires.
                Thread.Sleep(2000);
            }
        }

        private void IgnoreConnectedSlaves()
        {
        }

        /// <summary>
        /// Writes the two bytes 0x02, 0x03 synchronously on the stream, bypassing the command
        /// queue, and returns false on any exception.
        /// </summary>
        internal bool KeepAliveLowLevel()
        {
            bool succeeded = true;
            var m = new byte[] { 0x02, 0x03 };
            try
            {
                stream.Write(m, 0, m.Length);
            }
            catch (Exception)
            {
                succeeded = false;
                TcpStatusChanged();

            }
            return succeeded;


        }

        /// <summary>
        /// Completes a DoConnect attempt on an I/O thread. It clears connecting and lowers the busy
        /// count raised in DoConnect. When the client connected, EndConnect runs and then
        /// ConnectionOk. Otherwise EndConnect is still called to collect the failure, and discovery
        /// is restarted.
        /// </summary>
        public void ConnectCallback(IAsyncResult ar)
        {
            connecting = false;
            TcpStatusChanged();
            TcpClient client = (TcpClient)ar.AsyncState;
            var app = (Application.Current as App);
            app.svm.WaitCountDec();

            if (client.Connected)
            {

                try
                {
                    // EndConnect rethrows any connect error; in that case ConnectionOk is skipped.
                    client.EndConnect(ar);
                    ConnectionOk();//TCP connection is ok we can now write and read data
                    TcpStatusChanged();
                }
                catch (Exception)
                {
                    TcpStatusChanged();

                }
            }
            else
            {
                try
                {
                    client.EndConnect(ar);
                }
                catch (Exception) { }
                TcpStatusChanged();
                ((App)Application.Current).svm.DiscoveryVM.Discovery();
            }
        }

        /// <summary>
        /// Queues the router command that starts the UDP status stream.
        /// </summary>
        public void UdpRead()
        {
            RouterUdpStart();
        }

        /// <summary>
        /// Passes every received byte to Network.USB_Receive_Packet, the same parser USB uses, then
        /// issues the next read. A zero-byte read means the peer closed; an exception means the
        /// socket failed. Either way it reconnects when the TcpReconnect option and
        /// ReconnectAllowed permit. Otherwise it tears the session down: STOP_1 is requested, the
        /// queue cleared, the client closed and dropped, keep-alive and MainTask stopped, and the
        /// user told unless the stop was requested.
        /// </summary>
        private void readCallback(IAsyncResult result)
        {
            if (result.IsCompleted)
            {
                int bytes;
                try
                {
                    bytes = stream.EndRead(result);
                    if (bytes > 0)
                    {
                        for (int i = 0; i < bytes; i++)
                        {
                            Network.USB_Receive_Packet(buffer[i]);
                        }
                        // The next read is issued only after the whole chunk is parsed, because it
                        // reuses the same buffer.
                        stream.BeginRead(buffer, 0, buffer.Length, readCallback, null);


                    }
                    else
                    {
                        disconnecting = false;
                        TcpStatusChanged();
                        ((App)Application.Current).Log.Log("(" + (this.ID + 1).ToString() + ") TCP server closing", KindStringPair.EKind.DEBUG);
                        if (!tcpStopRequested)
                            ((App)Application.Current).Log.Log("Controller " + (this.ID + 1).ToString() + ": connection problem", KindStringPair.EKind.FAULT);

                        // When the same controller is on USB, the TCP link is not re-established.
                        if (IsUsbDeviceAttached)
                            this.ReconnectAllowed = false;

                        if (((App)Application.Current).Options2.TcpReconnect && ReconnectAllowed)
                        {
                            ((App)Application.Current).Log.Log("(" + (this.ID + 1).ToString() + ") tcp reconnect (read callback)", KindStringPair.EKind.DEBUG);
                            Reconnect();
                        }
                        else
                        {
                            IgnoreConnectedSlaves();
                            if (tcpClient != null)
                            {
                                State = EState.STOP_1;
                                // Clearing the queue drops commands that cannot be sent on the
                                // closed link.
                                CommandQueue.Clear();
                                tcpClient.Close();
                                TcpClient = null;
                                keepAliveRunning = false;
                                ThreadStop();
                                if (!tcpStopRequested)
                                {
                                    string msg = "Controller " + (this.ID + 1).ToString() + ": disconnected";
                                    MessageBox.Show(msg, ((App)Application.Current).svm.AppNameByVersion(), MessageBoxButton.OK, MessageBoxImage.Information);
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    disconnecting = false;
                    ((App)Application.Current).Log.Log("TCP callback exception:" + e.ToString(), KindStringPair.EKind.DEBUG);
                    if (!tcpStopRequested)
                        ((App)Application.Current).Log.Log("Controller " + (this.ID + 1).ToString() + ": connection problem", KindStringPair.EKind.FAULT);
                    TcpStatusChanged();

                    if (((App)Application.Current).Options2.TcpReconnect && ReconnectAllowed)
                    {
                        ((App)Application.Current).Log.Log("tcp reconnect (read callback)", KindStringPair.EKind.DEBUG);
                        Reconnect();
                    }
                    else
                    {
                        IgnoreConnectedSlaves();
                        if (tcpClient != null)
                        {
                            State = EState.STOP_1;
                            CommandQueue.Clear();
                            tcpClient.Close();
                            TcpClient = null;
                            keepAliveRunning = false;
                            ThreadStop();
                            if (!tcpStopRequested)
                            {
                                string msg = "Controller " + (this.ID + 1).ToString() + ": disconnected";
                                MessageBox.Show(msg, ((App)Application.Current).svm.AppNameByVersion(), MessageBoxButton.OK, MessageBoxImage.Information);
                            }
                        }
                    }
                }
            }
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Starts an async write of the first Num_Bytes bytes of txPacket. The caller must not
        /// reuse the array until the write completes. Only IOException is handled here, with a
        /// reconnect or a disconnect message.
        /// </summary>
        internal void SendPacket(Byte[] txPacket, uint Num_Bytes)
        {
            try
            {
                if (stream.CanWrite)
                    stream.BeginWrite(txPacket, 0, (int)Num_Bytes, WriteCallback, null);
            }
            catch (IOException)
            {
                ((App)Application.Current).Log.Log("Controller " + (this.ID + 1).ToString() + ": connection problem (writing)", KindStringPair.EKind.FAULT);
                TcpStatusChanged();
                if (((App)Application.Current).Options2.TcpReconnect && ReconnectAllowed)
                {
                    ((App)Application.Current).Log.Log("tcp reconnect (send packet)", KindStringPair.EKind.DEBUG);
                    Reconnect();
                }
                else
                {
                    IgnoreConnectedSlaves();
                    MessageBox.Show("Controller " + (this.ID + 1).ToString() + ": disconnected", ((App)Application.Current).svm.AppNameByVersion(), MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }

        /// <summary>
        /// Completes the write begun in SendPacket; failures are logged and the status bindings
        /// refreshed.
        /// </summary>
        public void WriteCallback(IAsyncResult ar)
        {
            try
            {
                stream.EndWrite(ar);
            }
            catch (Exception e)
            {
                ((App)Application.Current).Log.Log("TCP write callback exception:" + e.ToString(), KindStringPair.EKind.DEBUG);
                TcpStatusChanged();
            }
        }

        internal void RxBufferConnect(Byte[] _rxFrame)
        {
            // Stores the caller's array as rxFrame; the reference is shared, not copied.
            rxFrame = _rxFrame;
        }

        private byte[] rxFrame = new byte[1024];
        private byte[] buffer = new byte[BUFFER_SIZE]; // Receive buffer for aREAD

        /// <summary>
        /// The reply value does not matter: each case closes the client and clears the property.
        /// </summary>
        public void UdpStopReturn(ApplicationModel.EApplicationReply i)
        {
            switch (i)
            {
                case ApplicationModel.EApplicationReply.OK:
                    tcpClient.Close();
                    TcpClient = null;
                    break;
                case ApplicationModel.EApplicationReply.ERROR:
                    tcpClient.Close();
                    TcpClient = null;
                    break;
                case ApplicationModel.EApplicationReply.CONTINUE:
                default:
                    tcpClient.Close();
                    TcpClient = null;
                    break;
            }
        }
        #endregion
        #region Private Methods

        private Dispatcher dispatcher { get { return Application.Current.Dispatcher; } }

        /// <summary>
        /// Polls one line's status per call and returns the next line to poll, wrapping from 7 to
        /// 0. Lines with no slaves are skipped without a request. BUSY repeats the request at once.
        /// OK hands the buffer to svm.StatusApplyDecoupled and advances. ERROR and FORCE_STOP
        /// return the same index, so that line is tried again next pass.
        /// </summary>
        private byte GetStatusChunk(byte _subnetId)
        {
            var app = (Application.Current as App);
            byte[] buf = new byte[255];
            byte addr = 0x01;

            var cmdQ = new PDU();
            var rxPdu = new PDU();
            // _subnetId must be below 8 because it indexes TempObjPerLine.
            if (TempObjPerLine[_subnetId] > 0)
            {
                ApplicationModel.EApplicationReply i;
                var end = false;
                while (!end)
                {
                    i = ApplicationModel.RouterGetStatus(cmdQ, rxPdu, Network, ref buf, addr, _subnetId);
                    switch (i)
                    {
                        case ApplicationModel.EApplicationReply.BUSY:
                            ((App)Application.Current).Log.Log("get status busy", KindStringPair.EKind.DEBUG);
                            break;
                        case ApplicationModel.EApplicationReply.OK:
                            app.svm.StatusApplyDecoupled(buf, 0, ID);
                            _subnetId++;
                            if (_subnetId == 8)
                            {
                                _subnetId = 0;
                            }
                            end = true;
                            break;
                        case ApplicationModel.EApplicationReply.ERROR:
                            app.Error("get status error");
                            end = true;
                            break;
                        case ApplicationModel.EApplicationReply.FORCE_STOP:
                            app.Error("force stop");
                            end = true;
                            break;
                    }
                }
            }
            else
            {
                _subnetId++;
                if (_subnetId == 8)
                {
                    _subnetId = 0;
                }
            }
            return _subnetId;
        }
        /// <summary>
        /// Status poll for RS232 links, addressed to 0. Reply 1 applies the buffer, -1 gives up for
        /// this pass, 0 repeats the request, and -4 stops the scheduler and closes the serial port.
        /// Other values end the poll with a log entry.
        /// </summary>
        private void GetSlaveStatusChunk()
        {


            byte[] buf = new byte[255];

            byte addr = 0x00;

            var end = false;
            while (!end)
            {
                var i = ApplicationModel.GetStatus(Network, ref buf, addr);
                switch (i)
                {
                    case 1:
                        ((App)Application.Current).svm.SetStatus(addr, buf, 0, this.ID);
                        end = true;
                        break;
                    case -1:
                        end = true;
                        break;
                    case -4:
                        // Code -4 stops the controller and closes the port.
                        State = EState.STOP;
                        CloseRS232();
                        end = true;
                        break;
                    case 0:
                        break;
                    default:
                        end = true;
                        ((App)Application.Current).Log.Log("unk answer on GetStatus", KindStringPair.EKind.DEBUG);
                        break;
                }
            }

        }


        /// <summary>
        /// Routine to send restart command to Router
        /// </summary>
        private void RouterRestartChunk()
        {
            // Sends a blocking system restart to the router with a 2500 ms timeout, repeating
            // while it answers BUSY. IDLE calls it and then requests WAIT_FOR_REGISTRATION.
            var app = (Application.Current as App);
            byte addr = 0x01;
            ApplicationModel.EApplicationReply i;
            var cmdQ = new PDU();
            var rxPdu = new PDU();
            cmdQ.length = 0;
            cmdQ.command = ApplicationModel.HOST_CMD_SYSTEM_RESTART;
            cmdQ.pcSendTimeout = 2500;

            var end = false;
            while (!end)
            {
                i = ApplicationModel.RouterRestart(cmdQ, rxPdu, Network, addr);
                switch (i)
                {
                    case ApplicationModel.EApplicationReply.OK:
                        app.Log.Log(GetStringID() + " system restart successful", KindStringPair.EKind.DEBUG);
                        end = true;
                        break;
                    case ApplicationModel.EApplicationReply.ERROR:
                        app.Error("restart");
                        // On error the busy overlay is cleared here.
                        app.svm.Wait = false;
                        end = true;
                        break;
                    case ApplicationModel.EApplicationReply.BUSY:
                        app.Log.Log("restart busy, retry", KindStringPair.EKind.DEBUG);
                        break;
                }
            }
        }

        /// <summary>
        /// Serialises TcpOffline and UdpStopReturn so their state changes and client teardown do
        /// not interleave.
        /// </summary>
        private object lockTcpOffline = new object();

        /// <summary>
        /// Typed delegates for Dispatcher.BeginInvoke, which takes a Delegate and an argument list.
        /// </summary>
        private delegate void BridgeChunkDelegate(CommandModel cmd, byte curSubnetId);
        private delegate void CommandChunkDelegate(Byte _subnetId);
        private delegate void GetNumChunkDelegate(byte _subnetid);
        private delegate void GetRegisterStatusDelegate();
        private delegate void MainChunkDelegate();
        private delegate void NoParamsChunkDelegate();
        private delegate void ToRouterChunkDelegate(CommandModel cmd, byte curSubnetId);
        private delegate void ToSlaveChunkDelegate(CommandModel cmd);
        private delegate void WithNextStateChunkDelegate(EState nextState);

        #region chunks
        /// <summary>
        /// Unregisters a line with the router. OK or BUSY returns to IDLE and calls SchedulerStep.
        /// CONTINUE reposts this method at SystemIdle priority so the UI can run between tries.
        /// ERROR does nothing further.
        /// </summary>
        private void UnregisterChunk(Byte _subnetId)
        {
            var addr = (byte)0x01;
            var i = ApplicationModel.RouterUnregister(Network, addr, _subnetId);
            switch (i)
            {
                case ApplicationModel.EApplicationReply.OK:
                case ApplicationModel.EApplicationReply.BUSY:
                    State = EState.IDLE;
                    SchedulerStep(_subnetId);
                    break;
                case ApplicationModel.EApplicationReply.CONTINUE:
                    var del = new UnregisterChunkDelegate(UnregisterChunk);
                    dispatcher.BeginInvoke(DispatcherPriority.SystemIdle, del, _subnetId);
                    break;
                case ApplicationModel.EApplicationReply.ERROR:
                    break;
            }
        }
        private delegate void UnregisterChunkDelegate(Byte _subnetId);

        /// <summary>
        /// Registers a line with the router; CONTINUE and BUSY call this method again at once, and
        /// OK requests START.
        /// </summary>
        private void RegisterChunk(Byte _subnetId)
        {
            var addr = (byte)0x01;
            var i = ApplicationModel.RouterRegister(Network, addr, _subnetId);
            switch (i)
            {
                case ApplicationModel.EApplicationReply.OK:
                    State = EState.START;
                    break;
                case ApplicationModel.EApplicationReply.CONTINUE:
                    RegisterChunk(_subnetId);
                    break;
                case ApplicationModel.EApplicationReply.BUSY:
                    RegisterChunk(_subnetId);
                    break;
                case ApplicationModel.EApplicationReply.ERROR:
                    break;
            }
        }

        private void GetNumNodesChunk(byte subnetId)
        {
            byte numNodes = 0x0;
            byte addr = 0x01;
            var app = (Application.Current as App);
          
            var end = false;
            var cmdQ = new PDU();
            var rxPdu = new PDU();
            cmdQ.length = 1;
            cmdQ.command = ApplicationModel.HOST_CMD_GET_NUM_NODES;
            cmdQ.pcSendTimeout = 1500;
            while (!end)
            {
                var i = ApplicationModel.RouterGetNumNodes(cmdQ, rxPdu, Network, addr, subnetId, ref numNodes);
                switch (i)
                {
                    case 1:
                        var str = "get numnodes ok (" + (ID + 1).ToString() + ")" + (subnetId + 1).ToString() + ":" + numNodes.ToString();
                        app.Log.Log(str, KindStringPair.EKind.DEBUG);
                        TempObjPerLine[subnetId] = numNodes;
                        RefreshSlaveNumber();
                        subnetId++;
                        if (subnetId >= 8)
                        {
                            State = ControllerViewModel.EState.WAIT_FOR_ID;
                            GetNumDone = true;
                            end = true;
                        }
                        break;
                    case -1:
                        app.Error("get numnodes ERROR");
                        State = ControllerViewModel.EState.STOP;
                        end = true;
                        break;
                }

            }
        }

        /// <summary>
        /// Runs once per FIRMWARE_CHECK pass. It stores the router firmware version, queues an
        /// evacuation read on versions 21 and above, and moves to STOP_TCP or STOP by link kind.
        /// Firmware older than the FwVersionList entry produces a warning box. BUSY repeats the
        /// request; ERROR also stops and clears the overlay.
        /// </summary>
        private void RouterGetFirmwareVersionChunk()
        {

            byte addr = 0x01;

            ushort ver = 0;
            var app = (Application.Current as App);

            var end = false;
            while (!end)
            {
                var i = ApplicationModel.RouterGetFirmwareVersion(Network, addr, ref ver);
                switch (i)
                {
                    case ApplicationModel.EApplicationReply.BUSY:
                        app.svm.BusyMessageAdd("busy");
                        break;
                    case ApplicationModel.EApplicationReply.OK:
                        app.Log.Log("(" + (this.ID + 1).ToString() + ") router firmware version " + ver.ToString(), KindStringPair.EKind.DEBUG);
                        RouterFirmwareVersion = ver;
                        if (RouterFirmwareVersion >= 21)
                            EvacRead();

                        // The state reached by entering STOP or STOP_TCP lowers the busy count
                        // raised in FIRMWARE_CHECK.
                        if (ConnectionKind == SubnetModel.EConnectionKind.CON_TCP)
                        {
                            State = EState.STOP_TCP;
                        }
                        else
                            State = EState.STOP;
                        switch (IsFirmwareUpdated)
                        {
                            case FirmwareVersionModel.ERevisionState.Old:

                                MessageBoxShow("Please update the Controller firmware");
                                break;
                            case FirmwareVersionModel.ERevisionState.UpToDate:

                                break;
                        }
                        end = true;
                        break;
                    case ApplicationModel.EApplicationReply.ERROR:
                        app.Error("get firmware version ERROR");

                        if (ConnectionKind == SubnetModel.EConnectionKind.CON_TCP)
                            State = EState.STOP_TCP;
                        else
                            State = EState.STOP;
                        app.svm.Wait = false;
                        end = true;
                        break;
                }
            }
        }

        private delegate void MuteChunkDelegate(Byte _subnetId, byte _targetAddress, Byte[] muteState);
        /// <summary>
        /// Sends a mute pattern to one slave. A 0 reply repeats by calling itself; 1, -1 and other
        /// values end without a state change.
        /// </summary>
        private void SetMuteChunk(Byte _subnetId, byte _targetAddress, Byte[] muteState)
        {
            var addr = (byte)0x01;
            var i = ApplicationModel.RouterSetMute(Network, addr, _subnetId, _targetAddress, muteState);
            switch (i)
            {
                case 1:
                    break;
                case -1:
                    break;
                case 0:
                    SetMuteChunk(_subnetId, _targetAddress, muteState);
                    break;
                default:
                    break;
            }
        }

        private delegate void SetPresetChunkDelegate(byte _subnetId, byte _targetAddress, byte preset);
        /// <summary>
        /// Sends a preset to one slave. A 0 reply reposts this method at SystemIdle priority; 1 or
        /// -1 calls SchedulerStep.
        /// </summary>
        private void SetPresetChunk(byte _subnetId, byte _targetAddress, byte preset)
        {
            byte addr = 0x01;
            var i = ApplicationModel.RouterSetPreset(Network, addr, _subnetId, _targetAddress, preset);
            switch (i)
            {
                case 1:
                    SchedulerStep(_subnetId);
                    break;
                case -1:
                    SchedulerStep(_subnetId);
                    break;
                case 0:
                    dispatcher.BeginInvoke(DispatcherPriority.SystemIdle, new SetPresetChunkDelegate(SetPresetChunk), _subnetId, _targetAddress, preset);
                    break;
                default:
                    break;
            }
        }

        private delegate void SetVerboseChunkDelegate(byte _subnetId, byte _targetAddress, byte verbose);

        private delegate void SetEqualizerChunkDelegate(byte _subnetId, byte _targetAddress, EqualizerModel eq);
        /// <summary>
        /// Sends a user equalizer to one slave. The reply handling matches SetPresetChunk, with
        /// success or error also logged.
        /// </summary>
        private void SetEqualizerChunk(byte _subnetId, byte _targetAddress, EqualizerModel eq)
        {
            var addr = (byte)0x01;
            var i = ApplicationModel.RouterSetUserEqualizer(Network, addr, _subnetId, _targetAddress, eq);
            switch (i)
            {
                case 1:
                    ((App)Application.Current).Log.Log("set eq ok line:" + _subnetId.ToString() + "-slave:" + _targetAddress.ToString(), KindStringPair.EKind.DEBUG);
                    SchedulerStep(_subnetId);
                    break;
                case -1:
                    ((App)Application.Current).Log.Log("set eq error line:" + _subnetId.ToString() + "-slave:" + _targetAddress.ToString(), KindStringPair.EKind.DEBUG);
                    SchedulerStep(_subnetId);
                    break;
                case 0:
                    dispatcher.BeginInvoke(DispatcherPriority.SystemIdle, new SetEqualizerChunkDelegate(SetEqualizerChunk), _subnetId, _targetAddress, eq);
                    break;
                default:
                    break;
            }
        }

        private delegate void SetCustomEqualizerChunkDelegate(byte _subnetId, byte _targetAddress, CustomEqualizerModel ceq);
        /// <summary>
        /// Same flow as SetEqualizerChunk, for the custom equalizer.
        /// </summary>
        private void SetCustomEqualizerChunk(byte _subnetId, byte _targetAddress, CustomEqualizerModel ceq)
        {
            var addr = (byte)0x01;
            var i = ApplicationModel.RouterSetCustomEqualizer(Network, addr, _subnetId, _targetAddress, ceq);
            switch (i)
            {
                case 1:
                    ((App)Application.Current).Log.Log("set custom eq ok line:" + _subnetId.ToString() + "-slave:" + _targetAddress.ToString(), KindStringPair.EKind.DEBUG);
                    SchedulerStep(_subnetId);
                    break;
                case -1:
                    ((App)Application.Current).Log.Log("set custom eq error line:" + _subnetId.ToString() + "-slave:" + _targetAddress.ToString(), KindStringPair.EKind.DEBUG);
                    SchedulerStep(_subnetId);
                    break;
                case 0:
                    dispatcher.BeginInvoke(DispatcherPriority.SystemIdle, new SetCustomEqualizerChunkDelegate(SetCustomEqualizerChunk), _subnetId, _targetAddress, ceq);
                    break;
                default:
                    break;
            }
        }
        #endregion



        #region other

        private void StartupCustomEqCrc(ApplicationModel.EApplicationReply i,
            PDU receive, ControllerViewModel sender, SynopticObjectModel target)
        {
            if (i == ApplicationModel.EApplicationReply.OK || i == ApplicationModel.EApplicationReply.NOTIMPLEMENTED)
            {
                byte slave, line;
                Int16 CRC;
                if (ConnectionKind == SubnetModel.EConnectionKind.CON_RS232)
                {
                    slave = receive.address;
                    line = 0;
                    CRC = (Int16)(receive.data[0] << 8 | receive.data[1]);

                }
                else
                {
                    slave = receive.data[1];
                    line = receive.data[0];
                    CRC = (Int16)(receive.data[5] << 8 | receive.data[6]);
                }
                var str = (ID + 1).ToString() + "." + (line + 1).ToString() + "." + slave.ToString() + " get custom crc:0x" + CRC.ToString("x");
                ((App)Application.Current).Log.Log(str, KindStringPair.EKind.DEBUG);
                // The model is looked up by address rather than taken from target.
                SynopticObjectModel model = SynopticDataSource.GetModel(slave, line, ID, true);
                if (model != null)
                {
                    // OK stores the CRC; NOTIMPLEMENTED only clears the pending feature bit.
                    if (i == ApplicationModel.EApplicationReply.OK)
                    {
                        model.CustomEqCrc = CRC;
                        model.StartupResetFeature(SynopticObjectModel.STARTUP_FEATURE_CUSTOM_CRC);
                    }
                    if (i == ApplicationModel.EApplicationReply.NOTIMPLEMENTED)
                    {
                        model.StartupResetFeature(SynopticObjectModel.STARTUP_FEATURE_CUSTOM_CRC);
                    }
                }
                else
                    throw new Exception("null object in StartupCustomEqCrc");
            }
            else
            {
                /*** not self identifing. we suppose obj is not present ***/
                byte slave = receive.data[1];
                byte line = receive.data[0];

                SynopticObjectModel obj = SynopticDataSource.GetModel(slave, line, ID, true);
                if (obj != null)
                {
                    obj.StartupResetFeature(SynopticObjectModel.STARTUP_FEATURE_CUSTOM_CRC);
                    obj.ComError = true;
                }
            }
        }
        private void StartupUserEqCrc(ApplicationModel.EApplicationReply i,
            PDU receive, ControllerViewModel sender, SynopticObjectModel target)
        {
            if (i == ApplicationModel.EApplicationReply.OK || i == ApplicationModel.EApplicationReply.NOTIMPLEMENTED)
            {
                byte slave, line;
                Int16 CRC;
                if (ConnectionKind == SubnetModel.EConnectionKind.CON_RS232)
                {
                    slave = receive.address;
                    line = 0;
                    CRC = (Int16)(receive.data[0] << 8 | receive.data[1]);

                }
                else
                {
                    slave = receive.data[1];
                    line = receive.data[0];
                    CRC = (Int16)(receive.data[5] << 8 | receive.data[6]);
                }
                var str = (ID + 1).ToString() + "." + (line + 1).ToString() + "." + slave.ToString() + " get crc:0x" + CRC.ToString("x");
                ((App)Application.Current).Log.Log(str, KindStringPair.EKind.DEBUG);
                SynopticObjectModel model = target;
                if (model != null)
                {
                    if (i == ApplicationModel.EApplicationReply.OK)
                    {
                        model.UserEqCrc = CRC;
                        model.StartupResetFeature(SynopticObjectModel.STARTUP_FEATURE_CRC);
                    }
                    if (i == ApplicationModel.EApplicationReply.NOTIMPLEMENTED)
                    {
                        model.StartupResetFeature(SynopticObjectModel.STARTUP_FEATURE_CRC);
                    }
                }
                else
                    throw new Exception("null object in StartupUserEqCrc");
            }
            else
            {
                // On other replies the target's bit is cleared and ForceError set, which makes
                // IsEnabled reject further commands to it.
                var line = receive.data[1];
                byte slave = receive.data[0];
                SynopticObjectModel obj = target;

                if (obj != null)
                {
                    obj.StartupResetFeature(SynopticObjectModel.STARTUP_FEATURE_CRC);
                    obj.ForceError = true;
                }
            }
        }

        private void StartupCustomEqDesc(ApplicationModel.EApplicationReply i,
            PDU receive, ControllerViewModel sender, SynopticObjectModel target)
        {
            // Only an OK reply is handled. It builds an 8x8 custom equalizer from the reply at the
            // object's sampling frequency and clears the bit. If validation fails, the equalizer
            // is reset to a new flat 8x8 one and the reset is logged.
            if (i == ApplicationModel.EApplicationReply.OK)
            {
                byte slave = receive.data[1];
                byte line = receive.data[0];
                SynopticObjectModel obj = SynopticDataSource.GetModel(slave, line, ID, true);
                if (obj == null)
                    throw new Exception("null object in StartupCustomEqDesc");

                obj.CustomEqualizer = new CustomEqualizerModel(8, 8);
                obj.CustomEqualizer.FromBuffer(receive.data, obj.SamplingFreq);
                obj.StartupResetFeature(SynopticObjectModel.STARTUP_FEATURE_CUSTOM_EQDESC);
                string msg = "";
                if (!obj.CustomEqualizer.Validate(ref msg))
                {
                    obj.CustomEqualizer = new CustomEqualizerModel(8, 8);
                    string str = "Object " + obj.GetByProjectCoordinate() + ": error reading custom equalizer from device, reverting to flat";
                    ((App)Application.Current).Log.Log(str, KindStringPair.EKind.DEBUG);
                }
            }
        }
        private void StartupEqDesc(ApplicationModel.EApplicationReply i,
            PDU receive, ControllerViewModel sender, SynopticObjectModel target)
        {
            byte line = receive.data[1];
            byte slave = receive.data[0];

            if (ConnectionKind == SubnetModel.EConnectionKind.CON_RS232)
                throw new NotImplementedException("startupeqdesc");

            SynopticObjectModel obj = target;
            if (obj == null)
                throw new Exception("null object in StartupEqDesc");
            switch (i)
            {
                case ApplicationModel.EApplicationReply.OK:
                    obj.Equalizer = new EqualizerModel(8, 8);
                    // The payload is decoded relative to the object's sampling frequency.
                    obj.Equalizer.FromBuffer(receive.data, obj.SamplingFreq);
                    obj.StartupResetFeature(SynopticObjectModel.STARTUP_FEATURE_EQDESC);
                    string msg = "";
                    if (!obj.Equalizer.Validate(ref msg))
                    {
                        obj.Equalizer = new EqualizerModel(8, 8);
                        string str = "Object " + obj.GetByProjectCoordinate() + ": error reading equalizer from device, reverting to flat";
                        ((App)Application.Current).Log.Log(str, KindStringPair.EKind.WARNING);
                    }
                    // Validation messages are logged as warnings even when the equalizer was
                    // accepted.
                    if (msg.Length > 0)
                    {
                        string str = "Object " + obj.GetByProjectCoordinate() + ":" + msg;
                        ((App)Application.Current).Log.Log(str, KindStringPair.EKind.WARNING);
                    }
                    break;
                case ApplicationModel.EApplicationReply.NOTIMPLEMENTED:
                    obj.StartupResetFeature(SynopticObjectModel.STARTUP_FEATURE_EQDESC);
                    break;
                case ApplicationModel.EApplicationReply.BUSY:
                case ApplicationModel.EApplicationReply.ERROR:
                default:
                    // BUSY, ERROR and any other reply mark the object as failed and clear the bit,
                    // so startup can complete without it.
                    obj.ForceError = true;
                    obj.StartupResetFeature(SynopticObjectModel.STARTUP_FEATURE_EQDESC);
                    break;
            }
        }

        private void StartupAdvCap(ApplicationModel.EApplicationReply i, PDU receive, ControllerViewModel sender, SynopticObjectModel target)
        {
            SynopticObjectModel obj = target;
            if (obj == null)
                throw new Exception("null object in StartupAdvCap");
            switch (i)
            {
                case ApplicationModel.EApplicationReply.OK:
                    byte slave = receive.data[1];
                    byte line = receive.data[0];
                    obj.Identity.FromBufferAdv(receive.data, 5);
                    obj.StartupResetFeature(SynopticObjectModel.STARTUP_FEATURE_ADV_CAP);
                    break;
                case ApplicationModel.EApplicationReply.NOTIMPLEMENTED:
                    obj.StartupResetFeature(SynopticObjectModel.STARTUP_FEATURE_ADV_CAP);
                    ((App)Application.Current).Log.Log("startupadvcap not implemented (" + obj.GetStringId() + ")", KindStringPair.EKind.DEBUG);
                    break;
                case ApplicationModel.EApplicationReply.ERROR:
                    ((App)Application.Current).Log.Log("startupadvcap error (" + obj.GetStringId() + ")", KindStringPair.EKind.DEBUG);
                    obj.ForceError = true;
                    obj.StartupResetFeature(SynopticObjectModel.STARTUP_FEATURE_ADV_CAP);
                    break;
                default:
                    ((App)Application.Current).Log.Log("startupadvcap unsupported answer (" + obj.GetStringId() + ")", KindStringPair.EKind.DEBUG);
                    obj.ForceError = true;
                    obj.StartupResetFeature(SynopticObjectModel.STARTUP_FEATURE_ADV_CAP);
                    break;
            }
        }

        private void StartupGetLogicId(ApplicationModel.EApplicationReply i, PDU receive, ControllerViewModel sender, SynopticObjectModel target)
        {
            byte line = receive.data[1];
            byte slave = receive.data[0];
            if (ConnectionKind == SubnetModel.EConnectionKind.CON_RS232)
                throw new NotImplementedException("startupgetlogicid");

            SynopticObjectModel obj = target;
            if (obj == null)
            {
                ((App)Application.Current).Log.Log("null object in StartupGetLogicId", KindStringPair.EKind.DEBUG);
                return;
            }
            switch (i)
            {
                case ApplicationModel.EApplicationReply.OK:
                    // The logic ID is two bytes at data offset 5 in machine order: on a
                    // little-endian PC 0x34, 0x12 gives 0x1234 = 4660.
                    obj.LogicID = System.BitConverter.ToUInt16(receive.data, 5);
                    string str = "startup get logicid:" + obj.GetStringId() + ":" + obj.LogicID.ToString();
                    ((App)Application.Current).Log.Log(str, KindStringPair.EKind.DEBUG);
                    obj.StartupResetFeature(SynopticObjectModel.STARTUP_FEATURE_LOGICID);
                    break;
                case ApplicationModel.EApplicationReply.NOTIMPLEMENTED:
                    obj.StartupResetFeature(SynopticObjectModel.STARTUP_FEATURE_LOGICID);
                    ((App)Application.Current).svm.LogicIdSupported = false;
                    break;
                case ApplicationModel.EApplicationReply.ERROR:
                    ((App)Application.Current).Log.Log("getlogicid error (" + i.ToString() + ")", KindStringPair.EKind.DEBUG);
                    obj.ForceError = true;
                    obj.StartupResetFeature(SynopticObjectModel.STARTUP_FEATURE_LOGICID);
                    break;
                default:
                    ((App)Application.Current).Log.Log("getlogicid unsupported answer (" + i.ToString() + ")", KindStringPair.EKind.DEBUG);
                    obj.ForceError = true;
                    obj.StartupResetFeature(SynopticObjectModel.STARTUP_FEATURE_LOGICID);
                    break;
            }
        }

        private void StartupSetVerbose(ApplicationModel.EApplicationReply i, PDU receive, ControllerViewModel sender, SynopticObjectModel target)
        {
            byte slave, line;
            if (ConnectionKind == SubnetModel.EConnectionKind.CON_RS232)
            {
                slave = receive.address;
                line = 0;
            }
            else
            {
                line = receive.data[1];
                slave = receive.data[0];
            }
            SynopticObjectModel obj = target;
            if (obj == null)
            {
                ((App)Application.Current).Log.Log( "null object in StartupSetVerbose", KindStringPair.EKind.DEBUG);
                return;
            }
            if (i != ApplicationModel.EApplicationReply.OK)
            {
                ((App)Application.Current).Log.Log("startup set verbose result: " + i.ToString() + " - removing feature", KindStringPair.EKind.DEBUG);

                obj.ForceError = true;
                obj.StartupResetFeature(SynopticObjectModel.STARTUP_FEATURE_EXTENDED_STATE);
            }
        }

        private void StartupExtendedStatus(ApplicationModel.EApplicationReply i, PDU receive, ControllerViewModel sender, SynopticObjectModel target)
        {
            byte slave, line;
            if (ConnectionKind == SubnetModel.EConnectionKind.CON_RS232)
            {
                slave = receive.address;
                line = 0;
            }
            else
            {
                line = receive.data[0];
                slave = receive.data[1];
            }
            if (i == ApplicationModel.EApplicationReply.OK)
            {
                var status = new byte[255];
                var payload = new byte[255];
                if (ConnectionKind == SubnetModel.EConnectionKind.CON_RS232)
                {
                    // RS232 status starts at the payload's first byte; embedded replies carry a
                    // five-byte header, so 250 bytes are taken from offset 5.
                    System.Array.Copy(receive.data, 0, payload, 0, 255);
                }
                else
                {
                    System.Array.Copy(receive.data, 5, payload, 0, 250);
                }

                var k = 0;
                k = 0;
                // Leading bytes with the top bit set are skipped, so status[0] is the status type.
                // For example, 0x81, 0x82, 0x00 gives k = 2 and status[0] = 0x00. If all 250 bytes
                // have the bit set, status stays all zero and reads as type 0.
                for (; k < 250; k++)
                {
                    if ((payload[k] & 0x80) != 0x80) break;
                }
                // Copies the remaining 250 - k bytes, so status[0] is the first byte without the
                // top bit.
                System.Array.Copy(payload, k, status, 0, 250 - k);

                // check that status is valid
                SynopticObjectModel obj = target;
                if (obj == null)
                    throw new Exception("null object in StartupExtendedStatus");

                // Reached after 15 re-reads. The status feature bit is cleared so startup can
                // finish without this status.
                if (obj.ExtendedStatusErrorCount == EXTENDED_STATUS_MAX_ERRORS)
                {
                    if (!(target.NeedsExtendedStatusOnStartup()))
                    {
                        ((App)Application.Current).Log.Log("cannot read status " + obj.GetStringId(), KindStringPair.EKind.DEBUG);
                        this.MessageBoxShow("Cannot read status " + obj.GetStringId() + " - removing feature");
                    }
                    else
                    {
                        ((App)Application.Current).Log.Log("cannot read extended status " + obj.GetStringId(), KindStringPair.EKind.DEBUG);
                        this.MessageBoxShow("Cannot read extended status " + obj.GetStringId() + " - removing feature");
                    }
                    obj.StartupResetFeature(SynopticObjectModel.STARTUP_FEATURE_EXTENDED_STATE);
                }

                if (!(target.NeedsExtendedStatusOnStartup()))
                {
                    var tipo = status[0];
                    switch (tipo)
                    {
                        case 0:
                            // Normal Status
                            var current = obj.ViewModelCreate();
                            current.InitStatus();
                            current.SetStatus(status);
                            obj.StartupResetFeature(SynopticObjectModel.STARTUP_FEATURE_EXTENDED_STATE);
                            break;
                        default:

                            // Example: count 14 and a wrong type gives count 15 and one more read;
                            // if that read is also wrong, the block above removes the feature.
                            if (obj.ExtendedStatusErrorCount < EXTENDED_STATUS_MAX_ERRORS)
                            {
                                string str = "Object " + obj.GetByProjectCoordinate() + ": status fault, read again";
                                ((App)Application.Current).Log.Log(str, KindStringPair.EKind.DEBUG);
                                obj.ExtendedStatusErrorCount++;
                                CommandModel q;
                                if (ConnectionKind == SubnetModel.EConnectionKind.CON_RS232)
                                {
                                    // RS232 uses the plain command form; other links use the
                                    // embedded form addressed by line and slave.
                                    q = new CommandModel(ApplicationModel.CMD_GET_STATUS, line, slave, 0x00, 0x00, 0, 0, 0);
                                }
                                else
                                {
                                    q = new CommandModel(line, slave, 0x00, ApplicationModel.CMD_GET_STATUS, null, 0x04, 0, 3, 1000);
                                }
                                q.UserFunc = StartupExtendedStatus;
                                q.TargetModel = obj;
                                q.Pdu.ObjName = obj.Identity.Description;
                                q.Pdu.Description = "get status";
                                // The retry goes through CommandQueue.Enqueue directly, so the
                                // scheduler state is not changed.
                                CommandQueue.Enqueue(q, false, false);
                            }
                            break;
                    }
                }
                else // needs extended status on startup
                {
                    var tipo = status[0];
                    switch (tipo)
                    {
                        case 0x01: // Extended Status
                            var current = obj.ViewModelCreate();
                            current.InitStatus();
                            current.SetStatus(status);
                            obj.StartupResetFeature(SynopticObjectModel.STARTUP_FEATURE_EXTENDED_STATE);

                            // Before switching verbose status back off, the object as shown in the
                            // synoptic is looked up by slave, line and controller.
                            SynopticObjectViewModel shownObject = ((App)Application.Current).svm.GetObjectById(slave, line, ID);
                            if (shownObject != null)
                                if (shownObject.detailMode == SynopticObjectViewModel.EDetailMode.ModeExpand && shownObject.ExpansionVisibility == System.Windows.Visibility.Visible)
                                    return; //If arc_connection route, skip setting the extended status verbose byte [9F] in order to retieve envelopes and arc currents. 
                            if (shownObject != null)
                                if (shownObject.DetailView != null)
                                    return; //if show xleds is open, skip setting verbose byte, otherwise remote control AND show xledstoggle will not work.

                            if (ConnectionKind == SubnetModel.EConnectionKind.CON_RS232)
                            {
                                // Startup turned verbose status on with 0x01; after a good
                                // extended read it is set back with 0x00.
                                var sverb = new CommandModel(ApplicationModel.CMD_SET_VERBOSE_STATUS, line, slave, 0x01, 0x00, 0, 0, 0);
                                sverb.UserFunc = StartupSetVerbose;
                                sverb.TargetModel = obj;
                                sverb.Pdu.ObjName = obj.Identity.Description;
                                sverb.Pdu.Description = "set verbose status";
                                CommandQueue.Enqueue(sverb, false, false);
                            }
                            else
                            {
                                var sverb = new CommandModel(line, slave, 0x01, ApplicationModel.CMD_SET_VERBOSE_STATUS, new byte[] { 0x00 }, 4, 0, 3, 1000);
                                sverb.UserFunc = StartupSetVerbose;
                                sverb.TargetModel = obj;
                                sverb.Pdu.ObjName = obj.Identity.Description;
                                sverb.Pdu.Description = "set verbose status";
                                CommandQueue.Enqueue(sverb, false, false);
                            }
                            break;
                        default:
                            if (obj.ExtendedStatusErrorCount < EXTENDED_STATUS_MAX_ERRORS)
                            {
                                string str = "Object " + obj.GetByProjectCoordinate() + ": extended status fault, read again";
                                ((App)Application.Current).Log.Log(str, KindStringPair.EKind.DEBUG);
                                obj.ExtendedStatusErrorCount++;
                                CommandModel model;
                                if (ConnectionKind == SubnetModel.EConnectionKind.CON_RS232)
                                {
                                    model = new CommandModel(ApplicationModel.CMD_GET_STATUS, line, slave, 0x00, 0x00, 0, 0, 0);
                                }
                                else
                                {
                                    model = new CommandModel(line, slave, 0x00, ApplicationModel.CMD_GET_STATUS, null, 0x04, 0, 3, 1000);
                                }
                                model.UserFunc = StartupExtendedStatus;
                                model.TargetModel = obj;
                                model.Pdu.ObjName = obj.Identity.Description;
                                model.Pdu.Description = "get status";
                                CommandQueue.Enqueue(model, false, false);
                            }
                            break;
                    }
                }
            }
            else
            {
                // The model is looked up by address here rather than taken from target.
                SynopticObjectModel obj = SynopticDataSource.GetModel(slave, line, ID, true);
                if (obj == null)
                    throw new Exception("null object in StartupExtendedStatus (timeout)");
                MessageBoxShow("Timeout reading extended status " + obj.GetStringId());
                ((App)Application.Current).Log.Log("timeout reading extended status " + obj.GetStringId() + " - removing feature", KindStringPair.EKind.DEBUG);

                // the request has timeouted, remove the feature and the Slave from the list
                obj.StartupResetFeature(SynopticObjectModel.STARTUP_FEATURE_EXTENDED_STATE);
                obj.ForceError = true;
            }
        }

        /// <summary>
        /// Queues a CRC read for one slave and sets its feature bit first, so startup waits for the
        /// reply. When eqDescrCapability is set, it also queues the matching equalizer description
        /// read with its own bit. Both commands use the caller's payload and callbacks.
        /// </summary>
        public void RequireSpecificCrc(SynopticObjectModel som, byte subnetid, byte slaveid,
            byte len, byte[] data, bool eqDescrCapability,
            UInt16 CRC_STARTUP_FEATURE,
            UInt16 EQDESC_STARTUP_FEATURE,
            UInt16 GET_CRC_CMD,
            UInt16 GET_EQDESC_CMD,
            CommandModel.UserSessionDelegate getCrcUserFunc,
            CommandModel.UserSessionDelegate getEqDescUserFunc)
        {
            try
            {

                var model = som;
                // The bit is set before the command is queued, so the callback can never clear a
                // bit that was not yet set.
                model.StartupAddFeature(CRC_STARTUP_FEATURE);
                var getUserEqCrc = new CommandModel();

                getUserEqCrc.Embed(subnetid, slaveid, len, GET_CRC_CMD, data, 20, 0, 3, 1600);
                getUserEqCrc.UserFunc = getCrcUserFunc;
                getUserEqCrc.TargetModel = model;
                getUserEqCrc.Pdu.ObjName = model.Identity.Description;
                getUserEqCrc.Pdu.Description = "get crc";
                CommandQueue.Enqueue(getUserEqCrc, false, false);

                if (eqDescrCapability)
                {
                    model.StartupAddFeature(EQDESC_STARTUP_FEATURE);
                    var getUserEqDescription = new CommandModel();
                    getUserEqDescription.Embed(subnetid, slaveid, len, GET_EQDESC_CMD, data, 20, 0, 3, 1600);
                    getUserEqDescription.UserFunc = getEqDescUserFunc;
                    getUserEqDescription.TargetModel = model;
                    getUserEqDescription.Pdu.ObjName = model.Identity.Description;
                    getUserEqDescription.Pdu.Description = "get eq description";
                    CommandQueue.Enqueue(getUserEqDescription, false, false);
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Queues the startup reads for a newly identified slave, and does nothing unless the
        /// applied state is GET_ID. Each read sets a feature bit with StartupAddFeature before it
        /// is queued, and its callback clears the same bit on every outcome. Slaves are 1-based on
        /// the wire, so slaveId 0 is address 1.
        /// </summary>
        private void RouterGetIdentityContinue(IdentityModel identityModel, byte slaveId, byte subnetId, ApplicationModel.EApplicationReply lastRes)
        {
            var app = (Application.Current as App);
            // Replies that arrive after the scheduler has left GET_ID create no object.
            if (State != ControllerViewModel.EState.GET_ID)
            {
                subnetId = 0;
                return;
            }
            if (lastRes == ApplicationModel.EApplicationReply.OK)
            {
                // This local shadows the never field and is passed as true to CreateObject.
                bool never = true;

                // The object exists before any read is queued, so every callback can reach it
                // through TargetModel. Its slave address is one-based: slaveId + 1.
                SynopticObjectModel model = SynopticDataSource.CreateObject(identityModel, (byte)(slaveId + 1), subnetId, -1, -1, null, ID, 0xFFFF, never, true);
                app.Log.Log(model.Identity.Description, KindStringPair.EKind.DEBUG);
                app.svm.BusyMessageAdd("startup " + model.GetStringId());
                // RS232 runs a shorter sequence: user EQ CRC, verbose status on, then a status
                // read. Logic IDs are switched off because RS232 has none.
                if (ConnectionKind == SubnetModel.EConnectionKind.CON_RS232)
                {
                    #region rs232
                    var getUserEqCrc = new CommandModel((ushort)ApplicationModel.CMD_GET_CRC_USER_EQ, subnetId, (byte)(slaveId + 1), 1, 0, 0, 0, 0);
                    model.StartupAddFeature(SynopticObjectModel.STARTUP_FEATURE_CRC);
                    getUserEqCrc.UserFunc = StartupUserEqCrc;
                    getUserEqCrc.TargetModel = model;
                    getUserEqCrc.Pdu.ObjName = model.Identity.Description;
                    getUserEqCrc.Pdu.Description = "get user eq crc";
                    CommandQueue.Enqueue(getUserEqCrc, false, false);

                    model.StartupAddFeature(SynopticObjectModel.STARTUP_FEATURE_EXTENDED_STATE);
                    var sverb = new CommandModel(ApplicationModel.CMD_SET_VERBOSE_STATUS, subnetId, (byte)(slaveId + 1), 1, 1, 0, 0, 0);
                    sverb.UserFunc = StartupSetVerbose;
                    sverb.TargetModel = model;
                    sverb.Pdu.ObjName = model.Identity.Description;
                    sverb.Pdu.Description = "set verbose status";
                    CommandQueue.Enqueue(sverb, false, false);

                    var q = new CommandModel(ApplicationModel.CMD_GET_STATUS, subnetId, (byte)(slaveId + 1), 0x00, 0x00, 0, 0, 0);
                    // The retry counter starts at zero for each new object.
                    model.ExtendedStatusErrorCount = 0;
                    q.UserFunc = StartupExtendedStatus;
                    q.TargetModel = model;
                    q.Pdu.ObjName = model.Identity.Description;
                    q.Pdu.Description = "get status";
                    CommandQueue.Enqueue(q, false, false);

                    model.OnStartup();
                    app.svm.LogicIdSupported = false; // rs232 doesn't have logicids

                    #endregion rs232
                }
                else
                {
                    // Embedded links queue, in order: user EQ CRC, EQ description if EqDescr,
                    // advanced capability if HasAdvancedCapability, custom EQ CRC and description
                    // if CustomEq, extended status for derived object types, and logic ID if
                    // LogicId.
                    CommandModel q;
                    var cmd = new CommandModel();
                    model.StartupAddFeature(SynopticObjectModel.STARTUP_FEATURE_CRC);
                    cmd.Embed(subnetId, (byte)(slaveId + 1), 1, (ushort)ApplicationModel.CMD_GET_CRC_USER_EQ, new byte[] { 0 }, 20, 0, 3, 1600);
                    cmd.UserFunc = StartupUserEqCrc;
                    cmd.TargetModel = model;
                    cmd.Pdu.ObjName = model.Identity.Description;
                    cmd.Pdu.Description = "get user eq crc";
                    CommandQueue.Enqueue(cmd, false, false);
                    // A new CommandModel is made before each Embed so queued commands do not share
                    // one instance.
                    cmd = new CommandModel();
                    if (identityModel.EqDescr)
                    {
                        model.StartupAddFeature(SynopticObjectModel.STARTUP_FEATURE_EQDESC);
                        cmd.Embed(subnetId, (byte)(slaveId + 1), 1, (ushort)ApplicationModel.CMD_GET_EQ_FILTER_DATA_DESCR, new byte[] { 0 }, 20, 0, 3, 1600);
                        cmd.UserFunc = StartupEqDesc;
                        cmd.TargetModel = model;
                        cmd.Pdu.ObjName = model.Identity.Description;
                        cmd.Pdu.Description = "get eq filter";
                        CommandQueue.Enqueue(cmd, false, false);
                    }

                    if (identityModel.HasAdvancedCapability)
                    {
                        cmd = new CommandModel();
                        model.StartupAddFeature(SynopticObjectModel.STARTUP_FEATURE_ADV_CAP);
                        cmd.Embed(subnetId, (byte)(slaveId + 1), 1, (ushort)ApplicationModel.CMD_GET_FEATURE_ADV_CAP, new byte[] { 0 }, 20, 0, 3, 1600);
                        cmd.UserFunc = StartupAdvCap;
                        cmd.TargetModel = model;
                        cmd.Pdu.ObjName = model.Identity.Description;
                        cmd.Pdu.Description = "get feature adv cap";
                        CommandQueue.Enqueue(cmd, false, false);
                    }

                    if (identityModel.CustomEq)
                    {
                        // The custom CRC read carries a four-byte payload instead of the single
                        // zero byte used by the other reads.
                        byte[] buf = new byte[] { 0, 0, 0, 1 };
                        RequireSpecificCrc(model, subnetId, (byte)(slaveId + 1),
                            (byte)buf.Length, buf,
                            identityModel.CustomEqDescr,
                            SynopticObjectModel.STARTUP_FEATURE_CUSTOM_CRC,
                            SynopticObjectModel.STARTUP_FEATURE_CUSTOM_EQDESC,
                            ApplicationModel.CMD_GET_CRC_CUSTOM_EQ, ApplicationModel.CMD_GET_CUSTOM_EQ_FILTER_DATA_DESCR,
                            StartupCustomEqCrc,
                            StartupCustomEqDesc);
                    }

                    // This is an exact type test: only subclasses of SynopticObjectModel get
                    // status reads. A plain SynopticObjectModel whose TypeID is 0 is forced into
                    // error instead.
                    if (model.GetType() != typeof(SynopticObjectModel))
                    {
                        model.StartupAddFeature(SynopticObjectModel.STARTUP_FEATURE_EXTENDED_STATE);

                        // Objects that need extended status get verbose status switched on (0x01)
                        // before the status read, so the first reply has the extended format.
                        if (model.NeedsExtendedStatusOnStartup())
                        {
                            CommandModel sv = new CommandModel(subnetId, (byte)(slaveId + 1), 0x01, ApplicationModel.CMD_SET_VERBOSE_STATUS, new byte[] { 0x01 }, 4, 0, 3, 1000);
                            sv.UserFunc = StartupSetVerbose;
                            sv.TargetModel = model;
                            sv.Pdu.ObjName = model.Identity.Description;
                            sv.Pdu.Description = "set verbose status";
                            CommandQueue.Enqueue(sv, false, false);
                        }

                        model.ExtendedStatusErrorCount = 0;
                        q = new CommandModel(subnetId, (byte)(slaveId + 1), 0, ApplicationModel.CMD_GET_STATUS, null, 4, 0, 3, 1000);
                        q.UserFunc = StartupExtendedStatus;
                        q.TargetModel = model;
                        q.Pdu.ObjName = model.Identity.Description;
                        q.Pdu.Description = "get status";
                        CommandQueue.Enqueue(q, false, false);
                    }
                    else
                    {
                        if (identityModel.TypeID == 0)
                            model.ForceError = true;    //remove the Synaptic with TypeID 0 from list
                    }
                    if (identityModel.LogicId)
                    {
                        model.StartupAddFeature(SynopticObjectModel.STARTUP_FEATURE_LOGICID);
                        q = new CommandModel(subnetId, (byte)(slaveId + 1), 0, ApplicationModel.CMD_GET_LOGIC_ID, new byte[1] { 0 }, 4, 0, 3, 1000);
                        q.UserFunc = StartupGetLogicId;
                        q.TargetModel = model;
                        q.Pdu.ObjName = model.Identity.Description;
                        q.Pdu.Description = "get logic id";
                        CommandQueue.Enqueue(q, false, false);
                    }
                    else
                    {
                        app.svm.LogicIdSupported = false;
                    }

                    // Called after every startup read has been queued and its bit set.
                    model.OnStartup();
                }
            }
        }

        private void RouterGetIdentityChunkLateCall(object sender, EventArgs e)
        {
            (sender as DispatcherTimer).Stop();
            GetIdentityEventArgs args = (GetIdentityEventArgs)(sender as DispatcherTimer).Tag;

            dispatcher.BeginInvoke(DispatcherPriority.SystemIdle, new GetIdentityChunkDelegate(RouterGetIdentityChunk), args.subnet, args.slave, args.id);
        }

        /// <summary>
        /// Carries the scan position through a DispatcherTimer's Tag.
        /// </summary>
        private class GetIdentityEventArgs : EventArgs
        {
            public byte subnet;
            public byte slave;
            public IdentityModel id;

            public GetIdentityEventArgs(byte subnet, byte slave, IdentityModel id)
            {
                this.subnet = subnet;
                this.slave = slave;
                this.id = id;
            }
        }

        private delegate void GetIdLate(object sender, EventArgs args);
        private delegate void GetIdentityChunkDelegate(byte _subnetId, byte _targetAddress, IdentityModel id);
        private void RouterGetIdentityChunk(byte subnetId, byte slaveId, IdentityModel identityModel)
        {
            var app = (Application.Current as App);
            PDU cmdQ = new PDU();
            PDU rxPdu = new PDU();
            var end = false;

            while (!end)
            {
                int numberOfObj = TempObjPerLine[subnetId];
                if ((slaveId < numberOfObj || app.DontUseNumSlaves || ConnectionKind == SubnetModel.EConnectionKind.CON_RS232))
                {
                    ApplicationModel.EApplicationReply i = ApplicationModel.RouterGetIdentity(cmdQ, rxPdu, Network,
                        (byte)(slaveId + 1), subnetId, ref identityModel, IsRS232DeviceConnected, false);
                    switch (i)
                    {
                        case ApplicationModel.EApplicationReply.BUSY:
                            break;
                        case ApplicationModel.EApplicationReply.OK:
                            var str = "get id ok: " + (this.ID + 1).ToString() + "." + (subnetId + 1).ToString() + "." + (slaveId + 1).ToString() +
                                " - brand:" + identityModel.Brand.ToString() + ", type:" + identityModel.TypeID.ToString() + ", revision:" + identityModel.Revision.ToString();
                            app.Log.Log(str, KindStringPair.EKind.DEBUG);


                            RouterGetIdentityContinue(identityModel, slaveId, subnetId, ApplicationModel.EApplicationReply.OK);

                            slaveId++;
                            // Non-RS232 links continue with the next slave; RS232 has a single
                            // device and moves straight to IDLE_0.
                            if (ConnectionKind != SubnetModel.EConnectionKind.CON_RS232)
                                break;
                            app.svm.BusyMessageAdd("startup...");
                            State = ControllerViewModel.EState.IDLE_0;
                            ((App)Application.Current).Log.Log("set status IDLE_0 (0)", KindStringPair.EKind.DEBUG);
                            ((App)Application.Current).svm.RefreshSlaveNumber();
                            end = true;
                            break;
                        case ApplicationModel.EApplicationReply.ERROR:
                            // During a stop the queue is emptied and the scan abandoned.
                            if (State == ControllerViewModel.EState.STOP || State == ControllerViewModel.EState.STOP_TCP)
                            {
                                CommandQueue.Clear();
                                return;
                            }
                            else
                                RouterGetIdentityContinue(identityModel, slaveId, subnetId, ApplicationModel.EApplicationReply.ERROR);

                            slaveId++;
                            break;
                    }
                }
                else
                {
                    subnetId++;
                    slaveId = 0;
                    if (subnetId == 8)
                    {
                        subnetId = 0;
                        State = ControllerViewModel.EState.IDLE_0;
                        ((App)Application.Current).Log.Log("set status IDLE_0 (1)", KindStringPair.EKind.DEBUG);
                        ((App)Application.Current).svm.RefreshSlaveNumber();
                        end = true;
                    }
                    else
                        identityModel = new IdentityModel();
                }
                if (AbortRequested)
                    end = true;
            }
        }

        /// <summary>
        /// Checks the single device on an RS232 port. BUSY waits 100 ms and retries; CONTINUE
        /// retries at once. OK records TypeID and BrandID, which ProductName uses, and sets
        /// RS232Found. ERROR clears it unless the scheduler is stopping. Both OK and ERROR request
        /// WAIT_END_CHECK_ID.
        /// </summary>
        private void RouterCheckIdentityChunk(byte subnetId, byte slaveId, IdentityModel identityModel)
        {
            var app = (Application.Current as App);
            PDU cmdQ = new PDU();
            PDU rxPdu = new PDU();

            int numberOfObj = TempObjPerLine[subnetId];
            ApplicationModel.EApplicationReply i = ApplicationModel.RouterGetIdentity(cmdQ, rxPdu, Network,
                (byte)(slaveId + 1), subnetId, ref identityModel, true, true);
            switch (i)
            {
                case ApplicationModel.EApplicationReply.BUSY:
                    Thread.Sleep(100);
                    RouterCheckIdentityChunk(subnetId, slaveId, identityModel);
                    break;
                case ApplicationModel.EApplicationReply.CONTINUE:
                    RouterCheckIdentityChunk(subnetId, slaveId, identityModel);
                    break;
                case ApplicationModel.EApplicationReply.OK:
                    var str = "get id ok line:" + subnetId.ToString() + "id:" + (slaveId + 1).ToString() + "controller" + this.ID.ToString() +
                        " brand:" + identityModel.Brand.ToString() + " type:" + identityModel.TypeID.ToString();
                    app.Log.Log(str, KindStringPair.EKind.DEBUG);

                    TypeID = identityModel.TypeID;
                    BrandID = identityModel.Brand;

                    ControllerChecked = true;
                    RS232Found = true;
                    State = ControllerViewModel.EState.WAIT_END_CHECK_ID;
                    break;
                case ApplicationModel.EApplicationReply.ERROR:
                    if (State == ControllerViewModel.EState.STOP || State == ControllerViewModel.EState.STOP_TCP)
                    {
                        CommandQueue.Clear();
                        return;
                    }
                    ControllerChecked = true;
                    RS232Found = false;
                    State = ControllerViewModel.EState.WAIT_END_CHECK_ID;
                    break;
            }
        }


        /// <summary>
        /// Decodes the 16-bit registering status as eight 2-bit fields, line i at bits 2i and 2i+1:
        /// 0 none, 1 in progress, 2 registered, 3 error. It shows the symbols, skips the first
        /// STATUS_TO_SKIP replies, and moves to GET_NUM at 0xAAAA, every line registered. An error
        /// on any line stops in WAIT. Otherwise the state is unchanged and the poll repeats.
        /// </summary>
        private void ManageRegStatus(UInt16 status)
        {
            var app = (Application.Current as App);
            var str = "Reg. Status (" + (this.ID + 1).ToString() + ") ok: ";

            skipManageRegStatus++;
            for (int i = 0; i < 8; i++)
            {
                byte b = (byte)((status >> (i * 2)) & 0x3);// b can be: 0x00 = 0; 0x01 = 1; 0x02 = 2; 0x03 = 3;
                switch (b)
                {
                    case 0:
                        str += String.Format("{0,2}", "✘");
                        break;
                    case 1:
                        str += String.Format("{0,2}", "↻");
                        break;
                    case 2:
                        str += String.Format("{0,2}", "✔");
                        break;
                    case 3:
                        str += String.Format("{0,2}", "!!");
                        break;
                    default:
                        break;
                }
            }
            app.svm.BusyMessageAdd(str);
            // Replies counted before the threshold are only displayed and logged.
            if (skipManageRegStatus <= STATUS_TO_SKIP)
            {
                app.Log.Log(str + " (skip)", KindStringPair.EKind.DEBUG);
                return;
            }
            app.Log.Log(str, KindStringPair.EKind.DEBUG);
            if (status == 0xaaaa)
            {
                State = ControllerViewModel.EState.GET_NUM;
                return;
            }
            var error = false;
            int j;
            for (j = 0; j < 8; j++)
            {
                byte b = (byte)((status >> (j * 2)) & 0x3);
                switch (b)
                {
                    case 0x3:
                        error = true;
                        break;

                    case 0x00:
                        break;
                    case 0x01:
                        break;
                    case 0x02:
                        break;
                }
                if (error)
                    break;
            }
            if (error == true)
            {
                var str2 = "Controller " + (this.ID + 1).ToString() + " error on line " + (j + 1).ToString();
                app.svm.BusyMessageAdd(str2);
                app.Log.Log(str2, KindStringPair.EKind.DEBUG);
                app.svm.BusyMessageAdd("press abort to continue");
                State = ControllerViewModel.EState.WAIT;
            }
        }

        /// <summary>
        /// Routine to send get registering status command to Router
        /// </summary>
        private void RouterGetRegisteringStatusChunk(EState nextState)
        {
            var app = (Application.Current as App);
            UInt16 status = 0x0;
            ApplicationModel.EApplicationReply i;
            byte addr = 0x01;

            var cmdQ = new PDU();
            var rxPdu = new PDU();
            cmdQ.length = 0;
            cmdQ.command = ApplicationModel.HOST_CMD_GET_REGISTERING_STATUS;
            cmdQ.pcSendTimeout = 10000;

            var end = false;
            while (!end)
            {
                i = ApplicationModel.RouterGetRegisteringStatus(cmdQ, rxPdu, Network, addr, ref status);
                switch (i)
                {
                    case ApplicationModel.EApplicationReply.BUSY:
                        app.Log.Log("(" + (this.ID + 1).ToString() + ") getregstatus busy", KindStringPair.EKind.DEBUG);
                        Thread.Sleep(1000);
                        break;
                    case ApplicationModel.EApplicationReply.OK:
                        ManageRegStatus(status);
                        // The parameter nextState shadows the field. When the caller's target is
                        // not GET_NUM and ManageRegStatus has just requested GET_NUM, the request
                        // is replaced, so MUTE_CHECK_SLAVES ends in IDLE.
                        if (nextState != EState.GET_NUM && this.nextState == EState.GET_NUM)
                            State = nextState;
                        end = true;
                        Thread.Sleep(1000);
                        break;
                    case ApplicationModel.EApplicationReply.ERROR:
                        app.Error("get registering status ERROR");
                        State = ControllerViewModel.EState.STOP;
                        app.svm.Wait = false;
                        end = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Sends one generic router command synchronously and routes the reply. Bridge commands to
        /// a disabled slave are dropped without calling their callback. rxPdu is copied from
        /// cmd.Pdu and sent; the reply comes back in cmdQ, which is what OK handlers receive. ERROR
        /// handlers get the original cmd.Pdu.
        /// </summary>
        private void ToRouterChunk(CommandModel cmd)
        {
            PDU cmdQ = new PDU();
            PDU rxPdu = new PDU(cmd.Pdu);
            bool repeat = true;
            while (repeat)
            {
                if ((cmd.Command == ApplicationModel.HOST_CMD_BRIDGE) && (!(IsEnabled(cmd.EmbeddedSubnet, cmd.EmbeddedSlave))))
                {
                    string str = (this.ID + 1).ToString() + "." + (cmd.EmbeddedSubnet + 1).ToString() + "." + cmd.EmbeddedSlave.ToString() +
                        ", not enabled, aborting command " + ApplicationModel.CommandToString(cmd.EmbeddedCommand);
                    ((App)Application.Current).Log.Log(str, KindStringPair.EKind.DEBUG);
                    return;
                }
                var i = ApplicationModel.RouterGenericCommand(Network, rxPdu, ref cmdQ, start);
                switch (i)
                {
                    case ApplicationModel.EApplicationReply.BUSY:
                        // Every tenth consecutive BUSY is reported to the callback, or to
                        // RouterError, and the counter restarts; repeat stays true, so the command
                        // is tried again.
                        torouterlatecount++;
                        if (torouterlatecount == 10)
                        {
                            torouterlatecount = 0;
                            var app = (Application.Current as App);
                            app.Log.Log("busy for too long -> error", KindStringPair.EKind.DEBUG);
                            if (cmd.UserFunc != null)
                            {
                                cmd.UserFunc(i, cmd.Pdu, this, cmd.TargetModel);
                            }
                            else
                            {
                                RouterError(cmd.Pdu);
                                app.Log.Log("ToRouterChunk error ERROR" + cmd.Pdu.CommandToString(), KindStringPair.EKind.DEBUG);
                            }
                        }
                        break;
                    case ApplicationModel.EApplicationReply.OK:
                        torouterlatecount = 0;
                        if (cmd.UserFunc != null)
                        {
                            cmd.UserFunc(i, cmdQ, this, cmd.TargetModel);
                        }
                        else if (State == EState.CHECK_MULTICAST)
                        {
                            RouterAnswerMulticast(cmdQ);
                        }
                        else
                        {
                            RouterAnswer(cmdQ);
                        }
                        repeat = false;
                        break;
                    case ApplicationModel.EApplicationReply.ERROR:
                        if (cmd.UserFunc != null)
                        {
                            cmd.UserFunc(i, cmd.Pdu, this, cmd.TargetModel);
                        }
                        else
                        {
                            RouterError(cmd.Pdu);
                            var app = (Application.Current as App);
                            app.Log.Log("ToRouterChunk error ERROR" + cmd.Pdu.CommandToString(), KindStringPair.EKind.DEBUG);
                        }
                        repeat = false;
                        break;
                }
            }
        }

        /// <summary>
        /// The reply holds eight 32-bit words, one per line. A bit set in the command's
        /// MulticastMask but clear in the reply marks a slave that has not acknowledged. When a
        /// slave is pending after the timeout, the command is resent per slave and the scheduler
        /// returns to IDLE. Before the timeout it waits 500 ms and stays in CHECK_MULTICAST for
        /// another read. When all slaves have acknowledged, the requested EQ CRCs become the
        /// objects' current ones.
        /// </summary>
        private void RouterAnswerMulticast(PDU receive)
        {
            var found = false;
            var savedCommand = currentMulticastCommand.EmbeddedCommand;
            byte saveAddress = currentMulticastCommand.EmbeddedSlave;
            for (int i = 0; i < 8; i++)
            {
                var data = BitConverter.ToUInt32(receive.data, i * 4);
                // Example: mask 0b0110 (slaves 2 and 3) and reply 0b0010 give ~data & mask =
                // 0b0100, so slave 3 is still pending.
                var change = ~data & currentMulticastCommand.MulticastMask[i];
                if (change > 0)
                {
                    found = true;
                }
            }
            if (found)
            {
                if (DateTime.Now > currentMulticastCommand.MulticastTimeout)
                {
                    MulticastToUnicast();
                    State = EState.IDLE;
                    return;
                }
                else
                {
                    Thread.Sleep(500);
                    // The returned command is not queued here; CHECK_MULTICAST builds and sends a
                    // fresh read on the next pass.
                    MultiCastGetStatus();
                    ((App)Application.Current).Log.Log("multicast delayed", KindStringPair.EKind.DEBUG);
                    return;
                }
            }
            State = EState.IDLE;
            // The embedded command and slave were saved at entry; only EQ writes have CRCs to
            // commit.
            switch (savedCommand)
            {
                case ApplicationModel.CMD_SET_USER_EQUALIZER_FILTER_DATA:
                case ApplicationModel.CMD_SET_EQ_FILTER_DATA_DESCR:
                    var svs1 = from x in ((App)Application.Current).svm.SynopticObjects
                               where x.IsMulticast(saveAddress) && x.ControllerID == this.ID
                               select x;
                    foreach (var som in svs1)
                        som.UserEqCrc = som.UserEqCrcReq;
                    break;
                case ApplicationModel.CMD_SET_CUSTOM_EQ_FILTER_DATA_DESCR:
                case ApplicationModel.CMD_SET_CUSTOM_EQUALIZER_FILTER_DATA:
                    var svs2 = from x in ((App)Application.Current).svm.SynopticObjects
                               where x.IsMulticast(saveAddress) && x.ControllerID == this.ID
                               select x;
                    foreach (var som in svs2)
                        som.CustomEqCrc = som.CustomEqCrcReq;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Runs UIBridgeChunk on the UI thread. From the scheduler thread, Invoke blocks until the
        /// whole bridge exchange, retries included, has finished.
        /// </summary>
        private void BridgeChunk(CommandModel cmd)
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                //we are on the UI Thread...invoke the update ui version and return so we don't run the rest of this code
                UIBridgeChunk(cmd);
                return;
            }
            else
            {
                Application.Current.Dispatcher.Invoke(new Action<CommandModel>(UIBridgeChunk), cmd);
            }
        }

        /// <summary>
        /// Checks that the target slave is enabled, then repeats RouterBridge until it gets a final
        /// answer. RS232 checks by SubnetId and Target. Other links check the TargetModel flags, or
        /// look the slave up by embedded address when there is no model.
        /// </summary>
        private void UIBridgeChunk(CommandModel cmd)
        {
            if (ConnectionKind == SubnetModel.EConnectionKind.CON_RS232)
            {
                if (!IsEnabled(cmd.SubnetId, cmd.Target))
                {
                    string str = (this.ID + 1).ToString() + "-" + (cmd.EmbeddedSubnet + 1).ToString() + "-" + cmd.EmbeddedSlave.ToString() +
                        ", not enabled, aborting command " + ApplicationModel.CommandToString(cmd.EmbeddedCommand);
                    ((App)Application.Current).Log.Log(str, KindStringPair.EKind.DEBUG);
                    return;
                }
            }
            else
            {
                if (cmd.TargetModel != null)
                {
                    if (!IsEnabled(cmd.TargetModel))
                    {
                        string str = (this.ID + 1).ToString() + "-" + (cmd.EmbeddedSubnet + 1).ToString() + "-" + cmd.EmbeddedSlave.ToString() +
                            ", not enabled, aborting command " + ApplicationModel.CommandToString(cmd.EmbeddedCommand);
                        ((App)Application.Current).Log.Log(str, KindStringPair.EKind.DEBUG);
                        return;
                    }
                }
                else if (!IsEnabled(cmd.EmbeddedSubnet, cmd.EmbeddedSlave))
                {
                    string str = (this.ID + 1).ToString() + "-" + (cmd.EmbeddedSubnet + 1).ToString() + "-" + cmd.EmbeddedSlave.ToString() +
                        ", not enabled, aborting command " + ApplicationModel.CommandToString(cmd.EmbeddedCommand);
                    ((App)Application.Current).Log.Log(str, KindStringPair.EKind.DEBUG);
                    return;
                }
            }


            var end = false;
            var cmdQ = new PDU();
            while (!end)
            {
                var i = ApplicationModel.RouterBridge(Network, cmd.Pdu, cmdQ);
                switch (i)
                {
                    case ApplicationModel.EApplicationReply.OK:
                        if (cmd.UserFunc != null)
                            cmd.UserFunc(
                                i,
                                cmdQ,
                                this,
                                cmd.TargetModel
                                );
                        else
                            SlaveAnswer(cmdQ, cmd.TargetModel);
                        end = true;
                        break;
                    case ApplicationModel.EApplicationReply.ERROR:
                        // The embedded command code is read big-endian from data[3] and data[4],
                        // e.g. 0x01, 0x23 gives 0x0123; it is used only for the log.
                        var embeddedCommand = (ushort)((cmd.Pdu.data[3] << 8) | (cmd.Pdu.data[4]));
                        var app = (Application.Current as App);
                        app.Log.Log("Bridge error ERROR" + ApplicationModel.CommandToString(embeddedCommand), KindStringPair.EKind.DEBUG);
                        if (cmd.UserFunc != null)
                        {
                            cmd.UserFunc(
                                i,
                                cmd.Pdu,
                                this,
                                cmd.TargetModel
                                );
                        }
                        else
                        {
                            // Without a callback, svm.SetBridgeError decides whether the error is
                            // tolerable; false stops the scheduler.
                            if (!app.svm.SetBridgeError(cmd.Pdu, ID, cmd.TargetModel))
                            {
                                State = EState.STOP;
                            }
                        }
                        end = true;
                        break;
                    case ApplicationModel.EApplicationReply.BUSY:
                        // Only the raw init and open stream commands may answer BUSY, and they are
                        // retried. Once FirmwareUpgradeTotalTimer has passed, each busy reply is
                        // also passed on as a timed-out packet. Any other busy bridge reply
                        // throws.
                        var cmdCode = cmdQ.EmbeddedCommand;
                        switch (cmdCode)
                        {
                            case ApplicationModel.CMD_RAW_INIT_STREAM:
                                if (FirmwareUpgradeTotalTimer < DateTime.Now)
                                    ((App)Application.Current).svm.SetBridge(cmdQ, ID, cmd.TargetModel);// Timeouted Packet
                                break;
                            case ApplicationModel.CMD_RAW_OPEN_STREAM:
                                if (FirmwareUpgradeTotalTimer < DateTime.Now)
                                    ((App)Application.Current).svm.SetBridge(cmdQ, ID, cmd.TargetModel);// Timeouted Packet
                                break;
                            default:
                                throw new Exception("busy su comando bridge");
                        }
                        break;
                    case ApplicationModel.EApplicationReply.NOTIMPLEMENTED:
                        if (ConnectionKind == SubnetModel.EConnectionKind.CON_RS232)
                        {
                            if (cmd.UserFunc != null)
                            {
                                cmd.UserFunc(
                                    i,
                                    cmdQ,
                                    this,
                                    cmd.TargetModel
                                    );
                            }
                            else
                            {
                                SlaveAnswer(cmdQ, cmd.TargetModel);
                            }
                        }
                        else
                        {
                            if (cmd.UserFunc != null)
                            {
                                cmd.UserFunc(
                                    i,
                                    cmdQ,
                                    this,
                                    cmd.TargetModel
                                    );
                            }
                            else
                            {
                                ((App)Application.Current).svm.SetBridgeNotImplemented(cmdQ, ID, cmd.TargetModel);
                            }
                        }
                        // Every branch except BUSY ends the loop; BUSY on raw init or open stream
                        // repeats the exchange.
                        end = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Sets the abort flag read by the identity scan. A TCP link requests TCP_REQ_OFFLINE,
        /// which stops the router's UDP stream before STOP_TCP; other links go straight to STOP.
        /// </summary>
        public void SchedulerStop()
        {
            AbortRequested = true;
            var net = Network;
            if (this.ConnectionKind == SubnetModel.EConnectionKind.CON_TCP)
            {
                State = ControllerViewModel.EState.TCP_REQ_OFFLINE;
            }
            else
            {
                State = ControllerViewModel.EState.STOP;
            }
        }

        /// <summary>
        /// Callback for the UDP stop sent from TCP_REQ_OFFLINE. Whatever the reply, it requests
        /// STOP_TCP, overriding the STOP_1 that RouterUdpStop requested before sending.
        /// </summary>
        private void TcpOffline(ApplicationModel.EApplicationReply i, PDU receive, ControllerViewModel sender, SynopticObjectModel target)
        {
            lock (lockTcpOffline)
            {
                State = ControllerViewModel.EState.STOP_TCP;
            }
        }

        private void UdpStopReturnRestart(ApplicationModel.EApplicationReply i)
        {
            SchedulerStep(0);
        }

        /// <summary>
        /// Restarts registration for the link kind, after clearing the queue and the handshake
        /// flags. TCP goes through TCP_RESTART, whose UDP stop callback TcpRestart picks the next
        /// step. RS232 restarts from RS232_SET_ID. USB picks between waiting for registration and
        /// queuing a router restart, based on setup mode, options and svm.registerForce.
        /// </summary>
        public void Reregister()
        {
            var app = (Application.Current as App);

            CommandQueue.Clear();
            GetNumDone = false;
            MatchArrived = false;
            MatchGoArrived = false;
            if (ConnectionKind == SubnetModel.EConnectionKind.CON_TCP)
            {
                State = EState.TCP_RESTART;
            }
            else if (ConnectionKind == SubnetModel.EConnectionKind.CON_RS232)
            {
                State = EState.RS232_SET_ID;
            }
            else // USB
            {
                var restartCmd = new CommandModel(ApplicationModel.HOST_CMD_SYSTEM_RESTART, 0, 0, 0, 0, 0, 0, 0);

                // A stopped USB scheduler is asked to return to IDLE so the queued restart can be
                // taken from the queue; the wait result is not checked.
                if (State == ControllerViewModel.EState.STOP)
                {
                    State = ControllerViewModel.EState.IDLE;
                    WaitForState(ControllerViewModel.EState.IDLE, 1000);
                }
                if (app.svm.IsModeSetup)
                {
                    if (!app.Options2.RegisterBeforeScan)
                    {
                        State = EState.WAIT_FOR_REGISTRATION;
                    }
                    else
                    {
                        // The restart is queued without IsGeneric, unlike the one Mute queues. In
                        // IDLE, a non-generic HOST_CMD_SYSTEM_RESTART runs RouterRestartChunk and
                        // then requests WAIT_FOR_REGISTRATION.
                        CommandQueue.Enqueue(restartCmd, false, false);
                    }
                }
                else
                {
                    switch (app.svm.registerForce)
                    {
                        case SynopticViewModel.ERegisterForceMode.IGNORE:
                            if (!app.Options2.RegisterBeforeOnline)
                            {
                                State = EState.WAIT_FOR_REGISTRATION;
                            }
                            else
                            {
                                CommandQueue.Enqueue(restartCmd, false, false);
                            }
                            break;
                        case SynopticViewModel.ERegisterForceMode.DONT_REGISTER:
                            State = EState.WAIT_FOR_REGISTRATION;
                            break;
                        case SynopticViewModel.ERegisterForceMode.REGISTER:
                            CommandQueue.Enqueue(restartCmd, false, false);
                            break;
                        default:
                            break;
                    }
                }
            }//USB
        }

        /// <summary>
        /// Sleeps 100 ms, then spins without sleeping until State reads IDLE or the deadline
        /// passes; returns false on timeout.
        /// </summary>
        private bool WaitForState(EState state, double milli)
        {
            var end = DateTime.Now.AddMilliseconds(milli);
            Thread.Sleep(100);

            while (State != ControllerViewModel.EState.IDLE)
            {
                if (DateTime.Now > end)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// START state: dequeues commands until it finds HOST_CMD_REGISTER_NET and registers that
        /// line. Commands dequeued before it are not executed, and those after it stay queued. With
        /// no registration command, it polls the registering status towards GET_NUM instead.
        /// </summary>
        private void RegistrationManager()
        {
            var app = (Application.Current as App);
            // we have to send only a registering command
            var regFound = false;
            while (CommandQueue.Count > 0)
            {
                var cmd = CommandQueue.Dequeue();
                switch (cmd.Command)
                {
                    case ApplicationModel.HOST_CMD_REGISTER_NET: // message is not binded to source
                        regFound = true;
                        RegisterChunk(cmd.SubnetId);
                        break;
                }//do not empty the rest of queue, just register
                if (regFound)
                    break;
            }
            if (!regFound)
                RouterGetRegisteringStatusChunk(EState.GET_NUM);
        }

        /// <summary>
        /// Both timers are shared App-wide, so all controllers pace firmware upgrades on the same
        /// clock.
        /// </summary>
        public DateTime FirmwareUpgradeTimer
        {
            get
            {
                return (Application.Current as App).FirmwareUpgradeTimer;
            }
        }
        public DateTime FirmwareUpgradeTotalTimer
        {
            get
            {
                return (Application.Current as App).FirmwareUpgradeTotalTimer;
            }
        }
        #endregion
        #endregion

        #region Network response handlers callbacks

        /// <summary>
        /// Callback for the UDP stop sent from TCP_REQ_DISCONNECT. It closes and drops the client,
        /// and requests STOP_1 when the disconnect was requested. Both checks read the applied
        /// state, which does not change inside this call, so at most one of them closes the client.
        /// </summary>
        private void UdpStopReturn(ApplicationModel.EApplicationReply i, PDU receive, ControllerViewModel sender, SynopticObjectModel target)
        {
            lock (lockTcpOffline)
            {
                if (State == ControllerViewModel.EState.TCP_REQ_DISCONNECT)
                {
                    UdpStopReturn(i);
                    State = ControllerViewModel.EState.STOP_1;
                }
                if (State == ControllerViewModel.EState.STOP_1)
                {
                    UdpStopReturn(i);
                }
            }
        }

        /// <summary>
        /// TCP counterpart of the USB branch of Reregister, run once the UDP stream has stopped.
        /// Depending on setup mode, options and svm.registerForce, it either waits for registration
        /// or queues a router restart and returns to IDLE. The restart is labelled with the
        /// target's name only when a target was passed.
        /// </summary>
        private void TcpRestart(ApplicationModel.EApplicationReply i, PDU receive, ControllerViewModel sender, SynopticObjectModel target)
        {
            var app = (Application.Current as App);
            app.Log.Log("tcprestart callback (" + (ID + 1).ToString() + ")", KindStringPair.EKind.DEBUG);
            if (app.svm.IsModeSetup)
            {
                if (!app.Options2.RegisterBeforeScan)
                {
                    State = EState.WAIT_FOR_REGISTRATION;
                }
                else
                {
                    var restartCmd = new CommandModel(ApplicationModel.HOST_CMD_SYSTEM_RESTART, 0, 0, 0, 0, 0, 0, 0);
                    if (target != null)
                    {
                        restartCmd.Pdu.Description = "host restart";
                        restartCmd.Pdu.ObjName = target.Identity.Description;
                    }
                    CommandQueue.Enqueue(restartCmd, false, false);
                    State = EState.IDLE;
                }
            }
            else
            {
                switch (app.svm.registerForce)
                {
                    case SynopticViewModel.ERegisterForceMode.IGNORE:
                        if (!app.Options2.RegisterBeforeOnline)
                        {
                            State = EState.WAIT_FOR_REGISTRATION;
                        }
                        else
                        {
                            var restartCmd = new CommandModel(ApplicationModel.HOST_CMD_SYSTEM_RESTART, 0, 0, 0, 0, 0, 0, 0);
                            if (target != null)
                            {
                                restartCmd.Pdu.Description = "host restart";
                                restartCmd.Pdu.ObjName = target.Identity.Description;
                            }
                            CommandQueue.Enqueue(restartCmd, false, false);
                            State = EState.IDLE;
                        }
                        break;
                    case SynopticViewModel.ERegisterForceMode.DONT_REGISTER:
                        State = EState.WAIT_FOR_REGISTRATION;
                        break;
                    case SynopticViewModel.ERegisterForceMode.REGISTER:
                    {
                        var restartCmd = new CommandModel(ApplicationModel.HOST_CMD_SYSTEM_RESTART, 0, 0, 0, 0, 0, 0, 0);
                        if (target != null)
                        {
                            restartCmd.Pdu.Description = "host restart";
                            restartCmd.Pdu.ObjName = target.Identity.Description;
                        }
                        CommandQueue.Enqueue(restartCmd, false, false);
                        State = EState.IDLE;
                        break;
                    }
                }
            }
        }

        private void TcpFirmwareUpgradeCallback(ApplicationModel.EApplicationReply i, PDU receive, ControllerViewModel sender)
        {
            var app = (Application.Current as App);
            State = EState.FIRMWARE_UPGRADE;
            SchedulerStep(0);
        }

        /// <summary>
        /// Callback for the USB attach read. On OK it takes the MAC from the first six data bytes.
        /// For any reply it starts the firmware check, registers the controller with the synoptic
        /// model and lowers the busy count raised in AskForMacAndAttach.
        /// </summary>
        private void RouterGotSysData(ApplicationModel.EApplicationReply i, PDU receive, ControllerViewModel sender, SynopticObjectModel target)
        {
            switch (i)
            {
                case ApplicationModel.EApplicationReply.OK:
                    if (receive != null)
                    {
                        byte idx = 0;
                        mdl.Mac = new byte[6];
                        mdl.Mac[0] = receive.data[idx++];
                        mdl.Mac[1] = receive.data[idx++];
                        mdl.Mac[2] = receive.data[idx++];
                        mdl.Mac[3] = receive.data[idx++];
                        mdl.Mac[4] = receive.data[idx++];
                        mdl.Mac[5] = receive.data[idx++];
                        OnPropertyChanged("Mac");

                    }
                    break;
            }
            State = EState.FIRMWARE_CHECK;
            ((App)Application.Current).svm.AddUsbController(this);//attach usb controller
            ((App)Application.Current).svm.WaitCountDec();
        }

        /// <summary>
        /// Reads the router's system parameters (MAC first) with a 15 s timeout before a USB
        /// controller is added, then starts MainTask. Control 2 skips the read: the callback runs
        /// directly with NOTIMPLEMENTED, leaving the MAC unchanged.
        /// </summary>
        internal void AskForMacAndAttach()
        {
            ((App)Application.Current).svm.WaitCountInc();
            ((App)Application.Current).svm.BusyMessageAdd("Get Sys Params");
            PDU cmd = new PDU();
            byte addr = 0x01;
            cmd.address = addr; //to router
            cmd.command = ApplicationModel.HOST_CMD_GET_SYS_PARAMS;
            cmd.length = 0;
            cmd.pcSendTimeout = 15000;
            var qc = new CommandModel(cmd);
            qc.IsGeneric = true;
            qc.UserFunc = RouterGotSysData;

            if (IsControl2())
            {
                RouterGotSysData(ApplicationModel.EApplicationReply.NOTIMPLEMENTED, cmd, this, null);
                ThreadStart();
                return;
            }
            // CMD_QUEUE makes MainTask send the read. The callback then requests FIRMWARE_CHECK,
            // which takes over from the STOP that CMD_QUEUE would otherwise reach.
            State = EState.CMD_QUEUE;

            CommandQueue.Enqueue(qc, false, true);

            ThreadStart();
        }

        public Visibility IsFPSVisible
        {
            get
            {
                var app = (Application.Current as App);
                // FPS fields are shown only while the synoptic view model has FPS measuring on.
                if (app.svm.IsFpsActive)
                    return Visibility.Visible;
                return Visibility.Collapsed;

            }
        }
        #endregion replies
        #region main thread


        public double FPS { get; set; }
        public double FPSMin { get; set; }
        public double FPSMax { get; set; }

        /// <summary>
        /// Scheduler loop for one controller. Each pass updates the FPS figures, reports liveness
        /// to the synoptic model, applies the pending state and runs that state's handler. Most
        /// handlers process at most one queued command. The pass ends with a 5 ms sleep. Handlers
        /// call blocking chunks, so a single pass can take seconds.
        /// </summary>
        private void MainTask()
        {
            // The counter lets ThreadStart see that a loop is already running.
            lock (lockMainCounter)
            {
                mainCounter++;
            }
            var app = (Application.Current as App);
            app.Log.Log("(" + (this.ID + 1).ToString() + ") Main thread starting (" + mainCounter.ToString() + "-" + this.GetHashCode().ToString("X") + ")"
                , KindStringPair.EKind.DEBUG);
            byte subnetId = 0;
            framecount = 0;
            try
            {
                while (mainRunning)
                {
                    framecount++;
                    var now = DateTime.Now;
                    double elapsed = (now - prevTime).TotalMilliseconds;
                    prevTime = now;
                    if (((App)Application.Current).svm.IsFpsActive)
                    {
                        TotElapsed += elapsed;
                        // Frames per second over the whole measured time, truncated: 333 frames in
                        // 1700 ms gives 195.88, stored as 195.
                        FPS = (int)(1000 * framecount / TotElapsed);
                        OnPropertyChanged("FPS");
                        if (FPS > FPSMax)
                        {
                            FPSMax = FPS;
                            OnPropertyChanged("FPSMax");
                        }
                        if (FPS < FPSMin)
                        {
                            FPSMin = FPS;
                            OnPropertyChanged("FPSMin");
                        }
                    }

                    app.svm.Alive();
                    // The pending state is applied before the switch, so the handler below sees
                    // requests made during the previous pass.
                    StateUpdate();
                    switch (State)
                    {
                        case EState.WAIT_FOR_ID:
                            // Startup waits here until App.CheckAllCntrollerOnWait returns true,
                            // so object creation starts together on all controllers.
                            if (app.CheckAllCntrollerOnWait())
                            {
                                app.svm.BusyMessageAdd("Objs Create");
                                State = EState.GET_ID;
                            }

                            break;
                        case EState.WAIT_FOR_CHECK_ID:
                            if (app.CheckAllRS232CntrollerOnWait())
                            {
                                app.svm.BusyMessageAdd("COM Objs Identify");
                                State = EState.CHECK_ID;
                            }
                            break;
                        case EState.RS232:

                            // On RS232 only embedded commands are sent, converted to plain form
                            // and flagged for RS232; other dequeued commands are discarded. With
                            // an empty queue the slave status is polled.
                            if (CommandQueue.Count > 0)
                            {
                                var cmd = CommandQueue.Dequeue();
                                if (cmd.IsEmbedded)
                                {
                                    var c = cmd.ToUnembedded();
                                    c.Pdu.IsForRS232 = true;
                                    BridgeChunk(c);
                                }
                            }
                            else
                            {
                                GetSlaveStatusChunk();
                            }
                            break;
                        case EState.AX8042_WAIT:
                            if (CommandQueue.Count > 0)
                            {
                                var cmd = CommandQueue.Dequeue();
                                if (cmd.IsEmbedded)
                                {
                                    var c = cmd.ToUnembedded();
                                    // Only unembedded command 0x9 is forwarded in this state;
                                    // other dequeued commands are discarded.
                                    if (c.Command == 0x9)
                                        BridgeChunk(c);
                                }
                            }
                            break;
                        case EState.RS232_SET_ID:
                            {
                                TempObjPerLine[0] = 1;
                                RefreshSlaveNumber();
                                GetNumDone = true;
                                State = EState.WAIT_FOR_ID;
                                break;
                            }
                        case EState.RS232_CHECK_ID:
                            {
                                TempObjPerLine[0] = 1;
                                RefreshSlaveNumber();
                                GetNumDone = true;
                                State = EState.WAIT_FOR_CHECK_ID;
                                break;
                            }
                        case EState.TCP_REQ_OFFLINE:
                            {
                                // The queue is cleared so nothing is sent after the stream stop.
                                CommandQueue.Clear();
                                // RouterUdpStop requests STOP_1 and sends at once; TcpOffline then
                                // requests STOP_TCP, and the later request wins.
                                RouterUdpStop(TcpOffline);
                                break;
                            }
                        case EState.TCP_REQ_DISCONNECT:
                            {
                                CommandQueue.Clear();
                                RouterUdpStop(UdpStopReturn);
                                break;
                            }
                        case EState.CMD_QUEUE:
                            // Drains generic commands queued while the controller was stopped,
                            // then returns to STOP. Non-generic commands dequeued here are
                            // discarded.
                            if (CommandQueue.Count > 0)
                            {
                                var cmd = CommandQueue.Dequeue();
                                if (cmd.IsGeneric)
                                {
                                    ToRouterChunk(cmd);
                                }
                            }
                            else
                                State = EState.STOP;
                            break;
                        case EState.STOP:
                        case EState.STOP_TCP:
                            // While stopped, generic router commands are still sent one per pass;
                            // everything else is dequeued and dropped.
                            if (CommandQueue.Count > 0)
                            {
                                var cmd = CommandQueue.Dequeue();
                                if (cmd.IsGeneric)
                                {
                                    ToRouterChunk(cmd);
                                }
                            }
                            break;

                        case EState.MATCH_GO:
                            // Sends the remaining queued commands. Then, once every controller has
                            // reached this point, starts live operation: TCP restarts the UDP
                            // stream, svm.MatchGo runs, and the scheduler moves to RS232 polling
                            // or IDLE.
                            if (CommandQueue.Count > 0)
                            {
                                var cmd = CommandQueue.Dequeue();
                                if (cmd.IsGeneric)
                                {
                                    ToRouterChunk(cmd);
                                }
                                else
                                {
                                    switch (cmd.Command)
                                    {
                                        case ApplicationModel.HOST_CMD_BRIDGE:
                                            if (Network.connectionKind == SubnetModel.EConnectionKind.CON_RS232)
                                            {
                                                CommandModel cmd2 = cmd.ToUnembedded();
                                                BridgeChunk(cmd2);
                                            }
                                            else
                                            {
                                                BridgeChunk(cmd);
                                            }
                                            break;
                                        default:
                                            if (ConnectionKind == SubnetModel.EConnectionKind.CON_RS232)
                                            {
                                                BridgeChunk(cmd);
                                            }
                                            break;
                                    }
                                }
                            }
                            else
                            {
                                MatchGoArrived = true;
                                // try to move in the match state only if all of the Controllers has been sent the Match command
                                if (app.CheckAllCntrollerOnMatchGo())
                                {
                                    if (ConnectionKind == SubnetModel.EConnectionKind.CON_TCP)
                                    {
                                        RouterUdpStart();
                                    }
                                    app.svm.MatchGo();
                                    if (ConnectionKind == SubnetModel.EConnectionKind.CON_RS232) // after catching up, COMs don't need anymore 
                                        // operations to perform, but Macs do 
                                        // COM can start gathering statuses, while Macs need to register slaves
                                        State = EState.RS232;
                                    else
                                        State = EState.IDLE;
                                }
                                // In setup mode STOP is requested after the branch above, so it
                                // takes over from any RS232 or IDLE request made in the same pass.
                                if (app.Mode == App.EUseMode.SETUP)
                                {
                                    State = EState.STOP;
                                }
                            }
                            break;


                        case EState.MATCH:// exit from the setup-mode to concert/soundckeck mode
                            if (CommandQueue.Count > 0)
                            {
                                var cmd = CommandQueue.Dequeue();
                                if (cmd.IsGeneric)
                                {
                                    ToRouterChunk(cmd);
                                }

                            }
                            else
                            {
                                // Marks this controller as having drained its match commands;
                                // svm.Match runs only when every controller has.
                                MatchArrived = true;
                                // try to move in the match state only if all of the Controllers has been sent the Match command
                                if (app.CheckAllCntrollerOnMatch())
                                {
                                    app.svm.Match();
                                    State = EState.STOP_WHEN_FINISHED;
                                }
                            }
                            break;

                        case EState.STOP_WHEN_FINISHED:
                            if (CommandQueue.Count > 0)
                            {
                                var cmd = CommandQueue.Dequeue();
                                if (cmd.IsGeneric)
                                {
                                    ToRouterChunk(cmd);
                                }
                            }
                            else
                            {
                                // Setup mode stops after matching; soundcheck and concert go on to
                                // MATCH_GO.
                                switch (app.Mode)
                                {
                                    case App.EUseMode.SETUP:
                                        State = EState.STOP;
                                        break;
                                    case App.EUseMode.SOUNDCHECK:
                                    case App.EUseMode.CONCERT:
                                        State = EState.MATCH_GO;
                                        break;
                                }
                            }
                            break;

                        case EState.DEREGISTERING:
                            throw new NotImplementedException();

                        case EState.CURRENT_SYNOPTIC_BACKUP:
                            State = EState.START;
                            break;

                        // The busy count is raised once for each pass through this state;
                        // RouterGetFirmwareVersionChunk leaves it for STOP or STOP_TCP, where
                        // StateUpdate lowers the count.
                        case EState.FIRMWARE_CHECK:
                            ((App)Application.Current).svm.WaitCountInc();
                            ((App)Application.Current).svm.BusyMessageAdd("Firmware Check");
                            RouterGetFirmwareVersionChunk();
                            break;

                        case EState.START:
                            RegistrationManager();
                            break;
                        case EState.WAIT_FOR_REGISTRATION:
                            RouterGetRegisteringStatusChunk(EState.GET_NUM);
                            break;

                        case EState.GET_NUM:
                            {
                                app.svm.BusyMessageAdd("Get Slave Num.");
                                app.Log.Log("Get Slave Num.", KindStringPair.EKind.DEBUG);
                                app.DontUseNumSlaves = false;
                                GetNumNodesChunk(0);
                            }
                            break;

                        case EState.GET_ID:
                            var lines = 0;
                            if (!app.DontUseNumSlaves)
                            {
                                for (lines = 0; lines < 8; lines++)
                                {
                                    if (TempObjPerLine[lines] > 0)
                                        break;
                                }
                            }
                            if (lines == 8)
                            {
                                var msg = "No slaves connected to Controller!\n\r\n\r" +
                                    "Type:\t\t " + ProductName +
                                    "\n\rConnection Type:\t " + ConnectionStatus +
                                    "\n\rName:\t\t " + Name +
                                    "\n\rId:\t\t " + (this.ID + 1).ToString() +
                                    "\n\rRemote Name:\t " + RemoteName;
                                MessageBox.Show(msg, ((App)Application.Current).svm.AppNameByVersion(), MessageBoxButton.OK, MessageBoxImage.Information);
                                State = EState.IDLE_0;
                            }
                            else
                            {
                                var identityModel = new IdentityModel();

                                byte initSubnet = 0;

                                if (ConnectionKind == SubnetModel.EConnectionKind.CON_RS232)
                                    initSubnet = 0xff;
                                RouterGetIdentityChunk(((byte)lines), initSubnet, identityModel);
                            }
                            break;


                        case EState.CHECK_ID:
                            {
                                // Cleared here and set again in WAIT_END_CHECK_ID, so other code
                                // can tell when the check has finished.
                                CheckIDArrived = false;
                                var line = 0;
                                if (!app.DontUseNumSlaves)
                                {
                                    for (line = 0; line < 8; line++)
                                    {
                                        if (TempObjPerLine[line] > 0)
                                            break;
                                    }
                                }

                                if (line == 8)
                                {
                                    MessageBoxShow("No slaves detected");
                                    State = EState.STOP;
                                }
                                else
                                {
                                    IdentityModel identityModel = new IdentityModel();

                                    byte initSubnet = 0;

                                    if (ConnectionKind == SubnetModel.EConnectionKind.CON_RS232)
                                        initSubnet = 0xff;
                                    RouterCheckIdentityChunk(((byte)line), initSubnet, identityModel);
                                }
                            }
                            break;

                        case EState.WAIT_END_CHECK_ID:
                            {
                                // Marks the RS232 check as complete and tells bindings through the
                                // RS232CheckCompleted notification.
                                CheckIDArrived = true;
                                OnPropertyChanged("RS232CheckCompleted");
                                State = EState.STOP;
                            }
                            break;

                        case EState.IDLE_0:
                            // Sends the startup reads queued by RouterGetIdentityContinue, showing
                            // the remaining count as the busy message. With an empty queue it
                            // moves to MATCH once every startup feature bit has been cleared;
                            // until then USB keeps polling line status.
                            if (CommandQueue.Count > 0)
                            {
                                app.svm.BusyMessageAdd(CommandQueue.Count.ToString());
                                var cmd = CommandQueue.Dequeue();
                                if (cmd.IsGeneric)
                                {
                                    ToRouterChunk(cmd);
                                }
                                else
                                {
                                    switch (cmd.Command)
                                    {
                                        case ApplicationModel.HOST_CMD_BRIDGE:
                                            if (Network.connectionKind == SubnetModel.EConnectionKind.CON_RS232)
                                            {
                                                CommandModel cmd2 = cmd.ToUnembedded();
                                                BridgeChunk(cmd2);
                                            }
                                            else
                                            {
                                                BridgeChunk(cmd);
                                            }
                                            break;
                                        default:
                                            if (ConnectionKind == SubnetModel.EConnectionKind.CON_RS232)
                                            {
                                                BridgeChunk(cmd);
                                            }
                                            break;
                                    }
                                }
                            }
                            else
                            {
                                if (SynopticDataSource.IsStartupFinished())
                                {
                                    app.Log.Log("startup finished (" + this.ID.ToString() + ")", KindStringPair.EKind.DEBUG);
                                    State = EState.MATCH;
                                }
                                else if (Network.connectionKind == SubnetModel.EConnectionKind.CON_USB)
                                {
                                    subnetId = GetStatusChunk(subnetId);
                                }
                            }
                            break;

                        case EState.WAIT_FOR_STARTUP:
                            // As IDLE_0, but waits for synoptic startup and then goes to MATCH_GO.
                            if (CommandQueue.Count > 0)
                            {
                                var cmd = CommandQueue.Dequeue();
                                if (cmd.IsGeneric)
                                {
                                    ToRouterChunk(cmd);
                                }
                                else
                                {
                                    switch (cmd.Command)
                                    {
                                        case ApplicationModel.HOST_CMD_BRIDGE:
                                            BridgeChunk(cmd);
                                            break;
                                    }
                                }
                            }
                            else
                            {
                                if (SynopticDataSource.IsSynopticStartupFinished())
                                    State = EState.MATCH_GO;
                                else if (Network.connectionKind == SubnetModel.EConnectionKind.CON_USB)
                                {
                                    subnetId = GetStatusChunk(subnetId);
                                }
                            }
                            break;

                        case EState.TCP_RESTART:
                            // A UDP stop is queued on every pass spent in this state; its callback
                            // TcpRestart requests the next state.
                            RouterUdpStopCmd(TcpRestart);
                            ((App)Application.Current).svm.DiscoveryVM.UdpWatchdogDisable();
                            if (CommandQueue.Count > 0)
                            {
                                var cmd = CommandQueue.Dequeue();
                                if (cmd.IsGeneric)
                                {
                                    ToRouterChunk(cmd);
                                }
                                else
                                {
                                    app.Log.Log("tcprestart block1", KindStringPair.EKind.DEBUG);
                                }
                            }
                            else
                            {
                                app.Log.Log("tcprestart block2", KindStringPair.EKind.DEBUG);
                            }
                            break;

                        case EState.CHECK_MULTICAST:
                            // Builds a read-multicast request and sends it at once;
                            // RouterAnswerMulticast decides whether to stay in this state.
                            var multicastcmd = MultiCastGetStatus();
                            ToRouterChunk(multicastcmd);
                            break;
                        case EState.MUTE_CHECK_SLAVES:
                            // IDLE is passed as the target, so RouterGetRegisteringStatusChunk
                            // replaces the GET_NUM that a full registration would request.
                            RouterGetRegisteringStatusChunk(EState.IDLE);
                            break;
                        case EState.IDLE:// normal idle mode soundcheck, concert and setup mode all in this state
                            {
                                // Normal running. It sends one queued command per pass: generic
                                // ones through ToRouterChunk, the rest by command code. With
                                // nothing queued it polls line status on USB and slave status on
                                // RS232; TCP gets its status from the UDP stream.
                                if (CommandQueue.Count > 0)
                                {
                                    var cmd = CommandQueue.Dequeue();
                                    if (cmd.IsGeneric)
                                    {
                                        // A send multicast is the mute from CreateMuteCommand.
                                        // Its acknowledgement is followed in CHECK_MULTICAST for
                                        // up to 2 s.
                                        if(cmd.Command==ApplicationModel.CMD_SEND_MULTICAST)
                                        {
                                            // Entering CHECK_MULTICAST before sending lets the
                                            // reply handling in ToRouterChunk pick
                                            // RouterAnswerMulticast.
                                            State = EState.CHECK_MULTICAST;
                                            cmd.MulticastTimeout = DateTime.Now.AddMilliseconds(2000);
                                            currentMulticastCommand = cmd;
                                        }
                                        ToRouterChunk(cmd);
                                    }
                                    else
                                    {
                                        switch (cmd.Command)
                                        {
                                            case ApplicationModel.HOST_CMD_REGISTER_NET:
                                                State = EState.START;
                                                throw new NotImplementedException();
                                            case ApplicationModel.HOST_CMD_UNREGISTER_NET:
                                                throw new NotImplementedException();
                                            case ApplicationModel.HOST_CMD_GET_REGISTERING_STATUS:
                                                break;
                                            case 0x06:// getnumnodeson1
                                                break;
                                            case ApplicationModel.CMD_SET_VERBOSE_STATUS:
                                                throw new NotImplementedException();
                                            case ApplicationModel.HOST_CMD_SYSTEM_RESTART:
                                                app.Log.Log(GetStringID() + " calling system restart", KindStringPair.EKind.DEBUG);
                                                // The restart runs synchronously; the registration
                                                // wait that follows skips its first replies, since
                                                // SetNextState resets the counter.
                                                RouterRestartChunk();
                                                State = EState.WAIT_FOR_REGISTRATION;
                                                break;
                                            case ApplicationModel.CMD_SET_MUTE:
                                                {
                                                    // The four mute bytes travel in Param0..Param3;
                                                    // disabled slaves are skipped.
                                                    var mute = new byte[4];
                                                    mute[0] = cmd.Param0;
                                                    mute[1] = cmd.Param1;
                                                    mute[2] = cmd.Param2;
                                                    mute[3] = cmd.Param3;
                                                    if (!IsEnabled(cmd.SubnetId, cmd.Target))
                                                        break;
                                                    SetMuteChunk(cmd.SubnetId, cmd.Target, mute);
                                                }
                                                break;
                                            case ApplicationModel.HOST_CMD_EVAC_READ:
                                                throw new NotImplementedException();
                                            case ApplicationModel.CMD_SET_USER_EQUALIZER_FILTER_DATA:
                                                var eqstr = "set eq cmd:" + cmd.SubnetId.ToString() + "-" + cmd.Target.ToString();
                                                app.Log.Log(eqstr, KindStringPair.EKind.DEBUG);
                                                throw new NotImplementedException();
                                            case ApplicationModel.CMD_SET_EQ_FILTER_DATA_DESCR:
                                                app.Log.Log("set eq + descr cmd:" + cmd.SubnetId.ToString() + "-" + cmd.Target.ToString(), KindStringPair.EKind.DEBUG);
                                                throw new NotImplementedException();
                                            case 0x34:
                                                break;
                                            case ApplicationModel.CMD_SET_CUSTOM_EQ_FILTER_DATA_DESCR:
                                                app.Log.Log("set custom eq + descr cmd:" + cmd.SubnetId.ToString() + "-" + cmd.Target.ToString(), KindStringPair.EKind.DEBUG);
                                                throw new NotImplementedException();
                                            case ApplicationModel.CMD_SET_CUSTOM_EQUALIZER_FILTER_DATA:
                                                app.Log.Log("set custom eq cmd:" + cmd.SubnetId.ToString() + "-" + cmd.Target.ToString(), KindStringPair.EKind.DEBUG);
                                                throw new NotImplementedException();
                                            case ApplicationModel.HOST_CMD_BRIDGE:
                                                // Embedded commands to a disabled slave are dropped;
                                                // RS232 links send the plain form. Unembedded
                                                // command 7 is not forwarded.
                                                if (!IsEnabled(cmd.EmbeddedSubnet, cmd.EmbeddedSlave))
                                                    break;
                                                CommandModel cmd2;
                                                if (Network.connectionKind == SubnetModel.EConnectionKind.CON_RS232)
                                                {
                                                    cmd2 = cmd.ToUnembedded();
                                                }
                                                else
                                                {
                                                    cmd2 = cmd;
                                                }
                                                if (cmd2.Command != 7)
                                                    BridgeChunk(cmd2);
                                                break;
                                            default:
                                                break;

                                        }
                                    }
                                }
                                else
                                {
                                    switch (Network.connectionKind)
                                    {
                                        case SubnetModel.EConnectionKind.CON_USB:
                                            subnetId = GetStatusChunk(subnetId);
                                            break;
                                        case SubnetModel.EConnectionKind.CON_RS232:
                                            GetSlaveStatusChunk();
                                            break;
                                    }
                                }
                            }
                            break;

                        case EState.FIRMWARE_UPGRADE_START:
                            // Waits for the first upgrade packet to be queued. TCP also queues a
                            // UDP stream stop without a callback before switching to
                            // FIRMWARE_UPGRADE.
                            if (commandQueue.Count > 0)
                            {
                                if (ConnectionKind == SubnetModel.EConnectionKind.CON_TCP)
                                {
                                    State = EState.FIRMWARE_UPGRADE;
                                    RouterUdpStopCmd(null);//don't wait to be sure the queue will not be emptied when the slaves are reset
                                }
                                else
                                    State = EState.FIRMWARE_UPGRADE;
                            }
                            break;
                        case EState.FIRMWARE_UPGRADE_TCP:
                            // Sends queued upgrade commands with no pacing, one per pass, with the
                            // same enable check and RS232 unembedding as FIRMWARE_UPGRADE.
                            if (CommandQueue.Count > 0)
                            {
                                var cmd = CommandQueue.Dequeue();
                                if (cmd.IsGeneric)
                                {
                                    ToRouterChunk(cmd);
                                }
                                else
                                {
                                    switch (cmd.Command)
                                    {
                                        case ApplicationModel.HOST_CMD_BRIDGE:
                                            if (!IsEnabled(cmd.EmbeddedSubnet, cmd.EmbeddedSlave))
                                                break;
                                            CommandModel cmd2;
                                            if (Network.connectionKind == SubnetModel.EConnectionKind.CON_RS232)
                                            {
                                                cmd2 = cmd.ToUnembedded();
                                            }
                                            else
                                            {
                                                cmd2 = cmd;
                                            }
                                            if (cmd2.Command != 7)
                                                BridgeChunk(cmd2);
                                            break;
                                    }
                                }
                            }
                            break;

                        case EState.FIRMWARE_UPGRADE:
                            // Sends one queued packet per pass, but only after
                            // App.FirmwareUpgradeTimer has passed. With the queue empty it reports
                            // that the upgrade is waiting for reset.
                            if (CommandQueue.Count > 0)
                            {
                                if (FirmwareUpgradeTimer < DateTime.Now)
                                {
                                    var cmd = CommandQueue.Dequeue();
                                    if (cmd.IsGeneric)
                                    {
                                        ToRouterChunk(cmd);
                                    }
                                    else
                                    {
                                        switch (cmd.Command)
                                        {
                                            case ApplicationModel.HOST_CMD_BRIDGE:
                                                if (!IsEnabled(cmd.EmbeddedSubnet, cmd.EmbeddedSlave))
                                                    break;
                                                CommandModel cmd2;
                                                if (Network.connectionKind == SubnetModel.EConnectionKind.CON_RS232)
                                                {
                                                    cmd2 = cmd.ToUnembedded();
                                                }
                                                else
                                                {
                                                    cmd2 = cmd;
                                                }
                                                if (cmd2.Command != 0x7)
                                                    BridgeChunk(cmd2);
                                                break;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                State = EState.FIRMWARE_UPGRADE_WAIT_FOR_RESET;
                                WaitForResetReached = true;
                            }
                            break;

                        case EState.FIRMWARE_UPGRADE_WAIT_FOR_RESET:

                            if (app.svm.CheckAllCntrollerOnWaitForReset())
                            {
                                app.svm.FirmwareUpgradeReset();
                                // Written directly to the applied state, so no log, notification
                                // or busy-count change happens, and any pending state stays
                                // pending.
                                state = EState.FIRMWARE_UPGRADE_RESET;
                            }
                            break;

                        case EState.FIRMWARE_UPGRADE_RESET:
                            {
                                // Sends the reset commands. Once the queue is empty it returns to
                                // IDLE, restarting the UDP stream on TCP.
                                if (CommandQueue.Count > 0)
                                {
                                    var cmd = CommandQueue.Dequeue();
                                    if (cmd.IsGeneric)
                                    {
                                        CommandModel cmd2;
                                        if (Network.connectionKind == SubnetModel.EConnectionKind.CON_RS232)
                                        {
                                            cmd2 = cmd.ToUnembedded();
                                        }
                                        else
                                        {
                                            cmd2 = cmd;
                                        }
                                        ToRouterChunk(cmd2);
                                    }
                                }
                                else
                                {
                                    if (ConnectionKind == SubnetModel.EConnectionKind.CON_TCP)
                                    {
                                        State = EState.IDLE;
                                        RouterUdpStart();
                                    }
                                    else
                                        State = EState.IDLE;
                                }
                            }
                            break;

                        case EState.ROUTER_FIRMWARE_UPGRADE:
                            // Router upgrade packets are sent one per pass; RouterAnswer and
                            // RouterError move the upgrade forward.
                            if (CommandQueue.Count > 0)
                            {
                                var cmd = CommandQueue.Dequeue();
                                if (cmd.IsGeneric)
                                {
                                    ToRouterChunk(cmd);
                                }
                            }
                            break;
                        case EState.DEBUG:
                            if (CommandQueue.Count > 0)
                            {
                                var cmd = CommandQueue.Dequeue();
                                switch (cmd.Command)
                                {
                                    case ApplicationModel.HOST_CMD_BRIDGE:
                                        BridgeChunk(cmd);
                                        break;
                                }
                            }
                            break;
                    }
                    // The short sleep keeps an idle loop from using a full core.
                    Thread.Sleep(5);
                }
            }
            finally
            {
                // Runs on any exit, including exceptions from a handler, so the counter and
                // SchedulerActive are updated.
                mainCounter--;
                ((App)Application.Current).Log.Log("Controller " + (this.ID + 1).ToString() + " quitting (" + mainCounter.ToString() + ")", KindStringPair.EKind.DEBUG);
                app.svm.SchedulerActive = false;
            }
        }

        /// <summary>
        /// Shows a message box on the UI thread. From another thread it uses a blocking Invoke, so
        /// the caller waits until the user closes the box.
        /// </summary>
        private void MessageBoxShow(string msg)
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                MessageBox.Show((Application.Current.MainWindow), msg, ((App)Application.Current).svm.AppNameByVersion(), MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            Application.Current.Dispatcher.Invoke(new Action<string>(MessageBoxShow), msg);
        }


        void reqOffline_tick(object sender, EventArgs e)
        {
            (sender as DispatcherTimer).Stop();
            TcpOffline(ApplicationModel.EApplicationReply.OK, null, this, null);
        }


        void udpStopReturn_tick(object sender, EventArgs e)
        {
            (sender as DispatcherTimer).Stop();
            UdpStopReturn(ApplicationModel.EApplicationReply.OK, null, this, null);
        }
        #endregion


        #region utils


        /// <summary>
        /// A model is enabled unless it has a forced error or a communication error.
        /// </summary>
        private bool IsEnabled(SynopticObjectModel mdl)
        {
            if (mdl.ForceError)
                return false;
            if (mdl.ComError == true)
                return false;
            return true;
        }

        /// <summary>
        /// Decides whether a command to a slave may be sent. Address 0/0 refers to the router and
        /// is accepted. A slave shown in the synoptic is rejected when CommStatusFault is set.
        /// Otherwise the registered model list is searched; an unknown slave is rejected.
        /// </summary>
        private bool IsEnabled(byte subnet, byte slave)
        {
            if ((subnet == 0) && (slave == 0))
                return true;
            var app = (Application.Current as App);
            var target = app.svm.GetObjectById(slave, subnet, this.ID);
            if (target != null)
            {
                if (target.CommStatusFault == true)
                    ((App)Application.Current).Log.Log("aborting command. disabled obj (" + target.GetStringId() + ")", KindStringPair.EKind.DEBUG);
                return !(target.CommStatusFault == true);
            }
            else
            {
                // handle still not created synaptic objects
                // this may happen when rs232 is used, and the first command that is seeked is a get int setting 
                // the initialization process embeds the command sent to the slave, but the target is unknown, because not yet initialized
                var mdl = SynopticDataSource.RegisteredObjects.FirstOrDefault(x => (x.SlaveControllerID == this.ID) && (x.SlaveID == slave) && (x.SlaveLine == subnet));
                if (mdl != null)
                {
                    if (mdl.ForceError)
                    {
                        ((App)Application.Current).Log.Log("aborting command. forced error obj (" + mdl.GetStringId() + ")", KindStringPair.EKind.DEBUG);
                        return false;
                    }
                    if (mdl.ComError == true)
                        ((App)Application.Current).Log.Log("aborting command. disabled mdl (" + mdl.GetStringId() + ")", KindStringPair.EKind.DEBUG);
                    return !(mdl.ComError == true);
                }
                else
                {
                    ((App)Application.Current).Log.Log("aborting command. disabled slave (" + slave.ToString() + "." + (subnet + 1).ToString() + "." + (ID + 1).ToString() + ")", KindStringPair.EKind.DEBUG);
                    return false;
                }
            }
        }

        /// <summary>
        /// Hands a slave reply to the synoptic model; RS232 replies are wrapped back into embedded
        /// form first so both links arrive in the same shape.
        /// </summary>
        private void SlaveAnswer(PDU receive, SynopticObjectModel targetModel)
        {
            PDU rec;
            if (Network.connectionKind == SubnetModel.EConnectionKind.CON_RS232)
            {
                rec = receive.ToEmbedded();
            }
            else
            {
                rec = receive;
            }
            ((App)Application.Current).svm.SetBridge(rec, ID, targetModel);
        }

        /// <summary>
        /// Wraps the PDU in embedded form and reports it as a bridge error with no target model.
        /// </summary>
        private void SlaveError(PDU receive)
        {
            PDU rec = receive.ToEmbedded();
            ((App)Application.Current).svm.SetBridgeError(rec, ID, null);
        }

        /// <summary>
        /// RouterAnswer shows the reconnect prompt again and again while this flag is true.
        /// </summary>
        internal bool ShowRouterFUMsgBox { get; set; }

        /// <summary>
        /// Routes replies of generic router commands that have no callback. During a router upgrade
        /// it counts sent packets. Erase-table pauses the upgrade for a USB reconnect; stop-update
        /// finishes it and start-update moves it on. Independently of state, bridge replies go to
        /// the synoptic model and raw stream or hardware replies advance
        /// FirmwareUpgradeSentPackets.
        /// </summary>
        private void RouterAnswer(PDU receive)
        {
            var app = (Application.Current as App);
            switch (State)
            {
                case EState.ROUTER_FIRMWARE_UPGRADE:
                    app.svm.RouterFirmwareUpgrade.FirmwareUpgradeSentPackets++;
                    switch (receive.command)
                    {
                        case ApplicationModel.CMD_ERASE_UPDATE_TABLE:
                            // Written directly so the pause is visible at once, including to
                            // ConnectionOk when the link comes back.
                            state = EState.ROUTER_FIRMWARE_UPGRADE_PAUSE;
                            ((App)Application.Current).Log.Log("(" + (this.ID + 1).ToString() + ") state to " + state.ToString(), KindStringPair.EKind.DEBUG);
                            ShowRouterFUMsgBox = true;
                            MessageBoxShow("Please Disconnect and Reconnect the USB cable");
                            // This prompt loop runs on the scheduler thread; each prompt blocks
                            // until dismissed.
                            while (ShowRouterFUMsgBox)
                                MessageBoxShow("Please Disconnect and Reconnect the USB cable");
                            app.svm.RouterFirmwareUpgrade.Start();
                            break;
                        case ApplicationModel.CMD_STOP_UPDATE:
                            app.svm.RouterFirmwareUpgrade.Done = true;
                            State = EState.STOP;
                            MessageBoxShow("Please Disconnect and Reconnect the USB cable");
                            break;
                        case ApplicationModel.CMD_START_UPDATE:
                            app.svm.RouterFirmwareUpgrade.Continue();
                            break;
                    }
                    break;
            }
            switch (receive.command)
            {
                case ApplicationModel.HOST_CMD_BRIDGE:
                    app.svm.SetBridge(receive, ID, null);
                    break;
                case ApplicationModel.CMD_RAW_INIT_STREAM:
                case ApplicationModel.CMD_RAW_OPEN_STREAM:
                case ApplicationModel.CMD_RAW_UPDATE_STREAM:
                case ApplicationModel.CMD_RAW_CLOSE_STREAM:
                case ApplicationModel.CMD_SET_HARDWARE:
                    FirmwareUpgradeSentPackets++;
                    OnPropertyChanged("FirmwareUpgradeSentPackets");
                    break;
                case ApplicationModel.HOST_CMD_TCP_CLIENT_ALIVE:
                case ApplicationModel.CMD_RAW_SYSTEM_RESET:
                    break;


                default:

                    break;
            }
        }

        private void MultiCastGetStatusDelayed(object sender, EventArgs e)
        {
            (sender as DispatcherTimer).Stop();
            MultiCastGetStatus();
        }

        /// <summary>
        /// Builds a read-multicast request to the router with a 2000 ms timeout; the caller decides
        /// how to send it.
        /// </summary>
        internal CommandModel MultiCastGetStatus()
        {
            var command = new CommandModel();
            command.Pdu.command = ApplicationModel.CMD_READ_MULTICAST;
            command.Pdu.length = 0;
            command.Pdu.retry = 0;
            command.Pdu.pcSendTimeout = 2000;
            command.IsGeneric = true;
            command.Pdu.address = 1;
            command.Pdu.Description = "read multicast";
            return command;
        }

        private void MulticastToUnicast()
        {
            if (currentMulticastCommand.MulticastToUnicast)
                throw new Exception("unicast gia' eseguito");
            var app = (Application.Current as App);
            for (byte line = 0; line < 8; line++)
            {
                if (currentMulticastCommand.MulticastMask[line] > 0)
                {
                    uint mask = 0x01;
                    for (byte id = 0; id < 32; id++)
                    {
                        if ((currentMulticastCommand.MulticastMask[line] & mask) > 0)
                        {
                            var cmd = currentMulticastCommand.ToUnicast(line, (byte)(id + 1));
                            // The first Enqueue argument is true here, unlike the other enqueues.
                            CommandQueue.Enqueue(cmd, true, false);
                            var str = "unicast to " + ID.ToString() + "," + (line).ToString() + "," + (id + 1).ToString();
                            app.Log.Log(str, KindStringPair.EKind.DEBUG);
                        }
                        mask <<= 1;
                    }
                }
            }
            currentMulticastCommand.MulticastToUnicast = true;

        }
        /// <summary>
        /// Handles errors of generic router commands without a callback. During a router upgrade
        /// only start-update and stop-update are tolerated. A failed start is retried through
        /// RouterFirmwareUpgrade.Restart, and any other error throws out of MainTask. A missed TCP
        /// keep-alive triggers a disconnect, and bridge errors go to the synoptic model.
        /// </summary>
        private void RouterError(PDU receive)
        {
            var app = (Application.Current as App);
            switch (State)
            {
                case EState.IDLE:
                    break;
                case EState.ROUTER_FIRMWARE_UPGRADE:
                    // During a router upgrade only errors on start update, retried through Restart,
                    // and on stop update are tolerated. Any other error throws out of MainTask.
                    switch (receive.command)
                    {
                        case ApplicationModel.CMD_START_UPDATE:
                            if (!app.svm.RouterFirmwareUpgrade.Restart())
                                throw new Exception("router FU failed");
                            break;
                        case ApplicationModel.CMD_STOP_UPDATE:
                            ((App)Application.Current).Log.Log("Warning, stop update timeout (firmware upgrade should work anyway)", KindStringPair.EKind.WARNING);
                            app.svm.RouterFirmwareUpgrade.Done = true;
                            State = EState.STOP;
                            MessageBox.Show("Please Disconnect and Reconnect the USB cable", ((App)Application.Current).svm.AppNameByVersion(), MessageBoxButton.OK, MessageBoxImage.Warning);
                            break;
                        default:
                            throw new Exception("router FU failed");
                    }
                    break;
                default:
                    break;
            }
            switch (receive.command)
            {
                case ApplicationModel.HOST_CMD_TCP_CLIENT_ALIVE:
                    ((App)Application.Current).Log.Log("the router didn't answer to keep alive packet, I will TCP req disconnect", KindStringPair.EKind.DEBUG);
                    // A keep-alive the router did not answer leads to TCP_REQ_DISCONNECT, which
                    // stops the UDP stream and closes the client.
                    State = EState.TCP_REQ_DISCONNECT;
                    break;
                case ApplicationModel.HOST_CMD_BRIDGE:
                    app.svm.SetBridgeError(receive, ID, null);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Queues HOST_CMD_UDP_STREAM_SET with data 1 and no retry or callback, asking the router
        /// to start its UDP status stream.
        /// </summary>
        public void RouterUdpStart()
        {
            PDU cmd = new PDU();
            byte addr = 0x01;
            cmd.address = addr; //to router
            cmd.command = ApplicationModel.HOST_CMD_UDP_STREAM_SET;
            cmd.length = 1;
            cmd.data[0] = 1;
            cmd.retry = 0;
            var qc = new CommandModel(cmd);
            qc.IsGeneric = true;
            qc.Pdu.Description = "host udp streamset";
            CommandQueue.Enqueue(qc, false, false);
        }

        /// <summary>
        /// Queues the UDP stream stop (data 0) with the given callback, and logs whether
        /// CommandQueue.Success reported the enqueue as accepted.
        /// </summary>
        public void RouterUdpStopCmd(CommandModel.UserSessionDelegate del)
        {
            var app = (Application.Current as App);
            var msg = ("udpstopreq message (" + ID.ToString() + ")");
            PDU cmd = new PDU();
            byte addr = 0x01;
            cmd.address = addr; //to router
            cmd.command = ApplicationModel.HOST_CMD_UDP_STREAM_SET;
            cmd.length = 1;
            cmd.data[0] = 0;
            var qc = new CommandModel(cmd);
            qc.IsGeneric = true;
            qc.UserFunc = del;
            qc.Pdu.Description = "host udp streamset";
            CommandQueue.Enqueue(qc, false, false);
            if (!CommandQueue.Success)
            {
                msg += " not enqueued";
            }
            app.Log.Log(msg, KindStringPair.EKind.DEBUG);
        }

        /// <summary>
        /// Sends the UDP stream stop at once on the calling thread instead of queuing it, after
        /// requesting STOP_1. The callback may replace that request.
        /// </summary>
        internal void RouterUdpStop(CommandModel.UserSessionDelegate del)
        {
            var app = (Application.Current as App);
            if (app == null) return;
            var m = "requesting router udp stream stop (" + (ID + 1).ToString() + ")";
            app.Log.Log(m, KindStringPair.EKind.DEBUG);
            PDU cmd = new PDU();
            byte addr = 0x01;
            cmd.address = addr; //to router
            cmd.command = ApplicationModel.HOST_CMD_UDP_STREAM_SET;
            cmd.length = 1;
            cmd.data[0] = 0;
            var qc = new CommandModel(cmd);
            qc.IsGeneric = true;
            qc.UserFunc = del;
            State = EState.STOP_1;
            qc.Pdu.Description = "host udp streamset";
            ToRouterChunk(qc);
        }

        /// <summary>
        /// Queues HOST_CMD_GET_USB_DIAG to the router; the reply goes to the caller's delegate.
        /// </summary>
        internal void RouterGetUsbDiag(CommandModel.UserSessionDelegate usdelegate)
        {
            var app = (Application.Current as App);
            if (app == null) return;
            PDU cmd = new PDU();
            byte addr = 0x01;
            cmd.address = addr; //to router
            cmd.command = ApplicationModel.HOST_CMD_GET_USB_DIAG;
            cmd.length = 0;
            var qc = new CommandModel(cmd);
            qc.IsGeneric = true;
            qc.UserFunc = usdelegate;
            qc.Pdu.Description = "host get usb diag";
            CommandQueue.Enqueue(qc, false, false);
        }
        /// <summary>
        /// Closing the port also clears IsRS232DeviceConnected, which stops MainTask.
        /// </summary>
        internal void CloseRS232()
        {
            if (Network != null)
            {
                Network.CloseRS232();
                IsRS232DeviceConnected = false;
            }
        }

        /// <summary>
        /// False without an attached device. Otherwise true unless the applied state is STOP or
        /// STOP_1, and also STOP_TCP on TCP. The initial DONT_CARE state therefore counts as
        /// connected once a device is attached.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                if (!IsDeviceAttached)
                    return false;
                if (Network != null)
                {
                    if (Network.connectionKind == SubnetModel.EConnectionKind.CON_TCP)
                    {
                        if (State == EState.STOP_1 || State == EState.STOP)
                            return false;
                        if (State == EState.STOP_TCP)
                            return false;
                    }
                }
                return (State != EState.STOP_1) && (State != EState.STOP);
            }
        }

        private object lockUsbDevice = new object();
        /// <summary>
        /// Attach changes are serialised under lockUsbDevice. While never is set, attaching is
        /// ignored. Detaching stops MainTask even when the flag was already false.
        /// </summary>
        public bool IsUsbDeviceAttached
        {
            get { return isUsbDeviceAttached; }
            set
            {
                var lockTaken = false;

                try
                {
                    Monitor.Enter(lockUsbDevice, ref lockTaken);
                    var app = (Application.Current as App);
                    app.Log.Log("isusbIsUsbDeviceAttached:" + value.ToString(), KindStringPair.EKind.DEBUG);
                    if (never)
                    {
                        if (value)
                        {
                            app.Log.Log("NeverAttachAgain hit", KindStringPair.EKind.DEBUG);
                            return;
                        }
                    }

                    if (value == false)
                    {
                        ThreadStop();
                    }
                    if (value != isUsbDeviceAttached)
                    {
                        isUsbDeviceAttached = value;
                        OnPropertyChanged("IsUsbDeviceAttached");
                        OnPropertyChanged("IsConnected");
                        OnPropertyChanged("ConnectionStatus");
                    }
                }
                finally
                {
                    if (lockTaken)
                        Monitor.Exit(lockUsbDevice);
                }
            }
        }
        private bool isUsbDeviceAttached;
        public bool IsRS232DeviceConnected
        {
            get
            {
                return isRS232DeviceConnected;
            }
            set
            {
                if (isRS232DeviceConnected != value)
                {
                    isRS232DeviceConnected = value;
                    // A disconnect stops MainTask through ThreadStop.
                    OnPropertyChanged("IsRS232DeviceAttached");
                    OnPropertyChanged("IsConnected");
                    if (value == false)
                    {
                        ThreadStop();
                    }
                }
            }
        }
        private bool isRS232DeviceConnected;
        public bool IsRS232ControllerKind
        {
            get
            {
                return ConnectionKind == SubnetModel.EConnectionKind.CON_RS232;
            }
        }
        public bool IXVALINModeFlag { get { return false; } }


        private ushort routerFirmwareVersion;
        /// <summary>
        /// The setter notifies on every write, including equal values, and also refreshes the
        /// string form.
        /// </summary>
        public ushort RouterFirmwareVersion
        {
            get
            {
                return routerFirmwareVersion;
            }
            set
            {
                routerFirmwareVersion = value;
                OnPropertyChanged("RouterFirmwareVersion");
                OnPropertyChanged("RouterFirmwareVersionString");
            }
        }
        public string RouterFirmwareVersionString
        {
            get
            {
                // The low byte holds major and minor as two nibbles: 22 = 0x16 gives "1.6", and
                // bits above the low byte are ignored.
                var major = (RouterFirmwareVersion & 0xF0) >> 4;
                var minor = (RouterFirmwareVersion & 0x0F);
                return major.ToString() + "." + minor.ToString();
            }
        }

        /// <summary>
        /// Builds a brand, type and name key and compares RouterFirmwareVersion with the matching
        /// FwVersionList revision. TCP takes the key from the model fields; other links use the USB
        /// product ID. No matching entry gives Unk.
        /// </summary>
        public FirmwareVersionModel.ERevisionState IsFirmwareUpdated
        {
            get
            {
                ushort id = 0;
                byte brand = 0;
                string name = "def";
     
                if (ConnectionKind == SubnetModel.EConnectionKind.CON_TCP)
                {
                    brand = mdl.Brand;
                    id = mdl.Model;

                    switch (id)
                    {
                        case (ushort)6:
                        case (ushort)7:
                            name = "Control8";
                            break;
                        case (ushort)24:
                            name = "Control6";
                            break;
                    }
                }
                else
                {
                    switch (Pid)
                    {
                        case 1: /* Control 8*/
                            {
                                brand = 0x40;
                                id = 7;
                                name = "Control8";
                                break;
                            }
                        case 2: /* Control 2*/
                            {
                                brand = 0x40;
                                id = 7;
                                name = "Control2";
                                break;
                            }
                        case 0xBBBB: /*Custom Drivers*/
                            {
                                break;
                            }
                    }
                }
                
                // Keys left at brand 0, type 0 and "def", for example PID 0xBBBB, match only an
                // entry stored under those values.
                FirmwareVersionModel fw = TypeDataSource.FwVersionList.FirstOrDefault(x => (x.Brand == brand && x.TypeID == id && x.Name == name));

                if (fw != null)
                {
                    if (RouterFirmwareVersion > fw.Revision)
                        return FirmwareVersionModel.ERevisionState.New;
                    else if (RouterFirmwareVersion < fw.Revision)
                        return FirmwareVersionModel.ERevisionState.Old;
                    else
                        return FirmwareVersionModel.ERevisionState.UpToDate;
                }
                else
                    return FirmwareVersionModel.ERevisionState.Unk;
            }
        }

        internal bool IsControl6()
        {
            // Model 24 alone is not enough; the brand byte must also match.
            return mdl.Model == 24 && mdl.Brand == 0x40;
        }

        /// <summary>
        /// USB identifies the device by vendor and product ID, TCP by the model field; RS232 and no
        /// link return false.
        /// </summary>
        internal bool IsControl8()
        {
            switch (ConnectionKind)
            {
                case SubnetModel.EConnectionKind.CON_USB:
                    return Vid == 0x253B && Pid == 1;
                case SubnetModel.EConnectionKind.CON_TCP:
                    return mdl.Model == 7 && mdl.Brand == 0x40;
                default:
                    return false;
            }
        }

        internal bool IsControl2()
        {
            // Tests only vendor and product ID, whatever the link kind.
            return Vid == 0x253B && Pid == 2;
        }

        internal bool IsOldControl8()
        {
            return false;
        }

        /// <summary>
        /// Vid, Pid, TypeID and BrandID also notify ProductName, which is derived from them.
        /// </summary>
        internal ushort Vid
        {
            get
            {
                return vid;
            }
            set
            {
                if (value != vid)
                {
                    vid = value;
                    OnPropertyChanged("Vid");
                    OnPropertyChanged("ProductName");
                }
            }
        }
        private ushort vid;
        internal ushort Pid
        {
            get
            {
                return pid;
            }
            set
            {
                if (value != pid)
                {
                    pid = value;
                    OnPropertyChanged("Pid");
                    OnPropertyChanged("ProductName");
                }
            }
        }
        private ushort pid;
        internal ushort TypeID
        {
            get
            {
                return typeID;
            }
            set
            {
                if (typeID != value)
                {
                    typeID = value;
                    OnPropertyChanged("TypeID");
                    OnPropertyChanged("ProductName");
                }
            }
        }
        private ushort typeID;

        public byte BrandID
        {
            set
            {
                if (value != brand)
                {
                    brand = value;
                    OnPropertyChanged("BrandID");
                    OnPropertyChanged("ProductName");
                }
            }
            get
            {
                return brand;
            }
        }
        private byte brand;

        internal void FireProductNameChanged()
        {
            OnPropertyChanged("ProductName");
        }

        /// <summary>
        /// TCP names come from the model field. RS232 names come from the brand and type recorded
        /// by the RS232 identity check. Otherwise the USB product ID decides, with a vendor/product
        /// pair that maps to the program name.
        /// </summary>
        public string ProductName
        {
            get
            {
                if (ConnectionKind == SubnetModel.EConnectionKind.CON_TCP)
                {
                    switch (mdl.Model)
                    {
                        case (ushort)7:
                            return "Control 8";
                        case (ushort)6:
                            return "Control 8";
                        case (ushort)24:
                            return "Control 6";
                    }

                    return "Unk Control";
                }
                if (ConnectionKind == SubnetModel.EConnectionKind.CON_RS232)
                {
                    switch (BrandID)
                    {
                        case 0x00:
                            {
                                switch (TypeID)
                                {
                                    case 8:
                                        return "AC26N/COM";
                                }
                            }
                            break;
                        case 0x40:
                            {
                                switch (TypeID)
                                {
                                    case 13:
                                        return "AX8042/COM";
                                    case 14:
                                        return "ZX8060/COM";
                                }
                            }
                            break;
                    }
                }
                switch (Pid)
                {
                    case 1:
                        return "Control 8";
                    case 2:
                        return "Control 2";
                    default:
                        if (Pid == 0xBBBB && Vid == 0xAAAA)
                            return "NorroVia";
                        return "Unknown Device";
                }
            }
        }

        public bool IsDeviceAttached
        {
            get
            {
                // Each link kind tests its own resource: the TCP socket, the USB attach flag or
                // the open serial port.
                switch (ConnectionKind)
                {
                    case SubnetModel.EConnectionKind.CON_NONE:
                        return false;
                    case SubnetModel.EConnectionKind.CON_TCP:
                        return (tcpClient != null && tcpClient.Connected);
                    case SubnetModel.EConnectionKind.CON_USB:
                        return IsUsbDeviceAttached;
                    case SubnetModel.EConnectionKind.CON_RS232:
                        return Network.IsRS232Opened();
                }
                return false;
            }
        }

        public enum EConnectionStatus
        {
            DISCONNECTED,
            TCP_CONNECTED,
            USB_CONNECTED,
            RS232_CONNECTED,
            ERROR,
        };

        /// <summary>
        /// A TCP link that is down reports DISCONNECTED after a user stop and ERROR otherwise. USB
        /// and RS232 report DISCONNECTED when the device is gone.
        /// </summary>
        public EConnectionStatus ConnectionStatus
        {
            get
            {
                switch (ConnectionKind)
                {
                    case SubnetModel.EConnectionKind.CON_NONE:
                        return EConnectionStatus.DISCONNECTED;
                    case SubnetModel.EConnectionKind.CON_TCP:
                        if (tcpClient != null && tcpClient.Connected)
                            return EConnectionStatus.TCP_CONNECTED;
                        if (tcpStopRequested)
                            return EConnectionStatus.DISCONNECTED;
                        return EConnectionStatus.ERROR;
                    case SubnetModel.EConnectionKind.CON_USB:
                        if (IsUsbDeviceAttached)
                            return EConnectionStatus.USB_CONNECTED;
                        break;
                    case SubnetModel.EConnectionKind.CON_RS232:
                        if (Network.IsRS232Opened())
                            return EConnectionStatus.RS232_CONNECTED;
                        break;
                }
                return EConnectionStatus.DISCONNECTED;
            }
        }
        private uint[] multicastMask = new uint[8];
        public uint[] MulticastMask
        {
            get { return multicastMask; }
        }
        internal void MulticastAdd(byte line, byte id)
        {
            // Slave ids are one-based: id 1 sets bit 0 and id 32 sets bit 31 of that line's mask.
            multicastMask[line] |= 1u << (id - 1);
        }

        internal void MulticastReset()
        {
            // Clears all eight line masks.
            for (int i = 0; i < 8; i++)
                multicastMask[i] = 0;
        }

        internal void WaitForStartup()
        {
            State = EState.WAIT_FOR_STARTUP;
            SchedulerStep(0);
        }

        bool disposed;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only closes and drops the TCP client, writing the field directly so no notification is
        /// raised; the disposed flag makes further calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    if (tcpClient != null)
                    {
                        tcpClient.Close();
                        tcpClient = null;
                    }
                }
                disposed = true;
            }
        }
        #endregion

        #region Double Commands
        /// <summary>
        /// Queues a command. When the applied state is STOP or STOP_TCP, it first requests
        /// CMD_QUEUE so MainTask drains the queue and then returns to STOP.
        /// </summary>
        internal void AddCommand(CommandModel cmd)
        {
            if (State == ControllerViewModel.EState.STOP || State == ControllerViewModel.EState.STOP_TCP)
                State = ControllerViewModel.EState.CMD_QUEUE;

            CommandQueue.Enqueue(cmd, false, false);
        }

        #endregion

        #region capabilities
        /// <summary>
        /// Multicast support depends on model and router firmware. Control 2 needs version 4 or
        /// later, and Control 8 on USB needs 22 or later. Control 6 qualifies with any version, and
        /// any TCP router with 22 or later. For example, a USB Control 8 on version 21 returns
        /// false.
        /// </summary>
        internal bool IsMulticast()
        {
            if (IsControl2() && RouterFirmwareVersion >= 4)
                return true;
            else if (ConnectionKind == SubnetModel.EConnectionKind.CON_USB &&
                IsControl8() && RouterFirmwareVersion >= 22)
                return true;
            else if (IsControl6())
                return true;
            else if (ConnectionKind == SubnetModel.EConnectionKind.CON_TCP &&
                 RouterFirmwareVersion >= 22)
                return true;
            return false;
        }



        #endregion


        internal void SetRouterName(string name)
        {
            // Characters outside ASCII are encoded as '?'.
            var arr = ASCIIEncoding.ASCII.GetBytes(name);
            PDU cmd = new PDU();
            byte addr = 0x01;

            // At most 19 characters are copied and the rest of the 20-byte field is zero-filled,
            // so at least one trailing zero remains. For example, "Stage" sends 5 bytes and 15
            // zeros.
            cmd.length = (byte)Math.Min(19, arr.Length);

            cmd.address = addr; //to router
            cmd.command = ApplicationModel.HOST_CMD_SET_ROUTER_NAME;
            byte i;
            for (i = 0; i < cmd.length; i++)
                cmd.data[i] = arr[i];
            for (; i < 20; i++)
                cmd.data[i] = 0;
            cmd.length = 20;
            var qc = new CommandModel(cmd);
            qc.IsGeneric = true;
            qc.Pdu.pcSendTimeout = 5000;
            qc.Pdu.Description = "host set name";
            AddCommand(qc);
        }
        internal void GetRouterName(CommandModel.UserSessionDelegate userFunc)
        {
            // Reads the router name; the reply goes to the caller's callback.
            PDU cmd = new PDU();
            byte addr = 0x01;
            cmd.length = 0;
            cmd.address = addr; //to router
            cmd.command = ApplicationModel.HOST_CMD_GET_ROUTER_NAME;
            var qc = new CommandModel(cmd);
            qc.IsGeneric = true;
            qc.UserFunc = userFunc;
            qc.Pdu.Description = "host get name";
            AddCommand(qc);
        }

        /// <summary>
        /// Control 6 supports names on any firmware; Control 8 needs a version above 22.
        /// </summary>
        internal bool IsControlNameSupported()
        {
            if (IsControl6())
                return true;
            return IsControl8() && RouterFirmwareVersion > 22;
        }

        /// <summary>
        /// Prepares a fresh RS232 identity check on the given port: clears the queue and handshake
        /// flags, requests RS232_CHECK_ID and starts MainTask.
        /// </summary>
        public void CheckRS232(WMIManager.USBPortInfo _port)
        {
            var app = (Application.Current as App);
            CommandQueue.Clear();

            port = _port;
            GetNumDone = false;
            MatchArrived = false;
            MatchGoArrived = false;
            State = ControllerViewModel.EState.RS232_CHECK_ID;
            ThreadStart();
        }

        internal ControllerModel GetModel()
        {
            return mdl;
        }

        public bool WaitForResetReached { get; set; }

        internal void FireControllerID()
        {
            // Refreshes ID and Name bindings after another controller's ID setter has written this
            // model's ID directly.
            OnPropertyChanged("ID");
            OnPropertyChanged("Name");
        }

        internal void FireControllerName()
        {
            OnPropertyChanged("Controllers");
        }

        public void FirmwareUpgradeInit()
        {
        }


        public int FirmwareUpgradeTotPackets
        {
            get;
            set;
        }

        public int FirmwareUpgradeSentPackets
        {
            get;
            set;
        }

        public void SaveSentPackets()
        {
        }

        /// <summary>
        /// Loads the upgrade into the queue. It resets the packet counters shown in the UI, queues
        /// every packet in plain form as a generic router command, and finishes with a reset
        /// command. AddCommand moves a stopped controller to CMD_QUEUE so the packets are sent.
        /// </summary>
        public void FirmwareUpgradePrepare(FirmwareUpgradeManager mng)
        {

            var mx = mng.PacketList.Count;
            FirmwareUpgradeTotPackets = mx;
            FirmwareUpgradeSentPackets = 0;
            OnPropertyChanged("FirmwareUpgradeSentPackets");
            OnPropertyChanged("FirmwareUpgradeTotPackets");
            for (var i = 0; i < mx; i++)
            {
                var cmd = (mng.PacketList[i]).ToUnembedded();
                cmd.IsGeneric = true;
                cmd.Pdu.address = 1;
                AddCommand(cmd);
            }
            var reset = FirmwareUpgradeManager.CreateReset(0, 0);
            var resetu = reset.ToUnembedded();
            resetu.IsGeneric = true;
            resetu.Pdu.address = 1;
            AddCommand(resetu);
        }

        internal void Restart()
        {
            // Queues a generic system restart addressed to the router.
            CommandModel cmd = new CommandModel(ApplicationModel.HOST_CMD_SYSTEM_RESTART, 0, 0, 0, 0, 0, 0, 0);
            cmd.IsGeneric = true;
            cmd.Pdu.address = 1;
            cmd.Pdu.Description = "host restart";
            AddCommand(cmd);
        }

        public void NeverAttachAgain()
        {
            // While set, IsUsbDeviceAttached ignores attach notifications; CanAttachAgain clears
            // it.
            never = true;
        }
        public void CanAttachAgain()
        {
            never = false;
        }
        /// <summary>
        /// The pending state; DONT_CARE means none. Written by SetNextState and applied and cleared
        /// by StateUpdate, both under nextStateLock.
        /// </summary>
        private EState nextState;

        /// <summary>
        /// Records the pending state under nextStateLock from any thread; a later call before
        /// MainTask's next pass overwrites it.
        /// </summary>
        internal void SetNextState(EState value)
        {
            var lockTaken = false;

            try
            {
                Monitor.Enter(nextStateLock, ref lockTaken);
                var app = (Application.Current as App);
                app.Log.Log("(" + (ID + 1).ToString() + ") next state to " + value.ToString(), KindStringPair.EKind.DEBUG);
                nextState = value;
                // reset counter that skips status created by crash controller
                switch (nextState)
                {
                    case EState.WAIT_FOR_REGISTRATION:
                        // The skip counter restarts when the state is requested, not when it is
                        // applied.
                        skipManageRegStatus = 0;
                        break;
                    default:
                        break;
                }
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(nextStateLock);
            }
        }

        #region setupmode
        internal void HostCmdSetSystemRestartRetry(byte numRetries)
        {
            // Queues HOST_CMD_SET_SYSTEM_RESTART_RETRY to the router (address 1), carrying
            // numRetries.
            CommandModel cmd = new CommandModel(ApplicationModel.HOST_CMD_SET_SYSTEM_RESTART_RETRY, 0, 0, 1, numRetries, 0, 0, 0);
            cmd.IsGeneric = true;
            cmd.Pdu.address = 1;
            cmd.Pdu.Description = "host system restart retry";
            AddCommand(cmd);
        }
        #endregion
    }

}
