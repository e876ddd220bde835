using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using NorroVia.Models;
using NorroVia.UserControls;
using NorroVia.Utils;
using NorroVia.Views;
using Xceed.Wpf.AvalonDock;
using Xceed.Wpf.AvalonDock.Layout;

namespace NorroVia.ViewModels
{
    /// <summary>
    /// Scanning and matching, the go online step, the workspace (new, load, exit prompt), the
    /// panes and windows the commands open, the selection properties and the command checks.
    /// </summary>
    public partial class SynopticViewModel : ViewModelBase
    {
        #region Discovery and match state
        public DiscoveryViewModel DiscoveryVM
        {
            get { return discoveryViewModel; }
        }

        /// <summary>
        /// Set by the first controller that reaches the match of a scan; SynopticDataSource.PrepareToOnline
        /// clears both flags for the next scan.
        /// </summary>
        public bool MatchDone { get; set; }
        public bool MatchGoDone { get; set; }
        #endregion

        #region Command checks
        public bool NotConnectedCanExecute()
        {
            return !IsConnected;
        }

        public bool ConnectedCanExecute()
        {
            return IsConnected;
        }

        public bool NotLockedAndSelectionCanExecute()
        {
            return !LockedSynoptic && Selection.Count != 0;
        }

        public bool DeleteSelecionCanExecute()
        {
            return !IsConnected && NotLockedAndSelectionCanExecute();
        }

        /// <summary>
        /// A scan needs a device, a mode other than concert and no firmware upgrade running.
        /// </summary>
        public bool ReregisterCanExecute()
        {
            return DeviceConnected && ScanNetworkEnable && currentFU == null;
        }

        public bool NewSessionCanExecute()
        {
            return NewSynopticCanExecute() && ReregisterCanExecute();
        }

        /// <summary>
        /// The workspace is replaced only offline and outside a firmware upgrade.
        /// </summary>
        public bool NewSynopticCanExecute()
        {
            return !IsConnected && currentFU == null;
        }

        public bool ConnectionToggleCanExecute()
        {
            return IsConnected || ReregisterCanExecute();
        }

        public bool dbModulesFirmwareUpgradeShowViewCanExecute()
        {
            return IsConnected && SynopticObjects.Count != 0 && currentFU == null;
        }
        #endregion

        #region Scan, match and go online
        /// <summary>
        /// Setup "Go": scans and registers the lines in setup mode; the found devices are matched
        /// with the workspace (or become it) and the controllers stop.
        /// </summary>
        public void SetupGo()
        {
            ((App)Application.Current).Log.Log("Setup go", KindStringPair.EKind.DEBUG);
            // No scan in concert mode.
            if (!ScanNetworkEnable)
                return;
            quickStart = false;
            ModeSetSetup();
            BusyMessageClear();
            Reregister();
            autoSaveTimer.Start();
        }

        /// <summary>
        /// Sound-check "Go": scans in sound-check mode (registering as RegisterBeforeOnline says),
        /// matches and goes online. Already online, it only sets the sound-check mode.
        /// </summary>
        public void SoundCheckGo()
        {
            ((App)Application.Current).Log.Log("Sound check go", KindStringPair.EKind.DEBUG);
            ModeSetSoundCheck();
            if (IsConnected)
                return;
            quickStart = false;
            registerForce = ERegisterForceMode.IGNORE;
            BusyMessageClear();
            Reregister();
            autoSaveTimer.Start();
        }

        /// <summary>
        /// Called by the controllers once all have identified their devices. Runs once a scan.
        /// </summary>
        public void Match()
        {
            lock (lockMatch)
            {
                if (MatchDone)
                    return;
                MatchDone = true;
            }
            Application.Current.Dispatcher.Invoke(new Action(UIMatch));
        }

