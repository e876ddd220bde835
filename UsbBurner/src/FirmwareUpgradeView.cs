/*
 * Drives a firmware download to a USB HID device from a WPF window. Device events from the shared
 * UsbManager update the list box and buttons, a chosen file is loaded into a HexFile whose packets
 * are then sent, and status replies are decoded into version lines. A program, verify, status or
 * run command sets the shared FirmwareUpgradeState and queues firmwareUpgradeChunk on the
 * dispatcher at SystemIdle priority. Each pass handles one step for the current state and
 * re-queues itself in every state but IDLE; the one exception is the start pass after
 * button1_Click. The state value alone decides what the next pass does. When command-line
 * arguments are present, the window switches to a reduced layout and loads the file named by the
 * first argument at start-up.
 */
using System.Windows.Shapes;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;


namespace UsbBurner.Views
{
    /// <summary>
    /// Interaction logic for FirmwareUpgradeView.xaml
    /// </summary>
    public partial class FirmwareUpgradeView : Window
    {
        #region declarations
        /// <summary>
        /// Messages shown in devInfoListBox. The device handlers clear the list and add one of
        /// these as its first entry, and openProgramFile keeps that first entry when it trims the
        /// list.
        /// </summary>
        const string _DEV_NOT_DETECTED = "Device not detected. Verify device is in bootloader mode!";
        const string _DEV_ATTACHED = "Device attached";
        const string _DEV_REMOVED = "Device removed.";
        const string _DEV_NOT_RECOGNIZED = "Device not recognized!";
        const string _PROGRAM_FILE_NOT_RECOGNIZED = "Program file not recognized!";

        /// <summary>
        /// Command byte written to _dataBuffer[1] of the start report for the TXFILE, RXFILE and
        /// RPS10FILE kinds. For these kinds, TXFILE data packets use 1 at that index and the end
        /// report uses 2.
        /// </summary>
        const byte _TXFILE_VALUE = 0x0A;
        const byte _RXFILE_VALUE = 0x00;
        const byte _RPS10FILE_VALUE = 0x14;
        /// <summary>
        /// Command bytes for the AC26NFILE kind, placed at index 1 after the report ID 0x03. The
        /// first three are start, data and end of a programming run, and the next three are the
        /// same for a verify run; firmwareUpgradeChunk picks one of each pair from the current
        /// state.
        /// </summary>
        const byte _AC26N_START_TRANSFER = 0x64;
        const byte _AC26N_DATA_TRANSFER = 0x65;
        const byte _AC26N_END_TRANSFER = 0x66;
        const byte _AC26N_VERIFY_START_TRANSFER = 0x6E;
        const byte _AC26N_VERIFY_DATA_TRANSFER = 0x6F;
        const byte _AC26N_VERIFY_END_TRANSFER = 0x70;

        /// <summary>
        /// Set by button1_Click so that the PROGRAM_START pass sends the start report but does not
        /// queue the next pass; that pass clears it again.
        /// </summary>
        bool _inviaStartDownload=false;
        /// <summary>
        /// Set by button2_Click so that the first pause window uses _progPackets instead of the
        /// per-device count; it is cleared when that window fills.
        /// </summary>
        bool _inviaPacchettiProg = false;
        /// <summary>
        /// Window size typed into textBox1; it keeps its last successfully parsed value.
        /// </summary>
        Int16 _progPackets;

        /// <summary>
        /// Last status report from _usbManager. OnStatusRecieved reads it at byte offsets 4 to 63,
        /// so it must hold at least 64 bytes.
        /// </summary>
        byte[] _data;
        /// <summary>
        /// Reset by button3_Click together with packetsListBox.
        /// </summary>
        int _receivedByteIndex = 0;
        /// <summary>
        /// Shared run state. The constructor hands the same instance to _usbManager, so _usbManager
        /// holds a reference to the value that steers firmwareUpgradeChunk.
        /// </summary>
        UsbBurner.Utils.FirmwareUpgradeState _fuState;

        /// <summary>
        /// Selects the report layout for each file kind. openProgramFile sets AC26NFILE before each
        /// load, while the field's default before any load is TXFILE (0).
        /// </summary>
        enum EFileKind
        {
            TXFILE=0
            ,RXFILE
            ,RPS10FILE
            ,AC26NFILE
        };

        /// <summary>
        /// Loaded program file. EncryptedDataList supplies the packets for every kind except
        /// TXFILE, which uses PacketList; ByteCount and the list count go into the start report.
        /// </summary>
        UsbBurner.Utils.HexFile _hf;
        /// <summary>
        /// Index of the next packet to send, also shown as the progress bar value.
        /// </summary>
        Int16 _iCurPacket;
        EFileKind _fileKind;
        /// <summary>
        /// Report buffer. It is 59 bytes during a run and 2 bytes after runApplication or
        /// getStatus; for AC26NFILE, after the data phase it is the last sent packet array itself.
        /// </summary>
        byte[] _dataBuffer;
        byte[] _dataBufferCrypted0;
        byte[] _dataBufferCrypted1;

        /// <summary>
        /// Parameterless delegate types wrapped as Delegate instances for Dispatcher.BeginInvoke.
        /// </summary>
        delegate void receiveDataDelegate();
        delegate void updateAckDelegate();
        delegate void fuStateDelegate();
        delegate void statusRecievedDelegate();
        delegate void firmwareUpgradeChunkDelegate();

