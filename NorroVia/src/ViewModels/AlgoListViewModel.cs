/*
 * Backs the algorithm list panel. It reads and reorders the application-wide
 * AlgorithmDataSource.AlgoViewModelList and keeps a second collection filtered by algorithm kind
 * for the views. Lazily created commands move or delete the item at AlgoCurrent, or ask the main
 * window's SynopticViewModel to create a Master, Curve, Tilt or EQ algorithm. Whether a create
 * command is enabled depends on the current synoptic selection. The constructor subscribes to the
 * shared list so IsEmpty and IsNotEmpty refresh on each change, and Cleanup removes that
 * subscription.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Windows.Input;
using NorroVia.Commands;
using NorroVia.Converters;
using NorroVia.Models;
using System.Windows;

namespace NorroVia.ViewModels
{
    internal class AlgoListViewModel : ViewModelBase
    {
        /// <summary>
        /// Either a private filtered collection or the shared AlgoViewModelList itself, depending
        /// on the last SetAlgoDynamicList call.
        /// </summary>
        private ObservableCollection<AlgorithmViewModel> algoDynamicList = new ObservableCollection<AlgorithmViewModel>();
        DelegateCommand objUpCommand;
        DelegateCommand objDownCommand;
        DelegateCommand groupDeleteCommand;
        DelegateCommand algoNewMasterCommand;
        DelegateCommand algoNewCurveCommand;
        DelegateCommand algoNewTiltCommand;
        DelegateCommand algoNewEqCommand;

        /// <summary>
        /// Index into the shared list, not into AlgoDynamicList; the move and delete commands use
        /// it against AlgorithmDataSource.AlgoViewModelList.
        /// </summary>
        private int algoCurrent = 0;

        public AlgoListViewModel()
            : base()
        {
            AlgorithmDataSource.AlgoViewModelList.CollectionChanged += new NotifyCollectionChangedEventHandler(AlgoViewModelList_CollectionChanged);
        }

        /// <summary>
        /// Any add, remove, move or reset can change emptiness, so both visibility properties are
        /// raised again without looking at the action.
        /// </summary>
        void AlgoViewModelList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.OnPropertyChanged("IsEmpty");
            this.OnPropertyChanged("IsNotEmpty");
        }

        /// <summary>
        /// DBModeFlag and SecondEqVisibility are constants, so bindings to them never change.
        /// </summary>
        public bool DBModeFlag
        {
            get
            {
                return true;
            }
        }
        public Visibility SecondEqVisibility
        {
            get
            {
                return Visibility.Visible;
            }
        }
        /// <summary>
        /// Each command is built on first access and then cached, pairing an action with its
        /// CanExecute check.
        /// </summary>
        public ICommand ObjUpCommand
        {
            get
            {
                if (this.objUpCommand == null)
                {
                    this.objUpCommand = new DelegateCommand(this.ObjUp, this.ObjCanUp);
                }
                return this.objUpCommand;
            }
        }
        public ICommand ObjDownCommand
        {
            get
            {
                if (this.objDownCommand == null)
                {
                    this.objDownCommand = new DelegateCommand(this.ObjDown, this.ObjCanDown);
                }
                return this.objDownCommand;
            }
        }
        public ICommand GroupDeleteCommand
        {
            get
            {
                if (this.groupDeleteCommand == null)
                {
                    this.groupDeleteCommand = new DelegateCommand(this.FuncDelete, this.FuncCanDelete);
                }
                return this.groupDeleteCommand;
            }
        }
        public ICommand AlgoNewMasterCommand
        {
            get
            {
                if (this.algoNewMasterCommand == null)
                {
                    this.algoNewMasterCommand = new DelegateCommand(this.NewAlgoMaster, this.AlgoNewMasterCanExecute);
                }
                return this.algoNewMasterCommand;
            }
        }
        public ICommand AlgoNewCurveCommand
        {
            get
            {
                if (this.algoNewCurveCommand == null)
                {
                    this.algoNewCurveCommand = new DelegateCommand(this.NewAlgoCurve, this.AlgoNewCurveCanExecute);
                }
                return this.algoNewCurveCommand;
            }
        }
        public ICommand AlgoNewTiltCommand
        {
            get
            {
                if (this.algoNewTiltCommand == null)
                {
                    this.algoNewTiltCommand = new DelegateCommand(this.NewAlgoTilt, this.AlgoNewTiltCanExecute);
                }
                return this.algoNewTiltCommand;
            }
        }
        public ICommand AlgoNewEqCommand
        {
            get
            {
                if (this.algoNewEqCommand == null)
                {
                    this.algoNewEqCommand = new DelegateCommand(this.NewAlgoEq, this.NewAlgoCanExecute);
                }
                return this.algoNewEqCommand;
            }
        }

        /// <summary>
        /// Removes the handler added by the constructor; while it stays attached, the static shared
        /// list holds a reference to this instance.
        /// </summary>
        public void Cleanup()
        {
            AlgorithmDataSource.AlgoViewModelList.CollectionChanged -= new NotifyCollectionChangedEventHandler(AlgoViewModelList_CollectionChanged);
        }

        /// <summary>
        /// With a kind, refills a private collection with the shared list's items of that kind, in
        /// list order. For example, algorithms of kinds EQ, TILT and EQ filtered by EQ give a
        /// two-item list. With null, AlgoDynamicList points at the shared list itself. If a kind is
        /// given while the shared list is empty, the previous contents stay. AlgoDynamicList is
        /// raised in every case.
        /// </summary>
        public void SetAlgoDynamicList(object algoKind)
        {
            if (algoKind != null)
            {
                // algoKind arrives as object and must hold a boxed EAlgoKind; any other value
                // makes the unboxing cast throw.
                AlgorithmDataSource.EAlgoKind kind = (AlgorithmDataSource.EAlgoKind)algoKind;
                if (AlgorithmDataSource.AlgoViewModelList.Count > 0)
                {
                    // After a null call the field aliases the shared list, so a new collection is
                    // made first; this keeps Clear() below from emptying the application's
                    // algorithm list.
                    if (object.ReferenceEquals(this.algoDynamicList, AlgorithmDataSource.AlgoViewModelList))
                    {
                        this.algoDynamicList = new ObservableCollection<AlgorithmViewModel>();
                    }
                    algoDynamicList.Clear();
                    foreach (AlgorithmViewModel avm in AlgorithmDataSource.AlgoViewModelList)
                    {
                        if (avm.Kind == kind)
                        {
                            this.algoDynamicList.Add(avm);
                        }
                    }
                }
            }
            else
            {
                this.algoDynamicList = AlgorithmDataSource.AlgoViewModelList;
            }
            OnPropertyChanged("AlgoDynamicList");
        }

        public ObservableCollection<AlgorithmViewModel> AlgoDynamicList
        {
            get
            {
                return this.algoDynamicList;
            }
        }
        /// <summary>
        /// The unfiltered shared list, unaffected by SetAlgoDynamicList.
        /// </summary>
        public ObservableCollection<AlgorithmViewModel> AlgoList
        {
            get
            {
                return AlgorithmDataSource.AlgoViewModelList;
            }
        }
        public int AlgoCurrent
        {
            get
            {
                return this.algoCurrent;
            }
            set
            {
                if (this.algoCurrent != value)
                {
                    // Negative values such as -1 are stored as 0. The comparison runs before
                    // clamping, so going from 0 to -1 still raises AlgoCurrent.
                    if (value < 0)
                    {
                        value = 0;
                    }
                    this.algoCurrent = value;
                    this.OnPropertyChanged("AlgoCurrent");
                }
            }
        }
        public Visibility IsEmpty
        {
            get
            {
                if (AlgorithmDataSource.AlgoViewModelList.Count == 0)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }
        public Visibility IsNotEmpty
        {
            get
            {
                if (AlgorithmDataSource.AlgoViewModelList.Count == 0)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }
        /// <summary>
        /// Moves the item at AlgoCurrent one place toward the top of the shared list; at index 0 it
        /// does nothing, and AlgoCurrent itself is not changed.
        /// </summary>
        private void ObjUp()
        {
            if (this.AlgoCurrent > 0)
            {
                AlgorithmDataSource.AlgoViewModelList.Move(this.AlgoCurrent, this.AlgoCurrent - 1);
            }
        }
        /// <summary>
        /// Moves the item one place toward the end; at the last index it does nothing.
        /// </summary>
        private void ObjDown()
        {
            if (this.AlgoCurrent < AlgorithmDataSource.AlgoViewModelList.Count - 1)
            {
                AlgorithmDataSource.AlgoViewModelList.Move(this.AlgoCurrent, this.AlgoCurrent + 1);
            }
        }
        /// <summary>
        /// Enabled only with at least two items and a current index above 0.
        /// </summary>
        private bool ObjCanUp()
        {
            return this.AlgoCurrent > 0 && AlgorithmDataSource.AlgoViewModelList.Count > 1;
        }
        /// <summary>
        /// Enabled only with at least two items and a current index below the last one.
        /// </summary>
        private bool ObjCanDown()
        {
            return this.AlgoCurrent < AlgorithmDataSource.AlgoViewModelList.Count - 1 && AlgorithmDataSource.AlgoViewModelList.Count > 1;
        }
        /// <summary>
        /// Deletes through the item's own AlgoDelete, rereads the count, and marks the last
        /// remaining item, if any, as Selected.
        /// </summary>
        private void FuncDelete()
        {
            if (this.AlgoCurrent >= 0 && this.AlgoCurrent < AlgorithmDataSource.AlgoViewModelList.Count)
            {
                AlgorithmDataSource.AlgoViewModelList[this.AlgoCurrent].AlgoDelete();
                if (AlgorithmDataSource.AlgoViewModelList.Count > 0)
                {
                    AlgorithmDataSource.AlgoViewModelList[AlgorithmDataSource.AlgoViewModelList.Count - 1].Selected = true;
                }
            }
        }
        private bool FuncCanDelete()
        {
            if (this.AlgoCurrent >= 0 && this.AlgoCurrent < AlgorithmDataSource.AlgoViewModelList.Count)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// The four create actions differ only in the kind passed to AlgoNew. Each assumes the main
        /// window's DataContext is a SynopticViewModel; otherwise svm is null and the call throws.
        /// </summary>
        private void NewAlgoMaster()
        {
            SynopticViewModel svm = App.Current.MainWindow.DataContext as SynopticViewModel;
            svm.AlgoNew(AlgorithmDataSource.EAlgoKind.MASTER);
        }
        private void NewAlgoCurve()
        {
            SynopticViewModel svm = App.Current.MainWindow.DataContext as SynopticViewModel;
            svm.AlgoNew(AlgorithmDataSource.EAlgoKind.CURVE);
        }
        private void NewAlgoTilt()
        {
            SynopticViewModel svm = App.Current.MainWindow.DataContext as SynopticViewModel;
            svm.AlgoNew(AlgorithmDataSource.EAlgoKind.TILT);
        }
        private void NewAlgoEq()
        {
            SynopticViewModel svm = App.Current.MainWindow.DataContext as SynopticViewModel;
            svm.AlgoNew(AlgorithmDataSource.EAlgoKind.EQ);
        }

        /// <summary>
        /// The EQ command is gated by CheckAlgoFilterConverter, given the selection with EQ as
        /// parameter, instead of by CheckAlgoFilter; the converter's result is unboxed as bool. It
        /// is disabled when no SynopticViewModel is behind the main window.
        /// </summary>
        private bool NewAlgoCanExecute()
        {
            SynopticViewModel svm = App.Current.MainWindow.DataContext as SynopticViewModel;
            if (svm != null)
            {
                CheckAlgoFilterConverter cafConv = new CheckAlgoFilterConverter();
                return (bool)cafConv.Convert(svm.Selection, null, AlgorithmDataSource.EAlgoKind.EQ, null);
            }
            return false;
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
        /// Returns false with no SynopticViewModel or an empty selection. Example: a selection of
        /// two subs with RWflag set passes for CURVE; adding one non-sub with RWflag set fails it
        /// for CURVE, while MASTER still passes.
        /// </summary>
        private bool CheckAlgoFilter(AlgorithmDataSource.EAlgoKind akind)
        {
            SynopticViewModel svm = App.Current.MainWindow.DataContext as SynopticViewModel;

            if (svm != null)
            {
                if (svm.Selection.Count == 0)
                {
                    return false;
                }
                // Curve and tilt need every selected object to be a sub with RWflag set; other
                // kinds need every selected object to have RWflag set.
                if (akind == AlgorithmDataSource.EAlgoKind.CURVE || akind == AlgorithmDataSource.EAlgoKind.TILT)
                {
                    foreach (SynopticObjectViewModel sovm in svm.Selection)
                    {
                        if ((sovm.IsSub == false) || (sovm.RWflag == false))
                        {
                            return false;
                        }
                    }
                    return true;
                }
                foreach (SynopticObjectViewModel sovm in svm.Selection)
                {
                    if (sovm.RWflag == false)
                    {
                        return false;
                    }
                }
                return true;

            }
            return false;
        }
    }
}
