/*
 * Hosts the main window around the synoptic control, to which most public methods and key events
 * are passed on. The data context, a SynopticViewModel, supplies the command handlers and the
 * Functions and Groups menus that are built when it is set. Setting it also checks the skin menu
 * item and restores docked panes from InterfaceLayout.cfg; Window_Closing writes that file back
 * once the view model lets the close go on. Key presses are matched against four five-key
 * sequences that reveal hidden menus or switch App modes. closeit, guarded by closeLock, lets a
 * timer tick or a reply callback close the pending wait view.
 */
using NorroVia.Commands;
using NorroVia.Utils;
using NorroVia.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using Xceed.Wpf.AvalonDock.Layout.Serialization;
using Xceed.Wpf.AvalonDock;
using System.IO;
using NorroVia.Models;
using static NorroVia.Models.ApplicationModel;
using NorroVia.Interfaces;

namespace NorroVia.Views
{
    public partial class DBMainView : Window , IShowNextDevicePos
    {
        #region Fields
        /// <summary>
        /// Wait view that tim_Tick or UdpStopReturn closes once closeit is set.
        /// </summary>
        WaitView lastWait;
        static Dictionary<string, string> Skins;
        bool closeit;
        /// <summary>
        /// closeit is read and cleared only under this lock, so only one of the two closers calls
        /// MainClose for each setting of the flag.
        /// </summary>
        private object closeLock = new object();

        /// <summary>
        /// Each key array is a sequence typed in order; the int after it counts how many of its
        /// keys have matched so far.
        /// </summary>
        Key[] cit = new Key[] {Key.C,Key.I,Key.T,Key.E,Key.R };
        int i = 0;
        Key[] cit1 = new Key[] { Key.D, Key.E, Key.M, Key.O, Key.O };
        int i1 = 0;
        Key[] cit2 = new Key[] { Key.C, Key.H, Key.M,Key.A,Key.C };
        int i2 = 0;
        Key[] cit3 = new Key[] { Key.S, Key.S, Key.E, Key.R, Key.V };
        int i3 = 0;
        #endregion


        /// <summary>
        /// WPF raises this once the window's native handle exists; here the USB port manager is set
        /// up with the window, then the stored size, position and state are applied.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            USBPortManager.Init(this);

            WindowSizeAndPositionManagement pm = new WindowSizeAndPositionManagement();
            this.Height = pm.WindowHeight;
            this.Width = pm.WindowWidth;
            this.Top = pm.WindowTop;
            this.Left = pm.WindowLeft;
            this.WindowState = pm.WindowState;
        }

        /// <summary>
        /// constructor
        /// </summary>
        public DBMainView()
        {
            InitializeComponent();

            // Most setup waits for the DataContext, since commands and menus come from the
            // SynopticViewModel.
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(DBMainView_DataContextChanged);
            this.KeyDown += new KeyEventHandler(SynopticView_KeyDown);
            this.KeyUp += new KeyEventHandler(DBMainView_KeyUp);


         }

        /// <summary>
        /// Key releases go to the synoptic control, as SynopticView_KeyDown does for presses.
        /// </summary>
        void DBMainView_KeyUp(object sender, KeyEventArgs e)
        {
            uc_synoptic.SynopticUserControlView_KeyUp(sender, e);
        }

        void DBMainView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.Icon = ((App)Application.Current).svm.AppIconByVersion();

            this.WindowState = WindowState.Maximized;

            CommandBindings.Add(new CommandBinding(
                 ApplicationCommands.SelectAll,
                 SelectAllExecuted,
                 SelectAllCanExecute));

            // The DataContext must be a SynopticViewModel here and below; the casts give null
            // otherwise.
            CommandBindings.Add(new CommandBinding(
                NorroViaCommands.AlgoView,
                (DataContext as SynopticViewModel).DBAlgoViewCommandExecuted));

           


            SynopticViewModel svm = this.DataContext as SynopticViewModel;
            // Functions must come before groups: CreateGroupMenu inserts two places after view_mi,
            // counting on the Functions menu already sitting right after it.
            this.CreateFunctionsMenu();
            this.CreateGroupMenu();

            // Reduces the skin path to the last '_' part of the file name before its first dot: a
            // path ending in Skin_rev00.xaml gives fileName Skin_rev00.xaml, baseName Skin_rev00
            // and skinName rev00, which becomes light.
            string[] words = svm.StartSkin.Split('\\');
            string fileName = words.Last<string>();
            string [] nameParts = fileName.Split('.');
            string baseName = nameParts.First<string>() ;
            string[] words1 = baseName.Split('_');
            string skinName = words1.Last<string>();
            // Both sides are upper-cased, so the match ignores case.
            if (skinName.ToUpper() == "rev00".ToUpper())
            {
                skinName = "light";
            }
            else if (skinName.ToUpper() == "rev00_black".ToUpper())
            {
                skinName = "dark";
            }