        /// <summary>
        /// Target passed with every SendData call in this window.
        /// </summary>
        byte _target;

        UsbBurner.Utils.UsbManager _usbManager;
        /// <summary>
        /// Packets sent since the last pause or start report, compared with the window size in the
        /// PROGRAM and VERIFY states.
        /// </summary>
        int sendPackets = 0;
        #endregion

        /// <summary>
        /// Builds the default title from a fixed prefix and the ProductVersion read from the
        /// executing assembly's file. In simplified mode, a third argument can replace it as the
        /// window title.
        /// </summary>
        string buildAppTitle(){
            //// nuovo metodo per la versione
            System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
            System.Diagnostics.FileVersionInfo fvi = System.Diagnostics.FileVersionInfo.GetVersionInfo(assembly.Location);
            string version = fvi.ProductVersion;
            return "calnoRex Cortex Firmware Upgrade - Rev " + version ;
        }
        /// <summary>
        /// Filled from the command line in simplified mode and by device discovery. deviceName
        /// selects the pause window size and enables the run button.
        /// </summary>
        string deviceName="";
        string txtFile = "";
        string filePath="";
        string winTitle="";
        string appTitle="";

        #region constructor
        /// <summary>
        /// Wires the window to the shared UsbManager and state object. When arguments are given, it
        /// then switches to the reduced layout and loads the file at once.
        /// </summary>
        public FirmwareUpgradeView(UsbBurner.Utils.UsbManager usbManager)
        {
            InitializeComponent();
            // The state starts IDLE, so a firmwareUpgradeChunk pass queued now would only reset
            // the progress bar.
            _fuState = new UsbBurner.Utils.FirmwareUpgradeState();
            _fuState.FuState = UsbBurner.Utils.FirmwareUpgradeState.FUState.IDLE;

            _usbManager = usbManager;
            _usbManager.fuState = _fuState;

            appTitle = buildAppTitle();
            this.Title = appTitle;

            // File browsing waits for a device; usbManager_OnSpecifiedDeviceFound enables it.
            openButton.IsEnabled = false;
            devInfoListBox.Items.Add(_DEV_NOT_DETECTED);
            _usbManager.OnSpecifiedDeviceFound += new UsbBurner.Utils.UsbManager.ChangedEventHandler(usbManager_OnSpecifiedDeviceFound);
            _usbManager.OnDeviceRemoved += new UsbBurner.Utils.UsbManager.ChangedEventHandler(usbManager_OnDeviceRemoved);
            _usbManager.OnDeviceArrived += new UsbBurner.Utils.UsbManager.ChangedEventHandler(usbManager_OnDeviceArrived);
            _usbManager.OnStatusRecieved += new UsbBurner.Utils.UsbManager.StatusRecievedHandler(usbManager_OnStatusRecieved);

            _fuState.OnFuState += new UsbBurner.Utils.FirmwareUpgradeState.FuStateHandler(OnFuState);

            exitButton.Visibility = System.Windows.Visibility.Hidden;

            // Simplified mode: any command-line argument hides the manual controls and turns
            // programButton into a single start button placed beside a visible exit button.
            if (App.Args.Length>0) 
            {
                image1.Visibility = System.Windows.Visibility.Hidden;
                openButton.Visibility = System.Windows.Visibility.Hidden;
                verifyButton.Visibility = System.Windows.Visibility.Hidden;
                runApplicationButton.Visibility = System.Windows.Visibility.Hidden;
                getStatusButton.Visibility = System.Windows.Visibility.Hidden;
                abortButton.Visibility = System.Windows.Visibility.Hidden;
               
                programButton.IsEnabled = true;
                programButton.Height = 42;
                programButton.Width = 162;
                programButton.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                programButton.VerticalAlignment = VerticalAlignment.Top;
                programButton.Margin = new Thickness(163, 180, 0, 0);
                programButton.Content = "START UPDATE";
                // Left disabled here. openProgramFile just below enables it on a successful load,
                // and device discovery enables it again in simplified mode.
                programButton.IsEnabled = false;
                programButton.FontFamily = new FontFamily("Tahoma");
                programButton.FontSize = 14;
                programButton.FontWeight = FontWeights.Bold  ;


                exitButton.Visibility = System.Windows.Visibility.Visible;
                exitButton.Height = 42;
                exitButton.Width = 162;
                exitButton.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                exitButton.VerticalAlignment = VerticalAlignment.Top;
                exitButton.Margin = new Thickness(331, 180, 0, 0);

                devInfoListBox.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                devInfoListBox.VerticalAlignment = VerticalAlignment.Top;
                devInfoListBox.Margin = new Thickness(12, 46, 0, 0);

                devInfoListBox.FontFamily = new FontFamily("Tahoma");
                devInfoListBox.Foreground = new SolidColorBrush(Colors.DimGray);
                devInfoListBox.FontWeight = FontWeights.Bold;
                devInfoListBox.FontSize = 11;

                pb_firmwareUpgrade.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                pb_firmwareUpgrade.Margin = new Thickness(12, 155, 6, 0);

                fileNameLabel.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                fileNameLabel.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                fileNameLabel.Margin = new Thickness(9, 5, 0, 0);
                fileNameLabel.FontFamily = new FontFamily("Tahoma");
                fileNameLabel.Foreground = new SolidColorBrush(Colors.DimGray);
                fileNameLabel.FontWeight = FontWeights.Bold;
                fileNameLabel.FontSize = 11;

                fileNameValueLabel.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                fileNameValueLabel.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                fileNameValueLabel.Margin = new Thickness(85, 5, 0, 0);
                fileNameValueLabel.FontFamily = new FontFamily("Tahoma");
                fileNameValueLabel.Foreground = new SolidColorBrush(Colors.DimGray);
                fileNameValueLabel.FontWeight = FontWeights.Bold;
                fileNameValueLabel.FontSize = 11;

                mainGrid.Height = 230;
                mainGrid.Width = 499;
                this.Height = 273;
                this.Width = 520;
                this.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFF2F2F2"));

                // Argument 0 is the program file and argument 2 the window title. For example,
                // three arguments make Args[2] the title, while one or two keep appTitle.
                filePath = App.Args[0];
                winTitle = App.Args.Length > 2 ? App.Args[2] : appTitle;
                // The notes file is read only when exactly five arguments are given; with four or
                // six arguments it is ignored.
                if (App.Args.Length == 5)
                {
                    txtFile = App.Args[4];
                }
                this.Title = winTitle;

                // On success the label shows only the file name, replacing the full path that
                // openProgramFile stored. On failure the label is left as it was and no message is
                // shown.
                if (openProgramFile(filePath))
                {
                    fileNameValueLabel.Content = filterSingleFileName(filePath);
                }


            }
        }
        #endregion

