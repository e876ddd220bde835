/*
 * Holds the background, paste, reset and watchdog logic of the synoptic view model. Device resets
 * go out in a fixed descending order (controller, line, ID), and a lock-guarded flag lets the
 * firmware-upgrade reset run only once per flag value. Paste copies settings from SelectionCopy
 * onto Selection by position after both lists are sorted, checks algorithm membership, moves
 * groups to free group numbers, and rebuilds copied algorithms. Background transform and image
 * settings live in the lazily created SynopticModel and are saved to and loaded from a JSON ".rdm"
 * file. A long-running task checks UDP every six seconds while the udpWatchdog flag stays set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using NorroVia.Models;
using System.Windows;
using System.Runtime.Serialization.Json;
using System.IO;
using NorroVia.Utils;
using NorroVia.Properties;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Xceed.Wpf.AvalonDock.Layout;
using NorroVia.Views;
using System.Threading.Tasks;
using System.Threading;
using System.Windows.Resources;

namespace NorroVia.ViewModels
{
    public partial class SynopticViewModel : ViewModelBase
    {
        /// <summary>
        /// Interaction mode of the view; IncEditStatus cycles through the three values in
        /// declaration order.
        /// </summary>
        public enum EEditStatus
        {
            select,
            pan,
            zoom
        };
        public enum ERegisterForceMode
        {
            IGNORE,
            REGISTER,
            DONT_REGISTER
        };
        /// <summary>
        /// Pairs a controller number with a line number, each held in a single byte.
        /// </summary>
        private class ControllerLine
        {
            public byte controller;
            public byte line;

            public ControllerLine(byte c, byte l)
            {
                controller = c;
                line = l;
            }
        }

        /// <summary>
        /// True when no discovery view model exists; otherwise the discovery view model decides.
        /// </summary>
        internal bool CheckAllCntrollerOnWaitForReset()
        {
            return (discoveryViewModel == null) || discoveryViewModel.CheckAllCntrollerOnWaitForReset();
        }

        /// <summary>
        /// Only the first call after fuResetDone was cleared sends resets; the flag is tested and
        /// set under lockFirmwareUpgradeReset, so concurrent callers cannot both get toBeDone. It
        /// reuses fu_selectionCopy, which DeviceResetExecuted fills, so that array must be set
        /// before this runs.
        /// </summary>
        internal void FirmwareUpgradeReset()
        {
            bool toBeDone = false;
            lock (lockFirmwareUpgradeReset)
                if (!fuResetDone)
                {
                    fuResetDone = true;
                    toBeDone = true;
                }
            if(toBeDone)
            {
                // Sorts again with ResetComparer so the queued resets go out in the same
                // descending order as in DeviceResetExecuted.
                Array.Sort(fu_selectionCopy, ResetComparer);

                foreach (var sovm in fu_selectionCopy)
                {
                    sovm.FirmwareUpgradeViewVisible = false;
                    CommandModel c = FirmwareUpgradeManager.CreateReset(sovm.Line, sovm.ID);
                    sovm.GetController().CommandQueue.Enqueue(c, false, false);
                }
                // Raises "RequestRefresh" only when resets were queued; later calls that find the
                // flag already set raise nothing.
                OnPropertyChanged("RequestRefresh");
            }
        }

        internal int ResetComparer(SynopticObjectViewModel o1, SynopticObjectViewModel o2)
        {
            if (o1.ControllerID > o2.ControllerID)
                return -1;
            if (o1.ControllerID < o2.ControllerID)
                return 1;
            if (o1.Line > o2.Line)
                return -1;
            if (o1.Line < o2.Line)
                return 1;
            if (o1.ID > o2.ID)
                return -1;
            if (o1.ID < o2.ID)
                return 1;
            return 0;
        }

        /// <summary>
        /// Snapshots the current selection into fu_selectionCopy, which FirmwareUpgradeReset later
        /// reuses, then queues a reset for each object in descending controller, line and ID order
        /// and hides its firmware-upgrade view.
        /// </summary>
        public void DeviceResetExecuted()
        {
            fu_selectionCopy = new SynopticObjectViewModel[Selection.Count];
            Selection.CopyTo(fu_selectionCopy);
            Array.Sort(fu_selectionCopy, ResetComparer);

            foreach (var sovm in fu_selectionCopy)
            {
                sovm.FirmwareUpgradeViewVisible = false;
                CommandModel c = FirmwareUpgradeManager.CreateReset(sovm.Line, sovm.ID);
                sovm.GetController().CommandQueue.Enqueue(c, false, false);
            }

        }

        /// <summary>
        /// Sets CheckScheduler to false while the modal box is open and back to true after it
        /// closes; with no owner the box is shown without a parent window.
        /// </summary>
        internal void MyMessageBox(Window owner, string s)
        {
            CheckScheduler = false;
            if (owner == null)
                MessageBox.Show(s, (Application.Current as App).svm.AppNameByVersion(), MessageBoxButton.OK, MessageBoxImage.Information);
            else
                MessageBox.Show(owner, s, (Application.Current as App).svm.AppNameByVersion(), MessageBoxButton.OK, MessageBoxImage.Information);
            CheckScheduler = true;
        }

        /// <summary>
        /// Calls Restart on each controller that DiscoveryVM lists as connected.
        /// </summary>
        internal void RouterRestart()
        {
            foreach (ControllerViewModel cvm in DiscoveryVM.ConnectedControllers)
            {
                cvm.Restart();
            }
        }

        /// <summary>
        /// Pastes settings from SelectionCopy onto Selection one to one. It returns with a message
        /// if the counts differ, if any copied object has RWflag false, if paired types differ, or
        /// if an algorithm is only partly selected. Before each return nothing has been changed
        /// yet.
        /// </summary>
        private void SelectionPasteExecuted(Object sender, ExecutedRoutedEventArgs e)
        {
            bool pasteOK = false;
            // Maps each copied group number (index = group - 1) to the new group number it gets; 0
            // means not yet mapped.
            int[] GroupOffsetArray = new int[ApplicationModel.TOT_GROUPS - 1];
            var i = SelectionCopy.GetEnumerator();
            

            if (SelectionCopy.Count != Selection.Count)
            {
                pasteOK = false;
                MessageBox.Show("Objects Number mismatch!", (Application.Current as App).svm.AppNameByVersion(), MessageBoxButton.OK, MessageBoxImage.Stop);
                return;
            }
            foreach (var s in SelectionCopy)
            {
                if (!s.RWflag)
                {
                    pasteOK = false;
                    MessageBox.Show("Read only devices!", (Application.Current as App).svm.AppNameByVersion(), MessageBoxButton.OK, MessageBoxImage.Stop);
                    return;
                }
            }
           
            // Selection may use the left-right symmetric order while SelectionCopy always uses
            // ObjVisualComparer, so the pairing by index follows the mirrored layout when that
            // option is on.
            if ((Application.Current as App).Options2.LeftRightSymmetryFlag)
            {
                Selection.Sort(ObjVisualComparerSym);
            }
            else
            {
                Selection.Sort(ObjVisualComparer);
            }
            SelectionCopy.Sort(ObjVisualComparer);

            // Each sorted selection object is paired with the next copied object, and their
            // runtime types must match exactly; a subtype does not count.
            foreach (var s in Selection)
            {
                i.MoveNext();
                if (s.GetType() == i.Current.GetType() )
                {
                    pasteOK = true;
                }
                else
                {
                    pasteOK = false;
                    MessageBox.Show("Objects Type mismatch!", (Application.Current as App).svm.AppNameByVersion(), MessageBoxButton.OK, MessageBoxImage.Stop);
                    return;
                }
            }

            // An algorithm whose first object is selected must have all its middle objects
            // (indexes 1 to Count - 2) selected, and then it is marked for deletion. One whose
            // first object is not selected must have none of its middle objects selected. The last
            // object is not checked in either case.
            List<AlgorithmViewModel> AlgoVMToRemove = new List<AlgorithmViewModel> { };
            foreach (var el in AlgorithmDataSource.AlgoModelList)
            {
                bool consistent = true;
                // prima e ultima vista come partenza ok da algoritmo
                if (Selection.Contains(GetObjectByUniqueId(el.ObjList[0].UniqueId)))
                {
                    for (int num = 1; num < el.ObjList.Count - 1; num++)
                    {
                        if (!Selection.Contains(GetObjectByUniqueId(el.ObjList[num].UniqueId)))
                        {
                            consistent = false;
                            // Setting num past the end ends the inner loop at the first failing
                            // object.
                            num = el.ObjList.Count;
                        }

                    }
                    if (consistent == true) AlgoVMToRemove.Add(AlgorithmDataSource.AlgoViewModelList.FirstOrDefault(x => x.Name == el.Name));
                    // cancellazione non fatta perchè ciclo su AlgoModelList
                    // se ok sono sicuro di cancellare in blocco on cancellerò nel ciclo di cancellazione
                    // quello che ricancello...
                    if (consistent == true)
                        continue;
                    MessageBox.Show("Some algorithm elements not selected", (Application.Current as App).svm.AppNameByVersion(), MessageBoxButton.OK, MessageBoxImage.Stop);
                    return;
                }
                // media e altre viste selezionate non ok
                else
                {
                    for (int num = 1; num < el.ObjList.Count - 1; num++)
                    {
                        if (Selection.Contains(GetObjectByUniqueId(el.ObjList[num].UniqueId)))
                        {
                            consistent = false;
                            num = el.ObjList.Count;
                        }
                    }
                    if (!consistent)
                    {
                        MessageBox.Show("Some algorithm elements not selected", (Application.Current as App).svm.AppNameByVersion(), MessageBoxButton.OK, MessageBoxImage.Stop);
                        return;
                    }
                }
                 
            }
            
            // eliminazione effettiva
            foreach (var t in AlgoVMToRemove)
            {
                // Deletion runs only after all checks pass and after the loop over AlgoModelList
                // ends, so a late return leaves every algorithm in place.
                t.AlgoDelete();
            }
            AlgoVMToRemove.Clear();

            if (pasteOK)
            {
                List<SynopticObjectViewModel> tempAlgo;
                i = ((sender as SynopticUserControlView).DataContext as SynopticViewModel).SelectionCopy.GetEnumerator();

                // With CreateGroupsFlag, the target objects first leave their groups so
                // GroupSizeArrayFill and the remapping below can treat those groups as free.
                if ((Application.Current as App).Options2.CreateGroupsFlag)
                {
                    foreach (var obj in Selection)
                    {
                        obj.Group = 0;
                    }
                }

                GroupSizeArrayFill();

                // SelectionCopy[n] pastes into Selection[n], so correctness depends on the sorted
                // orders above putting matching objects at the same index.
                for (int n = 0; n < SelectionCopy.Count; n++)
                {
                    Selection[n].PasteExec(SelectionCopy[n]);

                    if ((Application.Current as App).Options2.CreateGroupsFlag)
                    {
                        // se un equipment in gruppo devo verificare l'esistenza del suo gruppo di appartenenza sugli altri
                        if (SelectionCopy[n].Group != 0)
                        {
                            // On the first object from a copied group, picks the first group whose
                            // size is 0 and maps the copied group to it. Example: copied group 3
                            // with GroupSizeArray [4, 0, 0, ...] maps to group 2. The size
                            // increment below makes group 2 non-empty, so the next new copied
                            // group gets 3.
                            if (GroupOffsetArray[SelectionCopy[n].Group - 1] == 0)
                            {
                                for (int j = 0; j < ApplicationModel.TOT_GROUPS - 1; j++)
                                {
                                    if (GroupSizeArray[j] == 0)
                                    {
                                        GroupOffsetArray[SelectionCopy[n].Group - 1] = j + 1;
                                        // Setting j to TOT_GROUPS ends the search at the first
                                        // empty group.
                                        j = ApplicationModel.TOT_GROUPS ;     // exit loop
                                    }
                                }
                            }
                        }

                        // se l'equipment è in gruppo gli associo il nuovo gruppo di appartenenza
                        if (SelectionCopy[n].Group != 0)
                        {
                            // Later objects of the same copied group reuse the stored mapping and
                            // only increase that group's size.
                            Selection[n].Group = GroupOffsetArray[SelectionCopy[n].Group - 1];
                            GroupSizeArray[Selection[n].Group - 1]++;
                        }
                    }
                       
                }


                SelectionCopy.Sort(ObjVisualComparer);

                if ((Application.Current as App).Options2.LeftRightSymmetryFlag)
                {
                    Selection.Sort(ObjVisualComparerSym);
                }
                else
                {
                    Selection.Sort(ObjVisualComparer);
                }

                // Rebuilds each copied algorithm on the pasted objects. A new algorithm of the
                // same kind is added, its parameters are copied from the existing algorithm with
                // the same name, and each original member is found by UniqueId in SelectionCopy.
                // The object at that index in Selection takes its place.
                tempAlgo = new List<SynopticObjectViewModel> { };
                foreach (var el in AlgoCopyList)
                {
                    AlgorithmViewModel al = AlgorithmDataSource.CreateAlgo(el.Kind);
                    tempAlgo.Clear();

                    // Aggiunta Alg e Param
                    AlgorithmDataSource.AlgoAdd(al);
                    AlgorithmViewModel selAlg = AlgorithmDataSource.AlgoViewModelList.FirstOrDefault(x => x.Name == el.Name);
                    al.CopyParamFrom(selAlg);

                    for (int num = el.ObjList.Count - 1; num >= 0; num--)
                    {
                        int t = SelectionCopy.FindIndex(x => x.UniqueId == el.ObjList[num].UniqueId);
                        tempAlgo.Add(Selection[t]);
                    }

                    // sort alg
                    tempAlgo.Sort(ObjVisualComparer);

                    for (int num = 0; num < tempAlgo.Count; num++)
                    {
                        al.AddObject(tempAlgo[num]);
                        int t = Selection.FindIndex(x => x.UniqueId == tempAlgo[num].UniqueId);
                        // Refreshes the algorithm list and string ID of each member so the view
                        // shows its new algorithm.
                        Selection[t].FireAlgoList();
                        Selection[t].FireStringID();
                    }
                    sovm_SummaryFiring();
                }
            }

            // Raises all property notifications on every target object, including the ones whose
            // values came from PasteExec.
            for (int n = 0; n < SelectionCopy.Count; n++)
            {
                Selection[n].FireAllProperties();
            }

            // Clearing SelectionCopy means a second paste needs a new copy.
            SelectionCopy.Clear();

            MessageBox.Show("Paste ok!", (Application.Current as App).svm.AppNameByVersion(), MessageBoxButton.OK, MessageBoxImage.Information);
        }

        // Filter Lists
        private static bool CmFuncView(LayoutAnchorable p) { return p.ContentId == "Funcview"; }
        /// <summary>
        /// Each predicate matches an AvalonDock anchorable by its ContentId string.
        /// </summary>
        private static bool CmGroups(LayoutAnchorable p) { return p.ContentId == "Groups"; }
        private static bool CmControllerView(LayoutAnchorable p) { return p.ContentId == "controllersView"; }
        private static bool CmCameraView(LayoutAnchorable p) { return p.ContentId == "cameraPresetView"; }
        private static bool CmSummaryView(LayoutAnchorable p) { return p.ContentId == "Summary"; }
        private static bool CmAddObjView(LayoutAnchorable p) { return p.ContentId == "AddObject"; }
        private static bool CmMsgView(LayoutAnchorable p) { return p.ContentId == "commMsgListView"; }
        private static bool CmOutWindowView(LayoutAnchorable p) { return p.ContentId == "outWindowView"; }
        private static bool CmPropView(LayoutAnchorable p) { return p.ContentId == "Properties"; }

        /// <summary>
        /// Opens the multi-selection properties view.
        /// </summary>
        private void PropertiesShowExeceuted(Object sender, ExecutedRoutedEventArgs e)
        {
            MultiSelectionViewOpen();
        }

        /// <summary>
        /// Cycles select to pan to zoom and back to select.
        /// </summary>
        internal void IncEditStatus()
        {
            switch (EditStatus)
            {
                case EEditStatus.select: EditStatus = EEditStatus.pan; break;
                case EEditStatus.pan: EditStatus = EEditStatus.zoom; break;
                case EEditStatus.zoom: EditStatus = EEditStatus.select; break;
            }
        }

        private void IgnoreToggleExecuted(Object sender, ExecutedRoutedEventArgs e)
        {
            IgnoreToggle();
        }

        /// <summary>
        /// Ignore toggling is allowed only while disconnected.
        /// </summary>
        private void IgnoreToggleCanExecute(Object sender, CanExecuteRoutedEventArgs e)
        {
            if (IsConnected)
            {
                e.CanExecute = false;
                return;
            }
            e.CanExecute = true;
        }

        private void SwitchToRegisteredExecuted(Object sender, ExecutedRoutedEventArgs e)
        {
            SynopticObjectModel regsov;
            foreach (var sovm in Selection)
            {
                if (sovm.Matched == SynopticObjectModel.EMatchStatus.NOT_MATCHED_DIFFERENT)
                {
                    regsov = SynopticDataSource.RegisteredObjects.FirstOrDefault(x => x.SlaveID == sovm.ID && x.SlaveLine == (sovm.Line - 120) && x.SlaveControllerID == sovm.ControllerID);
                    DifferentObjectSubstitute(sovm, regsov);
                }
            }
        }

        /// <summary>
        /// Enabled when at least one selected object is NOT_MATCHED_DIFFERENT; an empty selection
        /// disables the command.
        /// </summary>
        private void SwitchToRegisteredCanExecute(Object sender, CanExecuteRoutedEventArgs e)
        {
            if (Selection.Count != 0)
            {
                foreach (var sovm in Selection)
                {
                    if (sovm.Matched == SynopticObjectModel.EMatchStatus.NOT_MATCHED_DIFFERENT)
                    {
                        e.CanExecute = true;
                        return;
                    }
                }
                e.CanExecute = false;
            }
            else
                e.CanExecute = false;
        }

        /// <summary>
        /// Creates the model on first access; the Background properties that read mdl directly
        /// expect this getter or ModelLoad to have set it first.
        /// </summary>
        public SynopticModel Model
        {
            get
            {
                if (mdl == null)
                    mdl = new SynopticModel();
                return mdl;
            }
        }
        
        /// <summary>
        /// Opacity and image path changes set Changed, so they mark the synoptic as modified; the
        /// translate and scale setters below do not.
        /// </summary>
        public int BackgroundOpacity
        {
            get { return Model.BackgroundOpacity; }
            set
            {
                if (value != this.BackgroundOpacity)
                {
                    Model.BackgroundOpacity = value;
                    OnPropertyChanged("BackgroundOpacity");
                    Changed = true;
                }
            }
        }

        public string BackgroundImagePath
        {
            get { return Model.BackgroundImagePath; }
            set
            {
                if (value != this.BackgroundImagePath)
                {
                    Model.BackgroundImagePath = value;
                    OnPropertyChanged("BackgroundImagePath");
                    Changed = true;
                }
            }
        }

        /// <summary>
        /// Turning the image on hands the work to LoadBackgroundImage, which sets the model flag
        /// itself; turning it off only clears the flag. The notification is raised in both cases,
        /// even if loading does not set the flag.
        /// </summary>
        public bool BackgroundImage
        {
            get { return Model.BackgroundImage; }
            set
            {
                if (value != this.BackgroundImage)
                {
                    if (value == true)
                        LoadBackgroundImage();
                    else
                        Model.BackgroundImage = false;
                    OnPropertyChanged("BackgroundImage");
                }
            }
        }

        public double BackgroundTranslateX
        {
            get { return mdl.BackgroundTranslateX; }
            set
            {
                if (value != this.BackgroundTranslateX)
                {
                    mdl.BackgroundTranslateX = value;
                    OnPropertyChanged("BackgroundTranslateX");
                }
            }
        }

        public double BackgroundTranslateY
        {
            get { return mdl.BackgroundTranslateY; }
            set
            {
                if (value != this.BackgroundTranslateY)
                {
                    mdl.BackgroundTranslateY = value;
                    OnPropertyChanged("BackgroundTranslateY");
                }
            }
        }

        /// <summary>
        /// Uniform scale reads X and writes both axes, raising the X and Y notifications so
        /// bindings to each axis update.
        /// </summary>
        public double BackgroundScale       
        {
            get { return mdl.BackgroundScaleX; }
            set
            {
                if (value != this.BackgroundScaleX)
                {
                    mdl.BackgroundScaleX = value;
                    mdl.BackgroundScaleY = value;
                    OnPropertyChanged("BackgroundScaleX");
                    OnPropertyChanged("BackgroundScaleY");
                }
            }
        }

        /// <summary>
        /// Changing one axis also raises "BackgroundScale", since the uniform value reads X.
        /// </summary>
        public double BackgroundScaleX
        {
            get { return mdl.BackgroundScaleX; }
            set
            {
                if (value != this.BackgroundScaleX)
                {
                    mdl.BackgroundScaleX = value;
                    OnPropertyChanged("BackgroundScaleX");
                    OnPropertyChanged("BackgroundScale");
                }
            }
        }
        public double BackgroundScaleY
        {
            get { return mdl.BackgroundScaleY; }
            set
            {
                if (value != this.BackgroundScaleY)
                {
                    mdl.BackgroundScaleY = value;
                    OnPropertyChanged("BackgroundScaleY");
                    OnPropertyChanged("BackgroundScale");
                }
            }
        }

        /// <summary>
        /// Forces the ".rdm" extension and passes the changed path back through the ref argument.
        /// File.Create overwrites an existing file, and the model is written as JSON.
        /// </summary>
        public void ModelSave(ref string path)
        {
            path = System.IO.Path.ChangeExtension(path, ".rdm");
            using (FileStream writer = File.Create(path))
            {
                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(SynopticModel));
                ser.WriteObject(writer, this.mdl);
            }
        }

        /// <summary>
        /// Uses the same ".rdm" path rule as ModelSave. If the file does not exist, mdl stays as it
        /// was and no notification is raised, but the caller's path is still changed. After a load,
        /// each background property is re-announced so the view reads the new model.
        /// </summary>
        public void ModelLoad(ref string path)
        {
            path = System.IO.Path.ChangeExtension(path, ".rdm");
            if (File.Exists(path))
            {
                using (FileStream reader = File.OpenRead(path))
                {
                    DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(SynopticModel));
                    mdl = (SynopticModel)ser.ReadObject(reader);
                    OnPropertyChanged("BackgroundImagePath");
                    OnPropertyChanged("BackgroundImage");
                    OnPropertyChanged("BackgroundOpacity");
                    OnPropertyChanged("BackgroundScaleX");
                    OnPropertyChanged("BackgroundScaleY");
                    OnPropertyChanged("BackgroundTranslateX");
                    OnPropertyChanged("BackgroundTranslateY");
                }
            }
        }
 
        internal void FireZoom()
        {
            OnPropertyChanged("Zoom");
        }


        /// <summary>
        /// Raises one named property on each synoptic object, so bindings re-read a value that may
        /// have changed without a setter.
        /// </summary>
        public void FireOnePropertyForAll(string propName)
        {
            foreach (var sovm in synopticObjects)
                sovm.Fire(propName);
        }

        /// <summary>
        /// Re-raises the communication fault, hardware fault and eight LED properties on all
        /// objects.
        /// </summary>
        internal void FaultCheatChanged()
        {
            FireOnePropertyForAll("CommStatusFault");
            FireOnePropertyForAll("GeneralHwFault");
            FireOnePropertyForAll("Led1");
            FireOnePropertyForAll("Led2");
            FireOnePropertyForAll("Led3");
            FireOnePropertyForAll("Led4");
            FireOnePropertyForAll("Led5");
            FireOnePropertyForAll("Led6");
            FireOnePropertyForAll("Led7");
            FireOnePropertyForAll("Led8");
        }

        /// <summary>
        /// Sets the flag before starting the task so the loop does not end at once; LongRunning
        /// gives the polling loop its own thread instead of holding a pool thread.
        /// </summary>
        internal void StartUdpWatchdogTask()
        {
            udpWatchdog = true;
            Task.Factory.StartNew(UdpWatchdogTask, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Checks UDP only when an Ethernet controller is connected and at least one object has no
        /// communication fault, then waits six seconds. Each check is followed by that wait.
        /// </summary>
        private void UdpWatchdogTask()
        {
            while (udpWatchdog)
            {
                if (DiscoveryVM.IsOneEthConnected() && SynopticObjects.Count(x => x.CommStatusFault == false) > 0)
                {
                    DiscoveryVM.CheckUdp();
                }
                Thread.Sleep(6000);
            }
        }

        /// <summary>
        /// Clearing the flag only stops the loop at its next check, up to six seconds later; it
        /// does not interrupt a running CheckUdp.
        /// </summary>
        private void StopUdpWatchdog()
        {
            udpWatchdog = false;
        }

        /// <summary>
        /// Stored in the application settings and saved at once on each change, so the folder
        /// carries over to later runs.
        /// </summary>
        public string FirFolder
        {
            get { return Settings.Default.FirFolder; }
            set
            {
                if (value != this.FirFolder)
                {
                    Settings.Default.FirFolder = value;
                    Settings.Default.Save();
                    OnPropertyChanged("FirFolder");
                }
            }
        }

        internal bool DontUseMouseToMoveView
        {
            get;
            set;
        }

        public bool BlockStatus
        {
            get;
            set;
        }

        /// <summary>
        /// Delegate type taking one synoptic object and returning a bool.
        /// </summary>
        private delegate bool IsOpenedDelegate(SynopticObjectViewModel sovm);
    }
}
