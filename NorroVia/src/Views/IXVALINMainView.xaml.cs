/*
 * Code-behind for the main window, which hosts the synoptic user control uc_synoptic and forwards
 * zoom, layout, key and next-device-position calls to it, while the SynopticViewModel in
 * DataContext supplies commands, selection and exit checks. Window size, position and state are
 * restored in OnSourceInitialized and saved in Window_Closing, which also serializes the
 * AvalonDock layout and lets the view model cancel the close. Each key press is checked against
 * several five-key sequences that reveal hidden menus, then passed on to the control. A flag
 * guarded by closeLock lets either a timer tick or a UDP stop reply close the pending WaitView.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Xceed.Wpf.AvalonDock.Layout.Serialization;
using System.Windows.Threading;
using NorroVia.Interfaces;
using NorroVia.Models;
using NorroVia.Utils;
using NorroVia.ViewModels;
using System.Windows.Controls;
using System.Windows.Data;
using NorroVia.Commands;
using System.Text.RegularExpressions;
using System.IO.Ports;
using Ionic.Zip;
using Xceed.Wpf.Toolkit;

namespace NorroVia.Views
{
    public partial class IXVALINMainView : Window, IShowNextDevicePos
    {
        public IXVALINMainView()
        {
            InitializeComponent();
            
            // Group menu creation and the synoptic control's DataContext follow each DataContext
            // change rather than being set up here.
            DataContextChanged += IXVALINMainView_DataContextChanged;
            KeyDown += new KeyEventHandler(SynopticView_KeyDown);
            KeyUp += new KeyEventHandler(IXVALINMainView_KeyUp);
            // SelectAll gestures select every synoptic object through the view model, enabled only
            // while SynopticDataSource.ObjList is non-empty.
            CommandBindings.Add(new CommandBinding(ApplicationCommands.SelectAll, SelectAllExecuted, SelectAllCanExecute));

        }

        private void IXVALINMainView_KeyUp(object sender, KeyEventArgs e)
        {
            // Key releases go straight to the synoptic control; only KeyDown checks the hidden key
            // sequences.
            uc_synoptic.SynopticUserControlView_KeyUp(sender, e);
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            // Runs once the window's native handle exists; the base call comes first, then the USB
            // port manager is initialised with this window.
            base.OnSourceInitialized(e);

            USBPortManager.Init(this);

            // Restores the size, position and state that Window_Closing stored, with WindowState
            // applied after the normal bounds.
            WindowSizeAndPositionManagement wsvm = new WindowSizeAndPositionManagement();
            this.Height = wsvm.WindowHeight;
            this.Width = wsvm.WindowWidth;
            this.Top = wsvm.WindowTop;
            this.Left = wsvm.WindowLeft;
            this.WindowState = wsvm.WindowState;

        }

        /// <summary>
        /// Measures time since the first rendered frame once frame counting is switched on by the
        /// first key sequence.
        /// </summary>
        private Stopwatch _stopwatch = new Stopwatch();

        // Called each time a frame is rendered.
        private void CompositionTargetEx_FrameUpdating(object sender, RenderingEventArgs e)
        {
            // Post-increment: the stopwatch starts on the first frame, when the counter was still
            // 0.
            if (_frameCounter++ == 0)
                _stopwatch.Start();

            // Average frames per second since the first frame, e.g. 120 frames after 2 seconds
            // gives 60.
            var fps = _frameCounter / _stopwatch.Elapsed.TotalSeconds;
        }

        private void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            // prev holds the time of the previous call, so span is the interval between
            // consecutive renders; on the first call prev is DateTime.MinValue and span is very
            // large.
            DateTime time = DateTime.Now;
            TimeSpan span = time - prev;
            prev = time;

            RenderingEventArgs rea = (RenderingEventArgs)e;
        }


        private DateTime prev;
        private Int32 _frameCounter;
        /// <summary>
        /// Wait view closed by tim_Tick or UdpStopReturn when closeit is set.
        /// </summary>
        private WaitView lastWait;
        /// <summary>
        /// Read and cleared inside lock(closeLock), so only one of the two close paths acts on it.
        /// </summary>
        private bool closeit = false;
        private Object closeLock = new Object();

        /// <summary>
        /// Each index is the position reached in its key array; the arrays are five keys long and
        /// are advanced one KeyDown at a time.
        /// </summary>
        private int i = 0;
        Key[] cit = { Key.C, Key.I, Key.T, Key.E, Key.R };

        private int i1 = 0;
        Key[] cit1 = { Key.D, Key.E, Key.M, Key.O, Key.O };

        private int i2 = 0;
        Key[] cit2 = { Key.C, Key.H, Key.M, Key.A, Key.C };
                        
        private int i3 = 0;
        Key[] cit3 = { Key.S, Key.S, Key.E, Key.R, Key.V };
        
        private int i4 = 0;
        Key[] cit4 = { Key.Z, Key.S, Key.E, Key.R, Key.V };
        
        private int iCitFault = 0;
        Key[] citFault = { Key.F, Key.A, Key.U, Key.L, Key.T };


        private int FPS { get; set; }

        private void IXVALINMainView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Fills the group submenu and gives the synoptic control the same DataContext, so both
            // work on one SynopticViewModel.
            var svm = this.DataContext as SynopticViewModel;
            CreateGroupMenu();
            uc_synoptic.DataContext = this.DataContext;

        }

        /// <summary>
        /// The mouse handlers for these menu and button elements all zoom the synoptic to fit its
        /// content.
        /// </summary>
        private void MenuItem_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            uc_synoptic.ZoomFit();
        }

        private void Button_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            uc_synoptic.ZoomFit();
        }

        private void MenuItem_PreviewMouseDown_1(object sender, MouseButtonEventArgs e)
        {
            uc_synoptic.ZoomFit();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // The dock layout is saved before the view model is asked, so it is written even when
            // the close is cancelled.
            SaveLayout(null, null);
            SynopticViewModel svm = this.DataContext as SynopticViewModel;
            // CheckChanged may set e.Cancel through ref; CleanExit runs only when the close goes
            // ahead.
            svm.CheckChanged(this, ref e);
            if (e.Cancel == false)
            {
                svm.CleanExit();
            }
            // Window geometry is saved whether or not the close was cancelled; OnSourceInitialized
            // reads it back on the next start.
            WindowSizeAndPositionManagement wsvm = new WindowSizeAndPositionManagement();
            wsvm.WindowHeight = this.Height;
            wsvm.WindowWidth = this.Width;
            wsvm.WindowTop = this.Top;
            wsvm.WindowLeft = this.Left;
            wsvm.WindowState = this.WindowState;

            wsvm.Save();
        }

        private void tim_Tick(object sender, EventArgs e)
        {
            // Under the lock, the first of this tick or UdpStopReturn to see closeit closes
            // lastWait and clears the flag, so the other does nothing; this path also stops its
            // own timer.
            lock (closeLock)
            {
                if (closeit)
                {
                    ((DispatcherTimer)sender).Stop();
                    lastWait.MainClose();
                    closeit = false;
                }
            }
        }

        private void UdpStopReturn(ApplicationModel.EApplicationReply i, PDU receive, ControllerViewModel sender)
        {
            var svm = this.DataContext as SynopticViewModel;
            // Same close logic as tim_Tick, but any running timer keeps going and finds closeit
            // false on its next tick.
            lock (closeLock)
            {
                if (closeit)
                {
                    lastWait.MainClose();
                    closeit = false;
                }
            }

        }

        private void MenuItem_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            // The Add-to submenu is rebuilt each time it opens, so it shows the current algorithm
            // list.
            CreateAlgoAddToMenu();
        }

        public void CreateAlgoAddToMenu()
        {
            SynopticViewModel svm = this.DataContext as SynopticViewModel;
            // Clearing first keeps items from piling up across openings.
            mi_algoAddTo.Items.Clear();
            MenuItem newItem;
            foreach (AlgorithmViewModel avm in AlgorithmDataSource.AlgoViewModelList)
            {
                newItem = new MenuItem();
                newItem.Header = avm.Name;
                newItem.Command = NorroViaCommands.AlgoAddToCommand;
                newItem.CommandParameter = avm;
                mi_algoAddTo.Items.Add(newItem);
            }
            // The items are still created, but the submenu is disabled when functions are off or
            // no algorithms exist.
            if (svm.IsFuncEnabled == false ||
                 AlgorithmDataSource.AlgoViewModelList.Count == 0)
            {
                mi_algoAddTo.IsEnabled = false;
                return;
            }
            else
            {
                mi_algoAddTo.IsEnabled = true;
                return;
            }
        }

        private void ChooseGroupCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Only SynopticObjectGroup parameters are acted on; every selected object then gets
            // the group carried by the parameter.
            SynopticObjectGroup group = e.Parameter as SynopticObjectGroup;
            if (group != null)
            {
                SynopticViewModel svm = this.DataContext as SynopticViewModel;
                foreach (SynopticObjectViewModel sovm in svm.Selection)
                {
                    sovm.Group = group.Group;
                }
            }
        }

        public void CreateGroupMenu()
        {
            // Registers the handler that the ChooseGroupCommand items below invoke.
            CommandBindings.Add(new CommandBinding(NorroViaCommands.ChooseGroupCommand, ChooseGroupCommandExecuted));
            // One item per group index from 0 to TOT_GROUPS - 1; index 0 is shown as "-" and has
            // no name binding.
            for (int i = 0; i < ApplicationModel.TOT_GROUPS; i++)
            {
                if (i == 0)
                {
                    MenuItem newItem = new MenuItem();
                    newItem.Header = "-";
                    newItem.Command = NorroViaCommands.ChooseGroupCommand;
                    newItem.CommandParameter = new SynopticObjectGroup(null, i);
                    mi_group_assignto.Items.Add(newItem);
                }
                else
                {
                    MenuItem newItem = new MenuItem();
                    GroupNameViewModel gnvm = GroupNameManager.GetGroupName(i);
                    // Header is bound to the group's Name, so renaming a group updates the menu
                    // text without recreating the item.
                    Binding gnvmname = new Binding();
                    gnvmname.Source = gnvm;
                    gnvmname.Path = new PropertyPath("Name");
                    newItem.SetBinding(MenuItem.HeaderProperty, gnvmname);
                    newItem.Command = NorroViaCommands.ChooseGroupCommand;
                    newItem.CommandParameter = new SynopticObjectGroup(null, i);
                    mi_group_assignto.Items.Add(newItem);
                }

            }
        }

        private void SelectAllExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            (this.DataContext as SynopticViewModel).SelectAll();
        }

        private void SelectAllCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (SynopticDataSource.ObjList.Count > 0)
            {
                e.CanExecute = true;
            }
            else
            {
                e.CanExecute = false;
            }
        }

        /// <summary>
        /// Each sequence keeps its own index: the expected key advances it, any other key resets it
        /// to 0 without being retried as a first key, so S S S E R V does not complete cit3 while S
        /// S E R V does.
        /// </summary>
        void SynopticView_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == cit[i])
            {
                // Completing cit reveals the test, FPS, COM setup, debug, bypass and logic-id
                // menus, hooks frame counting and calls App.CitOn; the index is reset so the
                // sequence can be typed again.
                i++; if (i == cit.Length)
                {
                    MenuCommandTest.Visibility = System.Windows.Visibility.Visible;
                    MenuFPSView.Visibility = System.Windows.Visibility.Visible;
                    mi_comSetup.Visibility = System.Windows.Visibility.Visible;
                    mi_debugWindow.Visibility = System.Windows.Visibility.Visible;
                    i = 0;
                    CompositionTargetEx.FrameUpdating += CompositionTargetEx_FrameUpdating;
                    mi_bypassOverride.Visibility = System.Windows.Visibility.Visible;
                    mi_logicidreport.Visibility = mi_showLogicId.Visibility = System.Windows.Visibility.Visible;
                    (Application.Current as App).CitOn();
                }
            }
            else
                i = 0;


            if (e.Key == cit1[i1])
            {
                // cit.Length and cit1.Length are both 5, so this completes after the fifth
                // matching key; the same holds for the two checks below.
                i1++; if (i1 == cit.Length)
                {
                    i1 = 0;
                    DemoMenuItem.Visibility = System.Windows.Visibility.Visible;
                }
            }
            else
                i1 = 0;

            if (e.Key == cit2[i2])
            {
                i2++; if (i2 == cit.Length)
                {
                    i2 = 0;
                    (Application.Current as App).MacOn();
                }
            }
            else
                i2 = 0;


            if (e.Key == cit3[i3])
            {
                i3++; if (i3 == cit.Length)
                {
                    // Besides revealing menus, this sequence sets view-model flags that show the
                    // request menu and the debug button.
                    i3 = 0;
                    mi_logMenu.Visibility = System.Windows.Visibility.Visible;
                    mi_errEvacMenu.Visibility = System.Windows.Visibility.Visible;
                    mi_EvacResDebug.Visibility = System.Windows.Visibility.Visible;
                    mi_bypassOverride.Visibility = System.Windows.Visibility.Visible;
                    (this.DataContext as SynopticViewModel).RequestMenu = true;
                    (this.DataContext as SynopticViewModel).DebugButtonVisibility = System.Windows.Visibility.Visible;
                }

            }
            else
                i3 = 0;


            if (e.Key == cit4[i4])
            {
                i4++; if (i4 == cit4.Length)
                {
                    mi_resetAngle.Visibility = System.Windows.Visibility.Visible;
                    i4 = 0;
                }

            }
            else
                i4 = 0;
            // Every key is forwarded to the synoptic control after the sequence checks, whether or
            // not it matched one.
            uc_synoptic.SynopticUserControlView_KeyDown(sender, e);
        }

        public void FireMatchedPlusVisibility()
        {
            uc_synoptic.FireMatchedPlusVisibility();
        }

        public void UpdateNextDevicePos(byte prevCid, byte prevLine, byte CurrentControllerID, byte CurrentLine)
        {
            // Passes the previous and current controller id and line straight to the synoptic
            // control.
            uc_synoptic.UpdateNextDevicePos(prevCid, prevLine, CurrentControllerID, CurrentLine);

        }

        public void ResetNextDevicePos()
        {
            uc_synoptic.ResetNextDevicePos();
        }
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            uc_synoptic.Rearrange();
        }

        public void SnapGridDraw()
        {
            uc_synoptic.SnapGridDraw();
        }

        public void ViewSwitchLOD()
        {
            uc_synoptic.SwitchAllObjects();
        }


        public void UpdateEvacMenu()
        {
            (this.DataContext as SynopticViewModel).UpdateEvacMenu();
        }




        /// <summary>
        /// Clicking the status bar item opens the output window through the view model's command.
        /// </summary>
        private void StatusBarItem_MouseUp(object sender, MouseButtonEventArgs e)
        {
            (this.DataContext as SynopticViewModel).OutputWindowShowCommand.Execute(null);
        }

        public void ZoomFit()
        {
            uc_synoptic.ZoomFit();
        }

        public void ZoomFitIfNeeded()
        {
              uc_synoptic.ZoomFitMin();
        }

        public void CreateBinding()
        {
            uc_synoptic.CreateBinding();
        }

        /// <summary>
        /// The signature matches an event handler so it can be wired to events; Window_Closing
        /// calls it with nulls.
        /// </summary>
        public void SaveLayout(object sender, EventArgs e)
        {
            try
            {
                string myDocPath = App.GetMyDocPath();
                // Creates the documents folder when needed so the StreamWriter does not fail on a
                // missing directory.
                if (Directory.Exists(myDocPath) == false)
                {
                    Directory.CreateDirectory(myDocPath);
                }
                string caminho = myDocPath + Path.DirectorySeparatorChar + "InterfaceLayout.cfg";
                // Writes the AvalonDock layout of DockManager as XML into InterfaceLayout.cfg,
                // overwriting any earlier file.
                XmlLayoutSerializer serializer = new XmlLayoutSerializer(DockManager);
                using (var stream = new StreamWriter(caminho))
                {
                    serializer.Serialize(stream);
                }
            }
            catch (Exception ec)
            {
                // A failure is shown to the user instead of thrown, so Window_Closing still goes
                // on to save the geometry.
                System.Windows.MessageBox.Show("Layout saving problem: " + ec.Message);
            }
        }

        private void StatusBarItemControllers_MouseUp(object sender, MouseButtonEventArgs e)
        {
            (this.DataContext as SynopticViewModel).ControllerListViewCommand.Execute(null);
        }
    }
}