        /// <summary>
        /// Without a workspace the registered devices become it. Otherwise each object is paired
        /// with the device at its address (or with its logic id): MATCHED when brand and type agree,
        /// NOT_MATCHED_DIFFERENT when not, NOT_MATCHED_MINUS when no device is there; devices left
        /// over are NOT_MATCHED_PLUS. In sound-check mode an unmatched system stays offline unless
        /// the scan was a quick one.
        /// </summary>
        void UIMatch()
        {
            App app = (App)Application.Current;
            List<SynopticObjectModel> registered;
            lock (SynopticDataSource.RegisteredObjects)
            {
                registered = SynopticDataSource.RegisteredObjects.Where(x => !x.ForceError).ToList();
            }
            app.Log.Log("match: " + registered.Count.ToString() + " devices registered", KindStringPair.EKind.DEBUG);

            if (SynopticDataSource.ObjList.Count == 0)
            {
                foreach (SynopticObjectModel reg in registered)
                    CreateFromRegistered(reg, -1, -1);
                ZoomFit();
            }
            else
            {
                bool byLogicId = UseLogicId && LogicIdSupported;
                foreach (SynopticObjectViewModel sovm in synopticObjects)
                {
                    SynopticObjectModel reg = byLogicId ? registered.FirstOrDefault(x => x.LogicID == sovm.LogicID && x.LogicID != 0xFFFF) : GetMatchedObj(sovm);
                    if (reg == null)
                    {
                        sovm.Matched = SynopticObjectModel.EMatchStatus.NOT_MATCHED_MINUS;
                        sovm.MatchedDifferent = null;
                    }
                    else if (reg.BrandID == sovm.ObjectModel.BrandID && reg.TypeID == sovm.TypeID)
                    {
                        if (reg.SlaveID != sovm.ID || reg.SlaveLine != sovm.Line || reg.SlaveControllerID != sovm.ControllerID)
                            sovm.AddMatchedPhysicalAddress(reg);
                        MatchWithRegistered(sovm, reg, app.Options2.ReadFromDevices);
                    }
                    else
                    {
                        reg.Matched = SynopticObjectModel.EMatchStatus.NOT_MATCHED_DIFFERENT;
                        sovm.Matched = SynopticObjectModel.EMatchStatus.NOT_MATCHED_DIFFERENT;
                        sovm.MatchedDifferent = reg;
                    }
                }
            }
            foreach (SynopticObjectModel reg in registered)
                if (reg.Matched != SynopticObjectModel.EMatchStatus.MATCHED && reg.Matched != SynopticObjectModel.EMatchStatus.NOT_MATCHED_DIFFERENT)
                    reg.Matched = SynopticObjectModel.EMatchStatus.NOT_MATCHED_PLUS;

            // Auto ignore leaves out what did not match, so the rest can go online.
            foreach (SynopticObjectViewModel sovm in synopticObjects)
                sovm.AutoIgnore = app.Options2.AutoIgnore && sovm.Matched != SynopticObjectModel.EMatchStatus.MATCHED;
            if (app.Options2.AutoIgnore && UseLogicId)
                SynopticDataSource.DoAutoIgnore();

            if (IsModeSoundCheck && !quickStart && !SynopticDataSource.HasSynoptic)
            {
                app.Log.Log("The system does not match the devices found: it stays offline", KindStringPair.EKind.WARNING);
                ModeSetSetup();
            }
            quickStart = false;

            FireMatchedPlusVisibility();
            RefreshSlaveNumber();
            sovm_SummaryFiring();
            OnPropertyChanged("SoundCheckTooltip");
            RequeryCommand();
        }

        /// <summary>
        /// Called by the controllers when all have sent what the match queued: the matched objects
        /// write their settings (multicast address, mute, presets) to the devices, and with
        /// AutoSynchOnMatchGo the equalizers that differ are sent.
        /// </summary>
        public void MatchGo()
        {
            lock (lockMatch)
            {
                if (MatchGoDone)
                    return;
                MatchGoDone = true;
            }
            Application.Current.Dispatcher.Invoke(new Action(UIMatchGo));
        }

        void UIMatchGo()
        {
            App app = (App)Application.Current;
            app.Log.Log("online", KindStringPair.EKind.INFO);
            foreach (SynopticObjectViewModel sovm in synopticObjects.Where(x => x.Matched == SynopticObjectModel.EMatchStatus.MATCHED && !x.Ignore))
            {
                SynopticObjectModel reg = GetMatchedObj(sovm);
                if (reg != null)
                    sovm.MatchWrite(reg);
            }
            if (app.Options2.AutoSynchOnMatchGo)
                SendAllEq(SynopticObjectViewModel.EConfirm.YES);
            OnPropertyChanged("IsConnected");
            OnPropertyChanged("IsOnlineSoundCheck");
            RefreshSlaveNumber();
            RequeryCommand();
        }

