/*
 * Keeps the main window's dock panes in step with bool view-model properties, opens the about,
 * communication-log and firmware-upgrade windows, and turns menu commands into CommandModel
 * datagrams queued on controllers. Pane visibility is not stored here: each getter looks the pane
 * up again in the AvalonDock layout by ContentId. Commands fall into two kinds: multicast
 * datagrams queued once per connected controller, and per-module commands queued on the controller
 * that owns each selected module. Zoom and frame-rate figures are clamped or forwarded to the
 * current object and its controller. Alive flips SchedulerActive under a lock, and StatusApply
 * parses a controller status frame row by row into SetStatus, SetComError or LogStatusError.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.IO.Ports;
using System.Xml;
using System.Xml.Serialization;
using System.Threading;
using System.Reflection;

using System.Windows.Shapes;
using System.ComponentModel;
using Xceed.Wpf.AvalonDock;
using Xceed.Wpf.AvalonDock.Layout.Serialization;
using Xceed.Wpf.AvalonDock.Layout;
using System.Windows.Shell;
using System.Media;
using System.Text.RegularExpressions;

using NorroVia.Models;
using NorroVia.Utils;

namespace NorroVia.ViewModels
{
    public partial class SynopticViewModel : ViewModelBase
    {
        #region Public Interface

        /*** UI properties ***/
        #region layout management


        public bool SummaryViewVisible
        {
            get
            {
                // The DockingManager is found by name on every read. A pane whose ContentId
                // "Summary" is not in the layout reads as hidden (false).
                var dockManager = ((App)Application.Current).MainWindow.FindName("DockManager") as DockingManager;
                LayoutAnchorable la = dockManager.Layout.Descendents().OfType<LayoutAnchorable>().FirstOrDefault(
                   p => p.ContentId == "Summary");
                if (la != null)
                    return la.IsVisible;
                return false;
            }
            set
            {
                // True is passed on to DockingSummaryCreate. False hides the pane, and does
                // nothing if no pane with that ContentId exists.
                if (value == true)
                    DockingSummaryCreate();
                else
                {
                    var dockManager = ((App)Application.Current).MainWindow.FindName("DockManager") as DockingManager;
                    LayoutAnchorable la = dockManager.Layout.Descendents().OfType<LayoutAnchorable>().FirstOrDefault(
                       p => p.ContentId == "Summary");
                    if (la != null)
                        la.Hide(true);
                }
            }
        }

        /// <summary>
        /// Same lookup-and-hide pattern as SummaryViewVisible, keyed on ContentId
        /// "controllersView". Setting true calls ControllerListShow.
        /// </summary>
        public bool ControllersViewVisible
        {
            get
            {
                var dockManager = ((App)Application.Current).MainWindow.FindName("DockManager") as DockingManager;
                LayoutAnchorable la = dockManager.Layout.Descendents().OfType<LayoutAnchorable>().FirstOrDefault(
                   p => p.ContentId == "controllersView");
                if (la != null)
                    return la.IsVisible;
                return false;
            }
            set
            {
                if (value == true)
                    ControllerListShow();
                else
                {
                    var dockManager = ((App)Application.Current).MainWindow.FindName("DockManager") as DockingManager;
                    LayoutAnchorable la = dockManager.Layout.Descendents().OfType<LayoutAnchorable>().FirstOrDefault(
                       p => p.ContentId == "controllersView");
                    if (la != null)
                        la.Hide(true);
                }
            }
        }

        /// <summary>
        /// Same pattern, keyed on ContentId "Properties". Setting true opens the pane through
        /// MultiSelectionViewOpen.
        /// </summary>
        public bool PropertiesViewVisible
        {
            get
            {
                var dockManager = ((App)Application.Current).MainWindow.FindName("DockManager") as DockingManager;
                LayoutAnchorable la = dockManager.Layout.Descendents().OfType<LayoutAnchorable>().FirstOrDefault(
                   p => p.ContentId == "Properties");
                if (la != null)
                    return la.IsVisible;
                return false;
            }
            set
            {
                if (value == true)
                        MultiSelectionViewOpen();
                else
                {
                    var dockManager = ((App)Application.Current).MainWindow.FindName("DockManager") as DockingManager;
                    LayoutAnchorable la = dockManager.Layout.Descendents().OfType<LayoutAnchorable>().FirstOrDefault(
                       p => p.ContentId == "Properties");
                    if (la != null)
                        la.Hide(true);
                }
            }
        }

        /// <summary>
        /// Same pattern, keyed on ContentId "Funcview". Setting true calls AlgoViewShow with a null
        /// argument.
        /// </summary>
        public bool FunctionsViewVisible
        {
            get
            {
                var dockManager = ((App)Application.Current).MainWindow.FindName("DockManager") as DockingManager;
                LayoutAnchorable la = dockManager.Layout.Descendents().OfType<LayoutAnchorable>().FirstOrDefault(
                   p => p.ContentId == "Funcview");
                if (la != null)
                    return la.IsVisible;
                return false;
            }
            set
            {
                if (value == true)
                    AlgoViewShow(null);
                else
                {
                    var dockManager = ((App)Application.Current).MainWindow.FindName("DockManager") as DockingManager;
                    LayoutAnchorable la = dockManager.Layout.Descendents().OfType<LayoutAnchorable>().FirstOrDefault(
                       p => p.ContentId == "Funcview");
                    if (la != null)
                        la.Hide(true);
                }
            }
        }

        /// <summary>
        /// Same pattern, keyed on ContentId "Groups". Setting true calls GroupListShow.
        /// </summary>
        public bool GroupsViewVisible
        {
            get
            {
                var dockManager = ((App)Application.Current).MainWindow.FindName("DockManager") as DockingManager;
                LayoutAnchorable la = dockManager.Layout.Descendents().OfType<LayoutAnchorable>().FirstOrDefault(
                   p => p.ContentId == "Groups");
                if (la != null)
                    return la.IsVisible;
                return false;
            }
            set
            {
                if (value == true)
                    GroupListShow();
                else
                {
                    var dockManager = ((App)Application.Current).MainWindow.FindName("DockManager") as DockingManager;
                    LayoutAnchorable la = dockManager.Layout.Descendents().OfType<LayoutAnchorable>().FirstOrDefault(
                       p => p.ContentId == "Groups");
                    if (la != null)
                        la.Hide(true);
                }
            }
        }

        #endregion

