/*
 * Binds the synoptic view's menu and toolbar actions to ICommand properties and holds the handlers
 * and can-execute checks behind many of them. Each command property creates its DelegateCommand on
 * first read and stores it in a backing field, so every binding that reads the property gets the
 * same instance. Handlers mostly act on the current Selection: they add device commands to each
 * object's controller, change algorithm membership through AlgorithmDataSource, or open windows
 * bound to this view model. Can-execute checks read connection flags, mode flags, Selection and
 * currentFU. Logic-ID saves report their results through SetLogicIdCallback, which writes debug
 * log lines.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.IO.Compression;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ionic.Zip;
using NorroVia.Commands;
using NorroVia.Converters;
using NorroVia.Models;
using NorroVia.Views;
using Xceed.Wpf.AvalonDock.Layout;
using NorroVia.Utils;

namespace NorroVia.ViewModels
{
    public partial class SynopticViewModel : ViewModelBase
    {
        // Object Commands


        public ICommand HelpShowCommand
        {
            get
            {
                if (this.helpShowCommand == null)
                {
                    // The lambda defers to HelpShow, which works out the help file path each time
                    // the command runs, not when the command is built.
                    this.helpShowCommand = new DelegateCommand(() => this.HelpShow());
                }
                return this.helpShowCommand;
            }
        }

        public ICommand AutoTestCommand
        {
            get
            {
                if (this.autoTestCommand == null)
                {
                    // AutoTest is enabled only in sound-check mode with a non-empty Selection, as
                    // AutoTestCanExecute below requires.
                    this.autoTestCommand = new DelegateCommand(()=>AutoTest(), ()=>AutoTestCanExecute());
                }
                return this.autoTestCommand;
            }
        }

        public ICommand SaveLogicIdCommand
        {
            get
            {
                if (this.saveLogicIdCommand == null)
                {
                    // Method groups are passed directly. SaveLogicIdCanExecute turns the command
                    // off while currentFU holds a value.
                    this.saveLogicIdCommand = new DelegateCommand( SaveLogicId, SaveLogicIdCanExecute);
                }
                return this.saveLogicIdCommand;
            }
        }

        public ICommand SummaryCommand
        {
            get
            {
                if (this.summaryCommand == null)
                {
                    this.summaryCommand = new DelegateCommand(() => DockingSummaryCreate());
                }
                return this.summaryCommand;
            }
        }

        /// <summary>
        /// Adds a hardware parameter command to each selected object's controller, plus a raw
        /// system reset for objects whose identity revision is below 10. For example, an object at
        /// revision 9 gets two commands, amp parameters then reset, while one at revision 10 or
        /// higher gets only the amp parameters command. An empty selection shows a warning and adds
        /// nothing.
        /// </summary>
        private void DeviceResetAngleProcedure()
        {
            if (Selection.Count == 0)
            {
                MessageBox.Show("No Objects Selected!", (Application.Current as App).svm.AppNameByVersion(),
                    MessageBoxButton.OK, MessageBoxImage.Warning);                
                return;
            }

            foreach (SynopticObjectViewModel sel in Selection)
            {
                // Revision 10 is the first value that takes the else branch, so only revisions 0
                // to 9 receive the extra reset.
                if ( sel.ObjectModel.Identity.Revision < 10 )
                {                
                

                    // The third argument is 2 here, beside the two-byte payload { 0, 1 }, and 0 in
                    // the reset command below, beside its null payload. The remaining arguments
                    // are the same in both commands.
                    CommandModel cmd = new CommandModel();
                    cmd.Embed(sel.Line,
                              sel.ID,
                              2,
                              (ushort)EServiceList.SYS_AMP_PARAMETERS,
                              new byte[] { 0, 1 },
                              20,
                              0, 3, 1600, true, "set hardware", null, sel.ObjectModel.Identity.Description);
                    sel.GetController().AddCommand(cmd);

                    // The reset is added to the same controller after the parameter command, so it
                    // follows that command rather than preceding it.
                    CommandModel resetCom = new CommandModel();

                    resetCom.Embed(sel.Line,
                              sel.ID,
                              0,
                              (ushort)EServiceList.SYS_RESET,
                              null,
                              20,
                              0, 3, 1600, true, "raw system reset", null, sel.ObjectModel.Identity.Description);
                    sel.GetController().AddCommand(resetCom);
                }
                else
                {
                    // This is the same command as the first one in the low-revision branch,
                    // without the trailing reset.
                    CommandModel cmd = new CommandModel();
                    cmd.Embed(sel.Line,
                              sel.ID,
                              2,
                              (ushort)EServiceList.SYS_AMP_PARAMETERS,
                              new byte[] { 0, 1 },
                              20,
                              0, 3, 1600, true, "set hardware", null, sel.ObjectModel.Identity.Description);
                    sel.GetController().AddCommand(cmd);

                }


            }
        }
        private void SerialSetupShowExecuted()
        {
            // Init runs before the view is built, so the dialog binds to an initialized view
            // model. ShowDialog blocks until the dialog is closed.
            SerialPortSetupViewModel s = new SerialPortSetupViewModel();
            s.Init();
            SerialPortSetupView psv = new SerialPortSetupView { DataContext = s };
            psv.ShowDialog();
            return;
        }
        /// <summary>
        /// Returns false whenever currentFU is set and true otherwise. LoadCanExecute below applies
        /// the same rule.
        /// </summary>
        private bool SaveLogicIdCanExecute()
        {
            if (this.currentFU != null)
                return false;
            return true;
        }

        private bool AutoTestCanExecute()
        {
            return this.IsModeSoundCheck && this.Selection.Count != 0;
        }

        public ICommand ResetObjectsCommand
        {
            get
            {
                if (this.resetOjectsCommand == null)
                {
                    this.resetOjectsCommand = new DelegateCommand(() =>this.ResetObjectsExecute(), () => ResetObjectsCanExecute());
                }
                return this.resetOjectsCommand;
            }
        }

        /// <summary>
        /// Requires IsOnlineSoundCheck, not the IsModeSoundCheck flag that AutoTestCanExecute
        /// reads, plus a non-empty Selection.
        /// </summary>
        private bool ResetObjectsCanExecute()
        {
            return this.IsOnlineSoundCheck && this.Selection.Count != 0;
        }

        /// <summary>
        /// Shared by the display on/off and bypass override commands below, so all four are enabled
        /// only while IsConnected is true.
        /// </summary>
        private bool BroadcastCanExecute()
        {
            return this.IsConnected;
        }

        public ICommand OpenFPSViewCommand
        {
            get
            {
                if (this.openFPSViewCommand == null)
                {
                    this.openFPSViewCommand = new DelegateCommand(() => this.OpenFPSView());
                }
                return this.openFPSViewCommand;
            }
        }

        public ICommand LogTableViewCommand
        {
            get
            {
                if (this.logTableViewCommand == null)
                {
                    this.logTableViewCommand = new DelegateCommand(() => this.LogTableView());
                }
                return this.logTableViewCommand;
            }
        }

        public ICommand LogTableEraseCommand
        {
            get
            {
                if (this.logTableEraseCommand == null)
                {
                    this.logTableEraseCommand = new DelegateCommand(() => this.LogTableErase());
                }
                return this.logTableEraseCommand;
            }
        }

        public ICommand OutputWindowShowCommand
        {
            get
            {
                if (this.outputWindowShowCommand == null)
                {
                    this.outputWindowShowCommand = new DelegateCommand(() => this.OutWindowShow());
                }
                return this.outputWindowShowCommand;
            }
        }

        public ICommand ArrangeCommand
        {
            get
            {
                if (this.arrangeCommand == null)
                {
                    this.arrangeCommand = new DelegateCommand(ArrangeExecute, ArrangeCanExecute);
                }
                return this.arrangeCommand;
            }
        }
    
        public ICommand AlgoViewCommand
        {
            get
            {
                if (this.algoViewCommand == null)
                    this.algoViewCommand =
                    new DelegateCommand((_param) => this.AlgoViewShow(_param));
                return this.algoViewCommand;
            }
        }

        public ICommand OpenRouterNetConfigCommand
        {
            get
            {
                if (this.openRouterNetConfigCommand == null)
                {
                    this.openRouterNetConfigCommand = new DelegateCommand( RouterNetConfigShow, RouterNetConfigShowCanExecute );
                }
                return this.openRouterNetConfigCommand;
            }
        }

        /// <summary>
        /// Enabled when either link is present. The USB check runs first, so DiscoveryVM is asked
        /// about Ethernet only when USB is not connected. With neither link, the router network
        /// configuration cannot be opened.
        /// </summary>
        private bool RouterNetConfigShowCanExecute()
        {
            if ((Application.Current as App).IsUsbC8Connected)
            {
                return true;
            }
            if (this.DiscoveryVM.IsOneEthConnected())
            {
                return true;
            }
            return false;
        }

        public ICommand OpenNetConfigCommand
        {
            get
            {
                if (this.openNetConfigCommand == null)
                {
                    this.openNetConfigCommand = new DelegateCommand(() => this.NetConfigShow());
                }
                return this.openNetConfigCommand;
            }
        }

        public ICommand AlignTopCommand
        {
            get
            {
                if (this.alignTopCommand == null)
                {
                    // Top alignment is gated by NotLockedAndSelectionCanExecute.
                    this.alignTopCommand = new DelegateCommand( AlignTop , NotLockedAndSelectionCanExecute);
                }
                return this.alignTopCommand;
            }
        }

        /// <summary>
        /// Opens a modeless FPS window bound to this view model and owned by the main window, so
        /// WPF keeps it above its owner and closes it along with it. Each call builds a new window;
        /// unlike OpenSystemView, it does not look for one that is already open.
        /// </summary>
        private void OpenFPSView()
        {
            NorroVia.Views.FPSView fpsWindow = new Views.FPSView();
            fpsWindow.DataContext = this;
            fpsWindow.Owner = Application.Current.MainWindow;
            fpsWindow.Show();
            // The closing handler is what clears IsFpsActive again.
            fpsWindow.Closing += new CancelEventHandler(v_Closing);
            IsFpsActive = true;
        }

        /// <summary>
        /// Plain auto-property: setting it raises no property-changed notification, so bindings to
        /// it are not refreshed by these writes.
        /// </summary>
        public bool IsFpsActive { get; set; }

        /// <summary>
        /// Unsubscribing with a new delegate instance works because delegates compare equal when
        /// their target and method match.
        /// </summary>
        private void v_Closing(object sender, CancelEventArgs e)
        {
            ((FPSView)sender).Closing -= new CancelEventHandler(v_Closing);
            IsFpsActive = false;
        }

        public ICommand ZoomFitCommand
        {
            get
            {
                if (this.zoomFitCommand == null)
                {
                    this.zoomFitCommand = new DelegateCommand(() => this.ZoomFit());
                }
                return this.zoomFitCommand;
            }
        }

        public ICommand ZoomWinCommand
        {
            get
            {
                if (this.zoomWinCommand == null)
                {
                    this.zoomWinCommand = new DelegateCommand(() => this.ZoomWin());
                }
                return this.zoomWinCommand;
            }
        }

        public ICommand Zoom100Command
        {
            get
            {
                if (this.zoom100Command == null)
                {
                    this.zoom100Command = new DelegateCommand( () => this.Zoom100());
                }
                return this.zoom100Command;
            }
        }

        public ICommand ZoomInCommand
        {
            get
            {
                if (this.zoomInCommand == null)
                {
                    this.zoomInCommand = new DelegateCommand(() => this.ZoomIn());
                }
                return this.zoomInCommand;
            }
        }

        public ICommand ZoomOutCommand
        {
            get
            {
                if (this.zoomOutCommand == null)
                {
                    this.zoomOutCommand = new DelegateCommand(() => this.ZoomOut());
                }
                return this.zoomOutCommand;
            }
        }
        
        public ICommand AddObjectShowCommand
        {
            get
            {
                if (this.addObjectShowCommand == null)
                {
                    // Adding objects is gated by NotConnectedCanExecute.
                    this.addObjectShowCommand = new DelegateCommand( () => this.AddObjectShow() , NotConnectedCanExecute);
                }
                return this.addObjectShowCommand;
            }
        }

        public ICommand DeleteSelectionCommand
        {
            get
            {
                if (this.deleteSelectionCommand == null)
                {
                    this.deleteSelectionCommand = new DelegateCommand( DeleteSelection , DeleteSelecionCanExecute  );
                }
                return this.deleteSelectionCommand;
            }
        }
        
        #region ActiveX
        public ICommand OpenCommTestCommand
        {
            get
            {
                if (this.openCommTestCommand == null)
                {
                    this.openCommTestCommand = new DelegateCommand(() => this.openCommTest());
                }
                return this.openCommTestCommand;
            }
        }
        #endregion

        #region Net Commands
        public ICommand SynchronizeCommand
        {
            get
            {
                if (this.synchronizeCommand == null)
                {
                    // Synchronize and SaveAll share ConnectedCanExecute.
                    this.synchronizeCommand = new DelegateCommand(() => this.Synchronize() ,ConnectedCanExecute);
                }
                return this.synchronizeCommand;
            }
        }


        public ICommand SaveAllCommand
        {
            get
            {
                if (this.saveAllCommand == null)
                {
                    this.saveAllCommand = new DelegateCommand(() => this.SaveAll() , ConnectedCanExecute);
                }
                return this.saveAllCommand;
            }
        }

        #endregion

        #region CommandLine Commands
        public ICommand DemoToggleCommand
        {
            get
            {
                if (this.demoToggleCommand == null)
                {
                    this.demoToggleCommand = new DelegateCommand(() => this.Demo());
                }
                return this.demoToggleCommand;
            }
        }

        public ICommand ExitCommand
        {
            get
            {
                if (this.exitCommand == null)
                {
                    this.exitCommand = new DelegateCommand(() => this.Exit());
                }
                return this.exitCommand;
            }
        }

        public ICommand OpenWizard
        {
            get
            {
                if (this.openWizard == null)
                {
                    this.openWizard = new DelegateCommand(() => this.LoadWizard());
                }
                return this.openWizard;
            }
        }
        #endregion

        #region File Commands
        /// <summary>
        /// Saves logic IDs in three passes. First every synoptic object saves its video logic ID.
        /// Next, only view models whose Matched status is MATCHED save their logic ID. Last, each
        /// registered model with status NOT_MATCHED_PLUS saves with SetLogicIdCallback, which
        /// reports the outcome.
        /// </summary>
        public void SaveLogicId()
        {
            foreach (SynopticObjectViewModel sov in SynopticObjects)
            {
                sov.LogicIdVideoSave();
            }


            // Filtering on MATCHED means view models in any other status get only the video save
            // from the first pass.
            foreach (SynopticObjectViewModel sov in SynopticObjects.Where( x => x.Matched == SynopticObjectModel.EMatchStatus.MATCHED ))
            {


                sov.LogicIdSave();

            }

            foreach(SynopticObjectModel som in SynopticDataSource.RegisteredObjects.Where( x=> x.Matched == SynopticObjectModel.EMatchStatus.NOT_MATCHED_PLUS ))
            {
                // These models come from SynopticDataSource.RegisteredObjects, not from
                // SynopticObjects, and their outcomes are reported only through the callback's
                // debug log lines.
                som.LogicIdSave( SetLogicIdCallback );
            }
        }

        /// <summary>
        /// Logs the outcome of a logic-ID save. On an OK reply with a known target, the message
        /// names the target's LogicID and string ID. On OK with a null target, and on every other
        /// reply, the address is rebuilt from the received PDU and the replying controller. Every
        /// message is logged at DEBUG level.
        /// </summary>
        private void SetLogicIdCallback(ApplicationModel.EApplicationReply i, PDU receive, ControllerViewModel sender, SynopticObjectModel target  )
        {
            
            String mess;

            if (i == ApplicationModel.EApplicationReply.OK)
            {
                if (target != null)
                {
                    mess = "saved logic id, matched plus " + target.LogicID.ToString() + " to:" + target.GetStringId();
                }
                else
                {
                     // The address is rebuilt from the reply because target is null here, so there
                     // is no model to name. Subnet and controller ID are shown 1-based (stored
                     // value + 1); the slave is shown as received. For example, subnet 0 and
                     // controller ID 2 print as "3-1-slave". The byte casts wrap, so a stored 255
                     // would print as 0.
                     byte slave = receive.EmbeddedTargetSlave;
                     byte subnet = (byte)(receive.EmbeddedTargetSubnet + 1);
                     byte id =(byte)(sender.ID + 1);
                     mess = "saved logic id, matched plus, object not found " + id.ToString() + "-" + subnet.ToString() + "-" + slave.ToString();
                }
                (Application.Current as App).Log.Log(mess, KindStringPair.EKind.DEBUG);
            }
            else
            {
                // Every non-OK reply is logged with the reply kind and the same 1-based
                // id-subnet-slave address, built the same way as in the not-found branch above.
                byte slave = receive.EmbeddedTargetSlave;
                byte subnet = (byte)(receive.EmbeddedTargetSubnet + 1);
                byte id =(byte)(sender.ID + 1);
                mess = "setlogicid error (" + i.ToString()+"): " + id.ToString() + "-" + subnet.ToString() + "-" + slave.ToString();
                (Application.Current as App).Log.Log(mess, KindStringPair.EKind.DEBUG);
            }
        }


        #endregion

        /// <summary>
        /// In this file it is set only by FullScreenCommandExecute, where it decides whether the
        /// call enters or leaves full screen.
        /// </summary>
        public bool IsFullScreenMode { get; set; }
        /// <summary>
        /// Calls Startup on each view model whose Matched status is MATCHED or NOT_MATCHED_PLUS,
        /// reading the synopticObjects field directly. Objects in any other status are skipped.
        /// </summary>
        private void Startup()
        {
            foreach (SynopticObjectViewModel som in from x in this.synopticObjects
                                                    where x.Matched == SynopticObjectModel.EMatchStatus.MATCHED || x.Matched == SynopticObjectModel.EMatchStatus.NOT_MATCHED_PLUS
                                                    select x)
            {
                som.Startup();
            }
        }

        public ICommand ReregisterCommand
        {
            get
            {
                if (this.reregisterCommand == null)
                {
                    // The command runs OldStyleReregister, gated by ReregisterCanExecute.
                    this.reregisterCommand = new DelegateCommand( OldStyleReregister , ReregisterCanExecute );
                }
                return this.reregisterCommand;
            }
        }
        public ICommand NewSessionCommand
        {
            get
            {
                if (this.newSessionCommand == null)
                {
                    this.newSessionCommand = new DelegateCommand(NewSessionExecute, NewSessionCanExecute);
                }
                return this.newSessionCommand;
            }
        }
        public ICommand NewCommand
        {
            get
            {
                if (this.newCommand == null)
                {
                    this.newCommand = new DelegateCommand(NewSynopticExecute, NewSynopticCanExecute);
                }
                return this.newCommand;
            }
        }
        public ICommand LoadCommand
        {
            get
            {
                if (this.loadCommand == null)
                {
                    // Load uses the same NewSynopticCanExecute check as the New command.
                    this.loadCommand = new DelegateCommand(()=>this.Load(), NewSynopticCanExecute);
                }
                return this.loadCommand;
            }
        }
        public ICommand RestoreCommand
        {
            get
            {
                if (this.restoreCommand == null)
                {
                    this.restoreCommand = new DelegateCommand(restoreExecute, restoreCanExecute);
                }
                return this.restoreCommand;
            }
        }
        private bool LoadCanExecute()
        {
            if (this.currentFU != null)
                return false;
            return true;
        }

        public ICommand SaveCommand
        {
            get
            {
                if (this.saveCommand == null)
                {
                    // No can-execute delegate is supplied, so the command's availability is not
                    // tied to connection or selection here.
                    this.saveCommand = new DelegateCommand(SaveCmdFunc);
                }
                return this.saveCommand;
            }
        }

        public ICommand LoadSkinCommand
        {
            get
            {
                if (this.loadSkinCommand == null)
                    this.loadSkinCommand = new DelegateCommand(() => LoadSkin());
                return this.loadSkinCommand;
            }
        }
        public ICommand QuickLoadSkinCommand
        {
            get
            {
                if (this.quickLoadSkinCommand == null)
                {
                    // The command parameter from the binding is passed unchanged to QuickLoadSkin.
                    this.quickLoadSkinCommand = new DelegateCommand((_param) => QuickLoadSkin(_param));
                }
                return this.quickLoadSkinCommand;
            }
        }

        public ICommand ConnectionToggleCommand
        {
            get
            {
                if (this.connectionToggleCommand == null)
                {
                    this.connectionToggleCommand = new DelegateCommand( () => this.ConnectionToggle() , ConnectionToggleCanExecute );
                }
                return this.connectionToggleCommand;
            }
        }
        #region Configuration Commands
        public ICommand ConfigCommand
        {
            get
            {
                if (this.configCommand == null)
                {
                    this.configCommand = new DelegateCommand(() => this.Config());
                }
                return this.configCommand;
            }
        }

        public ICommand ModeSetSetupCommand
        {
            get
            {
                if (this.modeSetSetupCommand == null)
                {
                    this.modeSetSetupCommand = new DelegateCommand(() => this.ModeSetSetup());
                }
                return this.modeSetSetupCommand;
            }
        }

        public ICommand ModeSetSoundCheckCommand
        {
            get
            {
                if (this.modeSetSoundCheckCommand == null)
                {
                    this.modeSetSoundCheckCommand = new DelegateCommand(() => this.ModeSetSoundCheck());
                }
                return this.modeSetSoundCheckCommand;
            }
        }
        #endregion
        #region Firmware Commands
        public ICommand FirmwareUpgradeCommand
        {
            get
            {
                if (this.firmwareUpgradeCommand == null)
                {
                    // Firmware upgrade needs at least one selected object, as FUCanExecute checks.
                    this.firmwareUpgradeCommand = new DelegateCommand( () => this.FirmwareUpgrade() , FUCanExecute);
                }
                return this.firmwareUpgradeCommand;
            }
        }

        public ICommand CommandTestCommand
        {
            get
            {
                if (this.commandTestCommand == null)
                {
                    this.commandTestCommand = new DelegateCommand( () => this.CommandTest());
                }
                return this.commandTestCommand;
            }
        }

        /// <summary>
        /// Looks only at Selection; unlike LoadCanExecute, it does not consult currentFU.
        /// </summary>
        private bool FUCanExecute()
        {
            if (this.Selection.Count==0)
                return false;
            return true;
        }

        public ICommand AboutCommand
        {
            get
            {
                if (this.aboutCommand == null)
                {
                    this.aboutCommand = new DelegateCommand(() => this.About());
                }
                return this.aboutCommand;
            }
        }
        #endregion

        #region Logging commands

        public ICommand CommLogOpenCommand
        {
            get
            {
                if (this.commLogOpenCommand == null)
                {
                    this.commLogOpenCommand = new DelegateCommand(() => this.CommLogOpen());
                }
                return this.commLogOpenCommand;
            }
        }

        #endregion

        public ICommand RouterFULoadCommand
        {
            get
            {
                if (this.routerFULoadCommand == null)
                {
                    // Router firmware loading depends only on the App's IsUsbConnected flag,
                    // through FURouterCanExecute.
                    this.routerFULoadCommand = new DelegateCommand(RouterFULoad, FURouterCanExecute);
                }
                return this.routerFULoadCommand;
            }
        }

        private bool FURouterCanExecute()
        {
            return ((Application.Current as App).IsUsbConnected);
        }

        public ICommand DBModulesFirmwareUpgradeShowViewCommand
        {
            get
            {
                if(this.dbModulesFirmwareUpgradeShowViewCommand == null)
                {
                    this.dbModulesFirmwareUpgradeShowViewCommand = new DelegateCommand( dbModulesFirmwareUpgradeShowViewExecute, dbModulesFirmwareUpgradeShowViewCanExecute);
                }
                return this.dbModulesFirmwareUpgradeShowViewCommand;
            }
        }

        public ICommand SetDisplayCommandOn
        {
            get
            {
                if(this.displayONcommand == null)
                {
                    this.displayONcommand = new DelegateCommand(DisplayOnExecute, BroadcastCanExecute);
                }
                return this.displayONcommand;
            }
        }

        public ICommand SetDisplayCommandOff
        {
            get
            {
                if(this.displayOFFcommand==null)
                {
                    this.displayOFFcommand = new DelegateCommand( DisplayOffExecute, BroadcastCanExecute );
                }
                return this.displayOFFcommand;
            }
        }

        public ICommand BypassOverrideCommandOn
        {
            get
            {
                if (this.bypassOverrideEnableCommand == null)
                {
                    this.bypassOverrideEnableCommand = new DelegateCommand(BypassOverrideEnableExecute, BroadcastCanExecute);
                }
                return this.bypassOverrideEnableCommand;
            }
        }

        public ICommand BypassOverrideCommandOff
        {
            get
            {
                if (this.bypassOverrideDisableCommand == null)
                {
                    this.bypassOverrideDisableCommand = new DelegateCommand(BypassOverrideDisableExecute, BroadcastCanExecute);
                }
                return this.bypassOverrideDisableCommand;
            }
        }

        #region Algo management

        public ICommand EVACErrorEnableCommand
        {
            get
            {
                if (this.evacErrEnableCommand == null)
                {
                    // The error enable and disable commands get no can-execute delegate, unlike
                    // the ResDebug pair below, which share ResDebugCanExecute.
                    this.evacErrEnableCommand = new DelegateCommand(ErrorOnExecute);
                }
                return this.evacErrEnableCommand;
            }
        }

        public ICommand EVACErrorDisableCommand
        {
            get
            {
                if (this.evacErrDisableCommand == null)
                {
                    this.evacErrDisableCommand = new DelegateCommand(ErrorOffExecute);
                }
                return this.evacErrDisableCommand;
            }
        }

        public ICommand EVACResDebugEnableCommand
        {
            get
            {
                if (this.evacResDebugEnableCommand == null)
                {
                    this.evacResDebugEnableCommand = new DelegateCommand( ResDebugOnExecute, ResDebugCanExecute);
                }
                return this.evacResDebugEnableCommand;
            }
        }

        public ICommand EVACResDebugDisableCommand
        {
            get
            {
                if (this.evacResDebugDisableCommand == null)
                {
                    this.evacResDebugDisableCommand = new DelegateCommand( ResDebugOffExecute, ResDebugCanExecute );
                }
                return this.evacResDebugDisableCommand;
            }
        }
        /// <summary>
        /// Reuses the converter's logic outside a binding. Selection is passed as the value and the
        /// kind as the converter parameter, with target type and culture null. The result is cast
        /// to bool, so the cast throws if the converter returns anything but a boxed bool.
        /// </summary>
        public bool CheckAlgoFilter(AlgorithmDataSource.EAlgoKind akind)
        {
            CheckAlgoFilterConverter conv = new CheckAlgoFilterConverter();
            return (bool)conv.Convert(this.Selection, null, akind, null);
        }

        /// <summary>
        /// Creates an algorithm of the given kind, registers it, and seeds its defaults from the
        /// first selected object. It then adds every selected object and opens the detail view.
        /// Afterwards it refreshes the summary, warns when CheckAlgo fails, and removes empty
        /// algorithms. Any exception ends the method silently through the catch. With an empty
        /// Selection, Selection[0] throws after AlgoAdd has already run, so DeleteEmptyAlgos is not
        /// reached on that call.
        /// </summary>
        public void AlgoNew(AlgorithmDataSource.EAlgoKind kind)
        {
            try
            {
                AlgorithmViewModel avm = AlgorithmDataSource.CreateAlgo(kind);
                AlgorithmDataSource.AlgoAdd(avm);

                // SetDefault reads the first selected object, so the order of Selection decides
                // whose settings seed the new algorithm.
                avm.SetDefault(Selection[0]);

                foreach (SynopticObjectViewModel sovm in Selection)
                {
                    avm.AddObject(sovm);
                    // not fine grained
                    sovm.FireAlgoList();
                    sovm.FireStringID();
                }
                // The detail view opens only after every selected object has been added.
                avm.OpenAlgoDetailCommand.Execute(null);
                sovm_SummaryFiring();

                // The warning comes after the detail view has opened, and the algorithm stays
                // registered even when CheckAlgo returns false.
                if (!avm.CheckAlgo())
                    MessageBox.Show("Please, check Function parameters: some objects have too much delay!", (Application.Current as App).svm.AppNameByVersion(),
                                    MessageBoxButton.OK, MessageBoxImage.Exclamation);

                AlgorithmDataSource.DeleteEmptyAlgos();
            }
            catch (Exception)
            {
                return;
            }
        }

        /// <summary>
        /// Keeps a single system view for calls made through this method. If a window of exactly
        /// type WinSystemView is open, it is activated and the method returns. Otherwise a new
        /// modeless one bound to this view model is shown, with no owner set.
        /// </summary>
        private void OpenSystemView()
        {
            foreach (Window w in Application.Current.Windows)
            {
                if (w.GetType() == typeof(WinSystemView))
                {
                    w.Activate();
                    return;
                }
            }

            WinSystemView systemView = new WinSystemView { DataContext = this };
            systemView.Show();
        }

        /// <summary>
        /// Group 0 is the ungrouped value that DeleteGroup writes, so it returns without opening
        /// anything. Otherwise the first object in SynopticObjects with that group number opens the
        /// group detail view; if no object has that number, nothing happens.
        /// </summary>
        private void OpenGroup(int _param)
        {
            if (_param == 0)
                return;

            SynopticObjectViewModel sovm = SynopticObjects.FirstOrDefault(x => x.Group == _param);
            if (sovm != null)
            {
                sovm.GroupDetailViewOpen();
            }
        }

        /// <summary>
        /// Ungroups by setting Group to 0 on every object that carried the given number. It walks
        /// the SynopticObjects of the application-wide svm rather than this instance's collection.
        /// Passing 0 changes nothing, since the matching objects already hold 0.
        /// </summary>
        private void DeleteGroup(int _param)
        {
            foreach (SynopticObjectViewModel sovm in (Application.Current as App).svm.SynopticObjects)
            {
                if (sovm.Group == _param)
                {
                    sovm.Group = 0;
                }
            }
        }

        /// <summary>
        /// Toggles borderless full screen on the main window. Entering stores the current
        /// WindowState in OldStyle, removes the border and maximizes. Leaving restores a single
        /// border and the stored state. For example, a Normal window goes full screen and comes
        /// back as Normal, while one that was already Maximized comes back Maximized with its
        /// border.
        /// </summary>
        public void FullScreenCommandExecute()
        {
            Window mainWindow = Application.Current.MainWindow;

            if (IsFullScreenMode)
            {
                mainWindow.WindowStyle = WindowStyle.SingleBorderWindow;
                mainWindow.WindowState = OldStyle;
                IsFullScreenMode = false;
                return;
            }

            OldStyle = mainWindow.WindowState;
            mainWindow.WindowStyle = WindowStyle.None;
            // An already maximized window is cycled through Normal so that maximize is applied
            // again under the borderless style; assigning Maximized alone would leave the state
            // unchanged.
            if (mainWindow.WindowState == WindowState.Maximized)
            {
                mainWindow.WindowState = WindowState.Normal;
                mainWindow.WindowState = WindowState.Maximized;
            }
            else
            {
                mainWindow.WindowState = WindowState.Maximized;
            }
            IsFullScreenMode = true;
        }

        /// <summary>
        /// These thin wrappers only fix the kind that is passed to AlgoNew.
        /// </summary>
        private void AlgoNewMaster()
        {
            AlgoNew(AlgorithmDataSource.EAlgoKind.MASTER);
        }

        private void AlgoNewCurve()
        {
            AlgoNew(AlgorithmDataSource.EAlgoKind.CURVE);
        }

        private void AlgoNewTilt()
        {
            AlgoNew(AlgorithmDataSource.EAlgoKind.TILT);
        }

        private void AlgoNewEq()
        {
            AlgoNew(AlgorithmDataSource.EAlgoKind.EQ);
        }

        /// <summary>
        /// Adds every selected object to an existing algorithm and refreshes each object's
        /// algorithm list and string ID. It then warns if CheckAlgo fails and removes empty
        /// algorithms. A null algorithm returns before any change. An empty Selection adds nothing
        /// but still runs the check and the cleanup.
        /// </summary>
        public void AlgoAddTo(AlgorithmViewModel avm)
        {
            if (avm == null)
                return;

            foreach (SynopticObjectViewModel sovm in Selection)
            {
                avm.AddObject(sovm);
                // not fine grained
                sovm.FireAlgoList();
                sovm.FireStringID();
            }


            if (!avm.CheckAlgo())
                MessageBox.Show("Please, check Function parameters: some objects have too much delay!", (Application.Current as App).svm.AppNameByVersion(),
                                MessageBoxButton.OK, MessageBoxImage.Exclamation);

            AlgorithmDataSource.DeleteEmptyAlgos();
        }

        /// <summary>
        /// Removes each selected object from the algorithm with ObjDel(sov, true) and refreshes its
        /// algorithm list and string ID. Unlike AlgoAddTo, it runs no CheckAlgo warning. The
        /// cleanup runs once, after all removals, so an algorithm emptied by this selection is
        /// handled in that same pass.
        /// </summary>
        public void AlgoRemoveFrom(AlgorithmViewModel algoVm)
        {
            if (algoVm == null)
                return;
            foreach (SynopticObjectViewModel sov in Selection)
            {
                algoVm.ObjDel(sov, true);

                // not fine grained
                sov.FireAlgoList();
                sov.FireStringID();
            }
            AlgorithmDataSource.DeleteEmptyAlgos();
        }

        /// <summary>
        /// Hands algoKind through untyped to AlgorithmDataSource.RemoveObject for each selected
        /// object. Unlike AlgoRemoveFrom, it fires no algorithm-list or string-ID notifications and
        /// runs no empty-algorithm cleanup.
        /// </summary>
        public void KinAlgoRemoveFrom(object algoKind)
        {
            foreach (SynopticObjectViewModel sov in Selection)
            {
                AlgorithmDataSource.RemoveObject(sov, algoKind);
            }

        }
        #endregion
        /// <summary>
        /// Repeats the Selection check that AutoTestCanExecute makes, so a direct call with nothing
        /// selected shows an error box instead of opening the test. The view model receives the
        /// Selection, and ElectronicCheck is called before the window is shown.
        /// </summary>
        private void AutoTest()
        {
            if (Selection.Count == 0)
            {
                MessageBox.Show(
                    "No Objects Selected. Test Aborted", (Application.Current as App).svm.AppNameByVersion(),
                    MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            AutoTestViewModel atvm = new AutoTestViewModel(Selection);
            AutoTest2View ATView = new AutoTest2View();
            ATView.Owner = Application.Current.MainWindow;
            ATView.DataContext = atvm;
            atvm.ElectronicCheck();
            ATView.Show();
        }

        /// <summary>
        /// Sends a reset to each selected object after a Yes confirmation. An empty selection shows
        /// a message and stops; answering No stops before any window is closed or reset sent.
        /// </summary>
        private void ResetObjectsExecute()
        {
            if (Selection.Count == 0)
            {
                MessageBox.Show("Switch the signal ON", (Application.Current as App).svm.AppNameByVersion(),
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            if (MessageBox.Show("All selected objects will be unmuted and ungrouped in default state. Continue?",
                (Application.Current as App).svm.AppNameByVersion(), MessageBoxButton.YesNo, MessageBoxImage.Question)
                == MessageBoxResult.No)
            {
                return;
            }

            // The data source's windows are closed before any reset is sent.
            SynopticDataSource.CloseAllWindows();

            foreach (SynopticObjectViewModel sovm in Selection)
            {
                sovm.ObjectResetSend();
            }

        }


        /// <summary>
        /// Closes every open SynopticSummary2View window, then toggles SummaryVisibility, where any
        /// value other than Visible becomes Visible. A Zoom change is raised last, so bindings that
        /// depend on Zoom read it again after the visibility change.
        /// </summary>
        void SummaryCreate()
        {
            foreach (Window w in Application.Current.Windows)
            {
                if (w.GetType() == typeof(SynopticSummary2View))
                {
                    w.Close();
                }
            }

            if (this.SummaryVisibility == Visibility.Visible)
            {
                this.SummaryVisibility = Visibility.Collapsed;
            }
            else
            {
                this.SummaryVisibility = Visibility.Visible;
            }

            OnPropertyChanged("Zoom");
        }

        #region Help facilities
        private void HelpShow()
        {
            string assemblylocation = Assembly.GetExecutingAssembly().Location;
            FileInfo f = new FileInfo(assemblylocation);

            string helpLocation = "file:///" + f.DirectoryName + Path.DirectorySeparatorChar + "docs" + Path.DirectorySeparatorChar + "NorroViaHelp.html";

            // UseShellExecute must be true for a document or URI to open in its associated
            // application; with false, Process.Start would try to run the target as an executable.
            Process.Start(new ProcessStartInfo(helpLocation) { UseShellExecute = true });
        }

        /// <summary>
        /// Uses the same path construction as HelpShow, aimed at the Ethernet connection quick
        /// start PDF in the docs folder.
        /// </summary>
        private void HelpEthConnection()
        {
            string assemblylocation = Assembly.GetExecutingAssembly().Location;
            FileInfo f = new FileInfo(assemblylocation);

            string pdfLocation = "file:///" + f.DirectoryName + Path.DirectorySeparatorChar + "docs" + Path.DirectorySeparatorChar + "NorroVia" + " Ethernet Connection quick start guide.pdf";

            Process.Start(new ProcessStartInfo(pdfLocation) { UseShellExecute = true });
        }
        /// <summary>
        /// Uses the same path construction as HelpShow, aimed at the firmware release note PDF.
        /// </summary>
        private void HelpFwRelease()
        {
            string assemblylocation = Assembly.GetExecutingAssembly().Location;
            FileInfo f = new FileInfo(assemblylocation);

            string pdfLocation = "file:///" + f.DirectoryName + Path.DirectorySeparatorChar + "docs" + Path.DirectorySeparatorChar + "NorroVia firmware release note.pdf";

            Process.Start(new ProcessStartInfo(pdfLocation) { UseShellExecute = true });
        }
        /// <summary>
        /// Uses the same path construction as HelpShow, aimed at the quick reference PDF.
        /// </summary>
        private void QuickReference()
        {
            string assemblylocation = Assembly.GetExecutingAssembly().Location;
            FileInfo f = new FileInfo(assemblylocation);

            string pdfLocation = "file:///" + f.DirectoryName + Path.DirectorySeparatorChar + "docs" + Path.DirectorySeparatorChar + "DVA Network 1.0 - Quick reference.pdf";

            Process.Start(new ProcessStartInfo(pdfLocation) { UseShellExecute = true });
        }
        #endregion
    }
}
