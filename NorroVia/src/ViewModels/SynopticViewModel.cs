// This is the main View Model of the Rd-Net application

using Ionic.Zip;                        // DotNetZip
using Microsoft.Win32;                  // OpenFileDialog
using NorroVia.Commands;
using NorroVia.Models;
using NorroVia.Properties;
using NorroVia.Utils;
using NorroVia.Views;
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Resources;
using System.Windows.Threading;
using System.IO.Ports;
using System.Net.NetworkInformation;

namespace NorroVia.ViewModels
{
    /// <summary>
    /// This is the main-synoptic of the application.
    /// Associated with the SynopticView.
    /// This class provides the unified ViewModel of model SynopticModel.
    /// The SynopticModel class is made up of all the models of each synoptic object, and can be derived to devices and controller containers to have a clear separation of access.
    /// This class provides the commands assigned to the buttons and menu.
    /// </summary>
    public partial class SynopticViewModel : ViewModelBase
    {
        /// <summary>
        /// Error max, able to be displayed in single RNET dialog window.
        /// </summary>
        const int MAX_MESSAGE = 12;

        /// <summary>
        /// A small list display some main status errors that are found during the extended status request upon the systems. 
        /// </summary>
        const int EXTENDED_STATUS_MAX_ERRORS = 5;

        DispatcherTimer restoreExecuteTimer;
        DispatcherTimer autoSaveTimer;

        /// <summary>
        /// Static, so the started state and the warning text block are shared by every instance of
        /// this view model, not kept per synoptic.
        /// </summary>
        static bool          autoSaveTimerStarted;
        static TextBlock     multiViewWarnMessage;

        DelegateCommand exitCommand;
        DelegateCommand saveCommand;
        DelegateCommand loadCommand;
        DelegateCommand loadSkinCommand;
        DelegateCommand restoreCommand;
        DelegateCommand quickLoadSkinCommand;
        DelegateCommand openWizard;
        DelegateCommand demoToggleCommand;
        DelegateCommand connectionToggleCommand;
        DelegateCommand reregisterCommand;
        DelegateCommand newSessionCommand;
        DelegateCommand newCommand;
        DelegateCommand configCommand;
        DelegateCommand modeSetSetupCommand;
        DelegateCommand modeSetSoundCheckCommand;
        DelegateCommand aboutCommand;

        DelegateCommand commLogOpenCommand;
        DelegateCommand firmwareUpgradeCommand;
        DelegateCommand commandTestCommand;
        DelegateCommand routerFULoadCommand;
        DelegateCommand synchronizeCommand;
        DelegateCommand deleteSelectionCommand;
        DelegateCommand openCommTestCommand;
        DelegateCommand addObjectShowCommand;
        DelegateCommand openNetConfigCommand;
        DelegateCommand saveAllCommand;
        DelegateCommand algoViewCommand;
        DelegateCommand zoomInCommand;
        DelegateCommand zoomOutCommand;
        DelegateCommand zoomFitCommand;
        DelegateCommand zoom100Command;
        DelegateCommand zoomWinCommand;
        DelegateCommand alignTopCommand;
        DelegateCommand openRouterNetConfigCommand;
        DelegateCommand openFPSViewCommand;
        DelegateCommand saveLogicIdCommand;
        DelegateCommand autoTestCommand;
        DelegateCommand summaryCommand;
        DelegateCommand helpShowCommand;
        DelegateCommand serialSetupShowCommand;
        DelegateCommand debugWindowShowCommand;
        DelegateCommand helpEthConnectionCommand;
        DelegateCommand helpFwReleaseCommand;
        DelegateCommand groupListViewCommand;
        DelegateCommand controllerListViewCommand;
        DelegateCommand algoNewMasterCommand;
        DelegateCommand algoNewCurveCommand;
        DelegateCommand algoNewEqCommand;
        DelegateCommand algoNewTiltCommand;
        /// <summary>
        /// Group commands carry an int parameter supplied by the binding, passed straight to
        /// OpenGroup or DeleteGroup.
        /// </summary>
        DelegateCommand<int> openGroupCommand;
        DelegateCommand<int> deleteGroupCommand;
        DelegateCommand displayONcommand;
        DelegateCommand displayOFFcommand;
        DelegateCommand bypassOverrideEnableCommand;
        DelegateCommand bypassOverrideDisableCommand;
        DelegateCommand logTableViewCommand;
        DelegateCommand logTableEraseCommand;
        DelegateCommand evacErrEnableCommand;
        DelegateCommand evacErrDisableCommand;
        DelegateCommand evacResDebugEnableCommand;
        DelegateCommand evacResDebugDisableCommand;
        DelegateCommand outputWindowShowCommand;
        DelegateCommand quickReferenceCommand;
        DelegateCommand resetOjectsCommand;
        DelegateCommand dvanReferenceCommand;
        DelegateCommand dvanDeviceCommand;
        DelegateCommand dvanInstallationCommand;
        DelegateCommand bugReportingCommand;
        DelegateCommand deviceResetAngle;

