/*
 * Lets the user pick a serial port and line settings, then attaches a controller to that port or
 * detaches it. Init fills the port list from the system and the line settings from application
 * settings. ConnectToggleExecute, behind ConnectCommand, either closes the controller open on the
 * selected port or gives a controller an RS-232 SubnetModel and registers it with the discovery
 * view model. Connect registers a candidate and starts an RS-232 check instead, and Disconnect
 * closes without touching Done. Whether the selected port is in use is found by scanning
 * ConnectedControllers on each query, so no connection state is stored here.
 */
using System;
using System.Linq;
using System.Windows.Input;
using NorroVia.Commands;
using System.Windows;
using System.IO.Ports;
using NorroVia.Models;
using NorroVia.Utils;

namespace NorroVia.ViewModels
{
    class SerialPortSetupViewModel : ViewModelBase
    {
        DelegateCommand connectCommand;
        #region Public Interface

        /// <summary>
        /// The command is created on first read and the same instance is returned afterwards.
        /// </summary>
        public ICommand ConnectCommand
        {
            get
            {
                if (connectCommand == null)
                    connectCommand = new DelegateCommand(ConnectToggleExecute);

                return connectCommand;
            }
        }

        /// <summary>
        /// Port finished
        /// </summary>
        bool done;
        public bool Done
        {
            get
            {
                return done;
            }
            set
            {
                if (value != done)
                {
                    done = value;
                    OnPropertyChanged("Done");
                }
            }
        }

        /// <summary>
        /// A port counts as connected only when some controller has an RS-232 network, reports its
        /// device connected, and has a serial port of exactly that name; controllers with no
        /// network are skipped.
        /// </summary>
        internal static bool IsPortConnected(string port)
        {
            bool res = false;
            foreach (ControllerViewModel cvm in (App.Current as App).svm.DiscoveryVM.ConnectedControllers)
            {
                if (cvm.Network != null && cvm.Network.connectionKind == SubnetModel.EConnectionKind.CON_RS232 && cvm.IsRS232DeviceConnected && cvm.Network._SerialPort.PortName == port)
                {
                    res = true;
                    break;
                }
            }
            return res;
        }

        /// <summary>
        /// Same test as IsPortConnected, applied to the currently selected entry of PortNames.
        /// </summary>
        private bool IsConnected()
        {
            bool res = false;
            foreach (ControllerViewModel cvm in (App.Current as App).svm.DiscoveryVM.ConnectedControllers)
            {
                if (cvm.Network != null && cvm.Network.connectionKind == SubnetModel.EConnectionKind.CON_RS232 && cvm.IsRS232DeviceConnected && cvm.Network._SerialPort.PortName == this.PortNames[PortIndex])
                {
                    res = true;
                    break;
                }
            }
            return res;
        }

        /// <summary>
        /// Does nothing when the selected port is already in use. Otherwise it reuses the first
        /// controller with no network, or creates one with an id from GetNewId. It then assigns the
        /// selected port and line settings, adds the controller as an RS-232 candidate, and runs
        /// CheckRS232 with the given port info.
        /// </summary>
        internal void Connect(WMIManager.USBPortInfo port)
        {
            if (!IsConnected())
            {
                ControllerViewModel client;
                if ((App.Current as App).svm.DiscoveryVM.ConnectedControllers.Count == 0)
                {
                    byte id = (App.Current as App).svm.DiscoveryVM.GetNewId();
                    client = new ControllerViewModel(new ControllerModel(id));
                }
                else
                {
                    client = (App.Current as App).svm.DiscoveryVM.ConnectedControllers.FirstOrDefault(x => x.Network == null);
                    if (client == null)
                    {
                        byte id = (App.Current as App).svm.DiscoveryVM.GetNewId();
                        client = new ControllerViewModel(new ControllerModel(id));
                    }
                }

                // set connection parameters
                client.Network = new SubnetModel(SubnetModel.EConnectionKind.CON_RS232, this.PortNames[PortIndex],
                    BaudRate, Parity, DataBits, StopBits, Handshake, client);
                (App.Current as App).svm.DiscoveryVM.AddRS232CandidateServer(client);
                client.CheckRS232(port);
            }
        }

        /// <summary>
        /// Closes the first controller whose serial port has the selected name; unlike IsConnected,
        /// this lookup does not check the connection kind or device state.
        /// </summary>
        internal void Disconnect()
        {
            if (IsConnected())
            {
                ControllerViewModel c = (App.Current as App).svm.DiscoveryVM.ConnectedControllers.FirstOrDefault(x => x.Network != null && x.Network._SerialPort != null && x.Network._SerialPort.PortName == PortNames[PortIndex]);
                if (c != null)
                    c.CloseRS232();
            }
        }

