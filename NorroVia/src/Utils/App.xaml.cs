using System;
using System.Collections.Generic;
using System.Windows;
using System.Reflection;
using System.Resources;
using Ionic.Zip;

using NorroVia.Models;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Windows.Controls;
using NorroVia.Utils;
using NorroVia.ViewModels;
using NorroVia.Views;

namespace NorroVia.Utils
{
    internal class AssemblyManager
    {
        private static List<Assembly> assemblyList = new List<Assembly>();
        private static List<string> assemblyNameList = new List<string>();

        public static Assembly GetAssembly(string path)
        {
            int index = assemblyNameList.IndexOf(path);
            if (index >= 0)
            {
                return assemblyList[index];
            }
            else
            {
                Assembly asm = Assembly.LoadFile(path);
                assemblyList.Add(asm);
                assemblyNameList.Add(path);
                return asm;
            }
        }
    }
}

namespace NorroVia
{
    /// <summary>
    /// The program: builds the main objects in the order the code needs them, holds the options
    /// and the use mode, and passes the controller calls on to the synoptic view model.
    /// </summary>
    public partial class App : Application, INotifyPropertyChanged
    {
        public enum EUseMode { SETUP, SOUNDCHECK, CONCERT }

        #region private members
        private const string OptionsFileName = "Options.xml";
        private const string GlobalOptionsFileName = "GlobalOptions.xml";
        private const string RestoreFileName = "restore.rdw";
        private EUseMode mode = EUseMode.SETUP;
        private ControllerViewModel.EState state = ControllerViewModel.EState.IDLE;
        private SubnetModel.EConnectionKind connectionKind;
        private WinUsbManagerModel winUsbManager = new WinUsbManagerModel();
        private int taskCount = -1;
        private int task2Count = -1;
        /// <summary>
        /// The concert-mode password the operator set; null while none is set. Kept in memory only.
        /// </summary>
        private string concertPassword;
        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Start-up

        /// <summary>
        /// The log writes through svm, and the plug-in scan writes to the log, so svm comes
        /// before the log and the log before the scan. The options are read before any view.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            Option = (OptionsModel)LoadOptions(typeof(OptionsModel), OptionsFileName) ?? new OptionsModel();
            Options2 = (Options2Model)LoadOptions(typeof(Options2Model), GlobalOptionsFileName) ?? new Options2Model();

            svm = new SynopticViewModel();
            Log = new LogModel();

            TypeDataSource.FindAssemblies();
            TypeDataSource.LoadFwDb();

            svm.LoadSkin(svm.StartSkin);

            MainWindow = new DBMainView();
            MainWindow.DataContext = svm;
            MainWindow.Show();

            winUsbManager.Start();
            svm.StartUdpWatchdogTask();

            // A workspace given on the command line is opened; otherwise the last session is
            // offered, or the wizard unless the user has hidden it.
            if (e.Args.Length > 0 && File.Exists(e.Args[0]))
                svm.LoadBatch(e.Args[0]);
            else if (svm.IsRestoreFilePresent)
                svm.LoadRestoreLastSessionView();
            else if (!NorroVia.Properties.Settings.Default.WizardHiddenAtStartup)
                svm.LoadWizard();
        }

