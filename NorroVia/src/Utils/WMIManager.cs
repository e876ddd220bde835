using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Management;

namespace NorroVia.Utils
{
    ///<summary>
    ///Classe che permette di ricavare varie informazioni sulle porte COM associate ai microcontrollori USB.
    ///</summary>
    public class WMIManager
    {
        public WMIManager() { }

        /// <summary>
        /// Plain holder for one matching serial device. GetCOMPortsInfo fills every field, with Vid
        /// and Pid parsed from hex.
        /// </summary>
        public class USBPortInfo {
            /// <summary>
            /// VID del dispositivo USB.
            /// </summary>
            public uint Vid { get; set; }

            /// <summary>
            /// PID del dispositivo USB.
            /// </summary>
            public uint Pid { get; set; }

            /// <summary>
            /// Nome della porta cui è associato il dispositivo USB.
            /// </summary>
            public string Port { get; set; }

            /// <summary>
            /// Stringa che contiene le informazioni relative al dispositivo. In particolare il numero seriale.
            /// </summary>
            public string InstanceID { get; set; }

            public USBPortInfo(uint vid, uint pid, string port, string instanceID) {
                Vid = vid;
                Pid = pid;
                Port = port;
                InstanceID = instanceID;
            }
        }

        internal class ProcessConnection {
            ///<summary>
            ///Creazione di un oggetto tipo ConnectionOptions. Con tale oggetto vengono specificati i parametri di connessione del processo WMI corrente.
            ///</summary>
            public static ConnectionOptions ProcessConnectionOptions() {
                ConnectionOptions options = new ConnectionOptions {
                    Impersonation = ImpersonationLevel.Impersonate,
                    Authentication = AuthenticationLevel.Default,
                    EnablePrivileges = true
                };
                return options;
            }

            ///<summary>
            ///Creazione di un oggetto tipo ManagementScope. Questa classe rappresenta l'obiettivo dell'operazione WMI, in termini di namespace.
            ///</summary>
            public static ManagementScope ConnectionScope(string machineName, ConnectionOptions options, string path) {
                // The path is built as two backslashes, then the machine name, then the namespace,
                // so a call with "\root\CIMV2" gives "\\MACHINE\root\CIMV2". Connect() runs here,
                // so connection errors surface in the caller before any query is made.
                ManagementScope connectScope = new ManagementScope();
                connectScope.Path = new ManagementPath("\\\\" + machineName + path);
                connectScope.Options = options;
                connectScope.Connect();
                return connectScope;
            }
        }

        /// <summary>
        /// Classe che permette di ottenere informazioni di un determinato dispositivo USB connesso al sistema.
        /// </summary>
        public class COMPortInfo {
            /// <summary>
            /// Metodo che determina la lista di dispositivi USB, in base alla coppia VID/PID.
            /// </summary>
            /// <param name="_vid">VID del dispositivo USB.</param>
            /// <param name="_pid">PID del dispositivo USB.</param>
            public static List<USBPortInfo> GetCOMPortsInfo(uint _vid, uint _pid) {
                // inizializzo la lista, da riempire con tutti i dispositivi che corrispondono alle coppie VID/PID
                List<USBPortInfo> _list = new List<USBPortInfo>();

                // avvio una connessione al processo di recupero delle informazioni delle periferiche USB connesse al sistema
                ConnectionOptions _connOptions = ProcessConnection.ProcessConnectionOptions();
                // Only the local machine is queried. The namespace must start with a backslash
                // because ConnectionScope adds none between the machine name and the path.
                ManagementScope _connectScope = ProcessConnection.ConnectionScope(Environment.MachineName, _connOptions, @"\root\CIMV2");

                // specificazione del parametro di ricerca
                ObjectQuery _objQuery = new ObjectQuery("SELECT * FROM Win32_PnPEntity WHERE ConfigManagerErrorCode = 0");

                ManagementObjectSearcher _objSearcher = new ManagementObjectSearcher(_connectScope, _objQuery);
                try {
                    string _captionTemp = null;
                    string _port = null;
                    string _instanceID;

                    // ciclo per ciascun dispositivo trovato durante la ricerca
                    foreach (ManagementObject _result in _objSearcher.Get()) {
                        if (_result != null) {
                            object _captionObj = _result["Caption"];
                            if (_captionObj != null) {
                                _captionTemp = _captionObj.ToString();
                                if (_captionTemp.Contains("(COM")) {
                                    object _deviceId = _result["DeviceID"];
                                    if (_deviceId != null) {
                                        string _deviceIDString = _deviceId.ToString();
                                        int _vidIndex = _deviceIDString.IndexOf("VID_");

                                        if (_vidIndex >= 0) {
                                            // Both IDs are taken as the four characters after
                                            // their tag. The PID index is not checked, so a
                                            // DeviceID with "VID_" but no "PID_" can throw here,
                                            // outside the inner try, and abort the whole search.
                                            string _vidString = _deviceIDString.Substring(_deviceIDString.IndexOf("VID_") + 4, 4);
                                            string _pidString = _deviceIDString.Substring(_deviceIDString.IndexOf("PID_") + 4, 4);
                                            try {
                                                // A non-hex four-character field throws
                                                // FormatException. The empty catch below drops that
                                                // device and the loop goes on with the next one.
                                                uint _currentVID = uint.Parse(_vidString, System.Globalization.NumberStyles.HexNumber);
                                                uint _currentPID = uint.Parse(_pidString, System.Globalization.NumberStyles.HexNumber);
                                                if (_currentVID == _vid && _currentPID == _pid) {
                                                    // The 5 skips the four PID digits plus the separator
                                                    // after them. For "USB\VID_0403&PID_6001\A1B2C3"
                                                    // this gives "A1B2C3"; anything after a further
                                                    // backslash is cut off below.
                                                    _instanceID = _deviceIDString.Substring(_deviceIDString.IndexOf("PID_") + 4 + 5);

                                                    int _ind = _instanceID.IndexOf("\\");
                                                    if (_ind >= 0) {
                                                        _instanceID = _instanceID.Remove(_ind);
                                                    }

                                                    // LastIndexOf picks the final "(COM" when the
                                                    // caption holds more than one parenthesis. "USB
                                                    // Serial Port (COM3)" yields "COM3".
                                                    _port = _captionTemp.Substring(_captionTemp.LastIndexOf("(COM")).Replace("(", string.Empty).Replace(")", string.Empty);
                                                    _list.Add(new USBPortInfo(_currentVID, _currentPID, _port, _instanceID));
                                                }
                                            }

                                            // gestisco eventuali eccezioni
                                            catch {}
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // rilascio della risorsa
                finally {
                    // Disposing the searcher in finally releases it even when the search throws.
                    // The scope and the enumerated objects are not disposed here.
                    if (_objSearcher != null)
                        _objSearcher.Dispose();
                }
                return _list;
            }
        }        
    }
}