        DelegateCommand setupGoCommand;
        DelegateCommand soundCheckGoCommand;
        /// <summary>
        /// Kept apart from the command's own availability: when set, SoundCheckCanExecute returns
        /// false no matter the connection state, and clearing it restores the normal rules.
        /// </summary>
        bool soundCheckGoDisabled;                  // flag used to disable the soundcheck button however, leaving its availibility intact

        DelegateCommand fullScreenCommand;
        DelegateCommand matchedPlusViewShowCommand;
        DelegateCommand quickStartCommand;
        DelegateCommand propertiesOpenCommand;
        DelegateCommand loadBackgroundCommand;
        DelegateCommand arrangeCommand;
        DelegateCommand networkInterfaceShowCommand;
        DelegateCommand passwordRemoveCommand;
        
        DelegateCommand deviceResetCommand;
        DelegateCommand openLoadBackgroundViewCommand;

        DelegateCommand checkUpdatesCommand;
        DelegateCommand logicIdReportCommand;

        DelegateCommand busyAbortCommand;

        DelegateCommand dbModulesFirmwareUpgradeShowViewCommand;
        // new for new view
        DelegateCommand viewPresetShowCommand;

        DelegateCommand evacOnCommand;
        DelegateCommand evacOffCommand;
        DelegateCommand evacReadCommand;
        DelegateCommand evacStoreCommand;

        bool dropShadow;

        #region Properties

        bool logShowDebug;

        bool logShowController;

        bool logShowInfo;

        #region Log Counts

        uint msgCount;

        uint faultCount;

        uint warningCount;

        uint infoCount;

        uint debugCount;

        uint controllerCount;
        #endregion

        // this is the collection of log messages
        CollectionViewSource cvMessages;

        SynopticObjectViewModel current;
        /// <summary>
        /// Both start false.
        /// </summary>
        bool useLogicId = false;
        bool logicIdForceDisable = false;

        Visibility quick1Visibility;
        Visibility quick2Visibility;

        int waitCount;

        /// <summary>
        /// Guards a figure callback value from being overwritten by the timer; the value must be
        /// set before the timer tick that could clobber it.
        /// </summary>
        bool wait;              // This value is used to prevent a figure callback to be overwritten by timer
        /// <summary>
        /// Set when the system changes after the last save.
        /// </summary>
        bool changed;           // the system has been changed since last save

        string title;
        int  synopticNumber;

        /// <summary>
        /// This will prevent entering into multiVewCoordinate while in the init phase (reentrant function). 
        /// </summary>
        bool MultiViewUpdateSuspended;

        /// <summary>
        /// The number of selected objects when the Selection list was last rebuilt.
        /// </summary>
        int selectionCount;

        /// <summary>
        /// copy of the complete list of objects, put aside to be able to reconstruct the moved selection
        /// </summary>
        List<SynopticObjectViewModel> selectionCopy;
        /// <summary>
        /// copy of the complete list of algorithms, put aside to be able to reconstruct the moved selection
        /// </summary>
        List<AlgorithmModel> algoCopyList;

        DiscoveryViewModel discoveryViewModel;

        bool quickStart;
        DispatcherTimer demoTimer;

        private string firmwareUpgradeFileName;

        SynopticObjectViewModel[] fu_selectionCopy;