            // The resulting name is a MenuItem x:Name (light or dark) for the shipped skins; a
            // skin loaded from another file checks no item.
            MenuItem m = this.FindName(skinName) as MenuItem;
            if (m != null)
                m.IsChecked = true;

            // The control gets the same view model, so its bindings and the forwarded calls work
            // on the same data.
            uc_synoptic.DataContext = this.DataContext;

            // Runs after the context is set because the layout callback reopens panes through the
            // view model.
            LoadLayout();
        }

        /// <summary>
        /// This handler and the two after it each fit the drawing to the view when their menu item
        /// or button is pressed.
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

        private void Window_Closing(object sender, CancelEventArgs e)
        {

            SynopticViewModel svm = (this.DataContext as SynopticViewModel);

            // CheckChanged may set e.Cancel, passed by ref, to keep the window open; then nothing
            // is saved or cleaned up.
            svm.CheckChanged(this, ref e);
            if (e.Cancel)
            {
                return;
            }

            // The layout is saved before CleanExit; the nulls are fine because SaveLayout does not
            // use its arguments.
            SaveLayout(null, null);

            svm.CleanExit();
        }


        /// <summary>
        /// Timer tick that closes the wait view once closeit is set, then stops its own timer so it
        /// fires no more.
        /// </summary>
        private void tim_Tick(object sender, EventArgs e)
        {
            lock (closeLock)
            {
                if (closeit)
                {
                    (sender as DispatcherTimer).Stop();
                    lastWait.MainClose();
                    closeit = false;
                }
            }
        }

        private void UdpStopReturn(EApplicationReply i, PDU receive, ControllerViewModel sender, NorroVia.Models.SynopticObjectModel target)
        {
            // Does the same close as tim_Tick; only closeit decides what happens, and the reply's
            // contents are not looked at.
            SynopticViewModel svm = (this.DataContext as SynopticViewModel);
            lock (closeLock)
            {
                if (closeit)
                {
                    lastWait.MainClose();
                    closeit = false;
                }
            }
        }

        private void CreateFunctionsMenu()
        {
            SynopticViewModel svm = (this.DataContext as SynopticViewModel);
            // Binds the algorithm commands to handlers on the view model, then asks it for the
            // Functions menu and puts that right after view_mi.
            CommandBindings.Add(new CommandBinding(
                NorroViaCommands.AlgoNewCommand,
                svm.DBAlgoNewCommandExecuted, svm.DBAlgoNewCommandCanExecute));

            CommandBindings.Add(new CommandBinding(
                NorroViaCommands.AlgoAddToCommand,
                svm.DBAlgoAddToCommandExecuted));

            CommandBindings.Add(new CommandBinding(
                NorroViaCommands.AlgoRemoveFromCommand,
                svm.DBAlgoRemoveFromCommandExecuted));

            CommandBindings.Add(new CommandBinding(
                NorroViaCommands.KindAlgoRemoveFromCommand,
                svm.DBKindAlgoRemoveFromCommandExecuted));

            MenuItem functionsMenu = svm.DBCreateFunctionsMenuItem(Application.Current.MainWindow, true); 
            // DBFirePropertiesForMenuitem is called on the view model each time this submenu
            // opens.
            functionsMenu.SubmenuOpened += new RoutedEventHandler(functions_mi_SubmenuOpened);
            // Example: view_mi at index 1 puts Functions at index 2.
            int idx = mainMenu.Items.IndexOf(view_mi) + 1;
            mainMenu.Items.Insert(idx, functionsMenu);
        }

        private void functions_mi_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            SynopticViewModel svm = (this.DataContext as SynopticViewModel);
            svm.DBFirePropertiesForMenuitem();
        }

        public void CreateGroupMenu()
        {
            CommandBindings.Add(new CommandBinding(
                NorroViaCommands.ChooseGroupCommand,
                (DataContext as SynopticViewModel).DBChooseGroupCommandExecuted));

            CommandBindings.Add(new CommandBinding(
                NorroViaCommands.DynamicNewGroupCommand,
                (DataContext as SynopticViewModel).DBDynamicNewGroupCommandExecuted));

            MenuItem groupsMenu = (this.DataContext as SynopticViewModel).DBCreateGroupsMenuItem(Application.Current.MainWindow, true);
            groupsMenu.SubmenuOpened += new RoutedEventHandler(groups_mi_SubmenuOpened);

            // Adding 2 skips the Functions menu: with view_mi at 1 and Functions at 2, Groups goes
            // to 3. If view_mi is not found, IndexOf gives -1 and Groups goes to index 1.
            int idx = mainMenu.Items.IndexOf(view_mi) + 2;
            mainMenu.Items.Insert(idx, groupsMenu);
        }

        private void groups_mi_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            SynopticViewModel svm = (this.DataContext as SynopticViewModel);
            svm.DBFirePropertiesForMenuitem();
        }


        private void SelectAllExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ((SynopticViewModel)DataContext).SelectAll();
        }

        private void SelectAllCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Select All is enabled only while SynopticDataSource.ObjList holds at least one
            // object.
            if (SynopticDataSource.ObjList.Count > 0)
                e.CanExecute = true;
            else
                e.CanExecute = false;
        }


        #region IDBMainView Members


        public void FireMatchedPlusVisibility()
        {
            uc_synoptic.FireMatchedPlusVisibility();
        }

        #endregion


        #region IShowNextDevicePos Members

        public void UpdateNextDevicePos(byte prevCid, byte prevLine, byte CurrentControllerID, byte CurrentLine)
        {
            // Both IShowNextDevicePos members are handled by the synoptic control.
            uc_synoptic.UpdateNextDevicePos(prevCid, prevLine, CurrentControllerID, CurrentLine);
        }

        public void ResetNextDevicePos()
        {
            uc_synoptic.ResetNextDevicePos();
        }

        #endregion

        /// <summary>
        /// Rearranges the objects in columns and fits them in view (File > Rearrange, ArrangeCommand).
        /// </summary>
        public void Rearrange()
        {
            uc_synoptic.Rearrange();
            uc_synoptic.ZoomFit();
        }

        void SynopticView_KeyDown(object sender, KeyEventArgs e)
        {
            // Each sequence advances its counter on the expected key and resets on any other. A
            // wrong key is not retried as a first key, so C, C, I, T, E, R does not complete cit.
            // All four checks run on every press, so one key can advance several sequences; C, for
            // instance, advances both cit and cit2.
            if (e.Key == cit[i])
            {
                i++;
                if (i == cit.Length)
                {
                    // Completing cit shows the test, FPS, COM setup and debug menu items and calls
                    // App.CitOn.
                    MenuCommandTest.Visibility = Visibility.Visible;
                    MenuFPSView.Visibility = Visibility.Visible;
                    mi_comSetup.Visibility = Visibility.Visible;
                    mi_debugWindow.Visibility = Visibility.Visible;
                    i = 0;
                    ((App)Application.Current).CitOn();

                }
            }
            else
            {
                i = 0;
            }
            if (e.Key == cit1[i1])
            {
                i1++;
                // All four arrays hold five keys, so comparing with cit.Length ends each sequence
                // after its fifth key.
                if (i1 == cit.Length)
                {
                    i1 = 0;
                    DemoMenuItem.Visibility = Visibility.Visible;

                }
            }
            else
            {
                i1 = 0;
            }
            if (e.Key == cit2[i2])
            {
                i2++;
                if (i2 == cit.Length)
                {
                    i2 = 0;
                    ((App)Application.Current).MacOn();

                }
            }
            else
            {
                i2 = 0;
            }

            if (e.Key == cit3[i3])
            {
                i3++;
                if (i3 == cit.Length)
                {
                    i3 = 0;
                    mi_logMenu.Visibility = Visibility.Visible;
                    (this.DataContext as SynopticViewModel).RequestMenu = true;

                }
            }
            else
            {
                i3 = 0;
            }

            // Every key is still forwarded to the synoptic control, whether or not it matched a
            // sequence.
            uc_synoptic.SynopticUserControlView_KeyDown(sender, e);
        }

        public void SnapGridDraw()
        {
            uc_synoptic.SnapGridDraw();
        }

        public void ViewSwitchLOD()
        {
            uc_synoptic.SwitchAllObjects();
        }

        public void ZoomFit()
        {
            uc_synoptic.ZoomFit();
        }

        public void ZoomFitIfNeeded()
        {
            uc_synoptic.ZoomFitMin();
        }

        private void StatusBarItem_MouseUp(object sender, MouseButtonEventArgs e)
        {
            (this.DataContext as SynopticViewModel).OutputWindowShowCommand.Execute(null);
        }

        private void MenuItemSkin_Click(object sender, RoutedEventArgs e)
        {
            // Unchecks all skin items and then checks the clicked one, so only that item stays
            // checked.
            foreach (MenuItem mi in MenuItemSkin.Items)
            {
                mi.IsChecked = false;
            }
            MenuItem m = sender as MenuItem;
            m.IsChecked = true;
        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
            // Centres the first owned window over this window's size when restored and over the
            // work area when maximized. Example: Height 800 and an owned window 200 high give Top
            // (800 - 200) / 2 = 300.
            if (this.WindowState == System.Windows.WindowState.Normal)
            {
                this.OwnedWindows[0].Top = (this.Height - this.OwnedWindows[0].Height) / 2;
                this.OwnedWindows[0].Left = (this.Width - this.OwnedWindows[0].Width) / 2;
            }
            if (this.WindowState == System.Windows.WindowState.Maximized)
            {
                this.OwnedWindows[0].Top = (System.Windows.SystemParameters.WorkArea.Height - this.OwnedWindows[0].Height) / 2;
                this.OwnedWindows[0].Left = (System.Windows.SystemParameters.WorkArea.Width - this.OwnedWindows[0].Width) / 2;
            }
        }

        public void CreateBinding()
        {
            uc_synoptic.CreateBinding();
        }

        public void SaveLayout(object sender, EventArgs e)
        {
            // Writes the AvalonDock layout of DockManager to InterfaceLayout.cfg in the documents
            // folder, creating the folder first; the object/EventArgs signature lets it also serve
            // as an event handler.
            try
            {
                string docPath = App.GetMyDocPath();
                if (!Directory.Exists(docPath))
                {
                    Directory.CreateDirectory(docPath);
                }
                string lay = docPath + System.IO.Path.DirectorySeparatorChar + "InterfaceLayout.cfg";
                XmlLayoutSerializer layoutSerializer = new XmlLayoutSerializer(this.DockManager);

                // StreamWriter replaces any earlier file, so only the last layout is kept.
                using (System.IO.StreamWriter writer = new System.IO.StreamWriter(lay))
                {
                    layoutSerializer.Serialize(writer);
                }
            }
            catch (Exception e1)
            {
                // Failures are reported in a message box and not rethrown, so closing still goes
                // on.
                string message = "Layout saving problem: " + e1.Message;
                MessageBox.Show(message,
                                ((App)Application.Current).svm.AppNameByVersion(),
                                MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }

        /// <summary>
        /// Shows again the panes that InterfaceLayout.cfg, written by SaveLayout at the last close,
        /// records as visible. Without the file the layout stays as the XAML gives it.
        /// </summary>
        public void LoadLayout()
        {
            try
            {
                string lay = App.GetMyDocPath() + System.IO.Path.DirectorySeparatorChar + "InterfaceLayout.cfg";
                if (!File.Exists(lay))
                {
                    return;
                }
                XmlLayoutSerializer layoutSerializer = new XmlLayoutSerializer(this.DockManager);
                // The callback is raised for each pane content read from the file.
                layoutSerializer.LayoutSerializationCallback += LayoutSerializer_LayoutSerializationCallback;

                using (System.IO.StreamReader reader = new System.IO.StreamReader(lay))
                {
                    layoutSerializer.Deserialize(reader);
                }
            }
            catch (Exception e1)
            {
                // An unreadable file only leaves the panes closed; the start goes on.
                ((App)Application.Current).Error("Layout loading problem: " + e1.Message);
            }
        }

        /// <summary>
        /// Each pane that was visible is shown again through its own setter or show method, which
        /// creates its content.
        /// </summary>
        private void LayoutSerializer_LayoutSerializationCallback(object sender, LayoutSerializationCallbackEventArgs e)
        {
            SynopticViewModel svm = (this.DataContext as SynopticViewModel);
            // Hidden panes get no action and are left as the deserializer restores them.
            if (!e.Model.IsVisible)
            {
                return;
            }
            // A ContentId not listed here gets no action.
            switch (e.Model.ContentId)
            {
                case "Summary": svm.SummaryViewVisible = true; break;
                case "Properties": svm.PropertiesViewVisible = true; break;
                case "outWindowView": svm.OutWindowShow(); break;
                case "commMsgListView": svm.UICommLogOpen(); break;
                case "cameraPresetView": svm.CameraPresetViewShow(); break;
                case "AddObject": svm.AddObjectShow(); break;
            }
        }

    }
}