        #region private methods
        /// <summary>
        /// Returns the part after the last directory separator; for example, C:\fw\app.bin gives
        /// app.bin.
        /// </summary>
        private string filterSingleFileName(string filePath)
        {

            return System.IO.Path.GetFileName(filePath);

        }
        /// <summary>
        /// Decodes the status report in _data into two list lines. Bytes 4–19 hold the bootloader
        /// version and 20–35 its date; bytes 36–51 hold the application version and 52–63 its date,
        /// which is 12 bytes rather than 16.
        /// </summary>
        void OnStatusRecieved() 
        {
            string _blVerString, _appVerString,_blVerDate,_appVerDate;
            _blVerString = _appVerString = _blVerDate = _appVerDate = "";

            // Zero bytes are skipped rather than ending the text, so characters after a zero
            // padding byte are still appended. Bytes 0 to 3 are not read.
            for (int i = 4; i < 20; i++)
            {
                if (_data[i] != 0)
                {
                    // Each byte is decoded on its own with ASCII, so values above 127 become '?'.
                    _blVerString += System.Text.Encoding.ASCII.GetString(new byte[] { _data[i] });
                }
            }
            for (int i = 20; i < 36; i++)
            {
                if (_data[i] != 0)
                {
                    _blVerDate += System.Text.Encoding.ASCII.GetString(new byte[] { _data[i] });
                }
            }
            for (int i = 36; i < 52; i++)
            {
                if (_data[i] != 0)
                {
                    _appVerString += System.Text.Encoding.ASCII.GetString(new byte[] { _data[i] });
                }
            }
            for (int i = 52; i < 64; i++)
            {
                if (_data[i] != 0)
                {
                    _appVerDate += System.Text.Encoding.ASCII.GetString(new byte[] { _data[i] });
                }

            }

            devInfoListBox.Items.Add("Bootloader: "+_blVerString + " " + _blVerDate);
            devInfoListBox.Items.Add("Application: "+_appVerString + " " + _appVerDate);
        }
        /// <summary>
        /// Stores the report and defers decoding to the window's dispatcher at SystemIdle priority.
        /// If another report replaces _data before the queued call runs, that call decodes the
        /// newer buffer.
        /// </summary>
        private void usbManager_OnStatusRecieved(byte[] data)
        {
            _data = data;
            this.Dispatcher.BeginInvoke
                (System.Windows.Threading.DispatcherPriority.SystemIdle, (Delegate)(new statusRecievedDelegate(OnStatusRecieved)));
        }
        void OnFuState(UsbBurner.Utils.FirmwareUpgradeState.FUState state)
        {


        }
        /// <summary>
        /// Writes one entry: time and date, a marker line, the message, then a dashed separator.
        /// </summary>
        static void log(string logMessage, System.IO.TextWriter w)
        {
            w.WriteLine("{0} {1}", System.DateTime.Now.ToLongTimeString(), System.DateTime.Now.ToShortDateString());
            w.WriteLine("  :");
            w.WriteLine("  :{0}", logMessage);
            w.WriteLine("-------------------------------");
        }
        /// <summary>
        /// handles device arrive event
        /// </summary>
        void usbManager_OnDeviceArrived(object sender, EventArgs e)
        {
            // Any arriving device is first listed as not recognized until
            // usbManager_OnSpecifiedDeviceFound clears the list. Clearing the file name label is
            // what lets the simplified-mode check in that handler pass after a start-up load.
            devInfoListBox.Items.Clear();
            devInfoListBox.Items.Add(_DEV_NOT_RECOGNIZED);
            openButton.IsEnabled = false;
            fileNameValueLabel.Content = "";
        }
        /// <summary>
        /// handles device found event
        /// </summary>
        void usbManager_OnSpecifiedDeviceFound(object sender, EventArgs e)
        {
            // sender must be the UsbHidPort, and its DeviceFound index picks the display name. An
            // index outside 0 to 8 keeps the previous deviceName, because the switch has no
            // default.
            int dev = (sender as UsbLibrary.UsbHidPort).DeviceFound;

            switch (dev)
            {
                case 0: deviceName = "RPS10";
                    break;
                case 1: deviceName = "AC26N";
                    break;
                case 3: deviceName = "DVA T8";
                    break;
                case 2: deviceName = "DRK20M";
                    break;
                case 4: deviceName = "DIGIPRO 9 6S4 PRE SUB";
                    break;
                case 5: deviceName = "M2M DIGIPRO 4S2";
                    break;
                case 6: deviceName = "READY4";
                    break;
                case 7: deviceName = "DIGIPRO G3 PRE SPEAKER LCD";
                    break;
                case 8: deviceName = "DIGIPRO G3 PRE SYSTEM LCD";
                    break;
            }

            // The list is rebuilt with the attached line first, which openProgramFile keeps when
            // it trims the list.
            devInfoListBox.Items.Clear();
            devInfoListBox.Items.Add(_DEV_ATTACHED + ": " + deviceName);
            
            // Auto-enabling and the optional notes file apply only in simplified mode, only
            // while no file name is displayed, and only when the startup load gave packets.
            if (App.Args.Length > 0 && string.IsNullOrEmpty((String)fileNameValueLabel.Content) && _hf.EncryptedDataList.Count > 0)
            {
                programButton.IsEnabled = true;
                if (txtFile != "")
                {
                    // The notes file named by argument 4 is shown before the start button can be
                    // used.
                    string s = System.IO.File.ReadAllText(txtFile);
                    MessageBox.Show(s, winTitle,MessageBoxButton.OK);
                }
            }
            // Browsing and status are available for any found device, but the run command only for
            // the name mapped from index 1.
            openButton.IsEnabled = true;
            getStatusButton.IsEnabled = true;

            if (deviceName == "AC26N")                
                runApplicationButton.IsEnabled = true;
            else
                runApplicationButton.IsEnabled = false;
        }
        /// <summary>
        /// handles device remove event
        /// </summary>
        void usbManager_OnDeviceRemoved(object sender, EventArgs e)
        {
            // Removal disables the device commands and clears the file name, like the arrival
            // handler.
            devInfoListBox.Items.Clear();
            devInfoListBox.Items.Add(_DEV_REMOVED);
            openButton.IsEnabled = false;
            getStatusButton.IsEnabled = false;
            runApplicationButton.IsEnabled = false;
            fileNameValueLabel.Content = "";
        }
        /// <summary>
        /// loads the program file for programming/verifying the device
        /// </summary>
        bool openProgramFile(string fileName)
        {
            // Any exception during loading, including from LoadBin, returns false. At that point
            // programButton and verifyButton are left disabled and the old list lines are already
            // removed.
            try
            {
                //delete 'device attached' and 'pointed file'
                while (this.devInfoListBox.Items.Count > 1)
                {
                    // Removes entries from the end until one is left, keeping the first line that
                    // the device handlers write.
                    devInfoListBox.Items.RemoveAt(devInfoListBox.Items.Count-1);
                }
                // In simplified mode the label is not cleared here, so its earlier content stays
                // until a successful load overwrites it.
                if (App.Args.Length == 0) fileNameValueLabel.Content = "";
                programButton.IsEnabled = false;
                verifyButton.IsEnabled = false;
                // Set before the load, so every later state step uses the AC26NFILE report layout.
                _fileKind = EFileKind.AC26NFILE;
                _hf = new UsbBurner.Utils.HexFile();
                _hf.LoadBin(fileName);

                // The progress maximum equals the packet count, matching the _iCurPacket value
                // shown when a run ends.
                pb_firmwareUpgrade.Maximum = _hf.EncryptedDataList.Count;

                devInfoListBox.Items.Add("Program/Verify File Loaded");
                fileNameValueLabel.Content = fileName;
                programButton.IsEnabled = true;
                verifyButton.IsEnabled = true;
            }
            catch
            {
                return false;
            }
            return true;
        }
        #endregion
        #region event handlers
        /// <summary>
        /// browses the file
        /// </summary>
        private void openButton_Click(object sender, RoutedEventArgs e)
        {
            // Configure open file dialog box
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            // Show open file dialog box
            Nullable<bool> result = dlg.ShowDialog();

            // Process open file dialog box results
            if (result == true)
            {
                // The return value is ignored. A failed load shows nothing but leaves program and
                // verify disabled.
                openProgramFile(dlg.FileName);
            }
        }
        /// <summary>
        /// programs/verifies the device
        /// </summary>
        private void programVerifyDevice()
        {
            // Restarts at packet 0 and reallocates the 59-byte buffer, which runApplication or
            // getStatus may have replaced with a 2-byte one; the start report fills it up to index
            // 9. The caller must set the state before calling.
            _iCurPacket=0;
            _dataBuffer = new byte[59];
            _dataBufferCrypted0 = new byte[56];
            _dataBufferCrypted1 = new byte[56];

            this.Dispatcher.BeginInvoke
                (System.Windows.Threading.DispatcherPriority.SystemIdle, (Delegate)(new firmwareUpgradeChunkDelegate(firmwareUpgradeChunk)));
        }
        /// <summary>
        /// manages chunks of firmware update
        /// </summary>
        void firmwareUpgradeChunk()
        {
            bool _ack = _usbManager.Ack;
            // A window that is not Visible overrides any state with ABORT before the switch runs.
            if (this.Visibility != Visibility.Visible)
            {
                _fuState.FuState = UsbBurner.Utils.FirmwareUpgradeState.FUState.ABORT;
                Console.WriteLine("STATE abort");
            }
            // The progress bar shows the packets already sent.
            pb_firmwareUpgrade.Value = _iCurPacket;

            switch (_fuState.FuState)
            {
                // Both one-shot commands send the 2-byte report prepared by runApplication or
                // getStatus, then go IDLE. The re-queued pass then finds IDLE and the loop stops.
                case UsbBurner.Utils.FirmwareUpgradeState.FUState.RUN_APPLICATION:
                case UsbBurner.Utils.FirmwareUpgradeState.FUState.GET_STATUS:
                    _usbManager.SendData(_dataBuffer, 2, _target);
                    _fuState.FuState = UsbBurner.Utils.FirmwareUpgradeState.FUState.IDLE;
                    Console.WriteLine("STATE idle0");
                    this.Dispatcher.BeginInvoke
                        (System.Windows.Threading.DispatcherPriority.SystemIdle, (Delegate)(new firmwareUpgradeChunkDelegate(firmwareUpgradeChunk)));


                    break;
                case UsbBurner.Utils.FirmwareUpgradeState.FUState.PROGRAM_START:
                case UsbBurner.Utils.FirmwareUpgradeState.FUState.VERIFY_START:

                    pb_firmwareUpgrade.IsIndeterminate = false;
                    Console.WriteLine("STATE wait0");
                    sendPackets = 0;
                    _dataBuffer[0] = 0x03;         // select report ID
                    // Only AC26NFILE moves the state on, to WAITERASE or WAITVERIFYERASE. Those
                    // states re-queue without sending until the state changes.
                    switch (_fileKind)
                    {
                        case EFileKind.RXFILE:                            _dataBuffer[1] = _RXFILE_VALUE;
                            break;
                        case EFileKind.TXFILE:                            _dataBuffer[1] = _TXFILE_VALUE;
                            break;
                        case EFileKind.RPS10FILE:                            _dataBuffer[1] = _RPS10FILE_VALUE;
                            break;
                        case EFileKind.AC26NFILE:
                            switch (_fuState.FuState)
                            {
                                case UsbBurner.Utils.FirmwareUpgradeState.FUState.PROGRAM_START:                                    _dataBuffer[1] = _AC26N_START_TRANSFER;
                                    devInfoListBox.Items.Add("Programming Started");
                                    _fuState.FuState = UsbBurner.Utils.FirmwareUpgradeState.FUState.WAITERASE;
                                    break;
                                case UsbBurner.Utils.FirmwareUpgradeState.FUState.VERIFY_START:                                    _dataBuffer[1] = _AC26N_VERIFY_START_TRANSFER;
                                    devInfoListBox.Items.Add("Verify Started");
                                    _fuState.FuState = UsbBurner.Utils.FirmwareUpgradeState.FUState.WAITVERIFYERASE;
                                    break;
                            }
                            break;
                    }
                    //to disable the button while programming/verify
                    openButton.IsEnabled = false;

                    // Start report layout: bytes 2–5 take the first four bytes of
                    // BitConverter.GetBytes(ByteCount) and bytes 6–9 the packet count. Both are in
                    // machine byte order, which is little-endian on usual Windows hardware; for
                    // example, 300 packets give 2C 01 00 00.
                    byte[] returnArray = new byte[4];
                    returnArray = BitConverter.GetBytes(_hf.ByteCount);
                    _dataBuffer[2] = returnArray[0];
                    _dataBuffer[3] = returnArray[1];
                    _dataBuffer[4] = returnArray[2];
                    _dataBuffer[5] = returnArray[3];
                    returnArray = BitConverter.GetBytes(_hf.EncryptedDataList.Count);
                    _dataBuffer[6] = returnArray[0];
                    _dataBuffer[7] = returnArray[1];
                    _dataBuffer[8] = returnArray[2];
                    _dataBuffer[9] = returnArray[3];

                    // Ten bytes go out: report ID, command and the two counts.
                    _usbManager.SendData(_dataBuffer, 10, _target);

                    // After button1_Click the loop stops here, leaving the state at WAITERASE or
                    // WAITVERIFYERASE with no pass queued. The flag is cleared either way.
                    if (!_inviaStartDownload)
                        this.Dispatcher.BeginInvoke
                            (System.Windows.Threading.DispatcherPriority.SystemIdle, (Delegate)(new firmwareUpgradeChunkDelegate(firmwareUpgradeChunk)));
                    _inviaStartDownload = false;
                    break;
                case UsbBurner.Utils.FirmwareUpgradeState.FUState.WAITERASE:
                case UsbBurner.Utils.FirmwareUpgradeState.FUState.WAITVERIFYERASE:
                    // Erase wait: nothing is sent, and the pass is re-queued while the state stays
                    // unchanged.
                    this.Dispatcher.BeginInvoke
                        (System.Windows.Threading.DispatcherPriority.SystemIdle, (Delegate)(new firmwareUpgradeChunkDelegate(firmwareUpgradeChunk)));
                    break;

                case UsbBurner.Utils.FirmwareUpgradeState.FUState.PROGRAM:
                case UsbBurner.Utils.FirmwareUpgradeState.FUState.VERIFY:
                    // TXFILE counts PacketList entries; every other kind counts EncryptedDataList
                    // entries.
                    int pktLen = 0;
                    switch (_fileKind)
                    {
                        case EFileKind.TXFILE:
                            pktLen = _hf.PacketList.Count;
                            break;
                        case EFileKind.RXFILE:
                        case EFileKind.RPS10FILE:
                        case EFileKind.AC26NFILE:
                            pktLen = _hf.EncryptedDataList.Count;
                            break;
                    }
                    // All packets are sent, so the state moves to PROGRAM_DONE or VERIFY_DONE,
                    // success is reported, and the next pass sends the end command.
                    if (_iCurPacket == pktLen)
                    {
                        string logLine, listLine, message, caption;
                        logLine = listLine = message = caption = "";
                        switch (_fuState.FuState)
                        {
                            case UsbBurner.Utils.FirmwareUpgradeState.FUState.PROGRAM:
                                _fuState.FuState = UsbBurner.Utils.FirmwareUpgradeState.FUState.PROGRAM_DONE;
                                logLine = "STATE program done";
                                listLine = "Programming Completed";
                                message = "Device Successfully Programmed";
                                break;
                            case UsbBurner.Utils.FirmwareUpgradeState.FUState.VERIFY:
                                _fuState.FuState = UsbBurner.Utils.FirmwareUpgradeState.FUState.VERIFY_DONE;
                                logLine = "STATE verify done";
                                listLine = "Verify Completed";
                                message = "Device Successfully Verified";
                                break;
                        }

                        // messaggio finale alla fine di un programma
                        if (App.Args.Length > 0) caption = winTitle;
                        else caption = appTitle;

                        Console.WriteLine(logLine);
                        devInfoListBox.Items.Add(listLine);

                        // MessageBox.Show blocks this pass, so the pass that sends the end command
                        // is queued only after the user closes the box.
                        MessageBox.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        this.Dispatcher.BeginInvoke
                            (System.Windows.Threading.DispatcherPriority.SystemIdle, (Delegate)(new firmwareUpgradeChunkDelegate(firmwareUpgradeChunk)));
                        break;
                    }
                    else
                    {
                        pb_firmwareUpgrade.IsIndeterminate = false;
                        Console.WriteLine("STATE wait1");
                        byte[] buff = null;
                        int l = 0;
                        byte tgt = 0;
                        switch (_fileKind)
                        {
                            case EFileKind.RXFILE:
                                // RXFILE and RPS10FILE send the stored packet unchanged, at its
                                // own length.
                                buff = _hf.EncryptedDataList[_iCurPacket];
                                l = _hf.EncryptedDataList[_iCurPacket].Length;
                                tgt = _target;
                                _iCurPacket++;
                                break;
                            case EFileKind.RPS10FILE:
                                buff = _hf.EncryptedDataList[_iCurPacket];
                                l = _hf.EncryptedDataList[_iCurPacket].Length;
                                tgt = _target;
                                _iCurPacket++;
                                break;
                            case EFileKind.AC26NFILE:
                                // For AC26NFILE, _dataBuffer is pointed at the stored packet, so
                                // the report ID and data command are written into the loaded data
                                // itself and the 59-byte buffer is dropped. A later verify run
                                // overwrites byte 1 again.
                                _dataBuffer = _hf.EncryptedDataList[_iCurPacket];
                                _dataBuffer[0] = 0x03;         // select report ID
                                switch (_fuState.FuState)
                                {
                                    case UsbBurner.Utils.FirmwareUpgradeState.FUState.PROGRAM:
                                        _dataBuffer[1] = _AC26N_DATA_TRANSFER;
                                        break;
                                    case UsbBurner.Utils.FirmwareUpgradeState.FUState.VERIFY:
                                        _dataBuffer[1] = _AC26N_VERIFY_DATA_TRANSFER;
                                        break;
                                }
                                buff = _dataBuffer;

                                l = _hf.EncryptedDataList[_iCurPacket].Length;
                                tgt = _target;
                                _iCurPacket++;
                                break;
                            case EFileKind.TXFILE:
                                _dataBuffer[0] = 0x03;         // select report ID
                                _dataBuffer[1] = 1;
                                // ToBuffer fills the buffer from index 2. C# evaluates arguments
                                // left to right, so the third argument is the index after the
                                // increment; for example, it is 1 for packet 0.
                                l = _hf.PacketList[_iCurPacket++].ToBuffer(ref _dataBuffer, 2, _iCurPacket);
                                buff = _dataBuffer;
                                tgt = _target;
                                break;
                        }

                        sendPackets++;
                        int prog;
                        // Window size: _progPackets for the first window after button2_Click,
                        // otherwise 60 for the names mapped from indexes 4 and 5 and 200 for all
                        // others.
                        if (_inviaPacchettiProg)
                            prog = _progPackets;
                        else
                            switch (deviceName)
                            {
                                case "M2M DIGIPRO 4S2":
                                    prog = 60;
                                    break;
                                case "DIGIPRO 9 6S4 PRE SUB":
                                    prog = 60;
                                    break;
                                default:
                                    prog = 200;
                                    break;

                            }
                        // When the window fills, the state switches to a WAIT state before this
                        // packet is sent. With a size of 200, the 200th packet still goes out and
                        // the next pass only waits. A non-positive _progPackets is never matched,
                        // since the counter is at least 1 here.
                        if (sendPackets == prog)
                        {
                            sendPackets = 0;
                            switch (_fuState.FuState)
                            {
                                case UsbBurner.Utils.FirmwareUpgradeState.FUState.PROGRAM:
                                    _fuState.FuState = UsbBurner.Utils.FirmwareUpgradeState.FUState.WAITPROG;
                                    break;
                                case UsbBurner.Utils.FirmwareUpgradeState.FUState.VERIFY:
                                    _fuState.FuState = UsbBurner.Utils.FirmwareUpgradeState.FUState.WAITVERIFY;
                                    break;
                            }
                            _inviaPacchettiProg = false;
                        }
                        // Sends the buffer with its byte count; for AC26NFILE the count is the
                        // stored packet's full length.
                        _usbManager.SendData(buff, l, tgt);

                        this.Dispatcher.BeginInvoke
                            (System.Windows.Threading.DispatcherPriority.SystemIdle, (Delegate)(new firmwareUpgradeChunkDelegate(firmwareUpgradeChunk)));
                        break;
                    }
                // Pause after a full window: the pass re-queues without sending while the state
                // stays WAITPROG or WAITVERIFY. abortButton_Click or a hidden window ends the wait
                // through ABORT.
                case UsbBurner.Utils.FirmwareUpgradeState.FUState.WAITPROG:
                case UsbBurner.Utils.FirmwareUpgradeState.FUState.WAITVERIFY:
                    this.Dispatcher.BeginInvoke
                        (System.Windows.Threading.DispatcherPriority.SystemIdle, (Delegate)(new firmwareUpgradeChunkDelegate(firmwareUpgradeChunk)));
                    break;
                case UsbBurner.Utils.FirmwareUpgradeState.FUState.ABORT:
                    // Abort re-enables the three buttons and goes IDLE. The packet index is kept,
                    // but the next program or verify restarts at 0 in programVerifyDevice.
                    openButton.IsEnabled = true;
                    programButton.IsEnabled = true;
                    verifyButton.IsEnabled = true;
                    _fuState.FuState = UsbBurner.Utils.FirmwareUpgradeState.FUState.IDLE;
                    Console.WriteLine("STATE idle0");


                    this.Dispatcher.BeginInvoke
                        (System.Windows.Threading.DispatcherPriority.SystemIdle, (Delegate)(new firmwareUpgradeChunkDelegate(firmwareUpgradeChunk)));
                    break;
                // Verify failure returns to IDLE with the buttons enabled. The caption is always
                // appTitle, even in simplified mode, unlike the success path.
                case UsbBurner.Utils.FirmwareUpgradeState.FUState.VERIFY_ERROR:
                    _fuState.FuState = UsbBurner.Utils.FirmwareUpgradeState.FUState.IDLE;
                    Console.WriteLine("STATE idle0");
                    devInfoListBox.Items.Add("Verify not Completed");
                    openButton.IsEnabled = true;
                    programButton.IsEnabled = true;
                    verifyButton.IsEnabled = true;
                    MessageBox.Show("Device not Successfully Verified", appTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    this.Dispatcher.BeginInvoke
                        (System.Windows.Threading.DispatcherPriority.SystemIdle, (Delegate)(new firmwareUpgradeChunkDelegate(firmwareUpgradeChunk)));
                    break;
                case UsbBurner.Utils.FirmwareUpgradeState.FUState.PROGRAM_DONE:
                case UsbBurner.Utils.FirmwareUpgradeState.FUState.VERIFY_DONE:
                    // End report of two bytes: report ID and end command. For AC26NFILE,
                    // _dataBuffer is the last packet array at this point, so those two bytes are
                    // written into it.
                    _dataBuffer[0] = 0x03;
                    switch (_fileKind)
                    {
                        case EFileKind.TXFILE:
                            _dataBuffer[1] = 2;
                            break;
                        case EFileKind.RXFILE:
                            _dataBuffer[1] = 2;
                            break;
                        case EFileKind.RPS10FILE:
                            _dataBuffer[1] = 2;
                            break;
                        case EFileKind.AC26NFILE:
                            switch (_fuState.FuState)
                            {
                                case UsbBurner.Utils.FirmwareUpgradeState.FUState.PROGRAM_DONE:                                    _dataBuffer[1] = _AC26N_END_TRANSFER;
                                    break;
                                case UsbBurner.Utils.FirmwareUpgradeState.FUState.VERIFY_DONE:                                    _dataBuffer[1] = _AC26N_VERIFY_END_TRANSFER;
                                    break;
                            }

                            break;
                    }
                    //to enable the button when programming/verify is finished
                    openButton.IsEnabled = true;
                    programButton.IsEnabled = true;
                    verifyButton.IsEnabled = true;

                    // Captured before the reset to IDLE, because after that the state no longer
                    // tells a program run from a verify run.
                    bool programmed = _fuState.FuState == UsbBurner.Utils.FirmwareUpgradeState.FUState.PROGRAM_DONE;
                    _fuState.FuState = UsbBurner.Utils.FirmwareUpgradeState.FUState.IDLE;
                    Console.WriteLine("STATE idle1");
                    // The end report is sent before any dialog opens or the window closes.
                    _usbManager.SendData(_dataBuffer, 2, _target);

                    // After a successful programming the steps that complete the update are shown,
                    // modal, so that the simplified mode's Close below does not close them too.
                    if (programmed)
                    {
                        ConnectView connectView = new ConnectView();
                        connectView.Owner = this;
                        connectView.ShowDialog();
                    }

                    // In simplified mode the window closes once the end command is queued.
                    if (App.Args.Length > 0)
                    {
                        Close();
                    }
                    
                    // The re-queued pass finds IDLE and resets the progress bar, ending the loop.
                    this.Dispatcher.BeginInvoke
                        (System.Windows.Threading.DispatcherPriority.SystemIdle, (Delegate)(new firmwareUpgradeChunkDelegate(firmwareUpgradeChunk)));
                    break;
                // IDLE queues nothing, so the loop stops until a command queues a new pass.
                case UsbBurner.Utils.FirmwareUpgradeState.FUState.IDLE:
                    pb_firmwareUpgrade.IsIndeterminate = false;
                    pb_firmwareUpgrade.Value = 0;
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Mirrors the sender's enabled state onto fileNameLabel. Disabling the sender also
        /// disables programButton and verifyButton, while enabling it leaves them as they are.
        /// </summary>
        private void openButton_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            fileNameLabel.IsEnabled = (sender as Button).IsEnabled;
            if (!(sender as Button).IsEnabled)
            {
                programButton.IsEnabled = (sender as Button).IsEnabled;
                verifyButton.IsEnabled = (sender as Button).IsEnabled;
            }
        }
        private void fileNameLabel_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            bool isEnabled = (sender as Label).IsEnabled;
        }
        private void programButton_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            bool isEnabled = (sender as Button).IsEnabled;
        }