        /// <summary>
        /// Flag to be set when setup is done. The device may not be configured at this time, meaning that the recfg button is on and the register impossible.
        ///  This flag will give a chance to continue even if recfg is still on.
        /// </summary>
        /// <exclude/>
        public ERegisterForceMode registerForce;

        bool lockedSynoptic;

        Utils.RouterFirmwareUpgrade     rfu;
        DBModulesFirmwareUpgrade  mfu;

        /// <summary>
        /// Storageof the view offset, no matter what it is, and independant of values in the window. 
        /// </summary>
		internal Point viewPoint;

        bool requestMenu;

        bool schedulerActive;

        /// <summary>
        /// This flag is used to activation some routine (ex: check of the wrong clock probability) in the refresh cycle.
        /// </summary>
        bool checkScheduler;

        /// <summary>
        /// Variable saving the maximum refresh time within a full refresh cycle of slave objects. reset at the cycle beginning.
        /// </summary>
		double maxRefresh;

        /// <summary>
        /// This variable is able to influence the timeshift between each slave refresh (usually 10ms each), when device stop responding, spread the refresh frame differently depending on devices quantity to limit usb overload.
        /// </summary>
        public double milliPerSlave;

        DateTime prev;
        SynopticObjectViewModel currentFU;                // device that need FU

        /// <summary>
        /// Reference to the DockedMultiPropertiesView making it accessible to all methods.
        /// </summary>
		private DockedMultiPropertiesView multiSelectionView;

        /// <summary>
        /// protection to avoid too fast wheel evolution (sometime double or triple wheeling events)
        /// </summary>
        int prevWheel;

        bool showLogicId;

        EEditStatus editStatus;

        bool fuResetDone;
        SynopticModel mdl;
        bool udpWatchdog;

        /// <exclude/>
        public bool move;

        /// <returns>True if the button has to be displayed</returns>
        public bool ShowAbortButton
        {
            get { return showAbortButton; }
            // PropertyChanged is raised only when the value actually changes, so bindings are not
            // refreshed for a repeated assignment.
            set { if (value != showAbortButton) { showAbortButton = value; OnPropertyChanged("ShowAbortButton"); } }
        }

        /// <exclude/>
        public string SetupGoTooltip
        {
            get
            {
                // A missing device is checked first so the user is told to connect before anything
                // else; the wording of the other two texts only changes with whether a synoptic is
                // already loaded, matching ScanCanExecute, which needs only DeviceConnected.
                if (!DeviceConnected)
                    return "Connect any device first";
                else if (SynopticDataSource.HasSynoptic)
                    return "Look for connected devices and match";
                else
                    return "Look for connected devices";
            }

        }

        /// <exclude/>
        public string SoundCheckTooltip
        {
            get
            {
                // The order of tests matters: the "Go Online" text is returned only when both
                // conditions hold, so a missing device is reported before a missing matched
                // system. This mirrors the last branch of SoundCheckCanExecute, but does not look
                // at IsConnected or soundCheckGoDisabled, so the text can say "Go Online" while
                // the command is disabled.
                if (DeviceConnected && SynopticDataSource.HasSynoptic)
                    return "Go Online";
                else if (!DeviceConnected)
                    return "Connect any device first";
                else
                    return "You cannot go online without a matched system (Load, Scan, or Auto Ignore)";
            }
        }

        /// <exclude/>
        public string QuickStartTooltip
        {
            get
            {
                // Same test as QuickStartCanExecute on the object count, but without
                // DeviceConnected, so with an empty list and no device the text still reads "Quick
                // Scan and Go" while the command is disabled.
                if (SynopticDataSource.ObjList.Count == 0)
                    return "Quick Scan and Go";
                else
                    return "You can Quickstart only from an empty system";
            }
        }
        #endregion

        #region Commands

        /// <exclude/>
        public ICommand OpenGroupCommand
        {
            // Command properties are created lazily on first read and then reused, so every
            // binding gets the same instance and the same CanExecute predicate.
            get
            {
                if (openGroupCommand == null)
                    openGroupCommand = new DelegateCommand<int>(OpenGroup);
                return openGroupCommand;
            }
        }