        /// <summary>
        /// The user settings (skin, toolbars, wizard at start-up) are kept for the next start.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            NorroVia.Properties.Settings.Default.Save();
            base.OnExit(e);
        }

        private static object LoadOptions(Type type, string fileName)
        {
            string path = GetMyDocPath() + Path.DirectorySeparatorChar + fileName;
            if (!File.Exists(path))
                return null;
            try
            {
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    return new DataContractSerializer(type).ReadObject(fs);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static void SaveOptions(object options, string fileName)
        {
            string docPath = GetMyDocPath();
            if (!Directory.Exists(docPath))
                Directory.CreateDirectory(docPath);
            using (FileStream fs = new FileStream(docPath + Path.DirectorySeparatorChar + fileName, FileMode.Create, FileAccess.Write))
            {
                new DataContractSerializer(options.GetType()).WriteObject(fs, options);
            }
        }

        #endregion

        #region Properties

        public SynopticViewModel svm { get; set; }

        public LogModel Log { get; private set; }

        public OptionsModel Option { get; set; }

        public Options2Model Options2 { get; set; }

        /// <summary>
        /// Title of every message box.
        /// </summary>
        public string Name
        {
            get { return "NorroVia"; }
        }

        public EUseMode Mode
        {
            get { return mode; }
            set
            {
                if (value != mode)
                {
                    mode = value;
                    OnPropertyChanged("Mode");
                }
            }
        }

        /// <summary>
        /// The state of the USB router's controller, which the router firmware upgrade drives;
        /// kept here while no router is attached.
        /// </summary>
        public ControllerViewModel.EState State
        {
            get
            {
                ControllerViewModel usb = winUsbManager.ControllerVM;
                return usb != null ? usb.State : state;
            }
            set
            {
                state = value;
                ControllerViewModel usb = winUsbManager.ControllerVM;
                if (usb != null)
                    usb.State = value;
                OnPropertyChanged("State");
            }
        }

        public SubnetModel.EConnectionKind ConnectionKind
        {
            get { return connectionKind; }
            set
            {
                if (value != connectionKind)
                {
                    connectionKind = value;
                    OnPropertyChanged("ConnectionKind");
                }
            }
        }

        /// <summary>
        /// Command queue of the USB router's controller; null while none is attached.
        /// </summary>
        public LimitedQueue<CommandModel> UsbCommandQueue
        {
            get
            {
                ControllerViewModel usb = winUsbManager.ControllerVM;
                return usb != null ? usb.CommandQueue : null;
            }
        }

        public bool IsUsbConnected
        {
            get
            {
                ControllerViewModel usb = winUsbManager.ControllerVM;
                return usb != null && usb.IsUsbDeviceAttached;
            }
        }

        public bool IsUsbC8Connected
        {
            get { return IsUsbConnected && winUsbManager.ControllerVM.IsControl8(); }
        }

        public bool ForceTimeout { get; set; }

        public bool Confirm { get; set; }

        public bool DontUseNumSlaves { get; set; }

        public bool HwFaultCheat { get; set; }

        public bool Cheat { get; set; }

        public bool MacCheat { get; set; }

        public DateTime FirmwareUpgradeTimer { get; private set; }

        public DateTime FirmwareUpgradeTotalTimer { get; private set; }

        /// <summary>
        /// Communication messages shown by CommMsgListView (its DataContext is the App).
        /// </summary>
        public ObservableCollection<CommCommandModel> CommMessageList { get; } = new ObservableCollection<CommCommandModel>();

        #endregion

        #region Paths

        public static string GetMyDocPath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + Path.DirectorySeparatorChar + "NorroVia";
        }

        /// <summary>
        /// The session saved for restore; its .rdw extension gives the zip format.
        /// </summary>
        public static string GetRestoreFilePath()
        {
            return GetMyDocPath() + Path.DirectorySeparatorChar + RestoreFileName;
        }

        #endregion

        #region Tasks and messages

        /// <summary>
        /// Counts a controller's main task; returns its index, which the callers log.
        /// </summary>
        public int AddTask(Task task)
        {
            return System.Threading.Interlocked.Increment(ref taskCount);
        }

        /// <summary>
        /// Counts a read task of a USB or serial link; returns its index, which the callers log.
        /// </summary>
        public int AddTask2(Task task)
        {
            return System.Threading.Interlocked.Increment(ref task2Count);
        }

        public void Message(string msg)
        {
            Log.Log(msg, KindStringPair.EKind.MSG);
        }

        public void Error(string msg)
        {
            Log.Log(msg, KindStringPair.EKind.FAULT);
        }

        /// <summary>
        /// Adds a row for a sent PDU; a bridged PDU is shown by its inner command and target.
        /// Called from the communication threads, so the row is added on the dispatcher.
        /// </summary>
        public void CommMessageAdd(PDU pdu, CommCommandModel.EFlags flags, byte controllerId)
        {
            bool bridged = pdu.command == ApplicationModel.HOST_CMD_BRIDGE;
            CommCommandModel msg = new CommCommandModel(pdu.GetCommand(),
                bridged ? pdu.EmbeddedTargetSubnet : (byte)0,
                bridged ? pdu.EmbeddedTargetSlave : pdu.address,
                flags, controllerId, DateTime.Now.ToString("HH:mm:ss.fff"), bridged,
                pdu.Description, pdu.UserDataLog, pdu.ObjName);
            Dispatcher.BeginInvoke(new Action(() => CommMessageList.Add(msg)));
        }

        public void CommMessageClearList()
        {
            CommMessageList.Clear();
        }

        #endregion

        #region Controllers

        public bool CheckAllCntrollerOnWait()
        {
            return svm.CheckAllCntrollerOnWait();
        }

        public bool CheckAllRS232CntrollerOnWait()
        {
            return svm.CheckAllRS232CntrollerOnWait();
        }

        public bool CheckAllCntrollerOnMatch()
        {
            return svm.CheckAllCntrollerOnMatch();
        }

        public bool CheckAllCntrollerOnMatchGo()
        {
            return svm.CheckAllCntrollerOnMatchGo();
        }

        public ControllerViewModel GetController(byte controllerId)
        {
            return svm.GetController(controllerId);
        }

        /// <summary>
        /// The network of the USB router; null while none is attached.
        /// </summary>
        public SubnetModel GetNetwork()
        {
            return winUsbManager.Network;
        }

        public void UdpRead()
        {
            svm.UdpRead();
        }

        public void SetFirmwareUpgradeDelay(DateTime until)
        {
            FirmwareUpgradeTimer = until;
        }

        public void SetFirmwareUpgradeTotalDelay(DateTime until)
        {
            FirmwareUpgradeTotalTimer = until;
        }

        #endregion

        #region Options

        public void OptionsSave()
        {
            SaveOptions(Option, OptionsFileName);
        }

        public void GlobalOptionsSave()
        {
            SaveOptions(Options2, GlobalOptionsFileName);
        }

        /// <summary>
        /// Opens the options: the global options over Options2, the editing options over Option.
        /// </summary>
        public void Config()
        {
            StackPanel panel = new StackPanel();
            panel.Children.Add(new DBGlobalOptionsView { DataContext = new Options2ViewModel(Options2) });
            panel.Children.Add(new GlobalOptionsView { DataContext = new OptionsViewModel(Option) });
            Window w = new Window();
            w.Title = Name + " - Options";
            w.Icon = svm.AppIconByVersion();
            w.Content = new ScrollViewer { Content = panel };
            w.SizeToContent = SizeToContent.WidthAndHeight;
            w.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            w.Owner = MainWindow;
            w.ShowDialog();
        }

        #endregion

        #region Hidden features

        public void CitOn()
        {
            Cheat = true;
        }

        public void MacOn()
        {
            MacCheat = true;
        }

        #endregion

        #region Concert mode lock

        /// <summary>
        /// Entering concert mode: the operator sets the password that leaving will ask for, unless
        /// one is already set. Returns false when the operator cancels or the two entries differ.
        /// </summary>
        public bool EnterConcertAuthenticate()
        {
            if (concertPassword != null)
                return true;
            string password = AskPassword("Set the password needed to leave concert mode:");
            if (string.IsNullOrEmpty(password))
                return false;
            if (AskPassword("Repeat the password:") != password)
            {
                MessageBox.Show("The passwords do not match.", Name, MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            concertPassword = password;
            return true;
        }

        /// <summary>
        /// Leaving concert mode asks for the password set on entering.
        /// </summary>
        public bool ExitConcertAuthenticate()
        {
            if (concertPassword == null)
                return true;
            return CheckPassword("Password to leave concert mode:");
        }

        /// <summary>
        /// Clears the password after asking for it, so the next entry into concert mode sets a new one.
        /// </summary>
        public void PasswordRemoveMain()
        {
            if (concertPassword == null)
            {
                MessageBox.Show("No password is set.", Name, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            if (CheckPassword("Password to remove:"))
            {
                concertPassword = null;
            }
        }

        private bool CheckPassword(string prompt)
        {
            string password = AskPassword(prompt);
            if (password == null)
                return false;
            if (password == concertPassword)
                return true;
            MessageBox.Show("Wrong password.", Name, MessageBoxButton.OK, MessageBoxImage.Warning);
            return false;
        }

        /// <summary>
        /// Modal password prompt, titled with the program's name unless a title is given; returns
        /// null when cancelled. A maxLength of 0 sets no limit.
        /// </summary>
        public string AskPassword(string prompt, string title = null, int maxLength = 0)
        {
            PasswordBox box = new PasswordBox { Margin = new Thickness(8), MinWidth = 240, MaxLength = maxLength };
            Button ok = new Button { Content = "OK", IsDefault = true, Width = 75, Margin = new Thickness(8) };
            Button cancel = new Button { Content = "Cancel", IsCancel = true, Width = 75, Margin = new Thickness(8) };
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);
            StackPanel panel = new StackPanel();
            panel.Children.Add(new TextBlock { Text = prompt, Margin = new Thickness(8) });
            panel.Children.Add(box);
            panel.Children.Add(buttons);
            Window w = new Window();
            w.Title = title ?? Name;
            w.Content = panel;
            w.SizeToContent = SizeToContent.WidthAndHeight;
            w.ResizeMode = ResizeMode.NoResize;
            w.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            w.Owner = MainWindow;
            ok.Click += (s, e) => w.DialogResult = true;
            w.Loaded += (s, e) => box.Focus();
            return w.ShowDialog() == true ? box.Password : null;
        }

        #endregion
    }
}
