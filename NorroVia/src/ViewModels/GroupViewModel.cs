/*
 * Presents one group of synoptic objects to the UI. Members are never stored; each use scans the
 * app's SynopticObjects, or the main window's SynopticViewModel, for a matching Group value. Group
 * mute and solo are read and sent through one member, cached in SOVM, and its ContainerViewModel,
 * and FireMute and FireSolo then let every member refresh. Selection flows both ways: the
 * SelectObjects setter pushes the flag onto members under selectUpdateLock, while UpdateSelected
 * derives it back from them. Name and color are kept in GroupNameManager and GroupDataSource by
 * GroupID, and the Algo commands build a MASTER, CURVE or TILT function over all members.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

using NorroVia.Commands;
using NorroVia.Models;
using NorroVia.Utils;
using NorroVia.Converters;
using DSP2;

namespace NorroVia.ViewModels
{
    /// <summary>
    /// Visualview of a group 
    /// One objectid can be player, speaker, .. with several audio line 
    /// </summary>
    public class GroupViewModel : EqualizerViewModel
    {
        #region Fields

        /// <summary>
        /// Set once in the constructor; its GroupID is the key every member scan, name lookup and
        /// color lookup uses.
        /// </summary>
        private GroupModel gmdl;

        private DelegateCommand openGroupCommand;
        private DelegateCommand deleteGroupCommand;
        private DelegateCommand algoNewMasterCommand;
        private DelegateCommand algoNewCurveCommand;
        private DelegateCommand algoNewTiltCommand;

        private static GroupToStringConverter groupToStringConverter = new GroupToStringConverter();

        /// <summary>
        /// Read only by SendMute, which passes it with each group mute command; the
        /// MulticastAddress property changes it.
        /// </summary>
        private Byte multicastAddress = 0; //send to all controllers
        //Used to update the synoptic objects
        private bool selectObjects = false;
        /// <summary>
        /// True only while SelectGroupObjects runs, so any UpdateSelected call made meanwhile
        /// returns at once instead of recomputing selectObjects from a half-updated selection.
        /// </summary>
        private bool selectUpdateLock = false;
        #endregion

        #region Constructors

        /// <summary>
        /// The constructor hands the model's Equalizer to the base class with fixed arguments.
        /// Setting the selectObjects field directly, instead of through SelectObjects, makes
        /// SelectButtonText read "DeSelect" without selecting any member.
        /// </summary>
        public GroupViewModel(GroupModel _mdl)
            : base(_mdl.Equalizer, true, 8, 20, 20000, true)
        {
            gmdl = _mdl;
            selectObjects = true;

        }

        #endregion

        public bool DBModeFlag
        {
            get { return true; }
        }

        #region Commands

        /// <summary>
        /// Set in a group command the open group details
        /// </summary>
        public ICommand OpenGroupCommand
        {
            get
            {
                // Created on the first read and reused afterwards, so every binding gets the same
                // command instance; the other command properties follow the same pattern.
                if (openGroupCommand == null)
                    openGroupCommand = new DelegateCommand(OpenGroup);
                return openGroupCommand;
            }
        }

        /// <summary>
        /// Set in a group command the delete group details
        /// </summary>
        public ICommand DeleteGroupCommand
        {
            get
            {
                if (deleteGroupCommand == null)
                    deleteGroupCommand = new DelegateCommand(DeleteGroup);
                return deleteGroupCommand;
            }
        }

        public ICommand AlgoNewMasterCommand
        {
            get
            {
                // The second argument is AlgoNewMasterCanExecute, which runs CheckAlgoFilter over
                // the current members.
                if (algoNewMasterCommand == null)
                    algoNewMasterCommand = new DelegateCommand(AlgoNewMaster,AlgoNewMasterCanExecute);
                return algoNewMasterCommand;
            }
        }

        public ICommand AlgoNewCurveCommand
        {
            get
            {
                if (algoNewCurveCommand == null)
                    algoNewCurveCommand = new DelegateCommand(AlgoNewCurve, AlgoNewCurveCanExecute);
                return algoNewCurveCommand;
            }
        }

        public ICommand AlgoNewTiltCommand
        {
            get
            {
                if (algoNewTiltCommand == null)
                    algoNewTiltCommand = new DelegateCommand(AlgoNewTilt, AlgoNewTiltCanExecute);
                return algoNewTiltCommand;
            }
        }
        
        #endregion

        #region Operations
        /// <summary>
        /// Invokes windows opens the group details
        /// </summary>
        private void OpenGroup()
        {
            // The detail view is opened through the first member found; an empty group does
            // nothing.
            var so = (Application.Current as App).svm.SynopticObjects.FirstOrDefault(x => x.Group == GroupID);
            if (so != null)
                so.GroupDetailViewOpen();
        }
        /// <summary>
        /// Removes all the synoptic objects from the group
        /// </summary>
        public void DeleteGroup()
        {
            // Members get Group 0, so later scans by this GroupID find none of them: Count drops
            // and the CanExecute checks return false. The group's name and color entries are not
            // touched here.
            foreach (var item in (Application.Current as App).svm.SynopticObjects)
            {
                if (item.Group == this.GroupID)
                    item.Group = 0;
            }
        }

        public void AlgoNewMaster()
        {
            AlgoNew(AlgorithmDataSource.EAlgoKind.MASTER);
        }

        public void AlgoNewCurve()
        {
            AlgoNew(AlgorithmDataSource.EAlgoKind.CURVE);
        }

        public void AlgoNewTilt()
        {
            AlgoNew(AlgorithmDataSource.EAlgoKind.TILT);
        }

        /// <summary>
        /// Collects the members, registers the new function, seeds its defaults from the first
        /// member, then adds each member and lets it refresh its function list and string id. The
        /// detail view and summary are fired before CheckAlgo runs, so a failed check deletes a
        /// function that was already added and opened.
        /// </summary>
        private void AlgoNew(AlgorithmDataSource.EAlgoKind kind)
        {
            var members = new List<SynopticObjectViewModel>();
            var algo = AlgorithmDataSource.CreateAlgo(kind);
            foreach (var item in (Application.Current as App).svm.SynopticObjects)
            {
                if (item.Group == this.GroupID)
                    members.Add(item);
            }
            // Registered before any member is added, so the function already exists for AddObject
            // and for the members' FireAlgoList refresh.
            AlgorithmDataSource.AlgoAdd(algo);
            // members[0] throws when the group is empty; the CanExecute methods return false in
            // that case, so this is reached through the commands only with members.
            algo.SetDefault(members[0]);
            members.ForEach(x =>
                {
                    algo.AddObject(x);
                    x.FireAlgoList();
                    x.FireStringID();
                });
            algo.OpenAlgoDetailCommand.Execute(null);
            (Application.Current as App).svm.sovm_SummaryFiring();
            // When CheckAlgo fails, AlgoDelete removes the function from the members again before
            // the warning is shown.
            if (!algo.CheckAlgo())
            {
                algo.AlgoDelete();
                MessageBox.Show("Impossible add the function!\n There are some objects with too much delay.", (Application.Current as App).svm.AppNameByVersion(), MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        public bool AlgoNewMasterCanExecute()
        {
            return CheckAlgoFilter(AlgorithmDataSource.EAlgoKind.MASTER);
        }

        public bool AlgoNewCurveCanExecute()
        {
            return CheckAlgoFilter(AlgorithmDataSource.EAlgoKind.CURVE);
        }

        public bool AlgoNewTiltCanExecute()
        {
            return CheckAlgoFilter(AlgorithmDataSource.EAlgoKind.TILT);
        }

        /// <summary>
        /// CURVE and TILT need every member to be a SUB with RWflag set; MASTER needs every
        /// member to have RWflag set.
        /// </summary>
        private bool CheckAlgoFilter(AlgorithmDataSource.EAlgoKind akind)
        {
            // Example: a group of three objects, all with RWflag set but one not IsSub, returns
            // false for CURVE and TILT and true for MASTER.
            var members = new List<SynopticObjectViewModel>();
            foreach (var item in (Application.Current as App).svm.SynopticObjects)
            {
                if (item.Group == this.GroupID)
                    members.Add(item);
            }

            // An empty group can never get a function, which keeps members[0] in AlgoNew from
            // throwing.
            if (members.Count == 0)
                return false;

            if (akind == AlgorithmDataSource.EAlgoKind.CURVE || akind == AlgorithmDataSource.EAlgoKind.TILT)
            {
                // Filter the objects that are not SUB and read/write
                foreach (var item in members)
                    if (!item.IsSub || !item.RWflag)
                        return false;
                return true;
            }

            // Filter the objests that are not read/write
            foreach (var item in members)
                if (!item.RWflag)
                    return false;
            return true;
        }

        #endregion

        #region Properties

        public Byte MulticastAddress 
        {
            get { return multicastAddress; }
            set 
            { 
                if (value != multicastAddress)
                {
                    multicastAddress = value;
                    OnPropertyChanged("MulticastAddress");
                }
            } 
        }

        public int Count
        {
            // Counts in SynopticDataSource.ObjList rather than the view-model list, and is
            // recomputed on each read; Refresh raises its change.
            get { return SynopticDataSource.ObjList.Count(x => x.Group == GroupID); }
        }

        public String SelectButtonText 
        {
            get
            {
                if (selectObjects)
                    return "DeSelect";

                return "Select";
            }
        }

        public bool SelectObjects 
        {
            get { return selectObjects; }
            set
            {
                // Only SelectButtonText is announced here; SelectGroupObjects then pushes the new
                // value onto every member's selection.
                if (this.selectObjects != value)
                {
                    selectObjects = value;
                    SelectGroupObjects();
                    OnPropertyChanged("SelectButtonText");
                }
            }
        }

        public String Name
        {
            get
            {
                // Read from GroupNameManager on every access, so a rename made elsewhere shows up
                // after Refresh raises Name.
                var @gname = GroupNameManager.GetGroupName(GroupID);
                return @gname.Name;
            }
            set
            {
                var @gname = GroupNameManager.GetGroupName(GroupID);
                // After the name is stored, the app is asked to rebuild its menu and summary, and
                // Title is raised too, since it changes along with Name.
                @gname.Name = value;
                (Application.Current as App).svm.RequestMenu = true;
                (Application.Current as App).svm.sovm_SummaryFiring();
                OnPropertyChanged("Name");
                OnPropertyChanged("Title");
            }
        }

        /// <summary>
        /// True=Mute
        /// False=UnMute
        /// Null=Mix  
        /// </summary>
        public Boolean? Mute
        {
            get
            {
                // The first member of the group is cached in SOVM; an empty group leaves it null
                // and reads as the mixed state.
                SOVM = SOVM ?? (Application.Current as App).svm.SynopticObjects.FirstOrDefault(x => x.Group == GroupID);
                if (SOVM == null)
                    return null;

                return SOVM.ContainerViewModel.IsGroupMuted(SOVM);

            }
            set
            {
                // The new value is compared with the state currently computed from the cached
                // member. When the MuteSendConfirm option is on, answering No leaves before any
                // change is raised or sent.
                var @mute = Mute;
                if (value != @mute)
                {
                    if ((Application.Current as App).Option.MuteSendConfirm &&
                        MessageBox.Show("Confirm the sending of the Mute command?", (Application.Current as App).svm.AppNameByVersion(),
                            MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                        return;
                    // Raised before the command is sent; the getter still reports whatever
                    // IsGroupMuted returns at that moment, and FireMute raises it again once the
                    // group state changes.
                    OnPropertyChanged("Mute");
                    SendMute(value);
                }
            }
        }

        public Boolean Solo
        {
            // Unlike Mute, this does not look up a member, so it reads false until Mute or
            // SendMute has cached SOVM.
            get { return SOVM != null ? SOVM.ContainerViewModel.IsGroupSolo(SOVM) : false; }
            set
            {
                if (value != Solo)
                {
                    OnPropertyChanged("Solo");
                    SendSolo(value);
                }
            }
        }

        /// <summary>
        /// Declared with new, so it replaces the base FireMute only when called through a
        /// GroupViewModel reference. After Mute is raised, each member recomputes its own group
        /// mute and solo display.
        /// </summary>
        public new void FireMute()
        {
            OnPropertyChanged("Mute");
            //Update the synoptic objects of the group
            UpdateGroupObjects();
        }

        public new void FireSolo()
        {
            OnPropertyChanged("Solo");
            //Update the synoptic objects of the group
            UpdateGroupObjects();
        }

        /// <summary>
        /// A null value, the mixed state, sends nothing. When no member is cached yet, the first
        /// member found is cached and used; an empty group sends nothing.
        /// </summary>
        private void SendMute(Boolean? _mute)
        {
            if (!_mute.HasValue)
                return;

            if (SOVM != null)
                SOVM.ContainerViewModel.SendGroupMute(SOVM, _mute.Value, multicastAddress);
            else
            {
                SOVM = (Application.Current as App).svm.SynopticObjects.FirstOrDefault(x => x.Group == GroupID);
                if (SOVM != null)
                    SOVM.ContainerViewModel.SendGroupMute(SOVM, _mute.Value, multicastAddress);
            }
        }

        /// <summary>
        /// No member lookup is done here, so nothing is sent while SOVM is still null.
        /// </summary>
        private void SendSolo(Boolean _solo)
        {
            if (SOVM != null)
                SOVM.ContainerViewModel.SendGroupSolo(SOVM, _solo);
        }

        public Int32 GroupID
        {
            get { return gmdl.GroupID; }
        }
        
        public String StringID
        {
            get
            {
                // The group number is turned into text by the shared converter and given the
                // "Group:" prefix.
                return "Group:" + groupToStringConverter.Convert(GroupID, null, null, null);
            }
        }

        public int GroupBrushIndex
        {
            get { return GroupDataSource.GetBrushIndex(gmdl.GroupID); }
            set
            {
                // ChangeColor stores the new index, then each member refreshes its brush, and both
                // GroupBrushIndex and GroupBrush are raised so bindings to either update.
                if (value != GroupBrushIndex)
                {
                    GroupDataSource.ChangeColor(GroupID, value);

                    foreach (var item in (Application.Current as App).svm.SynopticObjects)
                    {
                        if (item.Group == this.GroupID)
                            item.FireGroupBrush();
                    }

                    OnPropertyChanged("GroupBrushIndex");
                    OnPropertyChanged("GroupBrush");
                }
            }
        }

        public Brush GroupBrush
        {
            get 
            {
                return GroupDataSource.GetVmGroupBrush(gmdl.GroupID);
            }
        }
        #endregion

        /// <summary>
        /// Called from outside when membership or group names may have changed, since Count and
        /// Name are computed and raise no change by themselves.
        /// </summary>
        internal void Refresh()
        {
            OnPropertyChanged("Count");
            OnPropertyChanged("Name");
        }

        internal void FireRWFlag()
        {
            OnPropertyChanged("RWflag");
        }

        /// <summary>
        /// Changes the object selection with that of the group
        /// </summary>
        public void SelectGroupObjects()
        {
            var app = ((Application.Current as App));
            selectUpdateLock = true;

            // Members are taken from the main window's SynopticViewModel here, while other methods
            // use app.svm.
            var ol = (Application.Current.MainWindow.DataContext as SynopticViewModel).SynopticObjects.Where(x => x.Group == GroupID);
            if (ol != null)
                foreach (var item in ol)
                {
                    // The same Select call is made for unselected members when selectObjects is
                    // true and for selected members when it is false; members already in the
                    // wanted state are skipped.
                    if (selectObjects & (!item.Selected))
                        app.svm.Select(item);
                    if ((!selectObjects) & (item.Selected))
                        app.svm.Select(item);
                }
            selectUpdateLock = false;
        }

        /// <summary>
        /// Updates the button that selects the objects in the group
        /// </summary>
        public void UpdateSelected()
        {
            if (selectUpdateLock)
                return;

            // When the flag is true, any unselected member clears it. When it is false, it becomes
            // true only if every member is selected. Example: three members with two selected
            // gives false. An empty group sets the flag to true.
            var ol = (Application.Current.MainWindow.DataContext as SynopticViewModel).SynopticObjects.Where(x => x.Group == GroupID);
            if (selectObjects)
            {
                foreach (var item in ol)
                    if (!item.Selected)
                        selectObjects = false;
            }
            else
            {
                var allSelected = true;
                foreach (var item in ol)
                    if (!item.Selected)
                        allSelected = false;
                selectObjects = allSelected;
            }
            // The flag is written to the field and both names are raised directly, so the setter,
            // and with it SelectGroupObjects, is not run again.
            OnPropertyChanged("SelectObjects");
            OnPropertyChanged("SelectButtonText");
        }

        /// <summary>
        /// Updates the synoptic objects belonging to a group
        /// If the state of the synoptic objects doesn't coincide anymore with those of the group
        /// the mute and solo buttons are put in the mix state
        /// </summary>
        public void UpdateGroupObjects()
        {
            // Returns when there is no application instance, before MainWindow is reached.
            if (Application.Current == null)
                return;

            var ol = (Application.Current.MainWindow.DataContext as SynopticViewModel).SynopticObjects.Where(x => x.Group == GroupID);
            foreach (var item in ol)
            {
                item.UpdateGroupMuteSolo();
            }
        }
    }
}