        /// <exclude/>
        public ICommand DeleteGroupCommand
        {
            get
            {
                if (deleteGroupCommand == null)
                    deleteGroupCommand = new DelegateCommand<int>(DeleteGroup);
                return deleteGroupCommand;
            }
        }

        /// <exclude/>
        public ICommand BusyAbortCommand
        {
            get
            {
                if (busyAbortCommand == null)
                    busyAbortCommand= new DelegateCommand(BusyAbort);
                return busyAbortCommand;
            }
        }

        /// <exclude/>
        public ICommand AlgoNewMasterCommand
        {
            get
            {
                if (algoNewMasterCommand == null)
                    algoNewMasterCommand = new DelegateCommand(AlgoNewMaster, AlgoNewMasterCanExecute);
                return algoNewMasterCommand;
            }
        }

        /// <exclude/>
        public ICommand AlgoNewCurveCommand
        {
            get
            {
                if (algoNewCurveCommand == null)
                    algoNewCurveCommand = new DelegateCommand(AlgoNewCurve, AlgoNewCurveCanExecute);
                return algoNewCurveCommand;
            }
        }

        /// <exclude/>
        public ICommand AlgoNewTiltCommand
        {
            get
            {
                if (algoNewTiltCommand == null)
                    algoNewTiltCommand = new DelegateCommand(AlgoNewTilt, AlgoNewTiltCanExecute);
                return algoNewTiltCommand;
            }
        }

        /// <exclude/>
        public ICommand AlgoNewEqCommand
        {
            get
            {
                if (algoNewEqCommand == null)
                    algoNewEqCommand = new DelegateCommand(AlgoNewEq, AlgoNewEqCanExecute);
                return algoNewEqCommand;
            }
        }

        /// <summary>
        /// All four "new algorithm" commands share CheckAlgoFilter and differ only by the algorithm
        /// kind passed, so availability for each kind is decided in one place.
        /// </summary>
        bool AlgoNewMasterCanExecute() { return  CheckAlgoFilter(AlgorithmDataSource.EAlgoKind.MASTER); }
        bool AlgoNewCurveCanExecute() { return CheckAlgoFilter(AlgorithmDataSource.EAlgoKind.CURVE); }
        bool AlgoNewTiltCanExecute() { return CheckAlgoFilter(AlgorithmDataSource.EAlgoKind.TILT); }
        bool AlgoNewEqCanExecute() { return CheckAlgoFilter(AlgorithmDataSource.EAlgoKind.EQ); }

        /// <exclude/>
        public ICommand GroupListViewCommand
        {
            get
            {
                if (groupListViewCommand == null)
                    groupListViewCommand = new DelegateCommand(GroupListShow);
                return groupListViewCommand;
            }
        }

        /// <exclude/>
        public ICommand ControllerListViewCommand
        {
            get
            {
                if (controllerListViewCommand == null)
                    controllerListViewCommand = new DelegateCommand(ControllerListShow);
                return controllerListViewCommand;
            }
        }

        /// <exclude/>
        public ICommand HelpEthConnectionCommand
        {
            get
            {
                if (helpEthConnectionCommand == null)
                    helpEthConnectionCommand= new DelegateCommand(HelpEthConnection);
                return helpEthConnectionCommand;
            }
        }

        /// <exclude/>
        public ICommand QuickReferenceCommand
        {
            get
            {
                if (quickReferenceCommand == null)
                    quickReferenceCommand = new DelegateCommand(QuickReference);
                return quickReferenceCommand;
            }
        }

        /// <exclude/>
        public ICommand DVANReferenceCommand
        {
            get
            {
                if (dvanReferenceCommand == null)
                    dvanReferenceCommand = new DelegateCommand(DVANReference);
                return dvanReferenceCommand;
            }
        }

        /// <exclude/>
        public ICommand DVANDeviceCommand
        {
            get
            {
                if (dvanDeviceCommand == null)
                    dvanDeviceCommand = new DelegateCommand(DVANDevice);
                return dvanDeviceCommand;
            }
        }

        /// <exclude/>
        public ICommand DVANInstallationCommand
        {
            get
            {
                if (dvanInstallationCommand == null)
                    dvanInstallationCommand = new DelegateCommand(DVANInstallation);
                return dvanInstallationCommand;
            }
        }

