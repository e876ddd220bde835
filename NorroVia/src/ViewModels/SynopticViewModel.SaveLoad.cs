/*
 * Saves and loads synoptic files, applies XAML skins, restores the last session, drives firmware
 * upgrades and demo animation, routes incoming status and bridge data to object view models, and
 * switches connection and registration modes. File work goes through SynopticDataSource, and
 * saving takes thisLock. Loading, restoring and batch loading share one sequence: set RequestMenu
 * to false, call Load(path, ref changed), set the title, mark every object MATCHED when the
 * logic-ID status is OK, then set RequestMenu back to true. Restoring is split in two:
 * restoreExecute asks the user and starts restoreExecuteTimer, and restoreExecute2 does the load
 * and undoes the wait state. Firmware upgrades also run in stages: FirmwareUpgrade prepares the
 * selected objects, and for object 0, SetBridge later creates the object and calls
 * FirmwareUpgradeContinue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using NorroVia.Utils;
using System.ComponentModel;
using NorroVia.Models;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Markup;
using NorroVia.Views;
using System.Windows.Threading;
using System.Threading.Tasks;
using System.Windows.Resources;
using System.Windows.Controls;
using Xceed.Wpf.AvalonDock.Layout.Serialization;
using Xceed.Wpf.AvalonDock;
using Xceed.Wpf.AvalonDock.Layout;
using NorroVia.Properties;
using Microsoft.Win32;
using USBClassLibrary;

namespace NorroVia.ViewModels
{
    using WinUsbNet;

    public partial class SynopticViewModel : ViewModelBase
    {
        /// <summary>
        /// Writes the current synoptic to the given path with no dialog. The autosave restore file
        /// and the dialog-driven Save both end up here.
        /// </summary>
        public void Save(string _filePath)
        {
            // Holding thisLock keeps the write from interleaving with any other code in the class
            // that locks the same object.
            lock (thisLock)
            {
                SynopticDataSource.Save(_filePath);
            }
        }

        /// <summary>
        /// Command handler that ignores the bool result of the dialog save.
        /// </summary>
        private void SaveCmdFunc()
        {
            Save();
        }

        /// <summary>
        /// Returns true only when the user confirms the dialog and the file is written. On cancel,
        /// Changed and Title stay as they are.
        /// </summary>
        public bool Save()
        {
            SaveFileDialog dialog = new SaveFileDialog();
            // The filter index order is .rdw, then .rds, then all files, so .rdw is the default
            // type offered.
            dialog.Filter = "System file (*.rdw) |*.rdw|Previous system file (*.rds)|*.rds|All Files (*.*)|*.*";
            // The suggested file name is the current title, so saving again proposes the name of
            // the last saved or loaded file.
            dialog.FileName = title;
            // Falls back to the documents path when no folder has been remembered or the
            // remembered folder no longer exists, for example after it was deleted.
            if (Properties.Settings.Default.LoadSavePath == string.Empty || !Directory.Exists(Properties.Settings.Default.LoadSavePath)){
                string myDocPath = App.GetMyDocPath();
                dialog.InitialDirectory = myDocPath;
            } else {
                dialog.InitialDirectory = Properties.Settings.Default.LoadSavePath;
            }

            if (dialog.ShowDialog() == true)
            {

                // Only the folder is persisted, so the next Save or Load dialog opens where this
                // one finished.
                Properties.Settings.Default.LoadSavePath = Path.GetDirectoryName(dialog.FileName);
                Properties.Settings.Default.Save();

                string filePath = dialog.FileName;
                dialog.AddExtension = true;
                Save(filePath);
                // Clearing Changed after a successful write marks the session as saved.
                Changed = false;
                // The title is the bare file name, e.g. "C:\shows\main.rdw" gives "main".
                Title = Path.GetFileNameWithoutExtension(filePath);
                return true;
            }
            return false;
        }


        /// <summary>
        /// Saves to the fixed restore path that IsRestoreFilePresent and restoreExecute2 read back.
        /// </summary>
        public void SaveRestoreFile()
        {
            try
            {
                Save(App.GetRestoreFilePath());
            }
            catch( Exception e )
            {
                // Any failure is rethrown as NotImplementedException carrying only the original
                // message, so callers see that exception type rather than the I/O one.
                throw new NotImplementedException( e.Message );
            }
        }

        /// <summary>
        /// Skin is cast to string and used as a bare file name under the Skins folder next to the
        /// executable. For example, "Name" becomes "&lt;exe dir&gt;\Skins\Name.xaml". A non-string
        /// argument throws InvalidCastException.
        /// </summary>
        public void QuickLoadSkin( object Skin )
        {
            string baseDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + Path.DirectorySeparatorChar + "Skins";
            // StartSkin is set before loading, so it holds the requested path even if LoadSkin
            // then falls back to the default skin.
            StartSkin = baseDir + "\\" + (string)Skin + ".xaml";
            LoadSkin(StartSkin);
        }

        /// <summary>
        /// Lets the user pick any .xaml file, starting in the Skins folder.
        /// </summary>
        public void LoadSkin()
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = "Skin File (*.xaml) |*.xaml";
            string baseDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + Path.DirectorySeparatorChar + "Skins";
            dialog.InitialDirectory = baseDir;

            if (dialog.ShowDialog() == true)
            {
                string filePath = dialog.FileName;
                StartSkin = filePath;
                LoadSkin(filePath);
                // Raised only on this dialog path, not by QuickLoadSkin or LoadSkin(path).
                OnPropertyChanged("IsModeConcert");
            }
        }

        /// <summary>
        /// A missing path is swapped for skin_db_light.xaml in the Skins folder. If that file is
        /// also missing, a "Skin not found" box is shown and nothing changes.
        /// </summary>
        public void LoadSkin(string path)
        {
            if (!File.Exists(path))
                path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Skins\\skin_db_light.xaml";

            if (File.Exists(path))
            {
                System.IO.FileStream fs =null;
                try
                {
                    // The stream is opened read-only and is disposed before the catch runs, so a
                    // failed load does not keep the file open.
                    using (fs = new System.IO.FileStream(path, FileMode.Open, FileAccess.Read))
                    {
                        // The cast throws if the XAML root is not a ResourceDictionary, and that
                        // lands in the catch below with the "Cannot load or merge" message.
                        ResourceDictionary dict = (ResourceDictionary)XamlReader.Load(fs);

                        // Clearing the merged dictionaries first keeps only one skin merged at a
                        // time, so keys from an earlier skin cannot leak into the new one.
                        Application.Current.Resources.MergedDictionaries.Clear();

                        // WPF looks up keys in the application's own dictionary before its merged
                        // dictionaries. These five keys are removed so that the values from the
                        // newly merged skin take effect.
                        if (Application.Current.Resources.Contains("SynopticBackground"))
                            Application.Current.Resources.Remove("SynopticBackground");

                        if (Application.Current.Resources.Contains("DetailBackground"))
                            Application.Current.Resources.Remove("DetailBackground");

                        if (Application.Current.Resources.Contains("DetailForegroundBrush"))
                            Application.Current.Resources.Remove("DetailForegroundBrush");

                        if (Application.Current.Resources.Contains("MyStatusbarColor"))
                            Application.Current.Resources.Remove("MyStatusbarColor");

                        if (Application.Current.Resources.Contains("UserControlBackgroundBrush"))
                            Application.Current.Resources.Remove("UserControlBackgroundBrush");

                        // The new skin is merged only after the clear and the key removals above.
                        Application.Current.Resources.MergedDictionaries.Add(dict);

                        // Brush-dependent state is refreshed after the merge, so it sees the new
                        // skin's resources.
                        FireGroupBrush();

                        // Assigning false and then true makes RequestMenu pass through both
                        // values, so anything bound to it sees a change even when it was already
                        // true.
                        RequestMenu = false;
                        RequestMenu = true;
                    }
                }
                catch (Exception)
                {
                    // Any exception from opening, parsing or merging is reported to the user here
                    // and not rethrown.
                    MessageBox.Show("Cannot load or merge " + path, ( (App)Application.Current ).svm.AppNameByVersion(), MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            else
                MessageBox.Show("Skin not found " + path, ((App)Application.Current).svm.AppNameByVersion(), MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// Load from disk
        /// </summary>
        public void Load()
        {
            // On confirm, the chosen file replaces the session and the wizard is closed. On
            // cancel, the wizard is opened or brought to front instead.
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = "System file (*.rdw)|*.rdw|Previous system file (*.rds)|*.rds|All files (*.*)|*.*";

            // Uses the same remembered-folder rule as Save, so both dialogs share one starting
            // folder.
            if (Properties.Settings.Default.LoadSavePath == string.Empty || !Directory.Exists(Properties.Settings.Default.LoadSavePath)){
                string myDocPath = App.GetMyDocPath();
                dialog.InitialDirectory = myDocPath;
            }else 
                dialog.InitialDirectory = Properties.Settings.Default.LoadSavePath;

            if (dialog.ShowDialog() == true)
            {
                CloseWizard();
                // SummaryRefreshSemafore is set before the load starts.
                SummaryRefreshSemafore = true;
                Properties.Settings.Default.LoadSavePath = Path.GetDirectoryName(dialog.FileName);
                Properties.Settings.Default.Save();

                string filePath = dialog.FileName;

                RequestMenu = false;
                bool fileChanged = false;
                // fileChanged is filled by the load and becomes Changed below, so a file that was
                // altered while being read can still be marked as unsaved.
                Load(filePath, ref fileChanged);
                Title = Path.GetFileNameWithoutExtension(filePath);

                // Only when the logic-ID status check returns OK is every object in ObjList marked
                // MATCHED. The items are updated in parallel, with no order between them.
                if (SynopticDataSource.GetIdLogicStatusSynoptic(true) == SynopticDataSource.EIdLogicStatus.OK)
                    Parallel.ForEach(SynopticDataSource.ObjList, x =>
                    {
                        x.Matched = SynopticObjectModel.EMatchStatus.MATCHED;
                    });

                RequestMenu = true;
                Changed = fileChanged;
                // Autosave starts only after a confirmed load, not on cancel.
                autoSaveTimer.Start();
                
            } else
            {
                LoadWizard();
            }
        }


        /// <summary>
        /// First stage of a session restore. The date shown comes from the restore file's last
        /// access time.
        /// </summary>
        void restoreExecute()
        {
            string filePath = App.GetRestoreFilePath();

            string date = File.GetLastAccessTime(filePath).ToString();
            // Only an explicit No opens the wizard. Yes, which is the default button, continues
            // with the restore.
            if (MessageBox.Show("Do you want restore the last work section?\n\n\t"+date, ((App)Application.Current).svm.AppNameByVersion(), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.No)
            {
                // open wizard
                LoadWizard();
                return;
            }

            CloseWizard();

            // The busy message, the hidden abort button and the wait count set here stay in place
            // until restoreExecute2 clears them.
            BusyMessageAdd("Restore session: " + date);
            ShowAbortButton = false;

            WaitCountInc();

            // Starting restoreExecuteTimer is the last step here. restoreExecute2 stops it and
            // calls WaitCountDec to balance the WaitCountInc above.
            restoreExecuteTimer.Start();
        }

        /// <summary>
        /// Second stage of a restore. It loads the restore file with the same steps as Load, then
        /// refreshes the data and undoes the wait state that restoreExecute set.
        /// </summary>
        void restoreExecute2()
        {
            string filePath = App.GetRestoreFilePath();
            
            RequestMenu = false;
            bool fileChanged = false;
            Load(filePath, ref fileChanged);
            Title = Path.GetFileNameWithoutExtension(filePath);

            if (SynopticDataSource.GetIdLogicStatusSynoptic(true) == SynopticDataSource.EIdLogicStatus.OK)
                Parallel.ForEach(SynopticDataSource.ObjList, x =>
                {
                    x.Matched = SynopticObjectModel.EMatchStatus.MATCHED;
                });

            RequestMenu = true;
            RefreshData();
            Changed = fileChanged;

            restoreExecuteTimer.Stop();
            WaitCountDec();
            ShowAbortButton = true;
            // After a restore, registration is redone in old style only when ReregisterCanExecute
            // allows it.
            if( ReregisterCanExecute())
                OldStyleReregister();
        }

        /// <summary>
        /// The restore command can run only while the restore file exists on disk.
        /// </summary>
        bool restoreCanExecute()
        {
            return IsRestoreFilePresent;
        }

        /// <summary>
        /// Checked on every read, so the value follows the file system rather than being cached.
        /// </summary>
        public bool IsRestoreFilePresent
        {
            get 
            {
                string filePath = App.GetRestoreFilePath();
                return File.Exists(filePath);
            }
        }

        /// <summary>
        /// Closes only the first WizardView found. The loop stops after it.
        /// </summary>
        public void CloseWizard()
        {
            foreach (Window window in Application.Current.Windows)
            {
                if (window.GetType() == typeof(WizardView))
                {
                    window.Close();
                    break;
                }
            }
        }

        /// <summary>
        /// Keeps a single wizard: an open WizardView is activated, and a new one is created only
        /// when none is found.
        /// </summary>
        public void LoadWizard()
        {
            foreach (Window window in Application.Current.Windows)
            {
                if (window.GetType() == typeof(WizardView))
                {
                    window.Activate();
                    return;
                }
            }

            // The window is closed, load it
            WizardView wizardView=null;
            wizardView = new WizardView();
            // The wizard shares the main window's DataContext and is owned by it, so it stays
            // above the main window and closes with it.
            wizardView.DataContext = Application.Current.MainWindow.DataContext;
            wizardView.Owner = Application.Current.MainWindow;
            wizardView.Show();
            wizardView.Activate();
        }

        /// <summary>
        /// Each call opens a new RestoreLastSessionView bound to this view model, with no check for
        /// one already open.
        /// </summary>
        public void LoadRestoreLastSessionView()
        {
            RestoreLastSessionView WindowToShow = null;
            WindowToShow = new RestoreLastSessionView();
            WindowToShow.DataContext = this;
            WindowToShow.Owner = Application.Current.MainWindow;
            WindowToShow.Show();
            WindowToShow.UpdateLayout();
        }

        /// <summary>
        /// Loads a file with no dialog and no wizard handling. maxZorder is reset to 1 first, and
        /// RefreshData runs after the load.
        /// </summary>
        public void LoadBatch( string filePath )
        {
            maxZorder = 1;
            RequestMenu = false;
            bool fileChanged = false;
            Load(filePath, ref fileChanged);
            Title = Path.GetFileNameWithoutExtension(filePath);

            if (SynopticDataSource.GetIdLogicStatusSynoptic(true) == SynopticDataSource.EIdLogicStatus.OK)
                Parallel.ForEach(SynopticDataSource.ObjList, x =>
                {
                    x.Matched = SynopticObjectModel.EMatchStatus.MATCHED;
                });

            RequestMenu = true;
            RefreshData();
            Changed = fileChanged;
        }


        /// <summary>
        /// Closing the main window is the only action. It is skipped when the current Application
        /// is not an App.
        /// </summary>
        private void Exit()
        {
            App app = Application.Current as App;
            if( app != null )
            {
                app.MainWindow.Close();
            }
        }

        /// <summary>
        /// Shuts down the UDP watchdog and, when present, the discovery view model. DiscoveryVM can
        /// be null, so it is checked first.
        /// </summary>
        public void CleanExit()
        {
            StopUdpWatchdog();
            ((App)Application.Current).Log.Log("clean exit", KindStringPair.EKind.DEBUG);
            if( DiscoveryVM != null )
            {
                DiscoveryVM.CleanExit();
            }
        }
        /// <summary>
        /// After the App's configuration runs, SoundCheckTooltip is raised so bindings reread it.
        /// </summary>
        public void Config()
        {
            ( (App)Application.Current ).Config();
            OnPropertyChanged( "SoundCheckTooltip" );
        }

        /// <summary>
        /// Switches to SETUP only from SOUNDCHECK. Any other mode is left unchanged.
        /// </summary>
        public void ModeSetSetup()
        {
            if( ((App)Application.Current).Mode == App.EUseMode.SOUNDCHECK )
            {
                ((App)Application.Current).Mode = App.EUseMode.SETUP;
            }
        }

        /// <summary>
        /// Switches to SOUNDCHECK only from SETUP. Any other mode is left unchanged.
        /// </summary>
        public void ModeSetSoundCheck()
        {
            if( ( (App)Application.Current ).Mode == App.EUseMode.SETUP )
            {
                ( (App)Application.Current ).Mode = App.EUseMode.SOUNDCHECK;
            }
        }

        /// <summary>
        /// False until Demo has created the timer for the first time, and after that it follows the
        /// timer's enabled state.
        /// </summary>
        public bool IsDemoOn
        {
            get
            {
                if( demoTimer == null )
                {
                    return false;
                }
                return demoTimer.IsEnabled;
            }
        }
        /// <summary>
        /// Returns false with fu set to null when the stream is already at its end. Otherwise it
        /// reads one block starting 40 bytes past the current position.
        /// </summary>
        private bool FirmwareRead( FileStream fs, out byte[] fu )
        {
            if( fs.Position < fs.Length )
            {
                // Together with the next line this skips 66 bytes, to where a 4-byte length is
                // read in the machine's byte order.
                fs.Seek(40, SeekOrigin.Current);
                fs.Position += 26;
                byte[] filesize = new byte[4];
                fs.Read(filesize, 0, 4);
                uint fus = BitConverter.ToUInt32(filesize, 0);
                // After the length is read the position is 70 bytes past the start, so stepping
                // back 30 puts it at offset 40. The block read is the stored length plus 30. For
                // example, a stored 100 reads 130 bytes starting 40 bytes past where the call
                // began.
                fus += 30;
                fs.Position -= 30;
                fu = new byte[fus];
                fs.Read(fu, 0, (int)fus);
                return true;
            }
            else
            {
                fu = null;
                return false;
            }
        }

        /// <summary>
        /// Upgrades the firmware.
        /// </summary>
        public void FirmwareUpgrade()
        {
            // Cancelling the dialog is handled too: when the App state is STOP, the current object
            // is reset and the App returns to IDLE.
            fuResetDone = false;
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = "NorroVia Firmware Upgrade (*.rdu) |*.rdu";

            string baseDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + Path.DirectorySeparatorChar + "FirmwareUpgrade";

            dialog.InitialDirectory = baseDir;
            if( dialog.ShowDialog() == true )
            {
                if( dialog.FileName == "" ) return;
                firmwareUpgradeFileName = dialog.FileName;
                NorroVia.Utils.FirmwareUpgradeFile file = new NorroVia.Utils.FirmwareUpgradeFile();
                // The stream is used only for FirmwareUpgradeFile.Open to read the header fields.
                // The manager later gets the file name, not the stream.
                using( FileStream fs = new FileStream( firmwareUpgradeFileName, FileMode.Open, FileAccess.Read ) ) //apro il file
                {
                    file.Open( fs );
                }
                // Set when the upgrade targets object 0, which skips the selection and brand
                // checks below.
                bool firmware_upgrade_zero = false;
                switch( file.FileFormat )
                {
                    case NorroVia.Utils.FirmwareUpgradeFile.EFileFormat.FILE_FORMAT_0:
                        // Object 0 is offered only when no object is current, and only if the user
                        // answers Yes.
                        if( CurrentObject == null &&
                            MessageBox.Show( "Send to object 0?", AppNameByVersion(), MessageBoxButton.YesNo, MessageBoxImage.Question ) == MessageBoxResult.Yes )
                        {
                            // Every object is cleared and a single object 0 is created on the USB
                            // controller. Without a USB controller the method stops after the
                            // error box, even though the objects were already cleared.
                            SynopticDataSource.ClearAll();
                            ( (App)Application.Current ).Log.Log("firmware upgrade to obj 0", KindStringPair.EKind.DEBUG);
                            ControllerViewModel controller = DiscoveryVM.GetUsbController();
                            if( controller == null )
                            {
                                MessageBox.Show( "Firmware Upgrade to object 0 works only in USB mode", ((App)Application.Current).svm.AppNameByVersion(), MessageBoxButton.OK, MessageBoxImage.Error );
                                return;
                            }
                            IdentityModel id = new IdentityModel();
                            SynopticDataSource.CreateObject( id, 0, 0, -1, -1, null, controller.ID );
                            SynopticObjectViewModel foundObj = this.GetObjectById( 0, 0, controller.ID );
                            if( foundObj != null )
                            {
                                this.CurrentObject = foundObj;
                                this.CurrentObject.Selected = true;
                            }
                            firmware_upgrade_zero = true;
                        }
                        // The upgrade proceeds when the selection passes CheckSelectionType, or
                        // when targeting object 0, or when Cheat is set on the App.
                        if( CheckSelectionType() || firmware_upgrade_zero || ( (App)Application.Current ).Cheat == true )
                        {
                            if( !firmware_upgrade_zero && ( (App)Application.Current ).Cheat == false )
                            {
                                // Only the first selected object's Brand and TypeID are compared
                                // with the file.
                                if( ( file.Brand != Selection[ 0 ].ObjectModel.Identity.Brand ) ||
                                    ( file.Id != Selection[ 0 ].ObjectModel.Identity.TypeID )
                                )
                                {
                                    MessageBox.Show( "The firmware doesn't match with the selected devices", ((App)Application.Current).svm.AppNameByVersion(), MessageBoxButton.OK, MessageBoxImage.Error );
                                    return;
                                }
                            }
                            NorroVia.Utils.FirmwareUpgradeManager mng = new NorroVia.Utils.FirmwareUpgradeManager();
                            mng.FirmwareUpgrade( firmwareUpgradeFileName );

                            // Every connected controller is first set to wait for a reset. The
                            // loop below then clears that flag, and starts the upgrade, only on
                            // controllers that own a selected object.
                            foreach( ControllerViewModel c in DiscoveryVM.ConnectedControllers )
                            {
                                c.WaitForResetReached = true;
                            }

                            // Objects are grouped by controller, so each controller is started
                            // once however many of its objects are selected.
                            var groupings = Selection.GroupBy( x => x.ControllerID );
                            foreach( var g in groupings )
                            {
                                byte key = g.Key;
                                ControllerViewModel c = DiscoveryVM.GetController( key );
                                c.WaitForResetReached = false;
                                c.State = ControllerViewModel.EState.FIRMWARE_UPGRADE_START;
                            }

                            // The snapshot fu_selectionCopy is taken so that the init and prepare
                            // loop, and later stages, work on this set even if Selection changes.
                            fu_selectionCopy = new SynopticObjectViewModel[ Selection.Count ];
                            Selection.CopyTo( fu_selectionCopy );
                            foreach( SynopticObjectViewModel s in fu_selectionCopy )
                            {
                                s.FirmwareUpgradeInit();
                                s.FirmwareUpgradePrepare( mng );
                            }
                            OnPropertyChanged( "RequestRefresh" );
                        }
                        else
                        {
                            // Reached when the selection check fails and neither object 0 nor
                            // Cheat applies. An empty selection and a mixed selection get
                            // different warnings.
                            if( Selection.Count == 0 )
                            {
                                MessageBox.Show( "Select one or more objs", ((App)Application.Current).svm.AppNameByVersion(), MessageBoxButton.OK, MessageBoxImage.Warning );
                            } else 
                            {
                                MessageBox.Show( "Selection contains different devices", ((App)Application.Current).svm.AppNameByVersion(), MessageBoxButton.OK, MessageBoxImage.Warning );
                            }
                        }
                        break;
                    // Files in this format are only reported with a warning. Nothing is sent.
                    case NorroVia.Utils.FirmwareUpgradeFile.EFileFormat.FILE_FORMAT_1:
                        MessageBox.Show( "Router FU. Please use router firmware upgrade", ((App)Application.Current).svm.AppNameByVersion(), MessageBoxButton.OK, MessageBoxImage.Warning );
                        break;
                    default:
                        return;
                }
            }
            else
            {
                // Dialog cancelled. Cleanup runs only when the App state is STOP.
                if( ( (App)Application.Current ).State == ControllerViewModel.EState.STOP )
                {
                    if( CurrentObject != null )
                    {
                        // The upgrade view is hidden first, and a refresh is fired only if the
                        // object is inside a container.
                        CurrentObject.FirmwareUpgradeViewVisible = false;
                        if( CurrentObject.ContainerViewModel != null )
                            FireRequestRefresh();

                        // do reset
                        CommandModel cmd = new CommandModel();
                        // A raw system reset is queued on the current object's controller with
                        // the values given here.
                        cmd.Embed( CurrentObject.Line, CurrentObject.ID, 0, ApplicationModel.CMD_RAW_SYSTEM_RESET, null, 20, 0, 3, 1600, true, "raw system reset", null, CurrentObject.ObjectModel.Identity.Description );
                        // The reset goes to the current object's own controller queue, and
                        // CurrentObject is cleared right after.
                        CurrentObject.GetController().CommandQueue.Enqueue( cmd );
                        CurrentObject = null;

                    }
                    // For TCP connections UDP reading is restarted before the App state goes back
                    // to IDLE.
                    if( ( (App)Application.Current ).ConnectionKind == SubnetModel.EConnectionKind.CON_TCP )
                        ( (App)Application.Current ).UdpRead();
                    ( (App)Application.Current ).State = ControllerViewModel.EState.IDLE;
                }
            }
        }

        /// <summary>
        /// Uses the file name stored by FirmwareUpgrade and does nothing if that file no longer
        /// exists. CurrentObject must be set, as SetBridge does for object 0 before calling this.
        /// </summary>
        public void FirmwareUpgradeContinue()
        {
            if( File.Exists( firmwareUpgradeFileName ) )
            {
                CurrentObject.FirmwareUpgrade( firmwareUpgradeFileName );
                OnPropertyChanged( "UpdateLayout" );
                CurrentObject.Selected = false;
            }
        }


        /// <summary>
        /// Starts or stops the demo animation. The timer is created on the first call, and each
        /// call flips it between running and stopped.
        /// </summary>
        public void Demo()
        {
            if( demoTimer == null )
            {
                demoTimer = new DispatcherTimer();
                // Every 150 ms, each tick calls DemoStep on every synoptic object. A
                // DispatcherTimer ticks on the UI thread.
                demoTimer.Interval = TimeSpan.FromMilliseconds( 150 );
                demoTimer.Tick += ( object sender, EventArgs a ) =>
                {
                    foreach( SynopticObjectViewModel s in SynopticObjects )
                    {
                        s.DemoStep();
                    }
                };
            }

            if( demoTimer.IsEnabled )
            {
                demoTimer.Stop();
            }
            else
            {
                demoTimer.Start();
            }
            OnPropertyChanged( "IsDemoOn" );
        }

        /// <summary>
        /// Matches on ID and line only. If the same address exists on several controllers, the
        /// first one in synopticObjects is returned.
        /// </summary>
        public SynopticObjectViewModel GetObjectByIdDontCareController(int _id, byte _subnetId)
        {
            return synopticObjects.FirstOrDefault(x => { return ((x.ID == _id) && (x.Line == _subnetId)); });
        }

        /// <summary>
        /// Matches on ID, line and controller. Returns null when nothing matches.
        /// </summary>
        public SynopticObjectViewModel GetObjectById(int _id, byte _subnetId, byte _controllerID)
        {
            return synopticObjects.FirstOrDefault(x => { return ((x.ID == _id) && (x.Line == _subnetId) && (x.ControllerID == _controllerID)); });
        }

        /// <summary>
        /// Sets the status.
        /// </summary>
        /// <param name="targetid">The targetid.</param>
        /// <param name="rawData">The raw data.</param>
        /// <param name="subnetId">The subnet identifier.</param>
        public void SetStatus(int targetid, byte[] rawData, byte subnetId, byte controllerID)
        {
            // Status is dropped when there is no Application, when not all controllers are
            // matched, when no object has this address, or when the object is set to Ignore.
            if( Application.Current == null ) return;
 
            if( discoveryViewModel.CheckAllCntrollerOnMatch()==false )
                return;

            SynopticObjectViewModel foundObj = this.GetObjectById(targetid, subnetId, controllerID);
            if (foundObj != null)
            {
                
                if (!foundObj.Ignore)
                {
                    // Receiving status clears the communication fault before the data is parsed.
                    foundObj.CommStatusFault = false;
                    // The object-specific SetStatus runs only if the common part SetStatusBase
                    // accepts the data.
                    if (foundObj.SetStatusBase(rawData))
                    {
                        foundObj.SetStatus(rawData);
                    }
                }
            }
        }

        /// <summary>
        /// Hands a received bridge PDU to the object it addresses. Nothing is done while the
        /// controller is in DEBUG state.
        /// </summary>
        public void SetBridge(PDU receive, byte controllerID, SynopticObjectModel targetModel)
        {
            ControllerViewModel controller = GetController(controllerID);
            App app = ((App)Application.Current);
            // GetController must return a controller for this ID, since its State is read without
            // a null check.
            if( controller.State == ControllerViewModel.EState.DEBUG )
            {
                return;
            }
            // The object address is taken from the first two data bytes.
            byte slave = receive.data[ 1 ];
            // Byte 0 gives the line, so the lookup key is (data[1], data[0], controllerID).
            byte line = receive.data[ 0 ];
            SynopticObjectViewModel foundObj = GetObjectById( slave, line, controllerID );
            if( foundObj != null )
            {
                foundObj.SetBridge( receive );
            }
            else
            {
                // Gestione setbridge obj 0.
                if(slave == 0 && line == 0 && controller.ConnectionKind != SubnetModel.EConnectionKind.CON_RS232)
                {
                    IdentityModel id = new IdentityModel();
                    id.FromBuffer(receive.data, 5);
                    SynopticDataSource.CreateObject(id, 0, 0, -1, -1, null, controller.ID);
                    SynopticObjectViewModel foundObjZeroObj = GetObjectById(0, 0, controllerID);
                    if (foundObjZeroObj != null)
                    {
                        CurrentObject = foundObjZeroObj;
                        CurrentObject.Selected = true;
                        FirmwareUpgradeContinue();
                    }
                }
                else
                { 
                    // Other unknown addresses go to a new view model from targetModel when one is
                    // given. Otherwise only a debug line is logged.
                    if( targetModel != null )
                    {
                        targetModel.ViewModelCreate().SetBridge( receive );
                    }else
                    {
                        string s = "setbridge oggetto non trovato " + ( controllerID + 1 ).ToString() + "." + ( line + 1 ).ToString() + "." + slave.ToString();
                        app.Log.Log( s, KindStringPair.EKind.DEBUG );
                    }
                }
            }
        }

        /// <summary>
        /// Same lookup as SetBridge, but with no DEBUG-state check and no object-0 creation. When
        /// neither a matching object nor targetModel is found, it throws.
        /// </summary>
        public void SetBridgeNotImplemented(PDU receive, byte controllerID, SynopticObjectModel targetModel)
        {
            ControllerViewModel controller = GetController(controllerID);
            byte slave = receive.data[ 1 ];
            byte line = receive.data[ 0 ];
            SynopticObjectViewModel foundObj = GetObjectById( slave, line, controllerID );
            if( foundObj != null )
            {
                foundObj.SetBridgeNotimplemented( receive );
            }
            else
            {
                if( targetModel != null )
                {
                    targetModel.ViewModelCreate().SetBridgeNotimplemented( receive );
                }else
                {
                    throw new Exception( "setbridge oggetto non trovato" );
                }
            }
        }

        /// <summary>
        /// Clears the matched-plus list on the first MatchedPlusWindowView before closing it. Other
        /// such windows stay open.
        /// </summary>
        public void ResetMatchedPlusObjects()
        {
            foreach( Window window in Application.Current.Windows )
            {
                if( window.GetType() == typeof( MatchedPlusWindowView ) )
                {
                    MatchedPlusViewModel vm = window.DataContext as MatchedPlusViewModel;
                    vm.MatchedPlusObjects = null;
                    window.Close();
                    break;
                }
            }
        }

        /// <summary>
        /// Q # reregister
        /// </summary>
        public void Reregister()
        {
            // Clears LogicIdForceDisable before asking discovery to reregister, the opposite of
            // OldStyleReregister.
            LogicIdForceDisable = false;
            if( discoveryViewModel != null )
                discoveryViewModel.Reregister();
        }

        /// <summary>
        /// re register with old style
        /// </summary>
        public void OldStyleReregister()
        {
            // Sets quickStart, SOUNDCHECK mode, LogicIdForceDisable and the REGISTER force mode
            // before discovery reregisters. Autosave is started even when discoveryViewModel is
            // null.
            quickStart = true;
            ModeSetSoundCheck();
            ((App)Application.Current).Log.Log("Register old style", KindStringPair.EKind.DEBUG);
            LogicIdForceDisable = true;
            registerForce = ERegisterForceMode.REGISTER;
            if( discoveryViewModel != null )
                discoveryViewModel.Reregister();
            autoSaveTimer.Start();
        }

        public void NewSessionExecute()
        {
            // The && short-circuits, so newSynoptic runs only if a new synoptic is allowed, and
            // reregistration happens only if newSynoptic returns true.
            if (NewSynopticCanExecute() &&  newSynoptic()   &&  ReregisterCanExecute())
            {
                OldStyleReregister();
            }
        }

        private void Abort()
        {
            if( discoveryViewModel != null )
                discoveryViewModel.Abort();
        }

        private void Stop()
        {
            if( discoveryViewModel != null )
                discoveryViewModel.Stop();
        }

        /// <summary>
        /// Both directions first set LogicIdForceDisable, SOUNDCHECK mode and quickStart. While
        /// connected it stops and raises IsConnected and Slave0. Otherwise it reconnects through
        /// OldStyleReregister.
        /// </summary>
        public void ConnectionToggle()
        {
            LogicIdForceDisable = true;
            ModeSetSoundCheck();
            quickStart = true;

            if (IsConnected==true)
            {
                ((App)Application.Current).Log.Log("Offline", KindStringPair.EKind.DEBUG);
                Stop();
                OnPropertyChanged("IsConnected");
                OnPropertyChanged("Slave0");
            }
            else
            {
                OldStyleReregister();
            }

        }

        /// <summary>
        /// Looks up the anchorable whose ContentId is "AddObject" in the main window's DockManager.
        /// It reads true only when that anchorable exists and is visible.
        /// </summary>
        public bool AddViewVisible
        {
            get 
            {
                LayoutAnchorable layoutAnchorable =(((App)Application.Current).MainWindow.FindName("DockManager") as DockingManager).
                                                                   Layout.Descendents().
                                                                   OfType<LayoutAnchorable>().
                                                                   FirstOrDefault(p => p.ContentId == "AddObject");

                if (layoutAnchorable != null && layoutAnchorable.IsVisible)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            set
            {
                // Setting true goes through AddObjectShow. Setting false hides the anchorable if
                // it exists and does nothing otherwise.
                if( value )
                {
                    AddObjectShow();
                }
                else
                {
                    LayoutAnchorable layoutAnchorable = ( ( (App)Application.Current ).MainWindow.FindName( "DockManager" ) as DockingManager ).
                                                                       Layout.Descendents().
                                                                       OfType<LayoutAnchorable>().
                                                                       FirstOrDefault( p => p.ContentId == "AddObject" );
                    if( layoutAnchorable != null )
                    {
                        layoutAnchorable.Hide(true);
                    }
                }
            }
        }
    }
}