        private void programButton_Click(object sender, RoutedEventArgs e)
        {
            // The state must be set before programVerifyDevice queues the first pass.
            _fuState.FuState = UsbBurner.Utils.FirmwareUpgradeState.FUState.PROGRAM_START;
            programVerifyDevice();
        }
        /// <summary>
        /// aborts firmware update operation
        /// </summary>
        private void abortButton_Click(object sender, RoutedEventArgs e)
        {
            // In IDLE the click does nothing, because no pass is queued that could act on ABORT.
            switch (_fuState.FuState)
            {
                case UsbBurner.Utils.FirmwareUpgradeState.FUState.IDLE:
                    break;
                default:
                    _fuState.FuState = UsbBurner.Utils.FirmwareUpgradeState.FUState.ABORT;
                    Console.WriteLine("STATE abort");
                    break;
            }
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            // Sends only the start report: the PROGRAM_START pass sees _inviaStartDownload and
            // does not queue the next pass.
            _inviaStartDownload = true;
            _fuState.FuState = UsbBurner.Utils.FirmwareUpgradeState.FUState.PROGRAM_START;
            programVerifyDevice();
        }

        private void textBox1_TextChanged(object sender, TextChangedEventArgs e)
        {
            
            Int16 packets;
            // A text that does not parse as a 16-bit integer, such as 40000 or an empty box,
            // leaves _progPackets unchanged.
            if (Int16.TryParse(textBox1.Text, out packets))
                _progPackets = packets;
            
        }