        /// <exclude/>
        public ICommand BugReportingCommand
        {
            get
            {
                if (bugReportingCommand == null)
                    bugReportingCommand = new DelegateCommand(launchBugReporting);
                return bugReportingCommand;
            }
        }

        /// <exclude/>
        public ICommand HelpFwReleaseCommand
        {
            get
            {
                if (helpFwReleaseCommand == null)
                    helpFwReleaseCommand = new DelegateCommand(HelpFwRelease);
                return helpFwReleaseCommand;
            }
        }

        /// <exclude/>
        public ICommand DebugWindowShowCommand
        {
            get
            {
                if (debugWindowShowCommand == null)
                    debugWindowShowCommand = new DelegateCommand(DebugWindowExecuted);
                return debugWindowShowCommand;
            }

        }

        /// <exclude/>
        public ICommand DeviceResetAngle
        {
            get
            {
                if (deviceResetAngle == null)
                    deviceResetAngle = new DelegateCommand(DeviceResetAngleProcedure);
                return deviceResetAngle;
            }
        }

        /// <summary>
        /// Opens a new, modeless debug window on every call; nothing here stops several from being
        /// open at once. It is given the network object held by the application.
        /// </summary>
        void DebugWindowExecuted()
        {
            Window1 w = new Window1();
            w.Network = ((App)Application.Current).GetNetwork();
            w.Show();
        }

        /// <exclude/>
        public ICommand SerialSetupShowCommand
        {
            get
            {
                if (serialSetupShowCommand == null)
                    serialSetupShowCommand = new DelegateCommand(SerialSetupShowExecuted);
                return serialSetupShowCommand;
            }
        }

        /// <exclude/>
        public ICommand DeviceResetCommand
        {
            get
            {
                if (deviceResetCommand == null)
                    deviceResetCommand = new DelegateCommand(DeviceResetExecuted, DeviceResetCanExecute);
                return deviceResetCommand;
            }
        }

        /// <exclude/>
        public ICommand OpenLoadBackgroundViewCommand
        {
            get
            {
                if (openLoadBackgroundViewCommand == null)
                    openLoadBackgroundViewCommand = new DelegateCommand(OpenLoadBackgroundView);
                return openLoadBackgroundViewCommand;
            }
        }

        void OpenLoadBackgroundView()
        {
            bool openViewFound = false;

            // Only one LoadBackgroundView is kept: an already open one is brought back with Show
            // and the loop stops at the first match, so a second instance is never created while
            // one exists.
            foreach (Window w in Application.Current.Windows)
                if (w.GetType() == typeof(LoadBackgroundView))
                {
                    openViewFound = true;
                    w.Show();
                    break;
                }

            // A new window shares this view model as DataContext and is owned by the main window,
            // so it stays above it and closes with it.
            if (!openViewFound)
            {
                LoadBackgroundView win = new LoadBackgroundView();
                win.DataContext = this;
                win.Owner = Application.Current.MainWindow;
                win.Show();
            }
        }

        /// <exclude/>
        bool DeviceResetCanExecute()
        {
            // Reset needs the sound-check online mode and a non-empty selection; with nothing
            // selected there is no device to send the reset to.
            return IsOnlineSoundCheck && Selection.Count != 0;
        }

        /// <exclude/>
        public ICommand CheckUpdatesCommand
        {
            get
            {
                if (checkUpdatesCommand == null)
                    checkUpdatesCommand = new DelegateCommand(CheckUpdates);
                return checkUpdatesCommand;
            }
        }

        /// <exclude/>
        public DispatcherTimer AutoSaveTimer { get { return autoSaveTimer; } }

        /// <exclude/>
        public ICommand LogicIdReportCommand
        {
            get
            {
                if (logicIdReportCommand == null)
                    logicIdReportCommand = new DelegateCommand(LogicIdReport);
                return logicIdReportCommand;
            }
        }

        /// <exclude/>
        public ICommand PasswordRemoveCommand
        {
            get
            {
                if (passwordRemoveCommand == null)
                    passwordRemoveCommand = new DelegateCommand(PasswordRemove);
                return passwordRemoveCommand;
            }
        }