        /// <summary>
        /// Toggles the selected port: a controller connected there is closed, otherwise a
        /// controller is attached and registered as an RS-232 server. Done is set to true after
        /// either branch.
        /// </summary>
        internal void ConnectToggleExecute()
        {
            if (IsConnected())
            {
                /// disconnect
                ControllerViewModel c = (App.Current as App).svm.DiscoveryVM.ConnectedControllers.FirstOrDefault(x => x.Network != null && x.Network._SerialPort != null && x.Network._SerialPort.PortName == PortNames[PortIndex]);
                if (c != null)
                    c.CloseRS232();
                Done = true;
            }
            else
            {
                /// connect
                if (PortIndex < this.PortNames.Length) // else there is no ports availables
                {
                    ControllerViewModel client;
                    if ((App.Current as App).svm.DiscoveryVM.ConnectedControllers.Count == 0)
                    {
                        // Unlike Connect, a new controller here gets the fixed id 0xFF instead of
                        // one from GetNewId.
                        client = new ControllerViewModel(new ControllerModel((byte)0xFF));
                    }
                    else
                    {
                        client = (App.Current as App).svm.DiscoveryVM.ConnectedControllers.FirstOrDefault(x => x.Network == null);
                        if (client == null)
                            client = new ControllerViewModel(new ControllerModel((byte)0xFF));
                    }
                    // set connection parameters
                    client.Network = new SubnetModel(SubnetModel.EConnectionKind.CON_RS232, this.PortNames[PortIndex],
                        BaudRate, Parity, DataBits, StopBits, Handshake, client);
                    // The controller is put in STOP and its scheduler stepped once with 0 before
                    // it is registered as a server.
                    client.State = ControllerViewModel.EState.STOP;
                    client.SchedulerStep(0);
                    (App.Current as App).svm.DiscoveryVM.AddRS232Server(client);
                    Done = true;
                }
            }
        }

        /// <summary>
        /// True when the selected port already has a connected RS-232 controller, under the same
        /// conditions as IsConnected.
        /// </summary>
        public bool ConnectEnable
        {
            get
            {
                foreach (ControllerViewModel cvm in (App.Current as App).svm.DiscoveryVM.ConnectedControllers)
                {
                    if (cvm.Network != null && cvm.Network.connectionKind == SubnetModel.EConnectionKind.CON_RS232 && cvm.IsRS232DeviceConnected && cvm.Network._SerialPort.PortName == this.PortNames[PortIndex])
                        return true;
                }
                return false;
            }
        }

        public string[] PortNames
        {
            get;
            set;
        }

        int portIndex;
        /// <summary>
        /// Changing the selection re-raises ConnectText and ConnectEnable, the two values computed
        /// from it; no change event is raised for PortIndex itself.
        /// </summary>
        public int PortIndex
        {
            get
            {
                return portIndex;
            }
            set
            {
                if (value != portIndex)
                {
                    portIndex = value;
                    OnPropertyChanged("ConnectText");
                    OnPropertyChanged("ConnectEnable");
                }
            }
        }
        /// <summary>
        /// The line settings are plain auto-properties holding integer codes loaded by Init and
        /// passed unchanged to SubnetModel; they raise no change notification.
        /// </summary>
        public int BaudRate
        {
            get;
            set;
        }
        public int Parity
        {
            get;
            set;
        }
        public int DataBits
        {
            get;
            set;
        }
        public int StopBits
        {
            get;
            set;
        }
        public int Handshake
        {
            get;
            set;
        }
        /// <summary>
        /// Gives "Disconnect" when any connected controller has no network at all, even if the
        /// selected port is free. It also gives "Disconnect" when a controller is RS-232 connected
        /// on the selected port. With no controllers, or none matching, it gives "Connect".
        /// </summary>
        public string ConnectText
        {
            get
            {
                if ((App.Current as App).svm.DiscoveryVM.ConnectedControllers.Count > 0)
                {
                    foreach (ControllerViewModel server in (App.Current as App).svm.DiscoveryVM.ConnectedControllers)
                    {
                        if (server.Network == null)
                            return "Disconnect";
                        if (server.Network.connectionKind == SubnetModel.EConnectionKind.CON_RS232 && server.IsRS232DeviceConnected && server.Network._SerialPort.PortName == this.PortNames[PortIndex])
                        {
                            return "Disconnect";
                        }
                    }
                    return "Connect";
                }
                else
                    return "Connect";
            }
        }
        /// <summary>
        /// Must run before the view reads the port properties, because ConnectText, ConnectEnable
        /// and the connect logic index PortNames by PortIndex.
        /// </summary>
        internal void Init()
        {
            PortNames = SerialPort.GetPortNames();
            string defaultPort = (string)NorroVia.Properties.Settings.Default["PortName"];
            // Array.IndexOf returns -1 when the saved name is absent, so a saved COM3 with only
            // COM1 present selects index 0.
            int defaultIndex = Array.IndexOf(PortNames, defaultPort); // get default or thfirst available        
            if (defaultIndex >= 0)
                PortIndex = defaultIndex;
            else
                PortIndex = 0;
            // get default parameters
            BaudRate = (int)NorroVia.Properties.Settings.Default["BaudRate"];
            Parity = (int)NorroVia.Properties.Settings.Default["Parity"];
            DataBits = (int)NorroVia.Properties.Settings.Default["DataBits"];
            StopBits = (int)NorroVia.Properties.Settings.Default["StopBits"];
            Handshake = (int)NorroVia.Properties.Settings.Default["Handshake"];
            // The field is written directly, so resetting Done here raises no PropertyChanged.
            done = false;
        }
        #endregion // Public Interface
    }
}