        /// <summary>
        /// After a match made offline (setup mode) the match marks and the summary are read again.
        /// </summary>
        public void MatchOfflineEnd()
        {
            if (!MatchDone || IsConnected)
                return;
            FireMatchedPlusVisibility();
            sovm_SummaryFiring();
        }

        /// <summary>
        /// Pairs an object with its device; with readFromDevice the object takes the device's
        /// values (equalizer, logic id, mute, presets). The CRCs read from the device tell whether
        /// the object is synchronized.
        /// </summary>
        void MatchWithRegistered(SynopticObjectViewModel sovm, SynopticObjectModel reg, bool readFromDevice)
        {
            if (readFromDevice && sovm.Group == 0)
            {
                sovm.MatchFrom(reg);
                sovm.UserEqCrcReq = sovm.GetEqCrc();
            }
            sovm.MatchReadOnlyStuff(reg);
            sovm.UserEqCrc = reg.UserEqCrc;
            sovm.CustomEqCrc = reg.CustomEqCrc;
            sovm.MatchedDifferent = null;
            reg.Matched = SynopticObjectModel.EMatchStatus.MATCHED;
            sovm.Matched = SynopticObjectModel.EMatchStatus.MATCHED;
        }

        /// <summary>
        /// A new workspace object for a registered device, at its address; x and y below 0 place it
        /// at the bottom of its column.
        /// </summary>
        SynopticObjectViewModel CreateFromRegistered(SynopticObjectModel reg, double x, double y)
        {
            SynopticObjectModel m = SynopticDataSource.CreateObject(reg.Identity, reg.SlaveID, reg.SlaveLine, x, y, null, reg.SlaveControllerID, reg.LogicID, false, x < 0);
            SynopticObjectViewModel sovm = GetObjectByUniqueId(m.UniqueId);
            MatchWithRegistered(sovm, reg, true);
            return sovm;
        }