        /// <exclude/>
        public ICommand NetworkInterfaceShowCommand
        {
            get
            {
                if (networkInterfaceShowCommand == null)
                    networkInterfaceShowCommand = new DelegateCommand(NetworkInterfaceShow);
                return networkInterfaceShowCommand;
            }
        }

        /// <exclude/>
        public ICommand LoadBackgroundCommand
        {
            get
            {
                if (loadBackgroundCommand == null)
                    loadBackgroundCommand = new DelegateCommand(LoadBackgroundImage);
                return loadBackgroundCommand;
            }
        }

        /// <exclude/>
        public ICommand PropertiesOpenCommand
        {
            get
            {
                if (propertiesOpenCommand == null)
                    propertiesOpenCommand = new DelegateCommand(MultiSelectionViewOpen);
                return propertiesOpenCommand;
            }
        }

        /// <exclude/>
        public ICommand QuickStartCommand
        {
            get
            {
                if (quickStartCommand == null)
                    quickStartCommand = new DelegateCommand(QuickStart, QuickStartCanExecute);
                return quickStartCommand;
            }
        }

        /// <exclude/>
        bool QuickStartCanExecute()
        {
            // Quick start is allowed only on an empty system (no objects at all) and with at least
            // one device connected; a single object in ObjList is enough to block it.
            return SynopticDataSource.ObjList.Count == 0 && DeviceConnected;
        }

        /// <exclude/>
        public ICommand MatchedPlusViewShowCommand
        {
            get
            {
                if (matchedPlusViewShowCommand == null)
                    matchedPlusViewShowCommand = new DelegateCommand(MatchedPlusViewShow);
                return matchedPlusViewShowCommand;
            }
        }

        /// <exclude/>
        public ICommand SetupGoCommand
        {
            get
            {
                if (setupGoCommand == null)
                    setupGoCommand = new DelegateCommand(SetupGo, ScanCanExecute);
                return setupGoCommand;
            }
        }

        /// <summary>
        /// Scanning needs only a connected device; whether a synoptic is loaded only changes the
        /// tooltip text, not availability.
        /// </summary>
        bool ScanCanExecute()
        {
            return DeviceConnected;
        }

        /// <exclude/>
        public ICommand SoundCheckGoCommand
        {
            get
            {
                if (soundCheckGoCommand == null)
                    soundCheckGoCommand = new DelegateCommand(SoundCheckGo, SoundCheckCanExecute);
                return soundCheckGoCommand;
            }
        }

        /// <exclude/>
        public ICommand FullScreenCommand
        {
            get
            {
                if (fullScreenCommand == null)
                    fullScreenCommand = new DelegateCommand(FullScreenCommandExecute);
                return fullScreenCommand;
            }
        }

        /// <summary>
        /// Three-way rule: a set soundCheckGoDisabled always wins and blocks the button; otherwise
        /// an existing connection is enough, or a connected device together with a loaded synoptic.
        /// The IsConnected branch lets the command stay available while already online even if the
        /// synoptic test would now fail.
        /// </summary>
        bool SoundCheckCanExecute()
        {
            if(soundCheckGoDisabled)
                return false;
            else
                if(IsConnected)
                    return true;
                else if(DeviceConnected && SynopticDataSource.HasSynoptic)
                    return true;
                else
                    return false;
        }

        void NetworkInterfaceShow()
        {
            ((App)Application.Current).Log.Log("Choose the network interface, check 'auto' to let the system choose the best", KindStringPair.EKind.INFO);
            // The interfaces are scanned before the view model is built, so the dialog lists what
            // is present at the moment it opens. ShowDialog blocks until the user closes it.
            NetInterfaceManager.Scan();
            NetInterfacesViewModel netInterfacesVM = new NetInterfacesViewModel();
            NetInterfaceWinView winView = new NetInterfaceWinView();
            winView.DataContext = netInterfacesVM;
            winView.ShowDialog();
        }

        void PasswordRemove()
        {
            ((App)Application.Current).PasswordRemoveMain();
        }

        #endregion
    }
}