#endregion
        #region commands

        public bool LockedSynoptic
        {
            // A change notification is raised only when the value actually differs, so setting the
            // same value again does nothing.
            set { if (lockedSynoptic != value)
                {
                    lockedSynoptic = value;
                    OnPropertyChanged("LockedSynoptic");
                }
            }
            get { return lockedSynoptic; }
        }
        public string GetVersion()
        {
 
            string version;
            object[] ors = Assembly.GetExecutingAssembly().
               GetCustomAttributes(typeof(AssemblyFileVersionAttribute), false);
            if (ors.Length == 0)
            {
                version = "x.x.x";
            }
            else
            {
                // The Assembly has a non-null AssemblyFileVersionAttribute
                AssemblyFileVersionAttribute a = (AssemblyFileVersionAttribute)ors[0];
                version = a.Version;
            }


            return version;

        }
        public void About()
        {

            string version = GetVersion();


                          version += " (32 bit)";

                           Views.DBAboutView aboutView = new Views.DBAboutView();

            aboutView.m_version.Text = "Version: " + version;
            // The about list is bound straight to TypeDataSource.VersionFound, so it shows
            // whatever that source holds when the dialog opens.
            aboutView.m_list.ItemsSource = TypeDataSource.VersionFound;
            // ShowDialog is modal, so About returns only after the dialog closes.
            aboutView.ShowDialog();
        
        }
        public void CommLogOpen()
        {
            // The log window must be created on the UI thread. From another thread the work is
            // posted with BeginInvoke, so the caller returns at once instead of waiting the way
            // RouterFULoad does.
            if (Application.Current.Dispatcher.CheckAccess())
            {
                UICommLogOpen();
            }
            else
            {
                Application.Current.Dispatcher.BeginInvoke((Action)delegate
                {
                    UICommLogOpen();
                });
            }

        }
        public RouterFirmwareUpgrade RouterFirmwareUpgrade
        {
            get {
                // Created on first access and then kept in rfu. Every dialog opening binds the
                // same instance, so its state carries over from one opening to the next.
                if (rfu == null)
                    rfu = new Utils.RouterFirmwareUpgrade();
                

                return  rfu; 
            }
        }
        void RouterFUCreateView()
        {
            
            Views.RouterFirmwareUpgrade rfuView = new Views.RouterFirmwareUpgrade();

             rfuView.DataContext = RouterFirmwareUpgrade;
            
            // Owning the dialog by the main window keeps it above that window while it is open.
            rfuView.Owner = Application.Current.MainWindow;
            try
            {
                rfuView.ShowDialog();
            }catch(Exception ex)
            {
                // Any exception from ShowDialog is reported in a message box titled with the
                // application name and is not rethrown. The caller cannot tell an error from a
                // normal close.
                MessageBox.Show("Error during the Firmware Upgrade view open: " + ex.Message + "-" + ex.InnerException, (Application.Current as App).svm.AppNameByVersion(), MessageBoxButton.OK, MessageBoxImage.Error);

            }
            return;

        }

        public DBModulesFirmwareUpgrade DBModulesFirmwareUpgrade
        {
            get
            {
                // Created lazily and reused in the same way as rfu.
                if (mfu == null)
                    mfu = new DBModulesFirmwareUpgrade();
                return mfu;
            }
        }
        void dbModulesFirmwareUpgradeCreateView()
        {

            // Unlike the router dialog, no Owner is set on this window.
            Views.DBModulesFirmwareUpgradeView fuv = new Views.DBModulesFirmwareUpgradeView();
            fuv.DataContext = DBModulesFirmwareUpgrade;
            try
            {
                fuv.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error during the Firmware Upgrade view open: " + ex.Message + "-" + ex.InnerException, (Application.Current as App).svm.AppNameByVersion(), MessageBoxButton.OK, MessageBoxImage.Error);

            }
            return;

        }
        void RouterFULoad()
        {

            // Dispatcher.Invoke is synchronous. Called from a worker thread, this blocks that
            // thread until the modal dialog closes.
            if ((Application.Current as App).Dispatcher.CheckAccess())
            {
                RouterFUCreateView();
            }
            else
            {
                (Application.Current as App).Dispatcher.Invoke((Action)delegate
                {
                    RouterFUCreateView();

                });
            }

        }
        void dbModulesFirmwareUpgradeShowViewExecute()
        {
            // Same UI-thread marshalling as RouterFULoad, for the module firmware-upgrade dialog.
            if ((Application.Current as App).Dispatcher.CheckAccess())
            {
                dbModulesFirmwareUpgradeCreateView();
            }
            else
            {
                (Application.Current as App).Dispatcher.Invoke((Action)delegate
                {
                    dbModulesFirmwareUpgradeCreateView();

                });
            }

        }
        void DisplayOnExecute()
        {
            // One multicast command is built per connected controller, and each goes onto that
            // controller's own queue. Nothing is sent here; the queue's consumer does the sending.
            // With no connected controllers, nothing happens.
            foreach (ControllerViewModel controller in DiscoveryVM.ConnectedControllers)
            {
                CommandModel command = new CommandModel();
                // Six datagram fields are filled (P, SUB, Controller, Counter, Cmd, Arg1), and
                // Pdu.length is set to 6.
                command.Data[(int)CommandModel.DatagramEnum.P] = 0;
                // SUB set to 0xff filters out spurious multicast messages. Display on sends value
                // 0x00 and retries once.
                command.Data[(int)CommandModel.DatagramEnum.SUB] = 0xff;  // Filter out spurious multicast messages
                command.Data[(int)CommandModel.DatagramEnum.Controller] = 0;
                command.Data[(int)CommandModel.DatagramEnum.Counter] = 0;
                command.Data[(int)CommandModel.DatagramEnum.Cmd] = ApplicationModel.CMD_SET_DISPLAY;
                command.Data[(int)CommandModel.DatagramEnum.Arg1] = 0x00;
                command.Pdu.command = ApplicationModel.CMD_SEND_MULTICAST;
                command.Pdu.length = 6;
                command.Pdu.retry = 1;
                command.Pdu.pcSendTimeout = 1000;
                command.IsGeneric = true;
                // The description names the controller, so queued entries from different
                // controllers can be told apart.
                command.Pdu.Description = controller.Name + ": send multicast";
                controller.CommandQueue.Enqueue(command);
            }

        }
        void DisplayOffExecute()
        {

            // Mirror of DisplayOnExecute, with two differences: Arg1 is 0x01 and retry is 0, so
            // display off is not retried.
            foreach (ControllerViewModel controller in DiscoveryVM.ConnectedControllers)
            {
                CommandModel command = new CommandModel();
                command.Data[(int)CommandModel.DatagramEnum.P] = 0;
                command.Data[(int)CommandModel.DatagramEnum.SUB] = 0xff;  // Filter out spurious multicast messages
                command.Data[(int)CommandModel.DatagramEnum.Controller] = 0;
                command.Data[(int)CommandModel.DatagramEnum.Counter] = 0;
                command.Data[(int)CommandModel.DatagramEnum.Cmd] = ApplicationModel.CMD_SET_DISPLAY;
                command.Data[(int)CommandModel.DatagramEnum.Arg1] = 0x01;
                command.Pdu.command = ApplicationModel.CMD_SEND_MULTICAST;
                command.Pdu.length = 6;
                command.Pdu.retry = 0;
                command.Pdu.pcSendTimeout = 1000;
                command.IsGeneric = true;
                command.Pdu.Description = controller.Name + ": send multicast";
                controller.CommandQueue.Enqueue(command);
            }


        }
        void ErrorOffExecute()
        {
            // A null Selection is ignored. Each selected module gets its own command on the
            // controller returned by its GetController.
            if (Selection == null) return;
            foreach (SynopticObjectViewModel synopticObject in Selection)
            {
                CommandModel command = new CommandModel();
                // Error off sends 0x01 and error on sends 0x00 to each selected module, through
                // the controller that owns that module.
                command.Embed(synopticObject.Line, synopticObject.ID, 0x01, ApplicationModel.CMD_SET_EVAC_ERR_SIG, new byte[] { 0x01 },20,0,3,1600,true,null,null,null);
                synopticObject.GetController().CommandQueue.Enqueue(command);
            }

        }
        void ErrorOnExecute()
        {
            if (Selection == null) return;
            foreach (SynopticObjectViewModel synopticObject in Selection)
            {
                CommandModel command = new CommandModel();
                // Same as ErrorOffExecute except for the payload byte.
                command.Embed(synopticObject.Line, synopticObject.ID, 0x01, ApplicationModel.CMD_SET_EVAC_ERR_SIG, new byte[] { 0x00 },20,0,3,1600, true,null,null,null);
                synopticObject.GetController().CommandQueue.Enqueue(command);
            }

        }
        bool ResDebugCanExecute()
        {
            // True when at least one selected module has TypeID 0x15. For example, a selection of
            // three modules with one such module gives true, and an empty selection gives false.
            if (Selection.Count == 0) return false;
            bool test=false;
            foreach (SynopticObjectViewModel synopticObject in Selection)
            {
                if (synopticObject.TypeID == 0x15)
                {
                    test = true;
                }

            }
            return test;
        }
        void ResDebugOnExecute()
        {
            if (Selection == null) return;
            // Modules with any other TypeID are skipped without notice. For each matching module,
            // the order is: show the debug section, queue the verbose-status command, then start
            // the test log.
            foreach (SynopticObjectViewModel synopticObject in Selection)
            {
                if (synopticObject.TypeID == 0x15)
                {
                    synopticObject.DebugSectionVisibility = Visibility.Visible;

                    CommandModel command = new CommandModel();
                    // Debug on sets verbose status 0x06 and debug off sets 0x00. The test log is
                    // started after the command is queued.
                    command.Embed(synopticObject.Line, synopticObject.ID, 0x01, ApplicationModel.CMD_SET_VERBOSE_STATUS, new byte[] { 0x06 },20,0,3,1600, true, null, null, null);
                    synopticObject.GetController().CommandQueue.Enqueue(command);
                    //start log
                    synopticObject.StartTestLog();
                }
            }
        }
        void ResDebugOffExecute()
        {
            if (Selection == null) return;
            foreach (SynopticObjectViewModel synopticObject in Selection)
            {
                // Mirror of ResDebugOnExecute: collapse the debug section, queue verbose status
                // 0x00, then stop the test log.
                if (synopticObject.TypeID == 0x15)
                {
                    synopticObject.DebugSectionVisibility = Visibility.Collapsed;

                    CommandModel command = new CommandModel();
                    command.Embed(synopticObject.Line, synopticObject.ID, 0x01, ApplicationModel.CMD_SET_VERBOSE_STATUS, new byte[] { 0x00 },20,0,3,1600, true, null, null, null);
                    synopticObject.GetController().CommandQueue.Enqueue(command);
                    //stop log
                    synopticObject.StopTestLog();
                }
            }

        }
        void BypassOverrideEnableExecute()
        {
            // Builds the same multicast datagram layout as the display commands, with
            // CMD_OVERRIDE_BYPASS as the command. No Pdu.Description is set here, unlike the
            // display commands.
            foreach (ControllerViewModel controller in DiscoveryVM.ConnectedControllers)
            {
                CommandModel command = new CommandModel();
                command.Data[(int)CommandModel.DatagramEnum.P] = 0;
                command.Data[(int)CommandModel.DatagramEnum.SUB] = 0xff;  // Filter out spurious multicast messages
                command.Data[(int)CommandModel.DatagramEnum.Controller] = 0;
                command.Data[(int)CommandModel.DatagramEnum.Counter] = 0;
                // Value 0x01 enables the bypass override.
                command.Data[(int)CommandModel.DatagramEnum.Cmd] = ApplicationModel.CMD_OVERRIDE_BYPASS;
                command.Data[(int)CommandModel.DatagramEnum.Arg1] = 0x01;
                command.Pdu.command = ApplicationModel.CMD_SEND_MULTICAST;
                command.Pdu.length = 6;
                command.Pdu.retry = 0;
                command.Pdu.pcSendTimeout = 1000;
                command.IsGeneric = true;
                controller.CommandQueue.Enqueue(command);
            }
        }
        void BypassOverrideDisableExecute()
        {
            foreach (ControllerViewModel controller in DiscoveryVM.ConnectedControllers)
            {
                CommandModel command = new CommandModel();
                command.Data[(int)CommandModel.DatagramEnum.P] = 0;
                command.Data[(int)CommandModel.DatagramEnum.SUB] = 0xff;  // Filter out spurious multicast messages
                command.Data[(int)CommandModel.DatagramEnum.Controller] = 0;
                command.Data[(int)CommandModel.DatagramEnum.Counter] = 0;
                command.Data[(int)CommandModel.DatagramEnum.Cmd] = ApplicationModel.CMD_OVERRIDE_BYPASS;
                // Arg1 0x00 turns the override off. Everything else matches
                // BypassOverrideEnableExecute.
                command.Data[(int)CommandModel.DatagramEnum.Arg1] = 0x00;
                command.Pdu.command = ApplicationModel.CMD_SEND_MULTICAST;
                command.Pdu.length = 6;
                command.Pdu.retry = 0;
                command.Pdu.pcSendTimeout = 1000;
                command.IsGeneric = true;
                controller.CommandQueue.Enqueue(command);
            }
        }

        #endregion
        /*----------------Zoom Management-------------------------*/
        void ZoomIn()
        {
            // The step goes through the Zoom setter, so it is clamped. For example, 1.0 becomes
            // 1.1 and raises both Zoom and ZoomString.
            Zoom += 0.1;
        }

        void ZoomOut()
        {
            // At minScal the setter clamps back to the same value, so nothing changes and no
            // notification is raised.
            Zoom -= 0.1;
        }

        void Zoom100()
        {
            // Resets the zoom to 100%. The setter still clamps this value to the configured range.
            Zoom = 1.0;
        }
        void ZoomFit()
        {
            // The main window must implement IShowNextDevicePos; the fitting itself is done there.
            var root = (Application.Current.MainWindow as Interfaces.IShowNextDevicePos);
            root.ZoomFit();
        }
        void ZoomWin()
        {
            // Toggles the edit mode between zoom and select. Any status other than zoom switches
            // to zoom.
            if (EditStatus == EEditStatus.zoom)
                EditStatus = EEditStatus.select;
            else
                EditStatus = EEditStatus.zoom;

        }
        public double Zoom
        {
            get { return scx; }
            set
            {
                // The value is clamped into the minScal..maxScal range before it is compared. A
                // request beyond the range that clamps to the current scale raises no
                // notification.
                if (value > maxScal) value = maxScal;
                if (value < minScal) value = minScal;
                if (scx != value)
                {
                    scx = value;
                    // ZoomString is derived from scx, so it is notified along with Zoom.
                    OnPropertyChanged("Zoom");
                    OnPropertyChanged("ZoomString");
                }
            }
        }
        public Point ViewPoint
        {
            set
            {
                if (value != viewPoint)
                {
                    viewPoint = value;
                    OnPropertyChanged("ViewPoint");
                }
            }
            get { return viewPoint; }
        }
        public string ZoomString
        {
            get
            {
                // The percentage is truncated, not rounded. For example, scx 1.25 gives "- zoom:
                // 125%", and 0.999 gives "- zoom: 99%".
                string s = ((int)(scx * 100.0)).ToString() + "%";
                s = "- zoom: " + s;
                return s;
            }
        }
        internal void SetComError(byte slaveId, byte subnetId, bool comError, byte controllerid)
        {
            SynopticObjectViewModel ovm=null;
                // The module is found by slave, subnet and controller id. If no module matches,
                // the flag is silently dropped.
                ovm = GetObjectById(slaveId, subnetId,controllerid);
            if (ovm != null)
                ovm.CommStatusFault = comError;
        }

        void SendAllEq(SynopticObjectViewModel.EConfirm safe = SynopticObjectViewModel.EConfirm.UNK)
        {
            ((App)Application.Current).Log.Log("send all eq", KindStringPair.EKind.DEBUG);
            // Each module gets the same safe value. Called without an argument, it passes
            // EConfirm.UNK.
            foreach (SynopticObjectViewModel synopticObjectViewModel in synopticObjects)
            {
                synopticObjectViewModel.SendAllEq(safe);
            }
        }

        void SendAllSave()
        {
            ((App)Application.Current).Log.Log("send all save", KindStringPair.EKind.DEBUG);
            foreach (SynopticObjectViewModel synopticObjectViewModel in synopticObjects)
            {
                // SaveCustomEq is tried only when SaveEq(true) returns false for that module.
                if (!synopticObjectViewModel.SaveEq(true))
                    synopticObjectViewModel.SaveCustomEq(true);
            }
        }

        void CommandTest()
        {
            Views.CommandTestView sv = new Views.CommandTestView();
            // The window is opened with Show, not ShowDialog, so it is modeless and this call
            // returns at once.
            sv.Show();
        }
        internal bool SetBridgeError(PDU pDU, byte controllerID, SynopticObjectModel targetModel)
        {
            byte embaddedtarget = pDU.EmbeddedTargetSlave;
            byte embeddedsubnet = pDU.EmbeddedTargetSubnet;
            ControllerViewModel cvm = GetController(controllerID);
            // The module is looked up by the embedded target slave and subnet carried in the PDU,
            // within controllerID.
            SynopticObjectViewModel sovm = GetObjectById(embaddedtarget, embeddedsubnet, controllerID);
            if (sovm != null)
            {
                return sovm.SetBridgeError(pDU);
            }
            else if (targetModel != null)
            {
                // If no existing view model matches, one is created from targetModel and the
                // bridge error is applied to it.
                return targetModel.ViewModelCreate().SetBridgeError(pDU);
            }

            // When neither a module nor targetModel is available, the controller is set to STOP
            // and false is returned.
            cvm.State = ControllerViewModel.EState.STOP;
            return false;
        }
        public void FireRequestRefresh()
        {
            // Raises a change for the name "RequestRefresh" with no backing property. Listeners
            // act on the name alone.
            OnPropertyChanged("RequestRefresh");
        }

        public bool RequestMenu
        {
            set {
                // Notification is raised first. ContextMenuUpdate then runs only on a change to
                // true; setting the same value twice does nothing.
                if (value != requestMenu)
                {
                    requestMenu = value; OnPropertyChanged("RequestMenu");
                    // The menus have been rebuilt by the change just raised; clearing the request
                    // lets the next one (SSERV, a group renamed) raise a change again.
                    if (value)
                        ContextMenuUpdate();
                       
                }
                      }
            get { return requestMenu; }
        }
        public bool SchedulerActive
        {
            set
            {
                // SchedulerActive is flipped by Alive roughly every 500 ms, and this setter
                // notifies each flip.
                if (value != schedulerActive)
                {
                    schedulerActive = value;
                    OnPropertyChanged("SchedulerActive");

                }

            }
            get { return schedulerActive; }
        }

        public bool CheckScheduler
        {
            set
            {
                if (value != checkScheduler)
                {
                    checkScheduler = value;
                    if (value == true)
                    {
                        // Turning the check on pushes aliveTimer 500 ms ahead, so Alive waits at
                        // least that long before its next flip.
                        aliveTimer = DateTime.Now.AddMilliseconds(500);
                    }
                    OnPropertyChanged("CheckScheduler");
                }
            }
            get { return checkScheduler; }
        }

        public double FPS
        {
            get
            {
                // The FPS figures here belong to the current object's controller. With no current
                // object, they read 0.0 and writes are dropped.
                if (CurrentObject != null)
                    return CurrentObject.GetController().FPS;
                return 0.0;
            }
        }
        public double FPSMax
        {
            get
            {
                if (CurrentObject != null)
                    return CurrentObject.GetController().FPSMax;
                return 0.0; ;
            }
            set
            {
                if (CurrentObject != null)
                    CurrentObject.GetController().FPSMax = value;

            }
        }
        public double FPSMin
        {
            get
            {
                if (CurrentObject != null)
                    return CurrentObject.GetController().FPSMin;
                return 0.0;
            }
            set
            {
                if (CurrentObject != null)
                    CurrentObject.GetController().FPSMin = value;
            }
        }
        public double TotElapsed { get; set; }
        public double MaxRefresh
        {
            get { return maxRefresh; }
            // The per-slave time is 1000 divided by maxRefresh. For example, 50 gives 20 ms.
            // Because the division is done in double, 0 gives positive infinity rather than an
            // exception.
            set { maxRefresh = value; milliPerSlave = 1000 / maxRefresh; }
        }

        public double FPSSlave
        {
            get
            {
                // The getter reads CurrentObject.FPS, but the setter writes CurrentObject.Elapsed.
                // When there is no current object, the getter returns -1.
                if (CurrentObject != null)
                    return CurrentObject.FPS;
                return -1;
            }
            set
            {
                if (CurrentObject != null)
                    CurrentObject.Elapsed = value;
            }
        }

        public int FrameCount
        {
            get
            {
                if (CurrentObject != null)
                    return CurrentObject.FrameCount;
                // -1 means there is no current object. Writes are dropped in that case.
                return -1;
            }
            set
            {
                if (CurrentObject != null)
                    CurrentObject.FrameCount = value;
            }
        }
        public double FPSMaxSlave
        {
            get
            {
                if (CurrentObject != null)
                    return CurrentObject.FPSMax;
                return -1;
            }
            set
            {
                if (CurrentObject != null)
                {
                    // Setting the maximum also sets Deltamax to the value truncated to long. For
                    // example, 12.7 gives 12.
                    CurrentObject.FPSMax = value;
                    CurrentObject.Deltamax = (long)(value);
                }
            }
        }
        public double FPSMinSlave
        {
            get
            {
                if (CurrentObject != null)
                    return CurrentObject.FPSMin;
                // With no current object, this returns double.MaxValue instead of -1.
                return double.MaxValue;
            }
            set
            {
                if (CurrentObject != null)
                {
                    // This setter writes Deltamax as well, so whichever of FPSMinSlave and
                    // FPSMaxSlave was set last decides Deltamax.
                    CurrentObject.FPSMin = value;
                    CurrentObject.Deltamax = (long)(value);
                }
            }
        }
        public long SlaveDeltamax
        {
            get
            {
                if (CurrentObject != null)
                    return CurrentObject.Deltamax;
                // -1 when there is no current object.
                return -1;
            }
        }

        internal void Alive()
        {
            DateTime d;
            bool lockTaken = false;
            try
            {
                // With the lockTaken pattern, Monitor.Exit runs in finally only if the lock was
                // really acquired. Concurrent Alive calls are serialized on lockAlive.
                Monitor.Enter(lockAlive, ref lockTaken);
                d = DateTime.Now;
                if (IsFpsActive == true)
                {
                    OnPropertyChanged("FPS");
                    OnPropertyChanged("FPSMax");
                    OnPropertyChanged("FPSMin");

                }
                // Calls within 500 ms of the last flip change nothing. For example, calls every
                // 100 ms flip SchedulerActive about every fifth call.
                if (d > aliveTimer)
                {
                    SchedulerActive = !SchedulerActive;
                    aliveTimer = d.AddMilliseconds(500);
                }
            }
            finally
            {
                if (lockTaken) Monitor.Exit(lockAlive);
            }
        }

        internal bool IsCustomEqSolo(AlgoEqViewModel algoEq)
        {
            // Returns false as soon as any module in algoEq is not solo. An algoEq with no modules
            // counts as solo.
            foreach (SynopticObjectViewModel s in synopticObjects)
            {
                if (algoEq.Contains(s.UniqueId) && s.Solo == false)
                    return false;
            }
            return true;
        }

        internal bool? IsCustomEqMuted(AlgoEqViewModel algoEq)
        {
            SynopticObjectViewModel first=null;
            foreach (SynopticObjectViewModel s in synopticObjects)
            {
                if (algoEq.Contains(s.UniqueId))
                {
                    // The first member's Mute is the reference value. Any member that differs
                    // makes the result null (mixed). For example, true,true gives true, and
                    // true,false gives null.
                    if (first == null)
                        first = s;
                    if (first.Mute != s.Mute)
                        return null;
                }
            }
            // If no module belongs to algoEq, there is no shared mute state and null is returned.
            if (first == null)
                return null;
            return first.Mute;
        }

        internal bool? IsGroupMuted(SynopticObjectViewModel sovm)
        {
            // The sequence includes every module whose Group equals sovm.Group. It reads
            // SynopticObjects, while the other checks read the synopticObjects field.
            IEnumerable<SynopticObjectViewModel> seq = SynopticObjects.Where<SynopticObjectViewModel>(x => x.Group == sovm.Group);
            if (seq.Count() != 0)
            {
                foreach (SynopticObjectViewModel s in seq)
                {
                    if (s.Mute != sovm.Mute)
                        return null;
                }
            }
            // With no other module in the group, or with all of them agreeing, the result is
            // sovm.Mute itself.
            return sovm.Mute;
        }

        internal bool IsGroupSolo(SynopticObjectViewModel sovm)
        {
            // True only when every module in sovm's group is solo.
            foreach (SynopticObjectViewModel s in synopticObjects)
            {
                if (s.Group == sovm.Group && s.Solo == false)
                    return false;
            }
            return true;
        }

        public bool FPSCheck { get; set; }
        public void StatusApply(byte[] status, int offset, byte controllerID)
        {
            // Status is dropped during shutdown or while objects are being moved.
            if (Application.Current == null)//shutdown
                return;
            if (move == true)
                return;
            // When InterlockRefresh is on, status is dropped while the controller still has queued
            // commands.
            if ((Application.Current as App).Options2.InterlockRefresh == true
                && GetController(controllerID).CommandQueue.Count > 0)
            {
                return;
            }
            if (BlockStatus == true)
                return;
            // Status from a controller that is not connected, or while BlockStatus is set, is
            // ignored.
            if (GetController(controllerID).IsConnected == false)
                return;


            // Slave frame-rate figures are notified only while FPSCheck is on, and they refer to
            // CurrentObject, not to the rows below.
            if (FPSCheck == true)
            {
                OnPropertyChanged("FPSSlave");
                OnPropertyChanged("FPSMaxSlave");
                OnPropertyChanged("FPSMinSlave");
                OnPropertyChanged("SlaveDeltamax");
            }
            App a = (App)Application.Current;
            // The frame needs at least the subnet byte and the row-count byte at offset. Otherwise
            // nothing is applied.
            if (status == null || offset < 0 || offset + 2 > status.Length)
                return;
            // The frame layout is [subnet][row count], then rows of [marker][slave id][len][len
            // data bytes]. For example, {5,2, 0,7,2,a,b, 238,9,0} gives SetStatus for slave 7 on
            // subnet 5, then SetComError for slave 9.
            byte subnetid = status[offset++];
            byte nrows = status[offset++];
            int position = offset;
            // The buffer has room for 255 bytes, which covers any length a byte can encode. It is
            // cleared per row, so SetStatus sees zeros after the current row's data, never bytes
            // left over from an earlier row.
            byte[] data = new byte[255];

            for (int remaining = nrows; remaining > 0; remaining--)
            {
                Array.Clear(data, 0, data.Length);
                // A truncated row header or payload ends parsing. Rows already handled stay
                // applied.
                if (position + 3 > status.Length)
                    break;
                bool communicationerror = status[position] == 238;
                byte slaveid = status[position + 1];
                byte len = status[position + 2];
                if (position + 3 + len > status.Length)
                    break;
                Array.Copy(status, position + 3, data, 0, len);

                // A marker of 238 takes precedence even when len is non-zero; those data bytes are
                // skipped unused. A zero-length row without that marker is logged as "err2, len
                // 0".
                if (communicationerror)
                    a.svm.SetComError(slaveid, subnetid, communicationerror, controllerID);
                else if (len > 0)
                    SetStatus(slaveid, data, subnetid, controllerID);
                else
                    LogStatusError(controllerID, subnetid, slaveid, "err2, len 0");

                // Advances past the three header bytes and the payload. For example, a row at 2
                // with len 2 moves to 7.
                position = position + 3 + len;
            }
        }
    }
}
