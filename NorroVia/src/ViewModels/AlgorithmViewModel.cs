/*
 * Backs one algorithm, a named group of synoptic objects, with two index-aligned lists: the
 * model's ObjRefModel list and a matching list of ObjRefViewModels. Adding, moving and removing
 * always change both lists at the same index. Changes reach the objects through CrcUpdate or
 * CustomCrcUpdate, which mark screen state, and through sendEqManagement, which sends either a
 * custom EQ or a normal EQ depending on Kind. Subclasses supply the parameters and override Apply
 * to add per-object delay. Static slider handlers block sending during a drag and apply once the
 * drag ends.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using NorroVia.Models;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows;
using System.Windows.Input;
using NorroVia.Commands;
using NorroVia.UserControls;
using System.Linq;

namespace NorroVia.ViewModels
{
    public class AlgorithmViewModel : ViewModelBase
    {
        protected AlgorithmModel mdl;
        public AlgorithmModel Model { get { return mdl; } }
        /// <summary>
        /// Starts empty. The constructor does not fill it from the model; AddObject and
        /// UpdateViewModels do.
        /// </summary>
        private ObservableCollection<ObjRefViewModel> objList = new ObservableCollection<ObjRefViewModel>();
        public AlgorithmViewModel() { }
        /// <summary>
        /// The model list's event holds a reference to this instance until CleanUp removes the
        /// handler.
        /// </summary>
        public AlgorithmViewModel(AlgorithmModel _mdl, Type viewType)
        {
            mdl = _mdl;
            mdl.ObjList.CollectionChanged += new NotifyCollectionChangedEventHandler(ObjList_CollectionChanged);
            selectObjects = true;
            selectUpdateLock = false;
            ViewType = viewType;
        }
        public bool DBModeFlag { get { return true; } }
        /// <summary>
        /// A new delegate for the same instance and method compares equal to the one added, so this
        /// removes the subscription made in the constructor.
        /// </summary>
        public void CleanUp() { mdl.ObjList.CollectionChanged -= new NotifyCollectionChangedEventHandler(ObjList_CollectionChanged); }
        internal virtual void ObjList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("Count");
            OnPropertyChanged("SlaveName");
        }
        private bool selectUpdateLock;
        /// <summary>
        /// Row index into both lists. The commands and AddObject treat any value below 0 as no row
        /// selected.
        /// </summary>
        private int objCurrent;
        public int ObjCurrent
        {
            get { return objCurrent; }
            set
            {
                if (objCurrent != value)
                {
                    objCurrent = value;
                    OnPropertyChanged("ObjCurrent");
                }
            }
        }
        public Type ViewType { get; set; }
        /// <summary>
        /// Write-only. It forwards the flag to every member object found by svm and skips ids that
        /// do not resolve.
        /// </summary>
        public bool SendEqDisabled { set
            {
                App App = (Application.Current as App);
                foreach (ObjRefViewModel objRefViewModel in ObjList)
                {
                    SynopticObjectViewModel obj = App.svm.GetObjectByUniqueId(objRefViewModel.UniqueId);
                    if (obj != null) obj.SendEqDisabled = value;
                }
            }
        }
        public bool DifferentObjTypeAllowed { get { return mdl.DifferentObjTypeAllowed; } }
        /// <summary>
        /// Looked up through SynopticDataSource rather than svm. It returns "" when the list is
        /// empty or the first id does not resolve.
        /// </summary>
        public string SlaveName
        {
            get 
            {
                if (ObjList.Count > 0)
                {
                    SynopticObjectModel sObj = SynopticDataSource.GetObjectByUniqueId(ObjList[0].UniqueId);
                    if (sObj != null) { return sObj.Identity.Description; };
                }
                return "";
            }
        }
        public bool selected = false;
        public bool Selected
        {
            get { return selected; }
            set
            {
                if (value != selected)
                {
                    selected = value;
                    OnPropertyChanged("Selected");
                }
            }
        }
        private DelegateCommand openAlgoDetailCommand;
        public ICommand OpenAlgoDetailCommand
        {
            get
            {
                // Each command is created on first read. The second constructor argument, where
                // given, decides whether the command can run.
                if (openAlgoDetailCommand == null)
                    openAlgoDetailCommand = new DelegateCommand(openAlgoDetail);
                return openAlgoDetailCommand;
            }
        }
        private DelegateCommand objUpCommand;
        public ICommand ObjUpCommand
        {
            get
            {
                if (objUpCommand == null)
                    objUpCommand = new DelegateCommand(ObjUp, ObjCanUp);
                return objUpCommand;
            }
        }
        private DelegateCommand objDownCommand;
        public ICommand ObjDownCommand
        {
            get
            {
                if (objDownCommand == null)
                    objDownCommand = new DelegateCommand(ObjDown, ObjCanDown);
                return objDownCommand;
            }
        }
        private DelegateCommand objDelCommand;
        public ICommand ObjDelCommand
        {
            get
            {
                if (objDelCommand == null)
                    objDelCommand = new DelegateCommand(ObjDel, ObjIsSelected);
                return objDelCommand;
            }
        }
        private DelegateCommand algoApplyCommand;
        public ICommand AlgoApplyCommand
        {
            get
            {
                if (algoApplyCommand == null)
                    algoApplyCommand = new DelegateCommand(AlgoApply, ObjIsPresent);
                return algoApplyCommand;
            }
        }
        private DelegateCommand algoSelectCommand;
        public ICommand AlgoSelectCommand
        {
            get
            {
                if (algoSelectCommand == null)
                    algoSelectCommand = new DelegateCommand(AlgoSelect, ObjIsPresent);
                return algoSelectCommand;
            }
        }
        private DelegateCommand algoDeleteCommand;
        public ICommand AlgoDeleteCommand
        {
            get
            {
                if (algoDeleteCommand == null)
                    algoDeleteCommand = new DelegateCommand(AlgoDelete);
                return algoDeleteCommand;
            }
        }
        public AlgorithmDataSource.EAlgoKind Kind { get { return mdl.Kind; } }
        public string Title { get { return "2nd EQ Equalizer: " + Name; } }
        public string Name
        {
            get { return mdl.Name; }
            set
            {
                if (Name != value)
                {
                    mdl.Name = value;
                    OnPropertyChanged("Name");
                    OnPropertyChanged("Title");
                }
            }
        }
        /// <summary>
        /// True when this algorithm's objects are meant to be selected on the synoptic. It changes
        /// through the SelectObjects setter or through UpdateSelected.
        /// </summary>
        private bool selectObjects;
        public string SelectButtonText { get { return (selectObjects == true) ? "DeSelect" : "Select"; } }
        /// <summary>
        /// Changing the value immediately selects or deselects the members through AlgoSelect.
        /// </summary>
        public bool SelectObjects { get { return selectObjects; } set { if (selectObjects != value) { selectObjects = value; AlgoSelect(); OnPropertyChanged("SelectButtonText"); } } }
        public ObservableCollection<ObjRefViewModel> ObjList { get { return objList; } }
        public int ID { get { return mdl.ID; } }
        public int Count { get { return (mdl.ObjList.Count); } }
        internal void Refresh() { OnPropertyChanged("Count"); }
        internal virtual void Apply(EqualizerViewModel evmCalc) { }
        internal bool Contains(UInt16 uniqueid)
        {
            ObjRefModel objRef = mdl.ObjList.FirstOrDefault(x => x.UniqueId == uniqueid);
            return (objRef == null) ? false : true;
        }
        /// <summary>
        /// An id already in the list is ignored. Example: with ObjCurrent 2, the new object goes to
        /// index 2 in both lists and the old row 2 moves to 3. With ObjCurrent -1 it is appended.
        /// </summary>
        internal virtual void AddObject(SynopticObjectViewModel sovm)
        {
            ObjRefModel objRef = mdl.ObjList.FirstOrDefault(x => x.UniqueId == sovm.UniqueId);
            if (objRef == null)
            {
                objRef = new ObjRefModel(sovm.UniqueId);
                ObjRefViewModel objRefViewModel = new ObjRefViewModel(objRef);
                // EQ-kind rows show a description instead of the delay columns.
                if (this.Kind == AlgorithmDataSource.EAlgoKind.EQ)
                {
                    objRefViewModel.IsLocalDelayVisible = false;
                    objRefViewModel.IsTotalDelayVisible = false;
                    objRefViewModel.IsDescriptionVisible = true;
                }
                if (ObjCurrent > -1)
                {
                    mdl.ObjList.Insert(ObjCurrent, objRef);
                    objList.Insert(ObjCurrent, objRefViewModel);
                }
                else
                {
                    mdl.ObjList.Add(objRef);
                    objList.Add(objRefViewModel);
                }
                SynopticObjectViewModel.EConfirm safe;
                switch (this.Kind)
                {
                    case AlgorithmDataSource.EAlgoKind.EQ:
                        CustomCrcUpdate();
                        break;
                    default:
                        CrcUpdate();
                        break;
                }
                if (this.Kind == AlgorithmDataSource.EAlgoKind.EQ)
                {
                    sovm.CustomEqId = ID;
                }
                // UNK is the state that AlgoDelete treats as not yet confirmed.
                safe = SynopticObjectViewModel.EConfirm.UNK;
                sendEqManagement(sovm, ref safe);
            }
        }
        /// <summary>
        /// Appends without clearing, so it keeps the lists aligned only when objList is empty, as
        /// after AlgoDelete's Clear.
        /// </summary>
        internal void UpdateViewModels()
        {
            foreach (ObjRefModel m in mdl.ObjList)
            {
                ObjRefViewModel objRefViewModel = new ObjRefViewModel(m);
                if (this.Kind == AlgorithmDataSource.EAlgoKind.EQ)
                {
                    objRefViewModel.IsLocalDelayVisible = false;
                    objRefViewModel.IsTotalDelayVisible = false;
                    objRefViewModel.IsDescriptionVisible = true;
                }
                objList.Add(objRefViewModel);
            }
        }
        /// <summary>
        /// For the EQ kind: marks each member's custom equalizer as changed on screen, skipping ids
        /// that do not resolve.
        /// </summary>
        protected void CustomCrcUpdate()
        {

            App App = (Application.Current as App);
            foreach (ObjRefViewModel objRefViewModel in objList)
            {
                SynopticObjectViewModel obj = App.svm.GetObjectByUniqueId(objRefViewModel.UniqueId);
                if (obj != null) obj.ScreenCustomEqualizerChanged(true);
            }
        }
        protected void CrcUpdate()
        {

            App App = (Application.Current as App);
            foreach (ObjRefViewModel objRefViewModel in objList)
            {
                SynopticObjectViewModel obj = App.svm.GetObjectByUniqueId(objRefViewModel.UniqueId);
                if (obj != null) obj.ScreenEqualizerChanged(true);
            }
        }
        /// <summary>
        /// Returns {min, max} over the members' GetGmin values. The seeds 10 and -90 bound the
        /// result. Example: values -3 and -12 give {-12, -3}; an empty list gives {10, -90}.
        /// </summary>
        protected float[] GetGmin()
        {
            App App = (Application.Current as App);
            Single minGain = 10.0f;
            Single maxGain = -90.0f;
            foreach (ObjRefViewModel objRefViewModel in ObjList)
            {
                SynopticObjectViewModel obj = App.svm.GetObjectByUniqueId(objRefViewModel.UniqueId);
                float tmp;
                tmp = obj.GetGmin();
                minGain = Math.Min(minGain, tmp);
                maxGain = Math.Max(maxGain, tmp);
            }
            return new float[] { minGain, maxGain };
        }
        /// <summary>
        /// The minimum never exceeds MAX_DELAY_SAMPLES, and an empty list returns exactly that
        /// value.
        /// </summary>
        protected UInt32 GetDmin()
        {
            App App = (Application.Current as App);
            UInt32 calc;
            UInt32 min = EqualizerModel.MAX_DELAY_SAMPLES;
            foreach (ObjRefViewModel objRefViewModel in ObjList)
            {
                SynopticObjectViewModel obj = App.svm.GetObjectByUniqueId(objRefViewModel.UniqueId);
                calc = obj.GetDmin();
                if (calc < min) min = calc;
            }
            return (min);
        }
        public bool CheckAlgo()
        {
            // EQ-kind algorithms carry no delay, so they always pass.
            if (Kind == AlgorithmDataSource.EAlgoKind.EQ) return true;

            App App = (Application.Current as App);
            Boolean retval = true;
            foreach (ObjRefViewModel objRefViewModel in ObjList)
            {
                SynopticObjectViewModel obj = App.svm.GetObjectByUniqueId(objRefViewModel.UniqueId);
                // &= does not short-circuit, so CheckDelay runs on every member even after one has
                // failed. An empty list passes.
                retval &= obj.CheckDelay();
            }
            return retval;
        }
        /// <summary>
        /// A window of ViewType already bound to this instance is brought forward rather than
        /// opened twice. A new one is created through its parameterless constructor.
        /// </summary>
        internal virtual void openAlgoDetail()
        {
            bool already = false;
            foreach (Window win in Application.Current.Windows)
            {
                if (win.GetType() == ViewType && win.DataContext == this)
                {
                    win.Activate();
                    already = true;
                    break;
                }
            }
            if (!already)
            {
                Window detail = (Window)Activator.CreateInstance(ViewType);
                detail.DataContext = this;
                detail.Owner = Application.Current.MainWindow;
                detail.Show();
            }
        }
        private void ObjUp()
        {
            if (ObjCurrent > 0)
            {
                // Both moves use the same ObjCurrent. The model list's handler only raises
                // notifications, so the index is unchanged when the second move runs. ObjCurrent
                // itself is not updated here.
                mdl.ObjList.Move(ObjCurrent, ObjCurrent - 1);
                ObjList.Move(ObjCurrent, ObjCurrent - 1);
                CrcUpdate(); 
            }
        }
        private void ObjDown()
        {
            if (ObjCurrent > -1 && ObjCurrent < ObjList.Count - 1)
            {
                mdl.ObjList.Move(ObjCurrent, ObjCurrent + 1);
                ObjList.Move(ObjCurrent, ObjCurrent + 1);
                CrcUpdate();
            }
        }
        /// <summary>
        /// Each member gets its own send, starting from UNK.
        /// </summary>
        internal void AlgoApply()
        {
            App App = (Application.Current as App);
            foreach (ObjRefViewModel objRefViewModel in ObjList)
            {
                SynopticObjectViewModel obj = App.svm.GetObjectByUniqueId(objRefViewModel.UniqueId);
                if (obj != null)
                {
                    SynopticObjectViewModel.EConfirm safe = SynopticObjectViewModel.EConfirm.UNK;
                    sendEqManagement(obj, ref safe);
                }
            }
        }
        private void sendEqManagement(SynopticObjectViewModel sovm, ref SynopticObjectViewModel.EConfirm safe)
        {
            switch (Kind)
            {
                case AlgorithmDataSource.EAlgoKind.EQ:
                    sovm.SendCustomEq(true, ref safe);
                    break;
                default:
                    sovm.SendEq(true, ref safe);
                    break;
            }
        }
        // This command has two functions: different select/deselect and toggle deselect/select.
        private void AlgoSelect()
        {
            App App = (Application.Current as App);
            // Holds UpdateSelected off while the Select calls fire selection changes, so
            // selectObjects is not recomputed in the middle of the loop.
            selectUpdateLock = true;
            foreach (ObjRefViewModel objRefViewModel in ObjList)
            {
                SynopticObjectViewModel obj = App.svm.GetObjectByUniqueId(objRefViewModel.UniqueId);
                if (obj != null)
                {
                    // The call is made only for objects whose Selected state differs from
                    // selectObjects, so each one is brought into line and the others are left
                    // alone.
                    if ((selectObjects == true) && (obj.Selected == false))
                    {
                        App.svm.Select(obj, true, false);
                    }
                    if ((selectObjects == false) && (obj.Selected == true))
                    {
                        App.svm.Select(obj, true, false);
                    }
                }
            }
            selectUpdateLock = false;
        }
        private void ObjDel()
        {
            if (ObjCurrent > -1)
            {
                // The row index is used directly on the model list, which holds the same order as
                // the view list.
                UInt16 uid = mdl.ObjList[objCurrent].UniqueId;
                SynopticObjectViewModel obj = (Application.Current as App).svm.GetObjectByUniqueId(uid);
                if (obj != null) removeObject(obj, ObjCurrent);
            }
        }
        /// <summary>
        /// Finds the row by object id. DeleteEmpyAlgoFlag is passed through so callers can keep an
        /// algorithm that has become empty.
        /// </summary>
        public void ObjDel(SynopticObjectViewModel sovm, bool DeleteEmpyAlgoFlag = true)
        {
            ObjRefModel objRef = mdl.ObjList.FirstOrDefault(x => x.UniqueId == sovm.UniqueId);
            if (objRef != null)
            {
                int objIndex = mdl.ObjList.IndexOf(objRef);
                if (objIndex >= 0) removeObject(sovm, objIndex, DeleteEmpyAlgoFlag);
            }
        }
        /// <summary>
        /// Steps run in order: both lists drop the row; the removed object is refreshed; the
        /// remaining members are refreshed; the removed object loses its custom EQ id and is sent
        /// its update; finally empty algorithms may be deleted. Any exception, including the two
        /// argument checks, is caught, so a bad call simply stops early.
        /// </summary>
        private void removeObject(SynopticObjectViewModel sovm, int objIndex, bool DeleteEmptyAlgo = true)
        {
            try
            {
                if (sovm == null) throw new ArgumentNullException("sovm", "sovm == null");
                if (objIndex < 0) throw new ArgumentNullException("objIndex", "objIndex <0");
                mdl.ObjList.RemoveAt(objIndex);
                ObjList.RemoveAt(objIndex);
                sovm.FireAlgoList();
                SynopticObjectViewModel.EConfirm safe = SynopticObjectViewModel.EConfirm.UNK;
                switch (this.Kind)
                {
                    case AlgorithmDataSource.EAlgoKind.EQ:
                        sovm.ScreenCustomEqualizerChanged(false);
                        break;
                    default:
                        sovm.ScreenEqualizerChanged(false);
                        break;
                }
                sovm.FireStringID();
                switch (this.Kind)
                {
                    case AlgorithmDataSource.EAlgoKind.EQ:
                        CustomCrcUpdate();
                        break;
                    default:
                        CrcUpdate();
                        break;
                }
                if (this.Kind == AlgorithmDataSource.EAlgoKind.EQ)
                {
                    sovm.CustomEqId = null;
                }
                safe = SynopticObjectViewModel.EConfirm.UNK;
                sendEqManagement(sovm, ref safe);
                if (mdl.ObjList.Count == 0)
                {
                    if (DeleteEmptyAlgo == true) { AlgorithmDataSource.DeleteEmptyAlgos(); }
                }
            }
            catch (Exception ) { }
        }
        /// <summary>
        /// Objects are collected before anything changes, so they can still be notified after the
        /// model list has been emptied.
        /// </summary>
        public void AlgoDelete()
        {
            List<SynopticObjectViewModel> objUpdated = new List<SynopticObjectViewModel>();
            foreach (ObjRefModel obj in mdl.ObjList)
            {
                SynopticObjectViewModel sobj = (Application.Current as App).svm.GetObjectByUniqueId(obj.UniqueId);
                if (sobj != null)
                {
                    objUpdated.Add(sobj);
                }
            }
            // Only the view list is cleared here. The model list stays filled for the send loop
            // below and is emptied only after it.
            objList.Clear();
            App App = (Application.Current as App);
            SynopticObjectViewModel.EConfirm safe = SynopticObjectViewModel.EConfirm.UNK;
            foreach (ObjRefModel obj in mdl.ObjList)
            {
                SynopticObjectViewModel sobj = App.svm.GetObjectByUniqueId(obj.UniqueId);
                if (sobj != null)
                {
                    switch (this.Kind)
                    {
                        case AlgorithmDataSource.EAlgoKind.EQ:
                            sobj.ScreenCustomEqualizerChanged(true);
                            break;
                        default:
                            sobj.ScreenEqualizerChanged(true);
                            break;
                    }
                    if (App.Option.EqFilterLive == true)
                    {
                        // The user is asked once per delete. After a Yes, safe becomes YES and the
                        // rest of the sends go ahead without asking. A No rebuilds the view list and
                        // returns, which leaves both lists and the algorithm in place.
                        if ((Application.Current as App).Option.EqSendConfirm == true && safe == SynopticObjectViewModel.EConfirm.UNK)
                        {
                            MessageBoxResult answer = MessageBox.Show("Confirm the sending of the Eq command?", (Application.Current as App).svm.AppNameByVersion(), MessageBoxButton.YesNo, MessageBoxImage.Question);
                            if (answer == MessageBoxResult.No) { UpdateViewModels(); return; }
                            safe = SynopticObjectViewModel.EConfirm.YES;
                        }
                        sendEqManagement(sobj, ref safe);
                    }
                }
            }
            // Removes from the end one item at a time, so each removal raises its own
            // CollectionChanged.
            while (mdl.ObjList.Count > 0) { mdl.ObjList.RemoveAt(mdl.ObjList.Count - 1); }
            AlgorithmDataSource.DeleteAlgo(this);
            foreach (SynopticObjectViewModel obj in objUpdated)
            {
                obj.FireStringID();
                obj.FireAlgoList();
            }
            (Application.Current as App).svm.sovm_SummaryFiring();
            if (Kind == AlgorithmDataSource.EAlgoKind.EQ)
            {
                int? id;
                foreach (SynopticObjectViewModel obj in objUpdated)
                {
                    id = obj.CustomEqId;
                    // Only a CustomEqId still equal to this algorithm's ID is cleared. An id that
                    // points to another algorithm is left alone.
                    if (id == ID && id != null)
                    {
                        obj.CustomEqId = null;
                    }
                }

            }
        }
        private bool ObjIsSelected() { return (ObjCurrent > -1); }
        private bool ObjCanUp() { return (ObjCurrent > 0); }
        /// <summary>
        /// Compares against the view list, which has the same count as the model list.
        /// </summary>
        private bool ObjCanDown() { return (ObjCurrent < (ObjList.Count - 1)); }
        private bool ObjIsPresent() { return (ObjList.Count > 0); }
        protected bool disabled = false;
        /// <summary>
        /// The curve subclass's Apply adds a zero delay while this is set. Toggling it refreshes
        /// the screen and, when EqFilterLive is set, resends to every member.
        /// </summary>
        public bool Disabled
        {
            get { return disabled; }
            set
            {
                if (value != disabled) {
                    disabled = value;
                    OnPropertyChanged("Disabled");
                    CrcUpdate();
                    if ((Application.Current as App).Option.EqFilterLive == true) AlgoApply();
                }
            }
        }
        protected static void algorithmNotApplicableMsgBox()
        {
            MessageBox.Show(
                       "Function not applicable. Excessive delay for a gorup element.",
                       (Application.Current as App).svm.AppNameByVersion(),
                       MessageBoxButton.OK,
                       MessageBoxImage.Exclamation);
        }
        /// <summary>
        /// Only the exact types MySlider and UpDown are recognized, with the algorithm taken from
        /// the control's Tag. Sending stays blocked for the whole drag.
        /// </summary>
        public static void dragStarted(object sender, DragStartedEventArgs e)
        {
            AlgorithmViewModel algo = null;
            if (sender.GetType() == typeof(MySlider))
            {
                algo = (sender as Slider).Tag as AlgorithmViewModel;
            }
            else if (sender.GetType() == typeof(UpDown))
            {
                algo = (sender as UpDown).Tag as AlgorithmViewModel;
            }
            if (algo != null) algo.SendEqDisabled = true;
        }
        /// <summary>
        /// Unblocks sending and resends when EqDelayLive is set. The gain handler below does the
        /// same under EqGainLive.
        /// </summary>
        public static void delayDragCompleted(object sender, DragCompletedEventArgs e)
        {
            AlgorithmViewModel algo = null;
            if (sender.GetType() == typeof(MySlider))
            {
                algo = (sender as Slider).Tag as AlgorithmViewModel;
            }
            else if (sender.GetType() == typeof(UpDown))
            {
                algo = (sender as UpDown).Tag as AlgorithmViewModel;
            }
            if (algo != null)
            {
                algo.SendEqDisabled = false;
                if ((Application.Current as App).Option.EqDelayLive == true) algo.AlgoApply();
            }
        }
        public static void gainDragCompleted(object sender, DragCompletedEventArgs e)
        {
            AlgorithmViewModel algo = null;
            if (sender.GetType() == typeof(MySlider))
            {
                algo = (sender as Slider).Tag as AlgorithmViewModel;
            }
            else if (sender.GetType() == typeof(UpDown))
            {
                algo = (sender as UpDown).Tag as AlgorithmViewModel;
            }
            if (algo != null)
            {
                algo.SendEqDisabled = false;
                if ((Application.Current as App).Option.EqGainLive == true) algo.AlgoApply();
            }
        }
        public virtual void SetDefault(SynopticObjectViewModel synopticObjectViewModel) { }
        public virtual void CopyParamFrom(AlgorithmViewModel arg) { }
        /// <summary>
        /// May return null when the row's id no longer resolves.
        /// </summary>
        public SynopticObjectViewModel GetObject(int i)
        {
            return (Application.Current as App).svm.GetObjectByUniqueId(this.ObjList[i].UniqueId);
        }
        /// <summary>
        /// This writes the field directly rather than through the setter, so AlgoSelect does not
        /// run again. While selected, one unselected member clears the flag. Otherwise the flag is
        /// set only when every member is selected, which holds for an empty list.
        /// </summary>
        public void UpdateSelected()
        {
            if (selectUpdateLock == true) return;
            if (selectObjects == true)
            {
                foreach (ObjRefViewModel objRef in objList)
                {
                    if ((Application.Current as App).svm.GetObjectByUniqueId(objRef.UniqueId).Selected == false)
                        selectObjects = false;
                }
            }
            else
            {
                bool all = true;
                foreach (ObjRefViewModel objRef in objList)
                {
                    if ((Application.Current as App).svm.GetObjectByUniqueId(objRef.UniqueId).Selected == false)
                        all = false;
                }
                selectObjects = all;
            }
            OnPropertyChanged("SelectObjects");
            OnPropertyChanged("SelectButtonText");
        }
        public void UpdateTotalValues(EqualizerViewModel evmCalc)
        {
            bool contained = false;
            for (int i = 0; i < ObjList.Count; i++ )
            { if (ObjList[i].UniqueId == evmCalc.SOVM.UniqueId) { contained = true; break; }; }
            // Only an equalizer whose object is a member updates the rows. Each row then gets the
            // same totals. Example: Delay 960 samples at a speed of 343 gives 960*343/96000 = 3.43
            // m.
            if (contained == true)
            {
                double fs = 96000;
                UInt16 SoundSpeed = (Application.Current as App).Options2.SoundSpeed;
                foreach (ObjRefViewModel objRefViewModel in ObjList)
                {
                    objRefViewModel.TotalDelay = evmCalc.Delay + evmCalc.SOVM.CustomDelay;
                    objRefViewModel.TotalDelayMeters = evmCalc.Delay * SoundSpeed / fs;
                    objRefViewModel.TotalPhase = evmCalc.InvertedPhase;
                }
            }
        }
    }
}
