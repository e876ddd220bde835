/*
 * Menu command handlers and bindable properties for the synoptic view model, read and written by
 * WPF bindings. Commands are built on first access and cached, and the evacuation commands pass
 * each request to every controller in DiscoveryVM.ConnectedControllers that has a device attached.
 * Most display options read and write the application's Options2 object directly. The ordering
 * options share one integer bit mask, and selecting one first clears the previous choice through
 * ResetOrderingSubMenu. The log pane is a filtered view whose filter reads the LogShow switches,
 * so each switch refreshes that view; busy state pairs a lock-guarded wait counter with a bounded
 * message list whose add and clear calls are marshalled onto the dispatcher thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using System.Diagnostics;
using System.Configuration;
using Microsoft.Win32;
using NorroVia.Utils;
using NorroVia.Commands;
using NorroVia.Properties;
using NorroVia.Views;
using Xceed.Wpf.AvalonDock.Layout;
using Xceed.Wpf.AvalonDock.Layout.Serialization;
using System.IO;

namespace NorroVia.ViewModels
{
    public partial class SynopticViewModel : ViewModelBase
    {
        #region Commands

        #region FILE_MENU
        /// <summary>
        /// Opens the reference manual PDF from a docs folder beside the running assembly. The path
        /// is turned into a file URI and handed to the Windows shell, which starts the program
        /// registered for that file type. No exception is caught here, so anything Process.Start
        /// throws reaches the caller.
        /// </summary>
        private void DVANReference()
        {
            // Location is the full path of the assembly file, so its directory is the folder that
            // holds the docs subfolder.
            string exeFile = System.Reflection.Assembly.GetExecutingAssembly().Location; ;
            string path = Path.GetDirectoryName(exeFile);
            string DocFileName = "file:///" + path + System.IO.Path.DirectorySeparatorChar + "docs" + System.IO.Path.DirectorySeparatorChar
              + "DVA Network Reference Manual.pdf";

            // UseShellExecute has to be true so the document opens in its associated program;
            // without it, Process.Start would try to run the path as an executable.
            Process.Start(new ProcessStartInfo(DocFileName) { UseShellExecute = true });
        }
        /// <summary>
        /// Same steps as DVANReference, but for the installation guide PDF in the same docs folder.
        /// </summary>
        private void DVANInstallation()
        {
            string exeFile = System.Reflection.Assembly.GetExecutingAssembly().Location; ;
            string path = Path.GetDirectoryName(exeFile);
            string DocFileName = "file:///" + path + System.IO.Path.DirectorySeparatorChar + "docs" + System.IO.Path.DirectorySeparatorChar
              + "DVA Network Installation Guide.pdf";

            Process.Start(new ProcessStartInfo(DocFileName) { UseShellExecute = true });
        }
        /// <summary>
        /// Same steps again for the device plugin PDF. The three methods differ only in the file
        /// name, so a renamed document needs its name changed here.
        /// </summary>
        private void DVANDevice()
        {
            string exeFile = System.Reflection.Assembly.GetExecutingAssembly().Location; ;
            string path = Path.GetDirectoryName(exeFile);
            string DocFileName = "file:///" + path + System.IO.Path.DirectorySeparatorChar + "docs" + System.IO.Path.DirectorySeparatorChar
              + "DVA Network Device Plugin.pdf";

            Process.Start(new ProcessStartInfo(DocFileName) { UseShellExecute = true });
        }
        #endregion

        #region VIEW_MENU
        /// <summary>
        /// Returns false while LockedSynoptic is set, so arranging is unavailable while the
        /// synoptic is locked.
        /// </summary>
        private bool ArrangeCanExecute()
        {
            return !LockedSynoptic;
        }

        /// <summary>
        /// Hands the rearrange to the main window, but only if that window is a DBMainView; with
        /// any other main window, or none, the call does nothing.
        /// </summary>
        private void ArrangeExecute()
        {
            DBMainView main = Application.Current.MainWindow as DBMainView;
            if (main != null)
                main.Rearrange();
        }
        #endregion

        #region HELP_MENU
        /// <summary>
        /// Shows the bug reporting window as a modal dialog. Owner ties it to the main window so it
        /// stays in front of that window, and ShowDialog blocks this method until the dialog
        /// closes.
        /// </summary>
        private void launchBugReporting()
        {
            BugReporting window = new BugReporting();
            window.Owner = Application.Current.MainWindow;
            window.WindowStyle = WindowStyle.SingleBorderWindow;
            // The icon comes from AppIconByVersion instead of the window's default.
            window.Icon = AppIconByVersion();
            window.ResizeMode = ResizeMode.NoResize;
            window.ShowDialog();
        }
        #endregion

        /// <summary>
        /// Every command property here follows one pattern. The DelegateCommand is built on first
        /// read and stored in its backing field, so each binding and caller gets the same instance.
        /// This one runs CameraPresetViewShow.
        /// </summary>
        public ICommand ViewPresetShowCommand
        {
            get
            {
                if (viewPresetShowCommand == null)
                {
                    viewPresetShowCommand = new DelegateCommand(CameraPresetViewShow);
                }

                return viewPresetShowCommand;
            }
        }

        /// <summary>
        /// Fixed label for the summary context button. It never changes, so no change notification
        /// exists for it.
        /// </summary>
        public string SummaryContextBtnContent
        {
            get { return "+"; }
        }


        /// <summary>
        /// Wraps EvacOn. EvacOffCommand, EvacReadCommand and EvacStoreCommand below wrap their own
        /// handlers in the same way.
        /// </summary>
        public ICommand EvacOnCommand
        {
            get
            {
                if (evacOnCommand == null)
                {
                    evacOnCommand = new DelegateCommand(EvacOn);
                }

                return evacOnCommand;
            }
        }

        /// <summary>
        /// EvacOn and EvacOff only choose the byte passed to EvacOnOff: 1 for on, 0 for off.
        /// </summary>
        private void EvacOn()
        {
            EvacOnOff(1);
        }

        private void EvacOff()
        {
            EvacOnOff(0);
        }

        /// <summary>
        /// Sends the on or off byte to each controller in DiscoveryVM.ConnectedControllers that
        /// reports IsDeviceAttached. Connected controllers without an attached device are skipped
        /// silently, and no result is gathered.
        /// </summary>
        private void EvacOnOff(byte on)
        {
            foreach (ControllerViewModel cvm in DiscoveryVM.ConnectedControllers)
            {
                if (cvm.IsDeviceAttached)
                {
                    cvm.EvacOnOff(on);
                }
            }
        }

        /// <summary>
        /// Uses the same attached-device filter as EvacOnOff and calls EvacStore on each matching
        /// controller.
        /// </summary>
        private void EvacStore()
        {
            foreach (ControllerViewModel cvm in DiscoveryVM.ConnectedControllers)
            {
                if (cvm.IsDeviceAttached)
                {
                    cvm.EvacStore();
                }
            }
        }

        /// <summary>
        /// Uses the same attached-device filter and calls EvacRead on each matching controller. Any
        /// reply is handled by the controller view model, not here.
        /// </summary>
        private void EvacRead()
        {
            foreach (ControllerViewModel cvm in DiscoveryVM.ConnectedControllers)
            {
                if (cvm.IsDeviceAttached)
                {
                    cvm.EvacRead();
                }
            }
        }
        /// <summary>
        /// Built on first read and cached like EvacOnCommand; runs EvacOff.
        /// </summary>
        public ICommand EvacOffCommand
        {
            get
            {
                if (evacOffCommand == null)
                {
                    evacOffCommand = new DelegateCommand(EvacOff);
                }

                return evacOffCommand;
            }
        }

        /// <summary>
        /// Built on first read and cached; runs EvacRead.
        /// </summary>
        public ICommand EvacReadCommand
        {
            get
            {
                if (evacReadCommand == null)
                {
                    evacReadCommand = new DelegateCommand(EvacRead);
                }

                return evacReadCommand;
            }
        }

        /// <summary>
        /// Built on first read and cached; runs EvacStore.
        /// </summary>
        public ICommand EvacStoreCommand
        {
            get
            {
                if (evacStoreCommand == null)
                {
                    evacStoreCommand = new DelegateCommand(EvacStore);
                }

                return evacStoreCommand;
            }
        }

        #region BusyScreen Commands
        /// <summary>
        /// Abort handler for the busy screen. It logs the request at DEBUG kind, calls Abort, and
        /// then clears Wait on the application's svm instance so the busy display ends.
        /// </summary>
        void BusyAbort()
        {
            ((App)Application.Current).Log.Log("Busy Abort", KindStringPair.EKind.DEBUG);
            Abort();
            ((App)Application.Current).svm.Wait = false;
            // These notifications make bindings re-read the connection state, Slave0 and the
            // online sound check flag, because the abort may have changed them.
            OnPropertyChanged("IsConnected");
            OnPropertyChanged("Slave0");
            OnPropertyChanged("IsOnlineSoundCheck");
        }
        #endregion
        #endregion

        #region Properties
        #region IsBusy
        /// <summary>
        /// Read-only, and this getter raises no change notification, so bindings see whatever value
        /// dropShadow holds when they read it.
        /// </summary>
        public bool DropShadow
        {
            get { return dropShadow; }
        }
        #endregion

        /// <summary>
        /// Plain auto-property with no change notification, so bindings are not told when its value
        /// changes.
        /// </summary>
        public bool SummaryRefreshSemafore { get; set; }

        #region BusyMessage
        /// <summary>
        /// Replacing the whole collection raises BusyMessage so bindings switch to the new list.
        /// Adding or clearing in place relies on the collection's own change events instead.
        /// </summary>
        public ObservableCollection<string> BusyMessage
        {
            get { return busyMessage; }
            set
            {
                // The comparison is by reference, so assigning the same collection instance again
                // raises nothing.
                if (value != busyMessage)
                {
                    busyMessage = value;
                    OnPropertyChanged("BusyMessage");
                }
            }
        }
        #endregion

        #region Debug Trace
        /// <summary>
        /// DebugFilter reads each LogShow switch, so after storing the new value the setter
        /// refreshes the messages view to re-run the filter over every item. cvMessages is only
        /// created by the OutputWindowMessages getter, so that getter has to be read before any
        /// switch is set.
        /// </summary>
        public bool LogShowDebug
        {
            get { return logShowDebug; }
            set
            {
                if (logShowDebug != value)
                {
                    logShowDebug = value;
                    OnPropertyChanged("LogShowDebug");
                    cvMessages.View.Refresh();
                }

            }
        }

        /// <summary>
        /// Shows or hides CTRLLER entries, with the same refresh as LogShowDebug.
        /// </summary>
        public bool LogShowController
        {
            get { return logShowController; }
            set
            {
                if (value != logShowController)
                {
                    this.logShowController = value;
                    OnPropertyChanged("LogShowController");
                    this.cvMessages.View.Refresh();
                }
            }

        }

        /// <summary>
        /// Same pattern, for INFO entries.
        /// </summary>
        public bool LogShowInfo
        {
            get { return logShowInfo; }
            set
            {
                if (logShowInfo != value)
                {
                    this.logShowInfo = value;
                    OnPropertyChanged("LogShowInfo");
                    cvMessages.View.Refresh();
                }
            }

        }

        /// <summary>
        /// Same pattern, for WARNING entries.
        /// </summary>
        public bool LogShowWarning
        {
            get { return logShowWarning; }
            set
            {
                if (logShowWarning != value)
                {
                    this.logShowWarning = value;
                    OnPropertyChanged("LogShowWarning");
                    cvMessages.View.Refresh();
                }

            }
        }


        /// <summary>
        /// Same pattern, for FAULT entries.
        /// </summary>
        public bool LogShowFault
        {
            get { return logShowFault; }
            set
            {
                if (logShowFault != value)
                {
                    this.logShowFault = value;
                    OnPropertyChanged("LogShowFault");
                    cvMessages.View.Refresh();
                }
            }
        }


        /// <summary>
        /// Same pattern, for MSG entries.
        /// </summary>
        public bool LogShowMsg
        {
            get { return logShowMsg; }
            set
            {
                if (logShowMsg != value)
                {
                    this.logShowMsg = value;
                    OnPropertyChanged("LogShowMsg");
                    cvMessages.View.Refresh();
                }
            }
        }

        /// <summary>
        /// The counter properties only store a value and notify when it changes. Assigning the
        /// value already held raises no event.
        /// </summary>
        public UInt32 MsgCount
        {
            get { return msgCount; }
            set
            {
                if (msgCount != value)
                {
                    msgCount = value;
                    OnPropertyChanged("MsgCount");
                }
            }
        }
        public UInt32 FaultCount
        {
            get { return faultCount; }
            set
            {
                if (faultCount != value)
                {
                    faultCount = value;
                    OnPropertyChanged("FaultCount");
                }
            }
        }

        public UInt32 WarningCount
        {
            get { return warningCount; }
            set
            {
                if (warningCount != value)
                {
                    warningCount = value;
                    OnPropertyChanged("WarningCount");
                }
            }
        }

        public UInt32 InfoCount
        {
            get { return infoCount; }
            set
            {
                if (infoCount != value)
                {
                    infoCount = value;
                    OnPropertyChanged("InfoCount");
                }
            }
        }
        public UInt32 DebugCount
        {
            get { return debugCount; }
            set
            {
                if (debugCount != value)
                {
                    debugCount = value;
                    OnPropertyChanged("DebugCount");
                }
            }
        }

        public UInt32 ControllerCount
        {
            get { return controllerCount; }
            set
            {
                if (value != controllerCount)
                {
                    controllerCount = value;
                    OnPropertyChanged("ControllerCount");
                }
            }
        }

        /// <summary>
        /// Visibility is exposed directly, so XAML can bind to it without a converter; only a real
        /// change raises the notification.
        /// </summary>
        public Visibility DebugButtonVisibility
        {
            get { return debugButtonVisibility; }
            set
            {
                if (debugButtonVisibility != value)
                {
                    debugButtonVisibility = value;
                    OnPropertyChanged("DebugButtonVisibility");
                }
            }
        }
        public Visibility ControllerButtonVisibility
        {
            get { return controllerButtonVisibility; }
            set
            {
                if (controllerButtonVisibility != value)
                {
                    controllerButtonVisibility = value;
                    OnPropertyChanged("ControllerButtonVisibility");
                }
            }
        }

        /// <summary>
        /// Filter callback for the messages view. An item passes when its kind matches any enabled
        /// switch, with the tests combined by OR. Example: with only faults and warnings enabled, a
        /// DEBUG item leaves accept false and is hidden, while a WARNING item passes. With every
        /// switch off, nothing passes.
        /// </summary>
        void DebugFilter(object sender, FilterEventArgs e)
        {
            // A null item is left with whatever Accepted value the event already carries.
            if (e.Item != null)
            {
                bool accept = false;
                // Each test casts the item with as. An item that is not a KindStringPair becomes
                // null, and reading its Kind throws, so the source must hold only KindStringPair
                // entries.
                if (logShowFault)
                    accept |= (e.Item as KindStringPair).Kind == KindStringPair.EKind.FAULT;
                if (logShowWarning)
                    accept |= (e.Item as KindStringPair).Kind == KindStringPair.EKind.WARNING;
                if (logShowDebug)
                    accept |= (e.Item as KindStringPair).Kind == KindStringPair.EKind.DEBUG;
                if (logShowInfo)
                    accept |= (e.Item as KindStringPair).Kind == KindStringPair.EKind.INFO;
                if (logShowMsg)
                    accept |= (e.Item as KindStringPair).Kind == KindStringPair.EKind.MSG;
                if (logShowController)
                    accept |= (e.Item as KindStringPair).Kind == KindStringPair.EKind.CTRLLER;
                e.Accepted = accept;
            }
        }

        /// <summary>
        /// Built on the first read. The view source wraps outputWindowMessages and gets DebugFilter
        /// attached, and later reads return the same object, so the filter is attached only once.
        /// </summary>
        public CollectionViewSource OutputWindowMessages
        {
            get
            {
                if (cvMessages == null)
                {
                    cvMessages = new CollectionViewSource();
                    cvMessages.Source = outputWindowMessages;
                    // Filter is an event on CollectionViewSource that runs again for every item on
                    // each refresh of the view; the LogShow setters depend on this.
                    cvMessages.Filter += DebugFilter;
                }
                return cvMessages;
            }
        }
        #endregion

        #region SummaryVisibility
        public Visibility SummaryVisibility
        {
            get { return summaryVisibility; }
            set
            {
                if (summaryVisibility != value)
                {
                    summaryVisibility = value;
                    OnPropertyChanged("SummaryVisibility");
                }
            }
        }
        #endregion
        #region BusyMessageAdd
        /// <summary>
        /// Appends one line to the busy message list and keeps it at no more than MAX_MESSAGE
        /// entries. When the list is full, the oldest entry at index 0 is removed before the new
        /// one is added, so the list scrolls. Example: if the cap were 3 and the list held a, b, c,
        /// adding d would leave b, c, d.
        /// </summary>
        internal void BusyMessageAdd(string message)
        {
            // When called from another thread, the method calls itself again on the dispatcher
            // thread with the same message and returns. Invoke is synchronous, so the caller waits
            // until the line has been added. The bound collection must be changed on the thread
            // that owns its views.
            if (!(Application.Current as App).Dispatcher.CheckAccess()) // CheckAccess returns true if you're on the dispatcher thread.
            {
                (Application.Current as App).Dispatcher.Invoke(new Action<string>(this.BusyMessageAdd), new object[] { message });
                return;
            }
            if ( busyMessage.Count == MAX_MESSAGE)
                busyMessage.RemoveAt(0);
            busyMessage.Add(message);
        }
        #endregion

        #region UseLogicId
        /// <summary>
        /// Plain flag with change notification. LogicIdForceDisable and LogicIdSupported both clear
        /// it when they switch logic ids off.
        /// </summary>
        public bool UseLogicId
        {
            get { return useLogicId; }
            set
            {
                if (value != useLogicId)
                {
                    useLogicId = value;
                    OnPropertyChanged("UseLogicId");
                }
            }
        }
        #endregion

        #region LogicIdForceDisable
        /// <summary>
        /// Turning the force flag on also clears UseLogicId. Turning it off later does not set
        /// UseLogicId again, so that remains a separate choice.
        /// </summary>
        public bool LogicIdForceDisable
        {
            get { return logicIdForceDisable; }
            set
            {
                if (logicIdForceDisable != value)
                {
                    logicIdForceDisable = value;
                    OnPropertyChanged("LogicIdForceDisable");
                    if (value)
                        UseLogicId = false;
                }
            }
        }
        #endregion

        #region IsMulticastSupported
        public bool IsMulticastSupported
        {
            get { return isMulticastSupported; }
            set
            {
                if (isMulticastSupported != value)
                {
                    isMulticastSupported = value;
                    OnPropertyChanged("IsMulticastSupported");
                }
            }
        }
        #endregion

        #region OldStyle
        /// <summary>
        /// Private WindowState holder with no notification, reachable only from inside the class.
        /// </summary>
        private WindowState OldStyle { get; set; }
        #endregion

        #region LogicId Setting
        /// <summary>
        /// Stored in Settings.Default instead of a field and saved at once on each change, so the
        /// value persists across application runs.
        /// </summary>
        public bool LogicIdSupported
        {
            get
            {
                return Settings.Default.LogicIdSupported;
            }
            set
            {
                // The getter reads the stored setting, so assigning the value already stored
                // neither saves nor notifies.
                if (value != LogicIdSupported)
                {
                    Settings.Default.LogicIdSupported = value;
                    Settings.Default.Save();
                    OnPropertyChanged("LogicIdSupported");
                    // ManualLogicIdEnabled is derived from this setting, so it must be announced
                    // too; otherwise bindings to it would keep the old value.
                    OnPropertyChanged("ManualLogicIdEnabled");
                    // Switching support off also clears any earlier choice to use logic ids.
                    if (!LogicIdSupported)
                        UseLogicId = false;
                }
            }
        }
        /// <summary>
        /// True only when logic ids are supported and auto save is off. AutoSaveLogicId always
        /// returns false, so this equals LogicIdSupported.
        /// </summary>
        public bool ManualLogicIdEnabled
        {
            get
            {
                if (LogicIdSupported && !AutoSaveLogicId)
                    return true;
                return false;
            }
        }
        /// <summary>
        /// Fixed to false, with no setter and no notification.
        /// </summary>
        public bool AutoSaveLogicId
        {
            get
            {
                return false;
            }
        }
        #endregion

        #region Options Setting

        /// <summary>
        /// Maps the Options2.EvacMenuVisible flag to Visible or Collapsed; Collapsed also removes
        /// the menu from the layout. This property raises no notification, so a binding picks up a
        /// changed option only when it reads the property again.
        /// </summary>
        public Visibility EvacMenuVisible
        {
            get
            {
                if (!((Application.Current as App).Options2.EvacMenuVisible))
                    return Visibility.Collapsed;

                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Quick1Visibility and Quick2Visibility keep their own fields with change notification,
        /// unlike the option flags below.
        /// </summary>
        public Visibility Quick1Visibility
        {
            get { return quick1Visibility; }
            set
            {
                if (quick1Visibility != value)
                {
                    quick1Visibility = value;
                    OnPropertyChanged("Quick1Visibility");
                }
            }


        }

        public Visibility Quick2Visibility
        {
            get { return quick2Visibility; }
            set
            {
                if (quick2Visibility != value)
                {
                    quick2Visibility = value;
                    OnPropertyChanged("Quick2Visibility");
                }
            }


        }

        /// <summary>
        /// From here on, the option flags read and write the application's Options2 object directly
        /// and keep no local copy, so other code reading Options2 sees a change at once. Each
        /// setter first compares with the stored option, so an unchanged value raises no
        /// PropertyChanged.
        /// </summary>
        public bool CntrVisible
        {
            get { return (Application.Current as App).Options2.CntrVisible; }
            set 
            {
                if (value != (Application.Current as App).Options2.CntrVisible)
                {
                    (Application.Current as App).Options2.CntrVisible = value;
                    OnPropertyChanged("CntrVisible");
                }
            }
        }

        public bool LineVisible
        {
            get { return (Application.Current as App).Options2.LineVisible; }
            set 
            {
                if (value != (Application.Current as App).Options2.LineVisible)
                {
                    (Application.Current as App).Options2.LineVisible = value;
                    OnPropertyChanged("LineVisible");
                }
            }

        }

        public bool IDVisible
        {
            get { return (Application.Current as App).Options2.IDVisible; }
            set
            {
                if (value != (Application.Current as App).Options2.IDVisible)
                {
                    (Application.Current as App).Options2.IDVisible = value;
                    OnPropertyChanged("IDVisible");
                }
            }
        }

        public bool GroupVisible
        {
            get { return (Application.Current as App).Options2.GroupVisible; }
            set
            {
                if (value != (Application.Current as App).Options2.GroupVisible)
                {
                    (Application.Current as App).Options2.GroupVisible = value;
                    OnPropertyChanged("GroupVisible");
                }
            }

        }

        public bool DelayVisible
        {
            get { return (Application.Current as App).Options2.DelayVisible; }
            set
            {
                if (value != (Application.Current as App).Options2.DelayVisible)
                {
                    (Application.Current as App).Options2.DelayVisible = value;
                    OnPropertyChanged("DelayVisible");
                }
            }
        }

        public bool GainVisible
        {
            get { return (Application.Current as App).Options2.GainVisible; }
            set
            {
                if (value != (Application.Current as App).Options2.GainVisible)
                {
                    (Application.Current as App).Options2.GainVisible = value;
                    OnPropertyChanged("GainVisible");
                }
            }
        }

        public bool PhaseVisible
        {
            get { return (Application.Current as App).Options2.PhaseVisible; }
            set
            {
                if (value != (Application.Current as App).Options2.PhaseVisible)
                {
                    (Application.Current as App).Options2.PhaseVisible = value;
                    OnPropertyChanged("PhaseVisible");
                }
            }
        }

        public bool SynchVisible
        {
            get { return (Application.Current as App).Options2.SynchVisible; }
            set
            {
                if (value != (Application.Current as App).Options2.SynchVisible)
                {
                    (Application.Current as App).Options2.SynchVisible = value;
                    OnPropertyChanged("SynchVisible");
                }
            }

        }

        public bool FwVisible
        {
            get { return (Application.Current as App).Options2.FwVisible; }
            set
            {
                if (value != (Application.Current as App).Options2.FwVisible)
                {
                    (Application.Current as App).Options2.FwVisible = value;
                    OnPropertyChanged("FwVisible");
                }
            }
        }

        public bool MatchVisible
        {
            get { return (Application.Current as App).Options2.MatchVisible; }
            set
            {
                if (value != (Application.Current as App).Options2.MatchVisible)
                {
                    (Application.Current as App).Options2.MatchVisible = value;
                    OnPropertyChanged("MatchVisible");
                }
            }
        }

        public bool IgnoreVisible
        {
            get { return (Application.Current as App).Options2.IgnoreVisible; }
            set
            {
                if (value != (Application.Current as App).Options2.IgnoreVisible)
                {
                    (Application.Current as App).Options2.IgnoreVisible = value;
                    OnPropertyChanged("IgnoreVisible");
                }
            }
        }

        public bool OverrideVisible
        {
            get { return (Application.Current as App).Options2.OverrideVisible; }
            set
            {
                if (value != (Application.Current as App).Options2.OverrideVisible)
                {
                    (Application.Current as App).Options2.OverrideVisible = value;
                    OnPropertyChanged("OverrideVisible");
                }
            }
        }

        public bool MuteVisible
        {
            get { return (Application.Current as App).Options2.MuteVisible; }
            set
            {
                if (value != (Application.Current as App).Options2.MuteVisible)
                {
                    (Application.Current as App).Options2.MuteVisible = value;
                    OnPropertyChanged("MuteVisible");
                }
            }
        }

        public bool SoloVisible
        {
            get { return (Application.Current as App).Options2.SoloVisible; }
            set
            {
                if (value != (Application.Current as App).Options2.SoloVisible)
                {
                    (Application.Current as App).Options2.SoloVisible = value;
                    OnPropertyChanged("SoloVisible");
                }
            }
        }

        public bool GroupMuteVisible
        {
            get { return (Application.Current as App).Options2.GroupMuteVisible; }
            set
            {
                if (value != (Application.Current as App).Options2.GroupMuteVisible)
                {
                    (Application.Current as App).Options2.GroupMuteVisible = value;
                    OnPropertyChanged("GroupMuteVisible");
                }
            }
        }

        public bool GroupSoloVisible
        {
            get { return (Application.Current as App).Options2.GroupSoloVisible; }
            set
            {
                if (value != (Application.Current as App).Options2.GroupSoloVisible)
                {
                    (Application.Current as App).Options2.GroupSoloVisible = value;
                    OnPropertyChanged("GroupSoloVisible");
                }
            }
        }

        public bool FaultVisible
        {
            get { return (Application.Current as App).Options2.FaultVisible; }
            set
            {
                if (value != (Application.Current as App).Options2.FaultVisible)
                {
                    (Application.Current as App).Options2.FaultVisible = value;
                    OnPropertyChanged("FaultVisible");
                }

            }
        }

        public bool MeterVisible
        {
            get { return (Application.Current as App).Options2.MeterVisible; }
            set
            {
                if (value != (Application.Current as App).Options2.MeterVisible)
                {
                    (Application.Current as App).Options2.MeterVisible = value;
                    OnPropertyChanged("MeterVisible");
                }
            }

        }

        public bool EqVisible
        {
            get { return (Application.Current as App).Options2.EqVisible; }
            set
            {
                if (value != (Application.Current as App).Options2.EqVisible)
                {
                    (Application.Current as App).Options2.EqVisible = value;
                    OnPropertyChanged("EqVisible");
                }
            }
        }

        public bool ClusterSizeVisible
        {
            get { return (Application.Current as App).Options2.ClusterSizeVisible; }
            set
            {
                if (value != (Application.Current as App).Options2.ClusterSizeVisible)
                {
                    (Application.Current as App).Options2.ClusterSizeVisible = value;
                    OnPropertyChanged("ClusterSizeVisible");
                }
            }
        }

        public bool HFCorrVisible
        {
            get { return (Application.Current as App).Options2.HFCorrVisible; }
            set
            {
                if (value != (Application.Current as App).Options2.HFCorrVisible)
                {
                    (Application.Current as App).Options2.HFCorrVisible = value;
                    OnPropertyChanged("HFCorrVisible");
                }
            }
        }

        public bool PresetVisible
        {
            get { return (Application.Current as App).Options2.PresetVisible; }
            set
            {
                if (value != (Application.Current as App).Options2.PresetVisible)
                {
                    (Application.Current as App).Options2.PresetVisible = value;
                    OnPropertyChanged("PresetVisible");
                }
            }
        }

        public bool BandLimitVisible
        {
            get { return (Application.Current as App).Options2.BandLimitVisible; }
            set
            {
                if (value != (Application.Current as App).Options2.BandLimitVisible)
                {
                    (Application.Current as App).Options2.BandLimitVisible = value;
                    OnPropertyChanged("BandLimitVisible");
                }
            }
        }

        public bool EvacErrorVisible
        {
            get { return (Application.Current as App).Options2.EvacErrorVisible; }
            set
            {
                if (value != (Application.Current as App).Options2.EvacErrorVisible)
                {
                    (Application.Current as App).Options2.EvacErrorVisible = value;
                    OnPropertyChanged("EvacErrorVisible");
                }
            }
        }

        public bool CardioidVisible
        {
            get { return (Application.Current as App).Options2.CardioidVisible; }
            set
            {
                if (value != (Application.Current as App).Options2.CardioidVisible)
                {
                    (Application.Current as App).Options2.CardioidVisible = value;
                    OnPropertyChanged("CardioidVisible");
                }
            }
        }

        /// <summary>
        /// Fixed to true with no setter.
        /// </summary>
        public bool DBModeFlag
        {
            get { return true;}
        }
        #region Ordering
        /// <summary>
        /// The ordering options share Options2.OrderFlagsMask, one bit each, from bit 0 for
        /// ControllerFlag up to bit 11 for CardioidFlag. Each getter returns its own bit as 0 or 1.
        /// Example: a mask of 4 gives GroupFlag 1 and every other flag 0.
        /// </summary>
        public int ControllerFlag
        {
            get { return (Application.Current as App).Options2.OrderFlagsMask & 1; }
            set
            {
                // This setter compares the whole mask with the new value. Example: mask 4 and
                // value 1 differ, so the group bit is cleared and the mask becomes 1. Mask 1 and
                // value 1 are equal, so nothing happens.
                if ((Application.Current as App).Options2.OrderFlagsMask != value)
                {
                    // ResetOrderingSubMenu clears the set bit and notifies its property before the
                    // new mask is stored, so the menu entry for the previous ordering is
                    // unchecked.
                    ResetOrderingSubMenu();
                    (Application.Current as App).Options2.OrderFlagsMask = value;
                    OnPropertyChanged("ControllerFlag");
                }
            }

        }
        public int LineFlag
        {
            get { return ((Application.Current as App).Options2.OrderFlagsMask >> 1) & 1; }
            set
            {
                // Example: with mask 4 and value 1, 4>>1 is 2, not 1, so the reset clears bit 2
                // and raises GroupFlag, and the mask then becomes 1<<1, which is 2. With mask 2
                // and value 0, 2>>1 is 1, so the reset clears bit 1 and the mask becomes 0, which
                // leaves no ordering selected.
                if (((Application.Current as App).Options2.OrderFlagsMask >> 1) != value)
                {
                    // The assignment replaces the whole mask with this shifted value. Given 1, the
                    // mask ends with only this bit set, so the ordering entries act as one choice
                    // at a time.
                    ResetOrderingSubMenu();
                    (Application.Current as App).Options2.OrderFlagsMask = value << 1;
                    OnPropertyChanged("LineFlag");
                }
            }
        }
        /// <summary>
        /// Same scheme as LineFlag, at bit 2. MatchedFlag through CardioidFlag repeat it at bits 3
        /// to 11, each with its own shift count.
        /// </summary>
        public int GroupFlag
        {
            get { return ((Application.Current as App).Options2.OrderFlagsMask >> 2) & 1; }
            set
            {
                if (((Application.Current as App).Options2.OrderFlagsMask >> 2) != value)
                {
                    ResetOrderingSubMenu();
                    (Application.Current as App).Options2.OrderFlagsMask = value << 2;
                    OnPropertyChanged("GroupFlag");
                }
            }
        }
        public int MatchedFlag
        {
            get { return ((Application.Current as App).Options2.OrderFlagsMask >> 3) & 1; }
            set
            {
                if (((Application.Current as App).Options2.OrderFlagsMask >> 3) != value)
                {
                    ResetOrderingSubMenu();
                    (Application.Current as App).Options2.OrderFlagsMask = value << 3;
                    OnPropertyChanged("MatchedFlag");
                }

            }
        }
        public int IgnoreFlag
        {
            get { return ((Application.Current as App).Options2.OrderFlagsMask >> 4) & 1; }
            set
            {
                if (((Application.Current as App).Options2.OrderFlagsMask >> 4) != value)
                {
                    ResetOrderingSubMenu();
                    (Application.Current as App).Options2.OrderFlagsMask = value << 4;
                    OnPropertyChanged("IgnoreFlag");
                }
            }
        }
        public int BypOverrideFlag
        {
            get { return ((Application.Current as App).Options2.OrderFlagsMask >> 5) & 1; }
            set
            {
                if (((Application.Current as App).Options2.OrderFlagsMask >> 5) != value)
                {
                    ResetOrderingSubMenu();
                    (Application.Current as App).Options2.OrderFlagsMask = value << 5;
                    OnPropertyChanged("BypOverrideFlag");
                }
            }
        }
        public int ClusterSizeFlag
        {
            get { return ((Application.Current as App).Options2.OrderFlagsMask >> 6) & 1; }
            set
            {
                if (((Application.Current as App).Options2.OrderFlagsMask >> 6) != value)
                {
                    ResetOrderingSubMenu();
                    (Application.Current as App).Options2.OrderFlagsMask = value << 6;
                    OnPropertyChanged("ClusterSizeFlag");
                }
            }
        }
        public int HFCorrFlag
        {
            get { return ((Application.Current as App).Options2.OrderFlagsMask >> 7) & 1; }
            set
            {
                if (((Application.Current as App).Options2.OrderFlagsMask >> 7) != value)
                {
                    ResetOrderingSubMenu();
                    (Application.Current as App).Options2.OrderFlagsMask = value << 7;
                    OnPropertyChanged("HFCorrFlag");
                }
            }
        }
        public int PresetFlag
        {
            get { return ((Application.Current as App).Options2.OrderFlagsMask >> 8) & 1; }
            set
            {
                if (((Application.Current as App).Options2.OrderFlagsMask >> 8) != value)
                {
                    ResetOrderingSubMenu();
                    (Application.Current as App).Options2.OrderFlagsMask = value << 8;
                    OnPropertyChanged("PresetFlag");
                }
            }
        }
        public int BandLimitFlag
        {
            get { return ((Application.Current as App).Options2.OrderFlagsMask >> 9) & 1; }
            set
            {
                if (((Application.Current as App).Options2.OrderFlagsMask >> 9) != value)
                {
                    ResetOrderingSubMenu();
                    (Application.Current as App).Options2.OrderFlagsMask = value << 9;
                    OnPropertyChanged("BandLimitFlag");
                }
            }
        }
        public int EVACErrorFlag
        {
            get { return ((Application.Current as App).Options2.OrderFlagsMask >> 10) & 1; }
            set
            {
                if (((Application.Current as App).Options2.OrderFlagsMask >> 10) != value)
                {
                    ResetOrderingSubMenu();
                    (Application.Current as App).Options2.OrderFlagsMask = value << 10;
                    OnPropertyChanged("EVACErrorFlag");
                }
            }
        }
        /// <summary>
        /// Bit 11 is the highest ordering bit, which is why ResetOrderingSubMenu scans twelve
        /// positions.
        /// </summary>
        public int CardioidFlag
        {
            get { return ((Application.Current as App).Options2.OrderFlagsMask >> 11) & 1; }
            set
            {
                if (((Application.Current as App).Options2.OrderFlagsMask >> 11) != value)
                {
                    ResetOrderingSubMenu();
                    (Application.Current as App).Options2.OrderFlagsMask = value << 11;
                    OnPropertyChanged("CardioidFlag");
                }
            }
        }

        /// <summary>
        /// Clears the selected ordering bit and raises the matching flag property so its checked
        /// state updates. The test mask &gt;&gt; i == 1 holds when bit i is the highest set bit.
        /// When the mask holds a single bit, as the setters leave it when given 1, that bit is the
        /// selected ordering. Example: a mask of 8 fails for i from 0 to 2, matches at i = 3,
        /// becomes 0 and raises MatchedFlag.
        /// </summary>
        private void ResetOrderingSubMenu()
        {
            for (int i = 0; i < 12; i++)
            {
                // After the bit is cleared, a single-bit mask is zero, so no later position
                // matches.
                if ((Application.Current as App).Options2.OrderFlagsMask >> i == 1)
                {
                    (Application.Current as App).Options2.OrderFlagsMask = (Application.Current as App).Options2.OrderFlagsMask & ~(1<<i);
                    // Maps each bit index to its property name. These names must stay in step with
                    // the flag properties and their shift counts.
                    switch (i)
                    {
                        case 0:
                            OnPropertyChanged("ControllerFlag");
                            break;
                        case 1:
                            OnPropertyChanged("LineFlag");
                            break;
                        case 2:
                            OnPropertyChanged("GroupFlag");
                            break;
                        case 3:
                            OnPropertyChanged("MatchedFlag");
                            break;
                        case 4:
                            OnPropertyChanged("IgnoreFlag");
                            break;
                        case 5:
                            OnPropertyChanged("BypOverrideFlag");
                            break;
                        case 6:
                            OnPropertyChanged("ClusterSizeFlag");
                            break;
                        case 7:
                            OnPropertyChanged("HFCorrFlag");
                            break;
                        case 8:
                            OnPropertyChanged("PresetFlag");
                            break;
                        case 9:
                            OnPropertyChanged("BandLimitFlag");
                            break;
                        case 10:
                            OnPropertyChanged("EVACErrorFlag");
                            break;
                        case 11:
                            OnPropertyChanged("CardioidFlag");
                            break;
                    }
                }
            }
        }
        #endregion
        #endregion

        #region Wait
        /// <summary>
        /// Called once for each operation that starts. The count tracks how many are running, and
        /// Wait turns on with the first. Example: two calls leave the count at 2 and Wait true.
        /// </summary>
        internal void WaitCountInc()
        {
            // waitLock keeps the counter consistent when operations start and finish on different
            // threads.
            lock (waitLock)
            {
                waitCount++;
                Wait = true;
            }
        }

        /// <summary>
        /// Called once for each operation that finishes; Wait turns off only when the count reaches
        /// zero. Continuing the example, the first call leaves 1 with Wait still true, and the
        /// second leaves 0 and sets Wait false.
        /// </summary>
        internal void WaitCountDec()
        {
            lock (waitLock)
            {
                // This guard keeps the count at zero instead of letting it go negative when more
                // finishes arrive than starts, such as after Wait was forced off.
                if (waitCount > 0)
                {
                    waitCount--;
                }

                // Setting Wait here enters waitLock again inside its setter. C# locks are
                // reentrant for the thread that holds them, so this does not deadlock.
                if (waitCount == 0)
                    Wait = false;
            }
        }
        /// <summary>
        /// Bound busy flag. Setting it to false from anywhere also resets the counter, so
        /// operations still running cannot keep the busy state on, and their later decrements stop
        /// at zero.
        /// </summary>
        public Boolean Wait
        {
            get
            {
                return wait;
            }
            set
            {
                if (value != wait)
                {
                    wait = value;
                    OnPropertyChanged("Wait");
                    if (!value)
                    {
                        lock (waitLock)
                        {
                            waitCount = 0;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Clears the busy message list on the dispatcher thread. On that thread it clears
        /// directly; on any other thread it calls itself again through a synchronous Invoke, so the
        /// list is empty when the method returns either way.
        /// </summary>
        void BusyMessageClear()
        {
            if (Application.Current.Dispatcher.CheckAccess()) // CheckAccess returns true if you're on the dispatcher thread.
            {
                BusyMessage.Clear();
                return;
            }
            Application.Current.Dispatcher.Invoke(new Action(() => BusyMessageClear()));
        }
        #endregion

        #region Misc
        /// <summary>
        /// Unsaved-changes flag. It also raises Title, because the title shows a trailing asterisk
        /// while this flag is set.
        /// </summary>
        public bool Changed
        {
            get { return this.changed; }
            set
            {
                if (changed != value)
                {
                    changed = value;
                    OnPropertyChanged("Changed");
                    OnPropertyChanged("Title");
                }
            }
        }
        public string Title
        {
            // The getter builds the full window title, while the setter stores only the document
            // part in title. Example: with title set to Plant and Changed true, the result is the
            // application name, its version in parentheses, then " - Plant*".
            get { return (AppNameByVersion() + " (" + GetVersion() + ") - " + this.title + (Changed ? "*" : "")); }
            set
            {
                // The comparison uses the stored document part, not the composed title; assigning
                // the text this getter returns would store the whole composed string as the
                // document part.
                if (title != value)
                {
                    title = value; 
                    OnPropertyChanged("Title");
                }
            }
        }
        /// <summary>
        /// Builds the heading from Selection.Count on each read; for example, 3 selected objects
        /// give "Selection Properties (3 objects)". No notification is raised here, so bindings
        /// update only when a change for this property is announced.
        /// </summary>
        public string MultiSelectionTitle
        {
            get
            {
                return "Selection Properties (" + Selection.Count.ToString() + " objects)";
            }
        }
        /// <summary>
        /// Returns the list object itself, not a copy, so callers that change it also change
        /// selectionTemp.
        /// </summary>
        public List<SynopticObjectViewModel> SelectionTemp 
        {
            get { return selectionTemp; }
        }
        #endregion

        #endregion
    }
}
