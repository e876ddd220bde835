/*
 * Collects assorted parts of the synoptic view-model: throttled status-error logging, a
 * single-holder lock around the "FU" operation, toolbar flags stored in application settings,
 * multicast, log and reset commands for the current selection, and the docked multi-selection
 * panel. Selected objects send commands by enqueuing CommandModel instances on their own
 * controller's CommandQueue. Calls that need the discovery view-model go to discoveryViewModel and
 * fall back to a default value when it is null. The multi-selection panel must be built by
 * createMultiSelectionView before the update methods do anything. Its children are, in order, the
 * generic multi view, the warning TextBlock and one view per registered multi-view type, and the
 * update logic chooses among them by how many are Visible. Calls that come from other threads are
 * marshalled onto the WPF dispatcher before they touch UI-bound state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Collections.ObjectModel;
using NorroVia.Utils;
using System.Windows.Threading;
using NorroVia.Models;
using NorroVia.Views;
using System.Windows;
using System.IO;
using System.Web;
using System.Windows.Input;
using System.Xml;
using System.Windows.Media;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using System.Net.Sockets;
using System.Windows.Interop;
using System.Drawing.Imaging;

using System.Media;


namespace NorroVia.ViewModels
{
    public partial class SynopticViewModel : ViewModelBase
    {

        #region Private

        /// <summary>
        /// Writes at most one status error to the application log every 5 seconds; calls that
        /// arrive inside that window are dropped, not queued. The controller and subnet are shown
        /// 1-based and the slave as it is, so controllerID 0, Subnet_ID 2 and Slave_ID 5 log
        /// "1.3.5- status error: ...".
        /// </summary>
        private void LogStatusError(byte controllerID, byte Subnet_ID, byte Slave_ID, string p)
        {
            DateTime now = DateTime.Now;
            if (now > logStatusErrorTimer)
            {
                // The next log is allowed only after this moment; the check above is a strict
                // greater-than against the shared logStatusErrorTimer field.
                logStatusErrorTimer = now.AddMilliseconds(5000);
                (Application.Current as App).Log.Log((controllerID + 1).ToString() + "." + (Subnet_ID + 1).ToString() + "." + Slave_ID.ToString() + "- status error: " + p, KindStringPair.EKind.DEBUG);
            }
        }

        #endregion

        #region FU

        /// <summary>
        /// Test-and-set lock: the first caller stores its object and gets true, and every later
        /// call gets false until FUUnlock runs, even when the same object asks again.
        /// </summary>
        internal bool FULock(SynopticObjectViewModel synopticObjectViewModel)
        {
            if (currentFU != null)
                return false;
            currentFU = synopticObjectViewModel;
            return true;
        }

        internal void FUUnlock()
        {
            currentFU = null;
        }

        /// <summary>
        /// Ends the "FU" phase: sets Wait, releases the lock, drops the object at address 0,0 if
        /// there is one, and clears Wait again 8 seconds later through dt_waitOff.
        /// </summary>
        internal void FUEndManage()
        {
            Wait = true;

            FUUnlock();

            // The data-source entry at 0,0 is removed only when a view-model with those IDs exists
            // on some controller.
            SynopticObjectViewModel sovm = GetObjectByIdDontCareController(0, 0);
            if (sovm != null)
            {
                SynopticDataSource.Remove00();
            }

            // Each call makes its own timer. If the method runs twice, the first timer clears Wait
            // 8 seconds after the first call even though the second call is still pending.
            DispatcherTimer timer = new DispatcherTimer();
            timer.Tick += dt_waitOff;
            timer.Interval = new TimeSpan(0, 0, 8);
            timer.Start();
        }


        /// <summary>
        /// Stops the timer that fired so it ticks only once, then clears Wait.
        /// </summary>
        void dt_waitOff(object sender, EventArgs e)
        {
            DispatcherTimer timer = sender as DispatcherTimer;
            timer.Stop();
            Wait = false;
        }

        private bool Hint0
        {
            get;
            set;
        }

        private bool Hint1
        {
            get;
            set;
        }

        /// <summary>
        /// Only sets the flags. Values of p other than 0 and 1 are ignored, and nothing here ever
        /// sets a hint back to false.
        /// </summary>
        internal void ShowHint(int p)
        {
            switch (p)
            {
                case 0:
                    Hint0 = true;
                    OnPropertyChanged("Hint0");
                    break;
                case 1:
                    Hint1 = true;
                    OnPropertyChanged("Hint1");
                    break;
            }
        }


        #endregion

        #region Toolbar

        /// <summary>
        /// Each toolbar flag reads and writes Properties.Settings.Default directly and raises
        /// change notification only when the value really changes. The setters do not call Save on
        /// the settings.
        /// </summary>
        public bool ToolbarActionVisible
        {
            get
            {
                return Properties.Settings.Default.ToolbarActionVisible;
            }
            set
            {
                if (value != Properties.Settings.Default.ToolbarActionVisible)
                {
                    Properties.Settings.Default.ToolbarActionVisible = value;
                    OnPropertyChanged("ToolbarActionVisible");
                }
            }
        }

        public bool ToolbarGeneralVisible
        {
            get
            {
                return Properties.Settings.Default.ToolbarGeneralVisible;
            }
            set
            {
                if (value != Properties.Settings.Default.ToolbarGeneralVisible)
                {
                    Properties.Settings.Default.ToolbarGeneralVisible = value;
                    OnPropertyChanged("ToolbarGeneralVisible");
                }
            }
        }

        public bool ToolbarToolsVisible
        {
            get
            {
                return Properties.Settings.Default.ToolbarToolsVisible;
            }
            set
            {
                if (value != Properties.Settings.Default.ToolbarToolsVisible)
                {
                    Properties.Settings.Default.ToolbarToolsVisible = value;
                    OnPropertyChanged("ToolbarToolsVisible");
                }
            }
        }

        public bool WizardHiddenAtStartup
        {
            get
            {
                return Properties.Settings.Default.WizardHiddenAtStartup;
            }
            set
            {
                if (value != Properties.Settings.Default.WizardHiddenAtStartup)
                {
                    Properties.Settings.Default.WizardHiddenAtStartup = value;
                    OnPropertyChanged("WizardHiddenAtStartup");
                }
            }
        }

        public bool ToolbarGoVisible
        {
            get
            {
                return Properties.Settings.Default.ToolbarGoVisible;
            }
            set
            {
                if (value != Properties.Settings.Default.ToolbarGoVisible)
                {
                    Properties.Settings.Default.ToolbarGoVisible = value;
                    OnPropertyChanged("ToolbarGoVisible");
                }
            }
        }

        public bool ToolbarModeVisible
        {
            get
            {
                return Properties.Settings.Default.ToolbarModeVisible;
            }
            set
            {
                if (value != Properties.Settings.Default.ToolbarModeVisible)
                {
                    Properties.Settings.Default.ToolbarModeVisible = value;
                    OnPropertyChanged("ToolbarModeVisible");
                }
            }
        }

        public bool ToolbarViewVisible
        {
            get
            {
                return Properties.Settings.Default.ToolbarViewVisible;
            }
            set
            {
                if (value != Properties.Settings.Default.ToolbarViewVisible)
                {
                    Properties.Settings.Default.ToolbarViewVisible = value;
                    OnPropertyChanged("ToolbarViewVisible");
                }
            }
        }

        #endregion

        #region selection
        /// <summary>
        /// Brings Selection in line with selectionTemp: it first deselects items that are no longer
        /// in the temporary set, then selects the ones that are missing, so items present in both
        /// are left alone.
        /// </summary>
        internal void SelectionMatch()
        {
            //trova gli oggetti non più selezionati
            List<SynopticObjectViewModel> unselected = new List<SynopticObjectViewModel>();
            // The items are collected first so that Select, which may change Selection, is not
            // called while this loop is indexing Selection.
            for (int i = 0; i < Selection.Count; i++)
            {
                if (!selectionTemp.Contains(Selection[i]))
                {
                    unselected.Add(Selection[i]);
                }
            }

            //deseleziona quelli non più selezionati
            foreach (SynopticObjectViewModel item in unselected)
            {
                Select(item, true, false, null, false);
            }
            //seleziona quelli mancanti
            foreach (SynopticObjectViewModel item in selectionTemp)
            {
                if (!Selection.Contains(item))
                {
                    Select(item, true, true, null, true);
                }
            }
        }

        #endregion


        internal void UnlinkAll()
        {
            foreach (SynopticObjectViewModel so in SynopticObjects)
            {
                so.Unlink();
            }
        }

        /// <summary>
        /// Moves sovm away from any other object closer than 30 units in Manhattan distance,
        /// shifting it 50 right and 10 down each time. For example, at (100,100) with a neighbour
        /// at (110,105), d = 10 + 5 = 15, so it moves to (150,110) and is checked again.
        /// </summary>
        internal void CheckPosition(SynopticObjectViewModel sovm, ref int changed)
        {
            double m = 30;
            int c = changed;

            foreach (var item in synopticObjects)
            {
                if (item == sovm)
                    continue;

                // Manhattan distance, not Euclidean, so the 30-unit test covers a diamond-shaped
                // area.
                double d = Math.Abs(item.X - sovm.X) + Math.Abs(item.Y - sovm.Y);
                if (d < m)
                {
                    sovm.X = sovm.X + 50;
                    sovm.Y = sovm.Y + 10;
                    changed++;
                    // Only the first close neighbour counts in each pass; the recursion below then
                    // checks again from the new position.
                    break;
                }
            }

            // Recursion goes on while the last pass moved the object and the shared counter is
            // below 10, which caps the number of shifts across the whole chain. A caller that
            // passes changed as 9 gets at most one move.
            if ((changed - c) > 0 && changed < 10)
                CheckPosition(sovm, ref changed);
        }

        /// <summary>
        /// MultiViewUpdateSuspended is raised around the loop, and the panel is refreshed once
        /// afterwards instead of once per object.
        /// </summary>
        internal void SelectAll()
        {
            MultiViewUpdateSuspended = true;

            foreach (SynopticObjectViewModel so in SynopticObjects)
            {
                Select(so, true, true, null, false);
            }

            MultiViewUpdateSuspended = false;

            MultiselectionViewUpdate();
        }

        #region SaveMuteSolo
        /// <summary>
        /// Stores each object's current Mute value in SaveMute; SaveSolo below does the same for
        /// Solo.
        /// </summary>
        internal void SaveMute()
        {
            foreach (SynopticObjectViewModel item in SynopticObjects)
            {
                item.SaveMute = item.Mute;
            }
        }

        internal void SaveSolo()
        {
            foreach (SynopticObjectViewModel item in SynopticObjects)
            {
                item.SaveSolo = item.Solo;
            }
        }
        #endregion


        #region RouterUdp

        internal void UdpRead()
        {
            discoveryViewModel.UdpRead();
        }
        #endregion

        #region status

        /// <summary>
        /// Applies a received status buffer on the UI thread. From another thread it re-enters
        /// itself through Dispatcher.Invoke, which takes the direct branch and blocks the caller
        /// until the status has been applied.
        /// </summary>
        internal void StatusApplyDecoupled(Byte[] receiveBytes, int offset, byte cid)
        {
            // No Application means there is no dispatcher to marshal to, so the status is ignored.
            if (Application.Current == null)
                return;
            if ((Application.Current.Dispatcher.CheckAccess()))
            {
                StatusApply(receiveBytes, offset, cid);
            }
            else
            {
                Application.Current.Dispatcher.Invoke(new Action<byte[], int, byte>(StatusApplyDecoupled), receiveBytes, offset, cid);
            }
        }

        #endregion


        #region RS232

        internal void CloseRS232()
        {
            if (discoveryViewModel != null)
                discoveryViewModel.CloseRS232();
        }

        #endregion

        #region operators


        internal void RouterUdpStop(CommandModel.UserSessionDelegate del)
        {
            if (discoveryViewModel != null)
                discoveryViewModel.RouterUdpStop(del);
        }

        #endregion


        #region ControllerViewModel


        /// <summary>
        /// Throws when there is no discovery view-model. Otherwise it returns whatever the
        /// discovery view-model returns for that id.
        /// </summary>
        public ControllerViewModel GetController(byte id)
        {
            if (discoveryViewModel != null)
            {
                return discoveryViewModel.GetController(id);
            }
            throw new Exception("controller not found");
        }

        /// <summary>
        /// With no discovery view-model the wait check counts as passed and returns true; the RS232
        /// and match checks below follow the same rule.
        /// </summary>
        internal bool CheckAllCntrollerOnWait()
        {
            if (discoveryViewModel == null)
                return true;

            return discoveryViewModel.CheckAllCntrollerOnWait();
        }


        internal bool CheckAllRS232CntrollerOnWait()
        {
            if (discoveryViewModel == null)
                return true;

            return discoveryViewModel.CheckAllRS232CntrollerOnWait();
        }
        #endregion

        #region MatchGo
        internal int GetColumn(SynopticObjectViewModel obj)
        {
            if (discoveryViewModel != null)
            {
                return discoveryViewModel.GetColumn(obj);
            }
            return 0;
        }


        internal bool CheckAllCntrollerOnMatch()
        {
            if (discoveryViewModel == null)
                return true;

            return discoveryViewModel.CheckAllCntrollerOnMatch();
        }

        /// <summary>
        /// Counts the data-source objects whose SlaveControllerID equals cid, whether or not they
        /// have a view-model.
        /// </summary>
        public int CountObjects(byte cid)
        {
            return SynopticDataSource.ObjList.Count(x => x.SlaveControllerID == cid);
        }
        #endregion



        internal void SetMulticast(int p)
        {
            // The 25-byte payload has only bank 6, bit 0 set, so data[6] is 0x01 and every other
            // byte is 0.
            byte[] data = new byte[25];
            //i vari bit rappresentano i numeri 0..24
            int index = 6;  //6 corrisponde numero 0..7, 7 corrisponde a 8..15 e 8 corrisponde a 16..24
            int bit = 0;
            //nella banca 6 corrisponde al canale 0, come specificato nell'XML dei comandi
            //inoltre siccome il numero di canali può essere solo 25 (che è meno di 32) si utilizzeranno solo 24 bit (1FFFFFF)
            data[index] = (byte)(1 << bit);

            // The same data array object is passed to every command enqueued in this loop, and
            // each object's command goes to its own controller's queue.
            foreach (SynopticObjectViewModel item in Selection)
            {
                item.GetController().CommandQueue.Enqueue(
                    new CommandModel(
                    item.Line,
                    item.ID,
                    25,
                    (ushort)ApplicationModel.CMD_SET_MULTICAST_ADDR,
                    data
                    ));
            }
        }

        /// <summary>
        /// Sends the same multicast-address command as SetMulticast, but with all 25 bytes zero, so
        /// no bit is set in any bank.
        /// </summary>
        internal void ResetMulticast()
        {
            byte[] data = new byte[25];
            data[0] = 0;

            foreach (SynopticObjectViewModel item in Selection)
            {
                item.GetController().CommandQueue.Enqueue(
                    new CommandModel(
                    item.Line,
                    item.ID,
                    25,
                    (ushort)ApplicationModel.CMD_SET_MULTICAST_ADDR,
                    data
                    ));
            }
        }

        /// <summary>
        /// Sends one generic multicast command per controller instead of one per object, using the
        /// first selected object of each ControllerID group to reach that controller's queue. With
        /// i &gt; 0 all four equaliser bytes are 0xFF; with i of 0 or less they stay 0.
        /// </summary>
        internal void MCastSetUserEq(int i)
        {
            foreach (var groupedObjects in this.Selection.GroupBy(x => x.ControllerID))
            {
                if (groupedObjects.Count() == 0)
                    continue;

                // Any member of the group would do, since only its controller's queue is used.
                SynopticObjectViewModel item = groupedObjects.ElementAt(0);
                byte[] values = new byte[4];

                if (i > 0)
                {
                    values[0] = 0xff;
                    values[1] = 0xff;
                    values[2] = 0xff;
                    values[3] = 0xff;
                }
                CommandModel com = new CommandModel();



                /*
                 * message is defined as 4x81xy0116 aabbccdd 
                 */
                com.Data[0] = 0;	//4x
                com.Data[1] = 81;   //Universal Equaliser Preset
                com.Data[2] = 0;
                com.Data[3] = 0;
                com.Data[4] = 16;   //- index of the equaliser
                com.Data[5] = values[0];        //-2dB to +2dB
                com.Data[6] = values[1];        //-2dB to +2dB
                com.Data[7] = values[2];        //-2dB to +2dB
                com.Data[8] = values[3];        //-2dB to +2dB
                com.Pdu.command = ApplicationModel.CMD_SEND_MULTICAST; //command value (Command Set Register) Quodos
                // The length covers data bytes 0 through 8 set above.
                com.Pdu.length = 9;
                com.Pdu.retry = 0;      //0 to use default value
                com.Pdu.pcSendTimeout = 1000;   //milliseconds
                com.IsGeneric = true;
                item.GetController().CommandQueue.Enqueue(
                    com
                );
            }
        }

        /// <summary>
        /// Asks for the multicast status of the first selected object only.
        /// </summary>
        internal void MCastGetStatus(System.Windows.Controls.TextBox textBox)
        {
            discoveryViewModel.MultiCastGetStatus(Selection[0]);
        }

        internal void LogTableErase()
        {
            foreach (SynopticObjectViewModel obj in Selection)
            {
                // The log table is erased on each selected object; each object's command goes to
                // its own controller's queue.
                obj.GetController().CommandQueue.Enqueue(
                    new CommandModel(
                    obj.Line,
                    obj.ID,
                    0,
                    ApplicationModel.CMD_ERASE_LOG,
                    null,
                    4,
                    0,
                    3,
                    1000,
                    true,
                    "erase log",
                    null,
                    obj.ObjectModel.Identity.Description
                    ));
            }
        }

        /// <summary>
        /// Opens or refreshes the floating log window for a snapshot of the current selection, then
        /// queues a log read on each selected object.
        /// </summary>
        internal void LogTableView()
        {
            // The snapshot is taken before the reads are queued, so later changes to Selection do
            // not change which objects the window lists.
            logSelectionObjects = new ObservableCollection<SynopticObjectViewModel>(Selection);

            bool found = false;
            foreach (Window win in Application.Current.Windows)
            {
                // The match is on the exact window type, so a subclass of FloatingObjectsLogView
                // would not count as open.
                if (win.GetType() == typeof(FloatingObjectsLogView))
                    found = true;
            }

            if (found)
            {
                // An open window already bound to this view-model only needs the change
                // notification to pick up the new collection.
                OnPropertyChanged("LogSelectionObjects");
            }
            else
            {
                FloatingObjectsLogView v = new FloatingObjectsLogView(this);
                // The new window is owned by the main window and shown modeless, so the main
                // window stays usable.
                v.Owner = Application.Current.MainWindow;
                v.Show();
            }

            foreach (SynopticObjectViewModel obj in Selection)
            {
                // The log table is read with one command per selected object.
                obj.GetController().CommandQueue.Enqueue(
                    new CommandModel(
                    obj.Line,
                    obj.ID,
                    0,
                    ApplicationModel.CMD_READ_LOG,
                    null,
                    4,
                    0,
                    3,
                    1000,
                    true,
                    "read log",
                    null,
                    obj.ObjectModel.Identity.Description
                    ));
            }
        }

        #region output

        /// <summary>
        /// Adds a message to the output window from any thread. Off the UI thread it uses
        /// BeginInvoke, so the caller does not wait, unlike StatusApplyDecoupled.
        /// </summary>
        public void InsertOutputMessage(string message, KindStringPair.EKind kind = KindStringPair.EKind.DEBUG)
        {
            if ((Application.Current.Dispatcher.CheckAccess()))
            {
                UIInsertOutputMessage(message, kind);
            }
            else
            {
                Application.Current.Dispatcher.BeginInvoke(new Action<string, KindStringPair.EKind>(InsertOutputMessage), message, kind);
            }
        }

        public void UIInsertOutputMessage(string message, KindStringPair.EKind kind = KindStringPair.EKind.DEBUG)
        {
            // Messages go in at index 0, so the newest is first. Each kind then bumps its own
            // counter, and a kind not listed in the switch changes no counter.
            outputWindowMessages.Insert(0, new KindStringPair(kind, message));
            switch (kind)
            {
                case KindStringPair.EKind.FAULT:
                    FaultCount++;
                    break;
                case KindStringPair.EKind.WARNING:
                    WarningCount++;
                    break;
                case KindStringPair.EKind.INFO:
                    InfoCount++;
                    break;
                case KindStringPair.EKind.DEBUG:
                    DebugCount++;
                    break;
                case KindStringPair.EKind.MSG:
                    MsgCount++;
                    break;
                case KindStringPair.EKind.CTRLLER:
                    ControllerCount++;
                    break;
            }
        }

        /// <summary>
        /// Only the fault, warning, info and message counters are reset; DebugCount and
        /// ControllerCount keep their values.
        /// </summary>
        public void ClearMessageCounters()
        {
            FaultCount = 0;
            WarningCount = 0;
            InfoCount = 0;
            MsgCount = 0;
        }

        #endregion

        internal bool CheckAllCntrollerOnMatchGo()
        {
            if (discoveryViewModel == null)
                return true;

            return discoveryViewModel.CheckAllCntrollerOnMatchGo();
        }

        /// <summary>
        /// Restituisce l'objectModel trovato in registeredObjects oppure null
        /// </summary>
        internal SynopticObjectModel GetMatchedObj(SynopticObjectViewModel sovm)
        {
            // A registered object matches only when the slave ID, controller ID and line all equal
            // the view-model's values.
            return NorroVia.Models.SynopticDataSource.RegisteredObjects.FirstOrDefault(x => x.SlaveID == sovm.ID && x.SlaveControllerID == sovm.ControllerID && x.SlaveLine == sovm.Line);
        }

        public SynopticObjectViewModel GetObjectByUniqueId(ushort next)
        {
            // Returns the first object with that UniqueId, or null when none has it.
            return synopticObjects.FirstOrDefault(x => x.UniqueId == next);
        }


        /// <summary>
        /// Each selected object's Ignore flag is flipped on its own, so a mixed selection stays
        /// mixed, just inverted. Slave numbering is then refreshed to reflect the new flags.
        /// </summary>
        internal void IgnoreToggle()
        {
            foreach (SynopticObjectViewModel item in Selection)
            {
                item.Ignore = !item.Ignore;
            }
            RefreshSlaveNumber();
        }

        #region new discoveryviewmodel calls
        internal void UdpStop()
        {
            DiscoveryVM.UdpStop();
        }

        internal void UdpStart()
        {
            DiscoveryVM.UdpStart();
        }
        #endregion

        #region new MultiSelectionView
        /// <summary>
        /// Creates the docked panel and fills its children right away; the update methods return
        /// early until this has run.
        /// </summary>
        void createMultiSelectionView()
        {
            multiSelectionView = new DockedMultiPropertiesView();
            fillMultiSelectionView();
        }

        /// <summary>
        /// Fixes the child order the update logic relies on: index 0 is the generic
        /// SynopticObjectMultiView, index 1 is the warning TextBlock, and after them comes one view
        /// per entry in TypeDataSource.MultiViewTypes. All of them start Hidden.
        /// </summary>
        void fillMultiSelectionView()
        {
            UIElementCollection container = multiSelectionView.MultiPanel.Children;

            UserControl temp  = new SynopticObjectMultiView();
            TextBlock multiViewWarnMessage = createMultiViewWarnMessage();
            
            temp.Visibility = System.Windows.Visibility.Hidden;
            multiViewWarnMessage.Visibility = System.Windows.Visibility.Hidden;

            container.Add(temp);
            container.Add(multiViewWarnMessage);

            foreach (Type type in TypeDataSource.MultiViewTypes)
            {

                // Each multi-view type must have a public parameterless constructor, or
                // Activator.CreateInstance throws.
                temp = (UserControl)Activator.CreateInstance(type);
                temp.Visibility = System.Windows.Visibility.Hidden;
                container.Add(temp);
            }
        }

        /// <summary>
        /// Copies an element by writing it to XAML and loading it back. Only what XamlWriter can
        /// serialize survives, so state such as attached event handlers is not copied.
        /// </summary>
        public UIElement DeepCopy(UIElement element)
        {
            string s = XamlWriter.Save(element);
            StringReader stringReader = new StringReader(s);
            XmlTextReader xmlReader = new XmlTextReader(stringReader);
            UIElement deepCopiedElement = (UIElement)XamlReader.Load(xmlReader);
            return deepCopiedElement;
        }
        #endregion

        #region new MultiSelectionViewManager
        void MultiselectionViewUpdate()
        {
            #region triggers MultiselectionViewManager

            dbMultiselectionViewUpdate();

            #endregion
        }

        #region threaded database query

        /// <summary>
        /// Rebuilds the multi-selection panel for the current selection. It clears the panel on an
        /// empty selection and shows the warning for a mixed selection. Otherwise it picks a branch
        /// from the number of visible children and binds a fresh aggregate view-model that listens
        /// to multiManager.
        /// </summary>
        void dbMultiselectionViewUpdate()
        {
            #region no multiView defined

            if (multiSelectionView == null)
                return;

            #endregion

            #region selection is empty

            // On an empty selection the old aggregate object stops listening to multiManager
            // before the DataContext is cleared, and then every child is hidden.
            if (Selection.Count == 0)
            {
                SynopticObjectViewModel lastMultiObject = multiSelectionView.DataContext as SynopticObjectViewModel;

                if (lastMultiObject != null)
                {
                    lastMultiObject.StopListeningTo(multiManager);
                }

                multiSelectionView.DataContext = null;

                multiSelectionViewHideAllElements();     
                return;
            }

            #endregion

            #region selection is not a valid type

            if (!IsMultiEnabled)
            {
                multiSelectionViewHideAllElements();
                // Only the type of the warning block matters here: showing by type makes the first
                // TextBlock child, the one added at index 1, visible.
                multiSelectionViewShowSpecificElement(multiViewWarnMessage.GetType());
                return;
            }

            #endregion

            #region multimanager

            // Placeholder aggregate object; every numbered case below replaces it before use.
            SynopticObjectViewModel multiObject = new SynopticObjectViewModel(new SynopticObjectModel());

            bool selectedTypeSelected = SelectedType;
            int i = multiSelectionViewVisibleElementsCount();
            SynopticObjectViewModel previousMultiObject, previousMultiObject1;

            // The branch depends on how many children are visible. If 3 or more are visible the
            // default case runs and the panel is left as it is.
            switch (i)
            {
                default:
                    #region default

                    break;

                #endregion

                #region no generali 2° view is visible

                case 0:

                    // From an empty panel the generic view is shown first. When a specific type is
                    // selected, GetProperSelectionObject then also shows that type's view, which
                    // gives 2 visible children.
                    multiSelectionViewShowSpecificElement(typeof(SynopticObjectMultiView));

                    #region multiObject initialization selectedTypeSelected?listening objs:standard multiselection

                    if (selectedTypeSelected)
                    {
                        multiObject = GetProperSelectionObject(); //serve per mettere multiObrjInstantiated.Type correttamente e fargli mettere isMultiEnable a true
                    }
                    else
                    {
                        multiObject = new SynopticObjectViewModel(new SynopticObjectModel());
                    }

                    #endregion

                    #region multiObrjInitialazion

                    // Every aggregate object gets the same setup: mute override on, Line set to
                    // 255 and multi-view selection enabled.
                    multiObject.Signal.MuteOverride = true;
                    multiObject.Line = 255;
                    multiObject.MultiViewSelectionEnable = true;

                    #endregion

                    multiSelectionView.DataContext = multiObject;

                    #region multiObject managment

                    // The object has to listen to multiManager before MultiSelectionUpdate so that
                    // the update can fill it from the selection.
                    multiObject.ListenTo(multiManager);


                    multiObject.MultiSelectionUpdate();

                    #endregion


                    break;

                #endregion

                #region generali 2° view is visible

                case 1:

                    if (selectedTypeSelected)
                    {
                        multiObject = GetProperSelectionObject(); //serve per impostare multiObject.Type correttamente
                    }
                    else
                    {
                        multiObject = new SynopticObjectViewModel(new SynopticObjectModel());
                    }
                    #region multiObrjInitialazion
                    multiObject.Signal.MuteOverride = true;
                    multiObject.Line = 255;
                    multiObject.MultiViewSelectionEnable = true;

                    #endregion

                    // The old aggregate object is detached before the DataContext is replaced, so
                    // it no longer receives updates from multiManager.
                    previousMultiObject = multiSelectionView.DataContext as SynopticObjectViewModel;
                    if (previousMultiObject != null)
                        previousMultiObject.StopListeningTo(multiManager);

                    multiSelectionView.DataContext = multiObject;

                    #region multiObject managment

                    multiObject.ListenTo(multiManager);
                    multiObject.MultiSelectionUpdate();

                    #endregion

                    break;

                #endregion

                #region 2 view are visible

                case 2:
                    // The highest-index visible view is hidden first, which is normally the
                    // type-specific one. If the new selection is still of a specific type,
                    // GetProperSelectionObject shows the first child of that type again. For
                    // example, a panel showing the generic view plus a type view drops to 1
                    // visible and then goes back to 2.
                    multiSelectionViewHideLastVisibleElement();

                    if (selectedTypeSelected)
                    {
                        multiObject = GetProperSelectionObject(); //serve per impostare multiObject.Type correttamente
                    }
                    else
                    {
                        multiObject = new SynopticObjectViewModel(new SynopticObjectModel());
                    }
                    #region multiObrjInitialazion
                    multiObject.Signal.MuteOverride = true;
                    multiObject.Line = 255;
                    multiObject.MultiViewSelectionEnable = true;

                    #endregion

                    previousMultiObject1 = multiSelectionView.DataContext as SynopticObjectViewModel;
                    if (previousMultiObject1 != null)
                        previousMultiObject1.StopListeningTo(multiManager);

                    multiSelectionView.DataContext = multiObject;

                    #region multiObject managment

                    multiObject.ListenTo(multiManager);
                    multiObject.MultiSelectionUpdate();

                    #endregion

                    break;
                #endregion
            }
            #endregion
        }

        #endregion

        #region threaded MultiView Modify

        #region multiSelectionView modify

        /// <summary>
        /// Walks the children backwards and hides the first visible one it finds. The loop stops
        /// before index 0, so the generic view is never hidden here; with 5 children it checks
        /// indexes 4, 3, 2 and 1.
        /// </summary>
        void multiSelectionViewHideLastVisibleElement()
        {
            int i = multiSelectionView.MultiPanel.Children.Count;
            while ((i = (i - 1)) > 0)
                if (multiSelectionView.MultiPanel.Children[i].Visibility == Visibility.Visible)
                {
                    multiSelectionView.MultiPanel.Children[i].Visibility = System.Windows.Visibility.Hidden;
                    break;
                }
        }

        /// <summary>
        /// Only Visible counts; both Hidden and Collapsed children are left out of the count.
        /// </summary>
        int multiSelectionViewVisibleElementsCount()
        {
            int numberOfVisibleElements = 0;
            foreach (UIElement element in multiSelectionView.MultiPanel.Children)
            {
                if (element.Visibility == Visibility.Visible)
                    numberOfVisibleElements++;
            }

            return numberOfVisibleElements;
        }

        /// <summary>
        /// Shows only the first child whose runtime type equals the given type exactly; if none
        /// matches, nothing changes.
        /// </summary>
        void multiSelectionViewShowSpecificElement(Type type)
        {
            foreach (UIElement element in multiSelectionView.MultiPanel.Children)
            {
                if (element.GetType() == type)
                {
                    element.Visibility = System.Windows.Visibility.Visible;
                    break;
                }
            }
        }

        void multiSelectionViewHideAllElements()
        {
            foreach (UIElement element in multiSelectionView.MultiPanel.Children)
            {
                element.Visibility = System.Windows.Visibility.Hidden;
            }
        }
        #endregion

        #region warn TBox/UserControl modify

        TextBlock createMultiViewWarnMessage()
        {
            return new TextBlock() 
            {
                VerticalAlignment = System.Windows.VerticalAlignment.Stretch,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                Background = new SolidColorBrush(Color.FromRgb(3, 3, 3)),
                Text = "Some selected Objects not enabled for Common Properties",    
                FontSize = 12.0,
                Foreground = Brushes.White
                
            };
        }
        #endregion

        #region multiSelectionView.MultiPanel modify

        /// <summary>
        /// Only the view whose full type name is exactly this string is laid out horizontally;
        /// every other type is vertical.
        /// </summary>
        Orientation setMultiPanelOrientation(Type selectedType)
        {
            if (selectedType.FullName == "DBModels.Views.AC26NMultiView")
                return Orientation.Horizontal;

            return Orientation.Vertical;
        }

        #endregion
        #endregion
        #endregion

        #region new getter multiTypes-beacuse of no More Selection class

        /// <summary>
        /// Also has side effects on the panel: it shows the view for SelectedViewType and sets the
        /// panel's orientation. It then builds a view-model of SelectedViewModelType whose
        /// constructor takes a new SelectedModelType instance. Activator throws if no such
        /// constructor exists.
        /// </summary>
        internal SynopticObjectViewModel GetProperSelectionObject()
        {
            multiSelectionViewShowSpecificElement(SelectedViewType);

            multiSelectionView.MultiPanel.Orientation = setMultiPanelOrientation(SelectedViewType);

            return (SynopticObjectViewModel)Activator.CreateInstance(SelectedViewModelType,
                                Activator.CreateInstance(SelectedModelType));
        }

        /// <summary>
        /// Points multiManager at the whole current selection.
        /// </summary>
        void MultiselectionViewReset()
        {
            multiManager.Reset(Selection);
        }

        /// <summary>
        /// Does nothing until the panel exists. The added object is watched only when the selection
        /// is multi-enabled, but the panel is refreshed either way.
        /// </summary>
        internal void MultiselectionViewAdd(SynopticObjectViewModel vmToAdd)
        {
            if (multiSelectionView == null)
                return;

            if (IsMultiEnabled)
            {
                multiManager.ListenTo(vmToAdd);
            }

            MultiselectionViewUpdate();
        }


        /// <summary>
        /// Stops watching the object whether or not it was watched, then refreshes the panel.
        /// </summary>
        internal void MultiselectionViewRemove(SynopticObjectViewModel vmToRemove)
        {
            if (multiSelectionView == null)
                return;

            multiManager.StopListeningTo(vmToRemove);
            MultiselectionViewUpdate();
        }
        #endregion

        /// <summary>
        /// Zoom with acceleration: wheel events less than 100 ms apart add 0.05 to the step, and a
        /// slower event sets the step back to 0.01. Starting after a pause, three quick notches
        /// zoom by 0.01, 0.06 and 0.11.
        /// </summary>
        public bool MouseWheel(MouseWheelEventArgs e)
        {
            double zoom = Zoom;
            int diff = (e.Timestamp - prevWheel);
            if (diff < 100)
            {
                // The limit is checked before adding, so the step can end up to 0.05 above
                // maxSpeed.
                if (wheelSpeed < maxSpeed)
                    wheelSpeed += 0.05;
            }
            else
            {
                wheelSpeed = 0.01;
            }
            prevWheel = e.Timestamp;
            // A Delta of zero counts as zooming out.
            if (e.Delta > 0)
            {
                zoom += wheelSpeed;
            }
            else
            {
                zoom -= wheelSpeed;
            }

            Zoom = zoom;

            // Always reports the wheel event as handled.
            return true;
        }
        #region mainwindow aspect
        public string AppNameByVersion()
        {
            App app = (Application.Current as App);
            return app.Name;
        }


        public BitmapFrame AppIconByVersion()
        {
            // The icon is a fixed resource packed into the application assembly, loaded through a
            // pack URI.
            return BitmapFrame.Create(new Uri("pack://application:,,,/dvaNetwork.ico", UriKind.RelativeOrAbsolute));
        }
        #endregion

        #region udpsetbandwidth
        internal void UdpSetBandwidth(ushort val)
        {
            DiscoveryVM.UdpSetBandwidth(val);
        }
        #endregion

        #region
        /// <summary>
        /// Gives the next z-order value for bringing an object to the front. An object already at
        /// maxZorder gets the same value back; any other object raises the maximum by one, so with
        /// a maximum of 5 it gets 6. The object's own ZOrder is not set here.
        /// </summary>
        public int GetZOrder(SynopticObjectViewModel sovm)
        {
            if (sovm.ZOrder == maxZorder)
                return maxZorder;

            else
            {
                maxZorder++;
                // Before the counter gets close to int.MaxValue, every object drops to ZOrder 0
                // and the counter restarts at 1. The object that triggered the reset is then
                // returned 1.
                if (maxZorder == int.MaxValue - 2)
                    ResetZorder();
                return maxZorder;
            }
        }

        void ResetZorder()
        {
            maxZorder = 1;
            foreach (var item in SynopticObjects)
            {
                item.ZOrder = 0;
            }
        }


        internal int GetColumnPos(int i)
        {
            if (discoveryViewModel != null)
            {
                return discoveryViewModel.GetColumnPos(i);
            }
            return 0;
        }


        internal void SelectionSystemReset()
        {
            foreach (SynopticObjectViewModel item in Selection)
            {
                item.SystemResetSend();
            }
        }

        /// <summary>
        /// Sets every connected controller's state to STOP_1. The effect of that state is handled
        /// by the controller view-model.
        /// </summary>
        internal void SchedulerStop()
        {
            foreach (ControllerViewModel item in DiscoveryVM.ConnectedControllers)
            {
                item.State = ControllerViewModel.EState.STOP_1;
            }
        }


        #endregion

        #region FPS
        /// <summary>
        /// The minimum values start at double.MaxValue and the maximums at 0, so the first sample
        /// measured becomes both the minimum and the maximum.
        /// </summary>
        internal void FPSReset()
        {
            FrameCount = 0;
            TotElapsed = 0;
            FPSMax = 0;
            FPSMin = double.MaxValue;
            FPSSlave = 0;
            FPSMaxSlave = 0;
            FPSMinSlave = double.MaxValue;

            foreach (ControllerViewModel item in DiscoveryVM.ConnectedControllers)
            {
                item.TotElapsed = 0;
                item.FPSMax = 0;
                item.FPSMin = double.MaxValue;
            }
        }

        #endregion

        /// <summary>
        /// Only raises the change notification so that bindings read EvacMenuVisible again.
        /// </summary>
        public void UpdateEvacMenu()
        {
            OnPropertyChanged("EvacMenuVisible");
        }

        /// <summary>
        /// Builds the file-dialog filter from the GDI+ image encoders installed on the system and
        /// ends it with an "All Files" entry. If the dialog is confirmed, the chosen file becomes
        /// the background image.
        /// </summary>
        private void LoadBackgroundImage()
        {
            Microsoft.Win32.OpenFileDialog fileDialog = new Microsoft.Win32.OpenFileDialog();
            ImageCodecInfo[] info = ImageCodecInfo.GetImageEncoders();
            string separator = string.Empty;
            fileDialog.Filter = "";
            foreach (ImageCodecInfo item in info)
            {
                // The first 8 characters of the codec name are cut and "Codec" is replaced by
                // "Files", so "Built-in PNG Codec" gives "PNG Files".
                string name = item.CodecName.Substring(8).Replace("Codec", "Files").Trim();
                // Each entry has the form "Name (patterns)|patterns", and entries are joined with
                // "|" as the dialog's Filter syntax requires.
                fileDialog.Filter = String.Format("{0}{1}{2} ({3})|{3}", fileDialog.Filter, separator, name, item.FilenameExtension);
                separator = "|";
            }
            fileDialog.Filter = String.Format("{0}{1}{2} ({3})|{3}", fileDialog.Filter, separator, "All Files", "*.*");
            fileDialog.DefaultExt = ".png";
            if (BackgroundImagePath != null)
            {
                fileDialog.InitialDirectory = BackgroundImagePath;
            }
            else
            {
                fileDialog.InitialDirectory = App.GetMyDocPath();
            }
            bool? result = fileDialog.ShowDialog();
            // ShowDialog returns a nullable bool; only an explicit true changes state, and a
            // cancel leaves the previous image alone.
            if (result.HasValue && result.Value)
            {
                Model.BackgroundImage = true;
                BackgroundImagePath = fileDialog.FileName;
                OnPropertyChanged("BackgroundImage");
            }
        }
        #region check

        /// <summary>
        /// Recomputes both the standard and the custom CRC on every object.
        /// </summary>
        internal void CrcUpdate()
        {
            foreach (SynopticObjectViewModel item in SynopticObjects)
            {
                item.UpdateCrc();
                item.UpdateCustomCrc();
            }
        }

        internal void RefreshRWFlag()
        {
            foreach (SynopticObjectViewModel item in synopticObjects)
            {
                item.FireRWFlag();
            }

            // Property windows are found by their title text, so a window whose title no longer
            // contains "Selection Properties" would not be refreshed.
            foreach (Window win in (Application.Current as App).Windows)
            {
                if (win.Title.Contains("Selection Properties"))
                {
                    SynopticObjectViewModel item = (win.DataContext as SynopticObjectViewModel);
                    if (item != null)
                        item.FireRWFlag();
                }
            }
        }

        /// <summary>
        /// Writes a report of logic IDs to the debug log. Objects still at 65535 are listed as not
        /// written, then the sorted IDs are walked to log repeats and gaps.
        /// </summary>
        internal void LogicIdReport()
        {
            LogModel log = (Application.Current as App).Log;
            log.Log("----------------------- ID Logic Report --------------------------", KindStringPair.EKind.DEBUG);

            // Called before the LogicID values below are read.
            SynopticDataSource.GetIdLogicStatusSynoptic(true);

            var orderedSynoptic = SynopticDataSource.ObjList.OrderBy(x => x.LogicID).ToArray();

            // The query is evaluated later, but it still reads the original sorted array, because
            // the next line only gives the variable a new array.
            var notWritten = orderedSynoptic.Where(x => x.LogicID == 65535);

            orderedSynoptic = orderedSynoptic.Where(x => x.LogicID <= 65534).ToArray();

            // counter is the next ID expected, starting at 0. For sorted IDs 1, 2, 5 the log shows
            // missing:0, then missing:3 and missing:4.
            ushort counter = 0;
            ushort prev = 0;
            foreach (var item in notWritten)
            {
                log.Log("not written " + item.GetByProjectCoordinate(), KindStringPair.EKind.DEBUG);
            }
            foreach (var item in orderedSynoptic)
            {
                // The sort puts equal IDs next to each other, so comparing with the previous item
                // is enough to find a repeat.
                if (prev == item.LogicID)
                    log.Log("multiple:" + prev, KindStringPair.EKind.DEBUG);
                prev = item.LogicID;

                while (counter < item.LogicID)
                {
                    log.Log("missing:" + counter, KindStringPair.EKind.DEBUG);
                    counter++;
                };
                counter++;
            }

            log.Log("---------------------------------------------", KindStringPair.EKind.DEBUG);
        }
        #endregion

        #region visualization properties

        /// <summary>
        /// Changing this also calls FireStringID so that the ID strings shown for objects are
        /// refreshed.
        /// </summary>
        public bool ShowLogicId
        {
            get { return showLogicId; }
            set
            {
                if (value != showLogicId)
                {
                    showLogicId = value;
                    OnPropertyChanged("ShowLogicId");
                    FireStringID();
                }
            }
        }

        #endregion

        #region misc
        internal void CheckUpdates()
        {
            CheckVersion.Check(true);
        }

        /// <summary>
        /// PanMode, SelectMode and ZoomMode are derived from editStatus, so all of them are
        /// notified whenever it changes.
        /// </summary>
        public EEditStatus EditStatus
        {
            get
            {
                return editStatus;
            }
            set
            {
                if (editStatus != value)
                {
                    editStatus = value;
                    OnPropertyChanged("EditStatus");
                    OnPropertyChanged("PanMode");
                    OnPropertyChanged("SelectMode");
                    OnPropertyChanged("ZoomMode");
                }
            }
        }

        /// <summary>
        /// Only a true value switches the mode; setting false does nothing to editStatus. The
        /// setter writes the field directly and raises all four notifications itself, even when
        /// nothing changed, so bindings read the current state again.
        /// </summary>
        public bool SelectMode
        {
            get
            {
                return editStatus == EEditStatus.select;
            }
            set
            {
                if (value != SelectMode)
                {
                    if (value)
                        editStatus = EEditStatus.select;
                }
                OnPropertyChanged("PanMode");
                OnPropertyChanged("SelectMode");
                OnPropertyChanged("EditStatus");
                OnPropertyChanged("ZoomMode");
            }
        }
        #endregion
    }
}