        private void button2_Click(object sender, RoutedEventArgs e)
        {
            // Skips the start report and begins sending data packets at once, with the first pause
            // after _progPackets packets.
            _inviaPacchettiProg = true;
            _fuState.FuState = UsbBurner.Utils.FirmwareUpgradeState.FUState.PROGRAM;
            programVerifyDevice();
        }

        private void button3_Click(object sender, RoutedEventArgs e)
        {
            packetsListBox.Items.Clear();
            _receivedByteIndex = 0;
        }

        private void verifyButton_Click(object sender, RoutedEventArgs e)
        {
            _fuState.FuState = UsbBurner.Utils.FirmwareUpgradeState.FUState.VERIFY_START;
            programVerifyDevice();
        }

        private void runApplicationButton_Click(object sender, RoutedEventArgs e)
        {
            runApplication();
        }

        private void runApplication()
        {
            // Prepares the two-byte report that the RUN_APPLICATION step sends, replacing
            // _dataBuffer; programVerifyDevice reallocates the buffer before any later run.
            _dataBuffer = new byte[2];
            _dataBuffer[0] = 0x03;         // select report ID
            _dataBuffer[1] = 0x69;
            _fuState.FuState = UsbBurner.Utils.FirmwareUpgradeState.FUState.RUN_APPLICATION;
            this.Dispatcher.BeginInvoke
                (System.Windows.Threading.DispatcherPriority.SystemIdle, (Delegate)(new firmwareUpgradeChunkDelegate(firmwareUpgradeChunk)));

        }

        private void getStatus()
        {
            // Same pattern as runApplication, with the GET_STATUS state and its own command byte.
            _dataBuffer = new byte[2];
            _dataBuffer[0] = 0x03;         // select report ID
            _dataBuffer[1] = 0xF0;
            _fuState.FuState = UsbBurner.Utils.FirmwareUpgradeState.FUState.GET_STATUS;
            this.Dispatcher.BeginInvoke
                (System.Windows.Threading.DispatcherPriority.SystemIdle, (Delegate)(new firmwareUpgradeChunkDelegate(firmwareUpgradeChunk)));

        }

        private void getStatusButton_Click(object sender, RoutedEventArgs e)
        {
            getStatus();
        }

        private void exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void devInfoListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
    }
}
