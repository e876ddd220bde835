/*
 * Keeps the synoptic view's list of object view models in step with SynopticDataSource.ObjList,
 * tracks which of them are selected, and turns per-object property changes into view-level
 * notifications. Changes to ObjList arrive in ObjList_CollectionChanged, which calls
 * SynchronizeWithDataSource to add or drop view models. Each added view model is subscribed to
 * sovm_PropertyChanged, which sets Changed and raises SummaryUpdate. Selection is rebuilt from the
 * Selected flags and cached in tempListForSort. Solo and mute changes spread across all objects
 * through SendSolo, SendGroupSolo and SendGroupMute, and group mutes can go out as one multicast
 * command through SendMulticastMute and SendMulticast.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using NorroVia.Commands;
using NorroVia.Models;
using NorroVia.Utils;
using NorroVia.Views;

namespace NorroVia.ViewModels
{
    #region Selection operations
    public partial class SynopticViewModel : ViewModelBase
    {
        #region Selection Property
        /// <summary>
        /// Returns the selected objects sorted by ObjVisualComparer, which puts larger X first and
        /// breaks ties with larger Y first. Each recompute assigns a new list to tempListForSort,
        /// so a list a caller already holds is not changed in place by a later recompute.
        /// </summary>
        public List<SynopticObjectViewModel> Selection
        {
            get
            {
                // Selection is recomputed only when the number of selected objects differs from
                // the cached selectionCount. If one object is deselected and another selected in the same
                // step, the count stays equal and the old cached list is returned.
                int tot = SynopticObjects.Count(x => x.Selected);
                if (tot != selectionCount)
                {
                    // Example: selected objects at X 10, 30 and 20 are returned in the order 30,
                    // 20, 10.
                    tempListForSort = SynopticObjects.Where(x => x.Selected).ToList();
                    tempListForSort.Sort(ObjVisualComparer);
                    selectionCount = tempListForSort.Count;
                }
                return tempListForSort;
            }
        }
	    /// <summary>
	    /// The setter assigns only when the reference differs and raises no change notification, so
	    /// bindings are not told about a new copy list.
	    /// </summary>
	    public List<SynopticObjectViewModel> SelectionCopy
	    {
		    get { return selectionCopy; }
		    set { if (value != selectionCopy) selectionCopy = value; }
	    }
        /// <summary>
        /// Like SelectionCopy, a plain holder with no change notification.
        /// </summary>
        public List<AlgorithmModel> AlgoCopyList
	    {
		    get { return algoCopyList; }
		    set { if (value != algoCopyList) algoCopyList = value; }
	    }
        /// <summary>
        /// Holds one counter per group. Group g is counted at index g-1, and group 0 has no slot,
        /// which is why the length is TOT_GROUPS - 1.
        /// </summary>
        private int[] groupSizeArray = new int[ApplicationModel.TOT_GROUPS - 1];
        public int[] GroupSizeArray
        {
            get { return groupSizeArray; }
            set
            {
                if (value != groupSizeArray) groupSizeArray = value;
            }
        }
        private object lockMatch = new Object();
        #endregion
        /// <summary>
        /// The setter raises CurrentObject only when a different reference is assigned, so setting
        /// the same object again sends no notification.
        /// </summary>
        public SynopticObjectViewModel CurrentObject
        {
            get { return current; }
            set 
            {
                if (current != value)
                {
                    current = value;
                    OnPropertyChanged("CurrentObject");
                    var x = CurrentObject;
                }
            }
        }
        private object thisLock = new Object();
        private double minScal = 0.1;
        private double maxScal = 10.0;
        internal double scx = 1.0;

        private bool showAbortButton = true;
        private DateTime aliveTimer = DateTime.Now;
        private object lockAlive = new Object();
        private DateTime logStatusErrorTimer = DateTime.Now;
        private double wheelSpeed = 0.01;
        private double maxSpeed = 0.3;
        private int maxZorder = 1;
        private ObservableCollection<String> busyMessage = new ObservableCollection<string>();
        private bool logShowWarning = true;
        private bool logShowFault = true;
        private bool logShowMsg = true;
        private Visibility debugButtonVisibility = Visibility.Hidden;
        private Visibility controllerButtonVisibility = Visibility.Hidden;
        internal ObservableCollection<KindStringPair> outputWindowMessages = new ObservableCollection<KindStringPair>();
        private Visibility summaryVisibility = System.Windows.Visibility.Collapsed;
        private ObservableCollection<SynopticObjectViewModel> synopticObjects = new ObservableCollection<SynopticObjectViewModel>();
        private ObservableCollection<SynopticObjectViewModel> logSelectionObjects = new ObservableCollection<SynopticObjectViewModel>();
        private bool isMulticastSupported = true;
        private object lockFirmwareUpgradeReset = new object();
        #region Constructor and Destructor
        private MultiManagerViewModel multiManager = new MultiManagerViewModel();
        
        /// <summary>
        /// App.PropertyChanged and discoveryViewModel.PropertyChanged both go to
        /// SynopticViewModel_PropertyChanged, which picks its work from the property name alone.
        /// The two timers get their handlers and intervals here, but neither is started in the
        /// constructor.
        /// </summary>
        public SynopticViewModel()
        {
            CheckScheduler = true;
            IsFpsActive = false;
            IsFullScreenMode = false;
            MaxRefresh = 30;
            RegisterToCollection();
            ((App)Application.Current).PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(SynopticViewModel_PropertyChanged);
            discoveryViewModel = new DiscoveryViewModel();
            discoveryViewModel.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(SynopticViewModel_PropertyChanged);

            // Every 5 seconds once started, the tick calls saveRestore.
            autoSaveTimer = new System.Windows.Threading.DispatcherTimer();
            autoSaveTimer.Tick += new EventHandler(autoSaveTimer_Tick);
            autoSaveTimer.Interval = new TimeSpan(0, 0, 5);

            // Every 2 seconds once started, the tick calls restoreExecute2.
            restoreExecuteTimer = new DispatcherTimer();
            restoreExecuteTimer.Tick += new EventHandler(restoreTimer_Tick);
            restoreExecuteTimer.Interval = new TimeSpan(0, 0, 2);

            // The warning message is created only when none exists yet.
            if (multiViewWarnMessage == null) multiViewWarnMessage = createMultiViewWarnMessage();
        }

        void restoreTimer_Tick(object sender, EventArgs e)
        {
            restoreExecute2();
        }

        void autoSaveTimer_Tick(object sender, EventArgs e)
        {
            saveRestore();
        }

        /// <summary>
        /// Runs SaveRestoreFile on the UI dispatcher. Dispatcher.Invoke is synchronous, so a caller
        /// on another thread waits until the save finishes. DispatcherTimer ticks already run on
        /// the dispatcher thread, so the timer path takes the direct branch.
        /// </summary>
        void saveRestore()
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                SaveRestoreFile();
            }
            else
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    SaveRestoreFile();
                }));
            }
        }

        private void RegisterToCollection()
        {
            // This subscription is what makes ObjList_CollectionChanged run, and through it
            // SynchronizeWithDataSource, on every change to ObjList.
            SynopticDataSource.ObjList.CollectionChanged += new NotifyCollectionChangedEventHandler(ObjList_CollectionChanged);
        }

        private void UnregisterToCollection()
        {
            // Removing with a new delegate instance works because delegate equality compares the
            // target and the method, not the instance.
            SynopticDataSource.ObjList.CollectionChanged -= new NotifyCollectionChangedEventHandler(ObjList_CollectionChanged);
        }

        #endregion

        #region Commands Creation()

        /// <summary>
        /// Maps SOUNDCHECK to 0 and CONCERT to 1, and any other mode, such as SETUP, also reads as
        /// 0. Example: in SETUP mode the getter returns 0, but setting 0 still switches to
        /// SOUNDCHECK because the setter compares against the actual mode. The setter ignores
        /// values other than 0 and 1, and it skips the assignment when the mode already matches.
        /// </summary>
        public int ModeIndex
        {
            get
            {
                App app = ((App)Application.Current);
                switch (app.Mode)
                {
                    case App.EUseMode.SOUNDCHECK:
                        return 0;
                    case App.EUseMode.CONCERT:
                        return 1;
                    default: return 0;
                }
            }
            set
            {
                App app = ((App)Application.Current);
                
                App.EUseMode mode = app.Mode;
                switch(value)
                {
                    case 0:
                        if (mode != App.EUseMode.SOUNDCHECK) app.Mode = App.EUseMode.SOUNDCHECK;
                        break;
                    case 1:
                        if (mode != App.EUseMode.CONCERT) app.Mode = App.EUseMode.CONCERT;
                        break;
                }
            }
        }
        #endregion

        #region Input From Screen, Event Handler on PropertyChanged
        
        /// <summary>
        /// RaiseCanExecuteChanged is called on the UI thread for seven commands. From any other
        /// thread, the method re-enters itself through a synchronous Dispatcher.Invoke, where
        /// CheckAccess then succeeds. Each cast assumes the command object is a DelegateCommand.
        /// </summary>
        private void RequeryCommand()
        {
            if (((App)Application.Current).Dispatcher.CheckAccess())
            {
                ((DelegateCommand)SoundCheckGoCommand).RaiseCanExecuteChanged();
                ((DelegateCommand)SynchronizeCommand).RaiseCanExecuteChanged();
                ((DelegateCommand)SaveAllCommand).RaiseCanExecuteChanged();
                ((DelegateCommand)ReregisterCommand).RaiseCanExecuteChanged();
                ((DelegateCommand)ConnectionToggleCommand).RaiseCanExecuteChanged();
                ((DelegateCommand)QuickStartCommand).RaiseCanExecuteChanged();
                ((DelegateCommand)SetupGoCommand).RaiseCanExecuteChanged();
            }
            else
            {
                ((App)Application.Current).Dispatcher.Invoke(new Action(
                    () =>
                    {
                        RequeryCommand();
                    }
                ));
            }
        }

        /// <summary>
        /// The property names are distinct, so one event matches at most one branch, and unlisted
        /// names are ignored.
        /// </summary>
        void SynopticViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsOneOnline")
            {
                #region e
                OnPropertyChanged("DeviceConnected");
                OnPropertyChanged("IsConnected");
                OnPropertyChanged("Slave0");
                RequeryCommand();
	            #endregion
            }
	        if (e.PropertyName == "State")
	        {
                #region e
                OnPropertyChanged("IsConnected");
                OnPropertyChanged("Slave0");
                OnPropertyChanged("IsOnlineSoundCheck");
                #endregion
            }
	        if (e.PropertyName == "ConnectionStatus")
	        {
                #region e
                OnPropertyChanged("IsConnected");
                OnPropertyChanged("Slave0");
                OnPropertyChanged("IsOnlineSoundCheck");
                OnPropertyChanged("DeviceConnected");
                OnPropertyChanged("SoundCheckTooltip");
                OnPropertyChanged("SetupGoTooltip");
                OnPropertyChanged("OnlineTooltip");
                OnPropertyChanged("RegisterTooltip");
                #endregion
            }
	        // A mode change makes every object refresh its mode-dependent state and string ID,
	        // followed by the group and algorithm data sources, so that labels that depend on
	        // UseLogicId follow the new mode.
	        if(e.PropertyName == "Mode")
	        {
                #region e
                OnPropertyChanged("IsModeSetup");
                OnPropertyChanged("IsModeConcert");
                OnPropertyChanged("IsModeSoundCheck");
                OnPropertyChanged("ModeIndex");
                OnPropertyChanged("UseLogicId");
                foreach(var sov in synopticObjects)
                {
                    sov.RefreshModeRelatedStuff();
                    sov.FireStringID();
                }
                GroupDataSource.RefreshModeRelatedStuff();
                AlgorithmDataSource.RefreshModeRelatedStuff();
                #endregion
            }
	        if(e.PropertyName == "RouterFirmwareVersionString")
	        {
                #region e
                OnPropertyChanged("RouterFirmwareVersionString");
                VersionCheck();
                #endregion
            }
	        // Shows the second quick view and hides the first. No branch here switches them back.
	        if(e.PropertyName == "SwitchQuickView")
	        {
                #region e
                Quick1Visibility = Visibility.Hidden;
                Quick2Visibility = Visibility.Visible;
                #endregion
            }
        }

        private void VersionCheck()
        {
        }
        /// <summary>
        /// For Remove and Reset actions, e.NewItems is null, and that null is passed to
        /// CheckConnectedControllers. When ObjList becomes empty, the current object and the
        /// view-model list are cleared at once and the online counter is refreshed.
        /// SynchronizeWithDataSource then still runs to raise SummaryUpdate. Every collection
        /// change marks the document as Changed.
        /// </summary>
        private void ObjList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            DiscoveryVM.CheckConnectedControllers(e.NewItems);
            if (SynopticDataSource.ObjList.Count == 0)
            {
                CurrentObject = null;
                synopticObjects.Clear();
                RefreshSlaveNumber();
            }
            SynchronizeWithDataSource();
            OnPropertyChanged("QuickStartTooltip");
	        Changed = true;
        }

        #endregion

        #region SynopticViewModel Property
        public ObservableCollection<SynopticObjectViewModel> SynopticObjects
        {
            get
            {
                return synopticObjects;
            }
        }
       public ObservableCollection<SynopticObjectViewModel> LogSelectionObjects
        {
            get
            {
                return logSelectionObjects;
            }
        }

        /// <summary>
        /// Builds "online/total". The online count is taken only while IsConnected, and it counts
        /// objects that are neither Ignore nor ComError. Example: 5 objects with one ignored and
        /// one in com error give "3/5" when connected and "0/5" when not.
        /// </summary>
        public string Slave0
        {
            get
            {
                int cnt = 0;
                if (IsConnected)
                {
                    cnt = SynopticDataSource.ObjList.Count(x => x.Ignore == false & x.ComError == false);
                }
                return cnt.ToString() + "/" + SynopticDataSource.ObjList.Count.ToString();
            }
        }

        private object waitLock = new Object();

        internal void AddUsbController(ControllerViewModel cvm)
        {
            discoveryViewModel.AddUsbServer(cvm);
        }

        internal void RemoveUsbController(ControllerViewModel cvm)
        {
            discoveryViewModel.RemoveUsbServer(cvm);
        }

        /// <summary>
        /// Raises Slave0 together with the two tooltips that depend on the same count.
        /// </summary>
        public void RefreshSlaveNumber()
        {
            OnPropertyChanged("Slave0");
            OnPropertyChanged("SoundCheckTooltip");
            OnPropertyChanged("SetupGoTooltip");
        }
        #endregion
        /// <summary>
        /// Each of the following methods only forwards its call to every object in synopticObjects.
        /// </summary>
        public void ChangePosition()
        {
            foreach (SynopticObjectViewModel sovm in synopticObjects)
            {
                sovm.ChangePos();
            }
        }

        public void FireAllProperties()
        {
            foreach (SynopticObjectViewModel sovm in synopticObjects)
            {
                sovm.FireAllProperties();
            }
        }

        public void FireStringID()
        {
            foreach (SynopticObjectViewModel sovm in synopticObjects)
            {
                sovm.FireStringID();
            }
        }

        private void FireGroupBrush()
        {
            foreach (SynopticObjectViewModel sovm in synopticObjects)
            {
                sovm.FireGroupBrush();
            }
        }

        /// <summary>
        /// FireName is called once per object, so a group shared by several objects is fired
        /// several times. requestMenu is cleared afterwards.
        /// </summary>
        private void ContextMenuUpdate()
        {
            foreach (SynopticObjectViewModel sovm in synopticObjects)
            {
                GroupNameManager.FireName(sovm.Group);
            }
            requestMenu = false;
        }

        private List<SynopticObjectViewModel> selectionTemp = new List<SynopticObjectViewModel>();
        /// <summary>
        /// Backing cache for Selection. It is valid only while selectionCount matches the number of
        /// selected objects.
        /// </summary>
        private List<SynopticObjectViewModel> tempListForSort = new List<SynopticObjectViewModel>();


        /// <summary>
        /// MultiViewUpdateSuspended stays true while each object is deselected and is cleared
        /// before a single explicit MultiselectionViewUpdate call. CurrentObject is cleared first,
        /// so nothing points at an object that is about to be deselected. The loop runs over the
        /// list Selection returns, so objects absent from the cached list keep their flag.
        /// </summary>
        public void SelectionClear()
        {
            MultiViewUpdateSuspended = true;
            CurrentObject = null;
            foreach (SynopticObjectViewModel sovm in Selection)
            {
                sovm.Selected = false;
            }
            MultiViewUpdateSuspended = false;
            MultiselectionViewUpdate();
            firePropertiesOnSelection();
        }

        /// <summary>
        /// Raises the selection-dependent view properties, then lets the group and function
        /// properties refresh.
        /// </summary>
        private void firePropertiesOnSelection()
        {
            OnPropertyChanged("MultiSelectionTitle");
            OnPropertyChanged("IsSelection");
            OnPropertyChanged("SelectedType");
            FireGroupsProperties();
            FireFunctionsProperties();
        }
        /// <summary>
        /// Same as firePropertiesOnSelection, plus the algorithm list and Selection, for rebuilding
        /// menus.
        /// </summary>
        public void DBFirePropertiesForMenu()
        {
            firePropertiesOnSelection();
            OnPropertyChanged("AlgoViewModelList");
            OnPropertyChanged("Selection");
        }

        #endregion

        #region Algorithm stuff
        public ObservableCollection<AlgorithmViewModel> AlgoViewModelList
        {
            get
            {
                return AlgorithmDataSource.AlgoViewModelList;
            }
        }
        #endregion





        /// <summary>
        /// Throws if vm is not in synopticObjects. If vm is already selected and the click is a
        /// right click or isUp is false, the selection is left as it is, but the properties are
        /// still raised. A null isUp does not count as false. Otherwise a plain click clears the
        /// selection and then selects vm, a control click toggles vm and keeps the others, and any
        /// drag selects vm without clearing.
        /// </summary>
        public void Select(SynopticObjectViewModel vm, bool control, bool right, bool? isUp, bool mouseDrag)
        {
            if (synopticObjects.Contains(vm))
            {
                // Example: vm selected, right true, isUp null gives true inside the parentheses,
                // so the selection is not changed.
                if (!(vm.Selected && (right || (isUp == false))))
                {
                    if (!control && !mouseDrag) SelectionClear();
                    if (control && !mouseDrag)
                        vm.Selected = !vm.Selected;
                    else vm.Selected = true;
                }
                firePropertiesOnSelection();
            }
            else
                throw new Exception("viewmodel non contenuto nella lista");
        }



        /// <summary>
        /// Sorts descending on X, then descending on Y. Example: (5,1), (5,3), (2,9) sort to (5,3),
        /// (5,1), (2,9).
        /// </summary>
        public int ObjVisualComparer(SynopticObjectViewModel t1, SynopticObjectViewModel t2)
        {
            if (t1.X < t2.X) return 1;
            if (t1.X > t2.X) return -1;
            if (t1.Y < t2.Y) return 1;
            if (t1.Y > t2.Y) return -1;
            return 0;
        }

        /// <summary>
        /// Sorts ascending on X, then descending on Y. Example: (5,1), (5,3), (2,9) sort to (2,9),
        /// (5,3), (5,1).
        /// </summary>
        public int ObjVisualComparerSym(SynopticObjectViewModel t1, SynopticObjectViewModel t2)
        {
            if (t1.X > t2.X) return 1;
            if (t1.X < t2.X) return -1;
            if (t1.Y < t2.Y) return 1;
            if (t1.Y > t2.Y) return -1;
            return 0;
        }

        #region Input From Screen, Event Handler on MouseMove
        public void MoveStop(double x,double y)
        {

        }

        #endregion
        /// <summary>
        /// Resets every counter and then counts objects per group, skipping group 0. Example:
        /// groups 0, 2, 2, 3 give index 1 = 2 and index 2 = 1. Precondition: every Group is in the
        /// range 0 to TOT_GROUPS - 1, or the index falls outside the array.
        /// </summary>
        public void GroupSizeArrayFill()
        {
            for (int i = 0; i < ApplicationModel.TOT_GROUPS - 1; i++) groupSizeArray[i] = 0;
            foreach (var sov in synopticObjects)
            {
                if (sov.Group != 0) groupSizeArray[sov.Group - 1]++;
            }            
        }


        /// <summary>
        /// Matches models to view models by reference in two nested passes. The first pass adds a
        /// view model for each model that has none, and the second drops view models whose model
        /// has left ObjList. The cost grows with the product of the two list sizes.
        /// </summary>
        public void SynchronizeWithDataSource()
        {
            bool missing;
            foreach (var model in SynopticDataSource.ObjList)
            {
                missing = true;
                foreach (SynopticObjectViewModel sovm in synopticObjects)
                {
                    if (sovm.ObjectModel == model)
                    {
                        missing = false;
                        break;
                    }
                }
                if (missing)
                {
                    // The model's own factory is tried first, and a null result falls back to the
                    // base SynopticObjectViewModel.
                    SynopticObjectViewModel sovm = model.ViewModelCreate(this);
                    if (sovm == null) sovm = new SynopticObjectViewModel(model);
                    // The current CRC values are set from the requested ones, so a new view model
                    // starts with no pending difference between them.
                    sovm.UserEqCrc=sovm.UserEqCrcReq;
                    sovm.CustomEqCrc=sovm.CustomEqCrcReq;
                    synopticObjects.Add(sovm);
                    // The object is added to synopticObjects before GetZOrder is called on it.
                    sovm.ZOrder = GetZOrder(sovm);
                    sovm.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(sovm_PropertyChanged);
                    // When Prev is not 65535, the object with that unique ID gets its string ID
                    // refreshed, because a new neighbour may change it.
                    if (sovm.Prev != 65535)
                    {
                        SynopticObjectViewModel x = GetObjectByUniqueId(sovm.Prev);
                        if (x != null)
                        {
                            x.FireStringID();
                        }
                    }
                    RefreshSlaveNumber();
                }
            }
            //catch useless item in list
            bool present;
            // Removals are collected first because removing from synopticObjects inside its own
            // foreach would throw InvalidOperationException.
            List<SynopticObjectViewModel> itemToRemove = new List<SynopticObjectViewModel>();
            foreach (SynopticObjectViewModel sovm in synopticObjects)
            {
                present = false;
                foreach (var model in SynopticDataSource.ObjList)
                {
                    if (sovm.ObjectModel == model)
                    {
                        present = true;
                        break;
                    }
                }

                if (!present) itemToRemove.Add(sovm);
            }
            foreach (SynopticObjectViewModel sovm in itemToRemove)
            {
                // Unsubscribing before removal stops a dropped view model from marking the
                // document changed.
                sovm.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(sovm_PropertyChanged);
                synopticObjects.Remove(sovm);
            }
            itemToRemove.Clear();
            sovm_SummaryFiring();
        }






        /// <summary>
        /// Changes to the CRC requests, Changed, Preset, Group, CustomEqId, Line, OverrideStatus,
        /// Ignore and Matched set Changed. All of these except the first three also raise
        /// SummaryUpdate. GroupMute and GroupSolo run FireGroupMute or FireGroupSolo synchronously
        /// on the dispatcher with the sender's group. CustomEq mute and solo are passed on only
        /// when the sender has a CustomEqId. Any exception thrown inside is caught and not rethrown
        /// to the object that raised the event.
        /// </summary>
        void sovm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                SynopticObjectViewModel v = (sender as SynopticObjectViewModel);
                if (v != null)
                {
                    if (e.PropertyName == "UserEqCrcReq")
                    {
                        Changed = true;
                    }
                    if (e.PropertyName == "CustomEqCrcReq")
                    {
                        Changed = true;
                    }
                    if (e.PropertyName == "Changed")
                    {
                        Changed = true;
                    }
                    if (e.PropertyName == "Preset")
                    {
                        Changed = true;
                        OnPropertyChanged("SummaryUpdate");
                    }
                    if (e.PropertyName == "Group" || e.PropertyName == "CustomEqId"||e.PropertyName=="Line")
                    {
                        Changed = true;
                        OnPropertyChanged("SummaryUpdate");
                    }
                    if (e.PropertyName == "OverrideStatus" || e.PropertyName == "Ignore" || e.PropertyName == "Matched")
                    {
                        Changed = true;
                        OnPropertyChanged("SummaryUpdate");
                    }
                    if (e.PropertyName == "GroupMute")
                    {
                        Application.Current.Dispatcher.Invoke(new Action<int>(FireGroupMute), v.Group);
                    }
                    if (e.PropertyName == "GroupSolo")
                    {
                        Application.Current.Dispatcher.Invoke(new Action<int>(FireGroupSolo), v.Group);
                    }
                    if (e.PropertyName == "CustomEqMute")
                    {
                        if (v.CustomEqId != null)
                        {
                            OnPropertyChanged("CustomEqMute");
                        }
                    }
                    if (e.PropertyName == "CustomEqSolo")
                    {
                        if (v.CustomEqId != null)
                        {
                            OnPropertyChanged("CustomEqSolo");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        public void sovm_SummaryFiring()
        {
            OnPropertyChanged("SummaryUpdate");
        }



        /// <summary>
        /// Group 0 is skipped. Otherwise the group whose GroupID matches has its mute state
        /// re-raised.
        /// </summary>
        private void FireGroupMute(int group)
        {
            if (group != 0)
            {
                GroupDataSource.GroupList.FirstOrDefault(x => x.GroupID == group).FireMute();
            }
        }
        /// <summary>
        /// Works the same way as FireGroupMute, for solo.
        /// </summary>
        private void FireGroupSolo(int group)
        {
            if (group != 0)
            {
                GroupDataSource.GroupList.FirstOrDefault(x => x.GroupID == group).FireSolo();
            }
        }

        /// <summary>
        /// Stops counting at two, so the value is 0, 1 or 2, where 2 means two or more objects are
        /// soloed.
        /// </summary>
        public int SoloIsPresent
        {
            get
            {
                int cnt = 0;
                foreach (SynopticObjectViewModel vm in synopticObjects)
                {
                    if (vm.Solo)
                    {
                        cnt++;
                        if (cnt == 2) return 2;
                    }
                }
                return cnt;
            }
        }
        public bool IsSendGroupSolo { get; set; }
        public bool IsSendCustomEqSolo {get;set;}

        /// <summary>
        /// Every Mute assignment here is wrapped the same way. IgnoreMuteConfirm and IgnoreAltKey
        /// are set true and IgnoreMuteExclusive false, then afterwards IgnoreMuteExclusive ends
        /// true and the other two end false. In a group or CustomEq solo, a soloed sovm mutes every
        /// object outside its group or CustomEqId, and the group test wins when both flags are set.
        /// Otherwise, if any solo exists, multi mutes every non-soloed object, a soloed sovm mutes
        /// all but itself, and a non-soloed sovm restores SaveMute and clears Solo on all objects.
        /// With no solo at all, SaveMute is restored.
        /// </summary>
        public void SendSolo(SynopticObjectViewModel sovm, bool multi)
        {
            if (IsSendGroupSolo || IsSendCustomEqSolo)
            {
                foreach (SynopticObjectViewModel vm in synopticObjects)
                {
                    vm.IgnoreMuteConfirm = true;
                    vm.IgnoreAltKey = true;
                    vm.IgnoreMuteExclusive = false;
                    if (sovm.Solo)
                    {
                        if (IsSendGroupSolo)
                        {
                            vm.Mute = (sovm.Group != vm.Group);
                        }
                        else if (IsSendCustomEqSolo)
                        {
                            vm.Mute = (sovm.CustomEqId != vm.CustomEqId);
                        }
                    }
                    else vm.Mute = vm.SaveMute;
                    vm.IgnoreMuteExclusive = true;
                    vm.IgnoreMuteConfirm = false;
                    vm.IgnoreAltKey = false;
                }
            }
            else if (SoloIsPresent > 0)
            {
                if (multi)
                {
                    foreach (SynopticObjectViewModel vm in synopticObjects)
                    {
                        vm.IgnoreMuteConfirm = true;
                        vm.IgnoreAltKey = true;
                        vm.IgnoreMuteExclusive = false;
                        // Example: A soloed and B, C not, with multi true, leaves A unmuted and
                        // mutes B and C.
                        vm.Mute = !vm.Solo;
                        vm.IgnoreMuteExclusive = true;
                        vm.IgnoreMuteConfirm = false;
                        vm.IgnoreAltKey = false;
                    }
                }
                else
                {
                    if (sovm.Solo)
                    {
                        foreach (SynopticObjectViewModel vm in synopticObjects)
                        {
                            vm.IgnoreMuteConfirm = true;
                            vm.IgnoreAltKey = true;
                            vm.IgnoreMuteExclusive = false;
                            vm.Mute = (vm != sovm);
                            vm.IgnoreMuteExclusive = true;
                            vm.IgnoreMuteConfirm = false;
                            vm.IgnoreAltKey = false;
                        }
                    }
                    else
                    {
                        foreach (SynopticObjectViewModel vm in synopticObjects)
                        {
                            vm.IgnoreMuteConfirm = true;
                            vm.IgnoreAltKey = true;
                            vm.IgnoreMuteExclusive = false;
                            vm.Mute = vm.SaveMute;
                            vm.IgnoreMuteExclusive = true;
                            vm.IgnoreMuteConfirm = false;
                            vm.IgnoreAltKey = false;
                            // Solo is cleared with IgnoreSoloChange and IgnoreSoloConfirm in place
                            // so that clearing does not count as a user solo change.
                            vm.IgnoreSoloChange();
                            vm.IgnoreSoloConfirm = true;
                            vm.Solo = false;
                            vm.IgnoreSoloConfirm = false;
                        }
                    }
                }
            }
            else
            {
                foreach (SynopticObjectViewModel vm in synopticObjects)
                {
                    vm.IgnoreMuteConfirm = true;
                    vm.IgnoreAltKey = true;
                    vm.IgnoreMuteExclusive = false;
                    vm.Mute = vm.SaveMute;
                    vm.IgnoreMuteExclusive = true;
                    vm.IgnoreMuteConfirm = false;
                    vm.IgnoreAltKey = false;
                }
            }
        }

        /// <summary>
        /// A groupIndex, when given, decides the result even if algoEqVM is also given. With
        /// neither argument, the result is false.
        /// </summary>
        bool evaluateLinkCondition(SynopticObjectViewModel soVM, int? groupIndex=null,AlgoEqViewModel algoEqVM=null)
        {
            if (groupIndex.HasValue)
            {
                return (groupIndex==soVM.Group);
            }
            else if (algoEqVM != null)
            {
                return algoEqVM.Contains(soVM.UniqueId);
            }
            return false;
        }
        
        

        /// <summary>
        /// The confirmation dialog appears only when SoloSendConfirm is set and at least one
        /// connected controller reports IsConnected, and answering No returns before anything
        /// changes. IsSendGroupSolo stays true for the loop, so that SendSolo, while it is true,
        /// takes its group branch.
        /// </summary>
        public void SendGroupSolo(SynopticObjectViewModel sovm, bool _solo)
        {
            bool controllerConnected = false;
            foreach (ControllerViewModel cvm in discoveryViewModel.ConnectedControllers)
            {
                if (cvm.IsConnected) controllerConnected = true;
            }
            if (((App)Application.Current).Option.SoloSendConfirm & controllerConnected)
            {

                if (MessageBox.Show("Confirm the sending of the Solo command", AppNameByVersion(), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                {
                    return;
                }
            }
            IsSendGroupSolo = true;
            if (_solo)
            {
                // Solo and mute states are saved before any Solo changes, because turning group
                // solo off restores non-members from SaveSolo.
                SaveSolo();
                SaveMute();
                foreach (SynopticObjectViewModel vm in synopticObjects)
                {
                    vm.ResetSoloMulti = false;
                    vm.IgnoreSoloConfirm = true;
                    vm.IgnoreAltKey = true;
                    vm.GroupSoloMulti = true;
                    // Example: A and B in group 1 and C in group 2, with solo on for A, make A and
                    // B soloed and C not.
                    vm.Solo = (vm.Group == sovm.Group);
                    vm.IgnoreAltKey = false;
                    vm.IgnoreSoloConfirm = false;
                    vm.ResetSoloMulti = true;
                }
            }
            else
            {
                foreach (SynopticObjectViewModel vm in synopticObjects)
                {
                    vm.ResetSoloMulti = false;
                    vm.IgnoreSoloConfirm = true;
                    vm.IgnoreAltKey = true;
                    if (vm.Group == sovm.Group)
                    {
                        vm.Solo = false;
                    }
                    else
                    {
                        vm.Solo = vm.SaveSolo;
                    }
                    vm.GroupSoloMulti = false;
                    vm.IgnoreAltKey = false;
                    vm.IgnoreSoloConfirm = false;
                    vm.ResetSoloMulti = true;
                }
            }
            IsSendGroupSolo = false;
        }

        /// <summary>
        /// A multicastAddress of 255, the default, means no multicast, and every group member is
        /// muted one by one. With a real address, the first multicast-capable member in the group
        /// triggers a single SendMulticastMute. After that, multicast-capable members are not set
        /// one by one, and other members still are. If no member is multicast-capable, no multicast
        /// is sent. Example: members M1 (multicast), U1, M2 (multicast) at address 7 give one
        /// multicast at M1, U1 muted directly, and nothing set on M2.
        /// </summary>
        public void SendGroupMute(SynopticObjectViewModel sovm, bool _mute, byte multicastAddress = 255)
        {
            bool doFirstMcast = multicastAddress != 255;
            bool doMulticast=doFirstMcast;
            foreach (SynopticObjectViewModel vm in synopticObjects)
            {
                if (vm.Group == sovm.Group)
                {
                    if (doMulticast)
                    {
                        if (doFirstMcast && vm.ObjectModel.Identity.Multicast)
                        {
                            doFirstMcast = false;
                            SendMulticastMute(_mute, multicastAddress);
                        }
                        if (!vm.ObjectModel.Identity.Multicast)
                        {
                            vm.IgnoreMuteConfirm = true;
                            vm.IgnoreAltKey = true;
                            vm.Mute = _mute;
                            vm.IgnoreMuteConfirm = false;
                            vm.IgnoreAltKey = false;
                        }
                    }
                    else
                    {
                        vm.IgnoreMuteConfirm = true;
                        vm.IgnoreAltKey = true;
                        vm.Mute = _mute;
                        vm.IgnoreMuteConfirm = false;
                        vm.IgnoreAltKey = false;
                    }
                }
            }

        }

        /// <summary>
        /// All four arguments are 255 to mute and all 0 to unmute. The datagram carries the
        /// multicast address in SUB and CMD_SET_MUTE as the inner command, with the P, Controller
        /// and Counter fields zeroed. It is wrapped in a CMD_SEND_MULTICAST PDU with no retries and
        /// sent through SendMulticast.
        /// </summary>
        public void SendMulticastMute(bool _mute, byte multicastAddress)
        {
            byte[] arg8 = new byte[]{0,0,0,0};
            if (_mute)
            {
                arg8[0] = 255;
                arg8[1] = 255;
                arg8[2] = 255;
                arg8[3] = 255;

            }


            CommandModel cmd = new CommandModel();

            cmd.Data[(int)CommandModel.DatagramEnum.P] = (byte)0;
            cmd.Data[(int)CommandModel.DatagramEnum.SUB] = multicastAddress;
            cmd.Data[(int)CommandModel.DatagramEnum.Controller] = (byte)0;
            cmd.Data[(int)CommandModel.DatagramEnum.Counter] = (byte)0;
            cmd.Data[(int)CommandModel.DatagramEnum.Cmd] = (byte)ApplicationModel.CMD_SET_MUTE;
            cmd.Data[(int)CommandModel.DatagramEnum.Arg1] = arg8[0];
            cmd.Data[(int)CommandModel.DatagramEnum.Arg2] = arg8[1];
            cmd.Data[(int)CommandModel.DatagramEnum.Arg3] = arg8[2];
            cmd.Data[(int)CommandModel.DatagramEnum.Arg4] = arg8[3];
            cmd.Pdu.command = ApplicationModel.CMD_SEND_MULTICAST;
            cmd.Pdu.length = 9;
            cmd.Pdu.retry = 0;
            cmd.Pdu.pcSendTimeout = 1000;
            cmd.IsGeneric = true;
            SendMulticast(cmd);

        }

        /// <summary>
        /// The target address is read back from the SUB field, so the caller must have set it
        /// there. Each connected controller's multicast state is reset before masks are added, so
        /// objects marked by an earlier call do not carry over. Only objects matching the address
        /// and without a communication fault add their mask. The LINQ query is deferred and runs in
        /// the foreach that follows.
        /// </summary>
        internal void SendMulticast(CommandModel cmd)
        {
            byte multicastAddress=cmd.Data[(int)CommandModel.DatagramEnum.SUB];
            foreach(ControllerViewModel cvm in DiscoveryVM.ConnectedControllers)
            {
                cvm.MulticastReset();
            }
            var _synopticObjects=from soVM in SynopticObjects
                                    where soVM.IsMulticast(multicastAddress)
                                    where soVM.CommStatusFault == false
                                    select soVM;
            foreach (var _soVM in _synopticObjects)
            {
                _soVM.MulticastAddMask();
            }

            discoveryViewModel.SendMulticast(cmd);
        }
        
        /// <summary>
        /// The check is done on the field before calling IsOneOnline through DiscoveryVM.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return (discoveryViewModel != null && DiscoveryVM.IsOneOnline());
            }
        }


        public bool IsOnlineConcert
        {
            get
            {
                return (IsConnected && IsModeConcert);
            }
        }

        /// <summary>
        /// True in SOUNDCHECK or CONCERT while connected. The setter ignores the value and calls
        /// ConnectionToggle, so writing true or false both toggle the connection.
        /// </summary>
        public bool IsOnlineSoundCheck
        {
            get
            {
                return (IsConnected && (IsModeSoundCheck||IsModeConcert));
            }
            set
            {
                ConnectionToggle();
            }
        }

        public bool DeviceConnected
        {
            get
            {
                return discoveryViewModel.ConnectionStatus;
            }
        }
        public bool USBDeviceConnected
        {
            get
            {
                return discoveryViewModel.USBConnectionStatus;
            }
        }


        /// <summary>
        /// Reads and writes the StartSkinDb entry of the application settings. The setter writes
        /// only when the value differs and does not call Save.
        /// </summary>
        public string StartSkin
        {
            get
            {
                return (string)(NorroVia.Properties.Settings.Default["StartSkinDb"]);
            }
            set
            {
                if (value != StartSkin)
                {
                    NorroVia.Properties.Settings.Default["StartSkinDb"] = value;
                }
            }
        }

        /// <summary>
        /// Entering CONCERT requires EnterConcertAuthenticate to succeed. Leaving it requires
        /// ExitConcertAuthenticate and goes to SOUNDCHECK when connected or SETUP when not.
        /// ScanNetworkEnable and SummaryUpdate are raised even when authentication fails and the
        /// mode stays the same.
        /// </summary>
        public bool IsModeConcert
        {
            get
            {
                return (((App)Application.Current).Mode == App.EUseMode.CONCERT);
            }
            set
            {
                if (value)
                {
                    if (((App)Application.Current).EnterConcertAuthenticate())
                    {
                        ((App)Application.Current).Mode = App.EUseMode.CONCERT;
                    }
                }
                else
                {
                    if (((App)Application.Current).ExitConcertAuthenticate())
                    {
                        if (IsConnected)
                        {
                            ((App)Application.Current).Mode = App.EUseMode.SOUNDCHECK;
                        }
                        else
                        {
                            ((App)Application.Current).Mode = App.EUseMode.SETUP;
                        }
                    }
                }
                OnPropertyChanged("ScanNetworkEnable");
                OnPropertyChanged("SummaryUpdate");
            }
        }
        public bool IsModeSetup
        {
            get
            {
                return (((App)Application.Current).Mode == App.EUseMode.SETUP);
            }
        }
        public bool IsModeSoundCheck
        {
            get
            {
                return (((App)Application.Current).Mode == App.EUseMode.SOUNDCHECK);
            }
        }
        /// <summary>
        /// Network scanning is disabled only in CONCERT.
        /// </summary>
        public bool ScanNetworkEnable
        {
            get
            {
                return (((App)Application.Current).Mode != App.EUseMode.CONCERT);
            }
        }

        /// <summary>
        /// registerForce and quickStart are set before ModeSetSoundCheck and Reregister run, so
        /// both calls see them.
        /// </summary>
        private void QuickStart()
        {
            ((App)Application.Current).Log.Log("Quickstart", KindStringPair.EKind.DEBUG);
            registerForce = ERegisterForceMode.IGNORE;
            quickStart = true;
            ModeSetSoundCheck();
            Reregister();
        }
    }
}