        /// <summary>
        /// Adds a registered device that the workspace lacks (matched plus); online its settings are
        /// written at once.
        /// </summary>
        public void PlusObjectCreate(byte controllerId, byte line, byte id)
        {
            SynopticObjectModel reg = SynopticDataSource.GetModel(id, line, controllerId, true);
            if (reg == null)
                return;
            try
            {
                SynopticObjectViewModel sovm = CreateFromRegistered(reg, -1, -1);
                if (IsConnected)
                    sovm.MatchWrite(reg);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, AppNameByVersion(), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            MatchedPlusRefresh();
        }

        /// <summary>
        /// Replaces an object of the wrong type with one of the type registered at its address,
        /// where the old one was.
        /// </summary>
        public void DifferentObjectSubstitute(SynopticObjectViewModel sovm, SynopticObjectModel registered)
        {
            if (registered == null)
                registered = sovm.MatchedDifferent;
            if (registered == null)
                return;
            double x = sovm.X;
            double y = sovm.Y;
            RemoveObject(sovm);
            SynopticObjectViewModel nsovm = CreateFromRegistered(registered, x, y);
            if (IsConnected)
                nsovm.MatchWrite(registered);
            sovm_SummaryFiring();
        }

        void FireMatchedPlusVisibility()
        {
            DBMainView main = Application.Current.MainWindow as DBMainView;
            if (main != null)
                main.FireMatchedPlusVisibility();
        }

        /// <summary>
        /// The matched plus window shows the devices still left out, or closes when none is.
        /// </summary>
        void MatchedPlusRefresh()
        {
            List<SynopticObjectModel> plus = SynopticDataSource.RegisteredObjects.Where(x => x.Matched == SynopticObjectModel.EMatchStatus.NOT_MATCHED_PLUS).ToList();
            if (plus.Count == 0)
                ResetMatchedPlusObjects();
            else
                foreach (Window w in Application.Current.Windows)
                    if (w.GetType() == typeof(MatchedPlusWindowView))
                        w.DataContext = new MatchedPlusViewModel { MatchedPlusObjects = plus };
            FireMatchedPlusVisibility();
        }

        public void MatchedPlusViewShow()
        {
            WindowShow<MatchedPlusWindowView>(() => new MatchedPlusViewModel { MatchedPlusObjects = SynopticDataSource.RegisteredObjects.Where(x => x.Matched == SynopticObjectModel.EMatchStatus.NOT_MATCHED_PLUS).ToList() });
        }
        #endregion

        #region Workspace
        /// <summary>
        /// Asks to save a changed workspace; false when the user cancels (or the save dialog).
        /// </summary>
        bool AskSave(Window owner)
        {
            if (!Changed)
                return true;
            string text = "The system has been changed. Do you want to save it?";
            MessageBoxResult r = owner != null ?
                MessageBox.Show(owner, text, AppNameByVersion(), MessageBoxButton.YesNoCancel, MessageBoxImage.Question) :
                MessageBox.Show(text, AppNameByVersion(), MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
            if (r == MessageBoxResult.Cancel)
                return false;
            if (r == MessageBoxResult.Yes)
                return Save();
            return true;
        }

        /// <summary>
        /// The save prompt on exit: cancelling it keeps the program open.
        /// </summary>
        public void CheckChanged(Window owner, ref CancelEventArgs e)
        {
            if (!AskSave(owner))
                e.Cancel = true;
        }

        /// <summary>
        /// Empties the workspace (objects, groups, functions, view presets, background) after the
        /// save prompt; false when the user cancels.
        /// </summary>
        public bool newSynoptic()
        {
            if (!AskSave(Application.Current.MainWindow))
                return false;
            ClearWorkspace();
            AlgorithmDataSource.Reset();
            ViewPresetManager.New();
            mdl = null;
            OnPropertyChanged("BackgroundImagePath");
            OnPropertyChanged("BackgroundImage");
            OnPropertyChanged("BackgroundOpacity");
            Title = "New";
            Changed = false;
            return true;
        }

        public void NewSynopticExecute()
        {
            if (newSynoptic())
                CloseWizard();
        }

        void ClearWorkspace()
        {
            SynopticDataSource.CloseVMWindows();
            SelectionClear();
            SynopticDataSource.ClearAll();
            GroupDataSource.Clear();
        }

        /// <summary>
        /// Replaces the workspace with the file's: each object read is created again with the
        /// plug-in's model and given the saved settings. fileChanged tells whether the load had to
        /// change what the file holds.
        /// </summary>
        public void Load(string filePath, ref bool fileChanged)
        {
            ClearWorkspace();
            SynopticDataSource.CopyClear();
            SynopticDataSource.Load(filePath, ref fileChanged);
            foreach (SynopticObjectModel m in SynopticDataSource.synopticCopy)
            {
                SynopticObjectModel o = SynopticDataSource.CreateObject(m.Identity, m.SlaveID, m.SlaveLine, m.X, m.Y, m, m.SlaveControllerID, m.LogicID, false, m.Autopos);
                SynopticObjectViewModel sovm = GetObjectByUniqueId(o.UniqueId);
                sovm.CopyFrom(m);
                sovm.Ignore = m.Ignore;
                sovm.Matched = m.Matched;
                sovm.UserEqCrcReq = sovm.GetEqCrc();
            }
            SynopticDataSource.CopyClear();
        }

        /// <summary>
        /// Every view of the workspace reads its data again.
        /// </summary>
        public void RefreshData()
        {
            FireAllProperties();
            GroupDataSource.NotifyChanged();
            AlgorithmDataSource.NotifyChanged();
            OnPropertyChanged("AlgoViewModelList");
            RefreshSlaveNumber();
            sovm_SummaryFiring();
            ZoomFit();
        }
        #endregion

        #region Editing
        /// <summary>
        /// Removes an object from its group and functions, closes its detail and takes it out.
        /// </summary>
        void RemoveObject(SynopticObjectViewModel sovm)
        {
            if (sovm.DetailView != null)
                sovm.DetailView.Close();
            // Leaving the group releases it when this was its last member; the flat equalizer
            // that follows is not sent to a device the object no longer stands for.
            sovm.SendEqDisabled = true;
            sovm.Group = 0;
            AlgorithmDataSource.RemoveObject(sovm);
            SynopticDataSource.Remove(sovm.UniqueId);
        }

        public void DeleteSelection()
        {
            if (MessageBox.Show("Delete the " + Selection.Count.ToString() + " selected objects?", AppNameByVersion(), MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;
            List<SynopticObjectViewModel> deleted = new List<SynopticObjectViewModel>(Selection);
            SelectionClear();
            foreach (SynopticObjectViewModel sovm in deleted)
                RemoveObject(sovm);
            RefreshSlaveNumber();
            sovm_SummaryFiring();
        }

        /// <summary>
        /// The selected objects take the y of the highest of them.
        /// </summary>
        public void AlignTop()
        {
            if (Selection.Count == 0)
                return;
            double top = Selection.Min(x => x.Y);
            foreach (SynopticObjectViewModel sovm in Selection)
                sovm.Y = top;
            Changed = true;
        }

        /// <summary>
        /// Sends every equalizer that differs from the device's.
        /// </summary>
        public void Synchronize()
        {
            SendAllEq();
        }

        /// <summary>
        /// Has every device store its equalizers.
        /// </summary>
        public void SaveAll()
        {
            SendAllSave();
        }

        public void Select(SynopticObjectViewModel vm)
        {
            Select(vm, true, false, null, false);
        }

        public void Select(SynopticObjectViewModel vm, bool control, bool right)
        {
            Select(vm, control, right, null, false);
        }
        #endregion

        #region Selection properties
        public bool IsMultiEnabled
        {
            get { return Selection.Count != 0 && Selection.All(x => x.MultiEnable); }
        }

        public bool IsGroupEnabled
        {
            get { return Selection.Count != 0 && Selection.All(x => x.GroupEnable); }
        }

        public bool IsFuncEnabled
        {
            get { return Selection.Count != 0 && Selection.All(x => x.FuncEnable); }
        }

        /// <summary>
        /// True when every selected object is of one brand and type with its own properties view.
        /// </summary>
        public bool SelectedType
        {
            get
            {
                if (Selection.Count == 0 || SelectedViewType == null)
                    return false;
                SynopticObjectModel first = Selection[0].ObjectModel;
                return Selection.All(x => x.ObjectModel.BrandID == first.BrandID && x.ObjectModel.TypeID == first.TypeID);
            }
        }

        /// <summary>
        /// The selection's own properties view, else the one of its family (the subs' and the
        /// boxes' common presets).
        /// </summary>
        public Type SelectedViewType
        {
            get { return Selection.Count == 0 ? null : Selection[0].ObjectModel.PropertyViewType ?? Selection[0].ObjectModel.BasePropertyViewType; }
        }

        public Type SelectedViewModelType
        {
            get { return Selection.Count == 0 ? null : Selection[0].GetType(); }
        }

        public Type SelectedModelType
        {
            get { return Selection.Count == 0 ? null : Selection[0].ObjectModel.GetType(); }
        }

        public void FireGroupsProperties()
        {
            OnPropertyChanged("IsGroupEnabled");
        }

        public void FireFunctionsProperties()
        {
            OnPropertyChanged("IsFuncEnabled");
        }

        public void DBFirePropertiesForMenuitem()
        {
            DBFirePropertiesForMenu();
        }
        #endregion

        #region Panes and windows
        /// <summary>
        /// Shows the pane with this ContentId. A pane the layout lacks is added beside the synoptic
        /// when content is given; without content null is returned, and the caller opens a window.
        /// </summary>
        LayoutAnchorable PaneShow(Func<LayoutAnchorable, bool> match, string contentId, string title, Func<object> content)
        {
            DockingManager dm = Application.Current.MainWindow.FindName("DockManager") as DockingManager;
            if (dm == null)
                return null;
            LayoutAnchorable la = dm.Layout.Descendents().OfType<LayoutAnchorable>().FirstOrDefault(match);
            if (la == null)
            {
                if (content == null)
                    return null;
                la = new LayoutAnchorable { ContentId = contentId, Title = title };
                LayoutAnchorablePane pane = new LayoutAnchorablePane();
                pane.Children.Add(la);
                dm.Layout.Descendents().OfType<LayoutPanel>().First().Children.Add(pane);
            }
            if (la.Content == null && content != null)
                la.Content = content();
            // A view closed by its own button is shown again.
            UIElement ui = la.Content as UIElement;
            if (ui != null)
                ui.Visibility = Visibility.Visible;
            la.Show();
            return la;
        }

        /// <summary>
        /// Brings the open window of this type forward, or opens one owned by the main window.
        /// </summary>
        T WindowShow<T>(Func<object> dataContext) where T : Window, new()
        {
            foreach (Window w in Application.Current.Windows)
                if (w.GetType() == typeof(T))
                {
                    w.Activate();
                    return (T)w;
                }
            T win = new T();
            win.DataContext = dataContext();
            win.Owner = Application.Current.MainWindow;
            win.Show();
            return win;
        }

        public void OutWindowShow()
        {
            PaneShow(CmOutWindowView, "outWindowView", "Output", () => new OutputWindowView { DataContext = this });
        }

        public void UICommLogOpen()
        {
            PaneShow(CmMsgView, "commMsgListView", "Communication log", () => new CommMsgView { DataContext = Application.Current });
        }

        public void CameraPresetViewShow()
        {
            PaneShow(CmCameraView, "cameraPresetView", "View presets", () => new CameraPresetView { DataContext = new CameraPresetViewModel() });
        }

        public void AddObjectShow()
        {
            PaneShow(CmAddObjView, "AddObject", "Add object", () => new AddObjectsView { DataContext = new AddObjectViewModel() });
        }

        public void MultiSelectionViewOpen()
        {
            if (multiSelectionView == null)
                createMultiSelectionView();
            PaneShow(CmPropView, "Properties", "Properties", () => multiSelectionView);
            MultiselectionViewUpdate();
        }

        /// <summary>
        /// The summary pane holds the plug-ins' docked summary (a UserControl named
        /// ...DockedSummaryView) when one is loaded, else the plain summary grid.
        /// </summary>
        public void DockingSummaryCreate()
        {
            PaneShow(CmSummaryView, "Summary", "Summary", () =>
            {
                Type t = TypeDataSource.DataSource.Select(x => x.ThisType.Assembly).Distinct().SelectMany(a => a.GetTypes())
                    .FirstOrDefault(x => x.Name.EndsWith("DockedSummaryView") && typeof(UserControl).IsAssignableFrom(x));
                if (t != null)
                {
                    UserControl uc = (UserControl)Activator.CreateInstance(t);
                    uc.DataContext = this;
                    return uc;
                }
                SynopticSummaryControl summary = new SynopticSummaryControl { DataContext = this };
                summary.AttachListener();
                return summary;
            });
        }

        public void AlgoViewShow(object param)
        {
            if (PaneShow(CmFuncView, "Funcview", "Functions", null) == null)
            {
                AlgorithmListView w = WindowShow<AlgorithmListView>(() => new AlgoListViewModel());
                ((AlgoListViewModel)w.DataContext).SetAlgoDynamicList(param);
            }
        }

        public void GroupListShow()
        {
            if (PaneShow(CmGroups, "Groups", "Groups", null) == null)
                WindowShow<GroupListView>(() => new GroupListViewModel());
        }

        public void ControllerListShow()
        {
            if (PaneShow(CmControllerView, "controllersView", "Controllers", null) == null)
                WindowShow<ControllerListView>(() => this);
        }

        /// <summary>
        /// Looks for controllers on the network again and shows the controllers list, where each
        /// is connected and configured.
        /// </summary>
        public void NetConfigShow()
        {
            DiscoveryVM.Discovery();
            ControllerListShow();
        }

        /// <summary>
        /// The Ethernet configuration of the router on USB (C8), or else of the first Ethernet one.
        /// </summary>
        public void RouterNetConfigShow()
        {
            ControllerViewModel cvm = ((App)Application.Current).IsUsbC8Connected ? DiscoveryVM.GetUsbController() : null;
            if (cvm == null)
                cvm = DiscoveryVM.ConnectedControllers.FirstOrDefault(x => x.IsDeviceAttached && x.ConnectionKind == SubnetModel.EConnectionKind.CON_TCP);
            if (cvm != null)
                cvm.RouterNetConfigShow();
        }

        public void openCommTest()
        {
            CommTest w = new CommTest();
            w.Owner = Application.Current.MainWindow;
            w.Show();
        }
        #endregion
    }
}
