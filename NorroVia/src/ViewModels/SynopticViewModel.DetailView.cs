/*
 * Opens and manages the detail views of synoptic diagram objects, and handles the commands for
 * comparing an object's state, assigning groups, editing algorithm membership and copying
 * selections. DetailViewOpen branches on the object's detail mode: a detail window that hosts the
 * object's control beside an equalizer column, inline expansion that shifts the other objects by
 * the change in height, or a bare window configured from view model properties. The difference
 * command either reads the stored model or queues three controller commands, whose replies arrive
 * through EqDiffExtendedStatus and ReadEqDesc; ReadEqDesc then opens a retrieved-status window
 * through DetailViewOpenRetrieved, which moves the work onto the UI thread. The view model's
 * DetailView reference decides between activating an open window and creating a new one. Selection
 * copy refuses any selection that includes only part of an algorithm's objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Automation.Peers;
using System.Windows.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using NorroVia.Models;
using NorroVia.Views;
using NorroVia.Utils;
using System.Xml.Serialization;


namespace NorroVia.ViewModels
{
    public partial class SynopticViewModel : ViewModelBase
    {
        #region detail commands

        /// <summary>
        /// Routed command handler whose parameter must be the diagram UserControl; any other
        /// parameter is ignored without effect.
        /// </summary>
        public void OpenDetailCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            UserControl elem = e.Parameter as UserControl;

            if (elem != null)
            {
                DetailViewOpen(elem);
            }
        }
        /// <summary>
        /// The control's Tag must hold its SynopticObjectViewModel, and controls without one are
        /// ignored. The control is passed on because expand mode measures its rendered height.
        /// </summary>
        public void DetailViewOpen(UserControl obj)
        {
            SynopticObjectViewModel sovm = obj.Tag as SynopticObjectViewModel;

            if (sovm == null)
            {
                return;
            }

            DetailViewOpen(sovm, obj);
        }
        /// <summary>
        /// Each detail mode opens the view differently: a detail window with an equalizer column
        /// (also ALL), inline expansion on the diagram, or a bare window sized by the view model
        /// (also Dimmer).
        /// </summary>
        public void DetailViewOpen(SynopticObjectViewModel sovm, UserControl obj = null)
        {
            // app is used only by the standalone branch, to set the window icon.
            App app = Application.Current as App;

            switch (sovm.detailMode)
            {
                case SynopticObjectViewModel.EDetailMode.ModeDefault:
                case SynopticObjectViewModel.EDetailMode.ALL:
                    // A non-null DetailView means this object already has an open window.
                    // Activating that window, rather than building another, keeps one detail
                    // window per view model.
                    if (sovm.DetailView != null)
                    { sovm.DetailView.Activate();
                    }
                    else
                    {
                        // DetailViewType picks the control shown inside the window, and
                        // DefaultDetailView is the fallback when the view model names none.
                        Type vtype = sovm.DetailViewType;

                        if (vtype == null) vtype = typeof(DefaultDetailView);

                        // CreateInstance needs a public parameterless constructor on the type, and
                        // the cast throws if the type is not a UserControl.
                        UserControl view = (UserControl)Activator.CreateInstance(vtype);

                        ObjectDetailView vista = new ObjectDetailView();

                        vista.DataContext = sovm;
                        vista.Owner = Application.Current.MainWindow;


                        // Only when the window's content is a Grid is the control placed in column
                        // 0 and the equalizer view inserted. Otherwise the control is created but
                        // never added to the window.
                        Grid orig = vista.Content as Grid;
                        if (orig != null)
                        {
                            Grid.SetColumn(view, 0);    // mandatory to specify column if grid has more columns
                            orig.Children.Add(view);

                            view.VerticalAlignment = System.Windows.VerticalAlignment.Top;

                            vista.InsertEqViewIntoObjDetailView(sovm);
                        }

                        // The button is searched for by the name ExpandButton inside the created
                        // control. A control without that element gets no equalizer toggle.
                        var elem = Utils.LogicalTreeFunctions.UserControlFindElement(view, "ExpandButton");

                        if (elem != null)
                        {
                            var childButton = elem as Button;

                            if (childButton != null)
                            {
                                // The button's Tag holds the window so that btn_Click can reach
                                // its grid. The binding has no source, so it reads NotGrouped from
                                // the inherited DataContext, which is the view model. The ">>"
                                // label is the one btn_Click sets while the equalizer is hidden.
                                childButton.Click += new RoutedEventHandler(btn_Click);
                                childButton.Tag = vista;

                                Binding bind = new Binding();

                                bind.Path = new PropertyPath("NotGrouped");
                                bind.Mode = BindingMode.OneWay;

                                childButton.SetBinding(Button.IsEnabledProperty, bind);

                                childButton.Content = ">>";
                            }
                        }

                            // CommStatusFault is a nullable bool, so verbose status 1 is requested
                            // only when it is explicitly false. Both true and null skip the
                            // request.
                            if (sovm.CommStatusFault != true && sovm.CommStatusFault != null)
                            {
                                sovm.GetVerboseStatus(1);
                            }

                        // DetailView is stored before Show, so any later open of this object takes
                        // the Activate branch.
                        sovm.DetailView = vista;
                        vista.DataContext = sovm;

                        vista.Show();

                        sovm.InitDetailView();
                    }
                    break;

                case SynopticObjectViewModel.EDetailMode.ModeExpand:
                    {
                        // Expand mode resizes the diagram control itself. With no control there is
                        // nothing to measure, so the method returns here and skips
                        // MatchOfflineEnd.
                        if (obj == null) return;

                        // UpdateLayout forces a synchronous measure, so ActualHeight reflects the
                        // new visibility; without it the difference would read as 0. For example,
                        // if a control 40 high grows to 160 when expanded, RecursePosition
                        // receives +120, and collapsing it again passes -120.
                        if (sovm.ExpansionVisibility == Visibility.Collapsed)
                        {
                            double previous = obj.ActualHeight;
                            sovm.ExpansionVisibility = Visibility.Visible;

                            // refresh layout
                            obj.UpdateLayout();

                            double current = obj.ActualHeight;

                            // adjust "open positions" with difference in height
                            sovm.RecursePosition(current - previous);

                                if (sovm.CommStatusFault != true && sovm.CommStatusFault != null)
                                {
                                    // Expanding requests verbose status 1, and collapsing (below)
                                    // requests 0, under the same CommStatusFault rule as the
                                    // window branch.
                                    sovm.GetVerboseStatus(1);
                                }
                        }
                        else
                        {
                            double previous = obj.ActualHeight;
                            sovm.ExpansionVisibility = Visibility.Collapsed;

                            // refresh layout
                            obj.UpdateLayout();

                            double current = obj.ActualHeight;

                            // adjust "open positions" with difference in height
                            sovm.RecursePosition(current - previous);

                                if (sovm.CommStatusFault != true && sovm.CommStatusFault != null)
                                {
                                    sovm.GetVerboseStatus(0);
                                }
                        }
                        break;
                    }
                case SynopticObjectViewModel.EDetailMode.ModeStandAlone:
                case SynopticObjectViewModel.EDetailMode.Dimmer:
                    if (sovm.DetailView != null)
                    { sovm.DetailView.Activate();
                    }
                    else
                    {
                        Type vtype = sovm.DetailViewType;

                        if (vtype == null) vtype = typeof(DefaultDetailView);

                        // The wait cursor covers the construction of the control and is cleared
                        // before the window appears.
                        Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                        UserControl view = (UserControl)Activator.CreateInstance(vtype);

                        Window window = new Window();

                        window.Icon = app.svm.AppIconByVersion();

                        window.Owner = Application.Current.MainWindow;
                        window.Content = view;

                        view.DataContext = sovm;

                        // Only these bare windows get the Closing and Closed handlers: Closing
                        // reactivates the owner, and Closed sends modality off and clears
                        // DetailView.
                        window.Closing += new System.ComponentModel.CancelEventHandler(odv_Closing);
                        window.Closed += new EventHandler(odv_Closed);

                        Mouse.OverrideCursor = null;

                            if( sovm.CommStatusFault != true && sovm.CommStatusFault != null)
                        {
                            sovm.GetVerboseStatus(1);
                        }

                        sovm.DetailView = window;
                        window.DataContext = sovm;

                        // Sizing, chrome, resize mode and start position all come from the view
                        // model, so each object decides how its bare window looks.
                        window.SizeToContent = sovm.DetailWindowSizeToContent;
                        window.WindowStyle = sovm.DetailWindowStyle;
                        window.ResizeMode = sovm.DetailWindowResizeMode;
                        window.WindowStartupLocation = sovm.DetailWindowStartupLocation;

                        window.Title = sovm.DetailWindowTitle;

                        // Only an empty title is replaced, by a binding to StringID on the view
                        // model, so the title follows later changes to that value.
                        if (window.Title == "")
                        {
                            Binding bind = new Binding();

                            bind.Path = new PropertyPath("StringID");
                            bind.Source = sovm;

                            window.SetBinding(Window.TitleProperty, bind);
                        }

                        // Setting Visibility to Visible shows the window non-modally, in the same
                        // way as Show.
                        window.Visibility = Visibility.Visible;

                        // The window takes the hosted control's size limits as its own.
                        window.MaxHeight = view.MaxHeight;
                        window.MaxWidth = view.MaxWidth;

                        sovm.InitDetailView();
                    }
                    break;
            }

            // Runs after every branch, including the ones that only activate an existing window.
            // The expand case without a control is the one exception, because it returns before
            // this point.
            MatchOfflineEnd();

        }

        /// <summary>
        /// Reactivating the owner while the window is closing hands focus back to the main window.
        /// </summary>
        void odv_Closing(object sender, EventArgs e)
        {
            var myWindow = (Window)sender;

            Window owner = myWindow.Owner;

            owner.Activate();

        }
        /// <summary>
        /// Queues a VerboseStatus command that sets DetailModality to Off on the object's
        /// controller, then clears DetailView so the next open builds a new window. If no
        /// controller is found, only the reference is cleared.
        /// </summary>
        void odv_Closed(object sender, EventArgs e)
        {
            Window ow = sender as Window;

            if (ow != null)
            {

                SynopticObjectViewModel svm = ow.DataContext as SynopticObjectViewModel;

                if (svm != null)
                {
                    var app = Application.Current;

                    ControllerViewModel ctrl = svm.GetController();
                    if (ctrl != null)
                    {
                        ctrl.CommandQueue.Enqueue(new CommandModel(svm.Line, svm.ID, (byte)AlgoEntryModel.EIndex.VerboseStatus, (ushort)VerboseStatusModel.EIndex.DetailModality, new byte[] { (byte)VerboseStatusModel.EDetailModality.Off }));
                    }

                    svm.DetailView = null;
                }
            }
        }

        /// <summary>
        /// Toggles the equalizer column of the ObjectDetailView stored in the button's Tag. Hiding
        /// the column sets its width to 0 and lets the window shrink to its content. Showing it
        /// restores an 800-wide column, switches to manual sizing at width 1000, and keeps the
        /// height at no less than 600.
        /// </summary>
        public void btn_Click(object sender, RoutedEventArgs e)
        {
            ObjectDetailView vista = (sender as Button).Tag as ObjectDetailView;
            Grid grd = vista.Content as Grid;

            object obj = grd.FindName("EqualizerPlaceHolder");

            if (obj != null)
            {
                Decorator frame = obj as Decorator;

                if (frame != null)
                {
                    if (frame.Visibility == Visibility.Visible)
                    {
                        // Hidden rather than Collapsed keeps the placeholder in the layout.
                        frame.Visibility = Visibility.Hidden;        // leave place for the button
                        grd.ColumnDefinitions[1].Width = new GridLength(0);            // discard equalizer colum
                        vista.SizeToContent = SizeToContent.WidthAndHeight;

                        (sender as Button).Content = ">>";
                    }
                    else
                    {
                        // The height is captured before the sizing changes, so Math.Max never
                        // shrinks the window: a height of 450 becomes 600, and a height of 700
                        // stays 700.
                        double h = vista.Height;

                        frame.Visibility = Visibility.Visible;            
                        
                        
                        
                        if( grd != null)
                        grd.ColumnDefinitions[1].Width = new GridLength(800);           // restore equalizer colum
                        vista.SizeToContent = SizeToContent.Manual;
                        vista.Height = Math.Max(h,600);
                        vista.Width = 1000;
                        vista.FirstResize = true;

                        (sender as Button).Content = "<<";
                    }
                }
            }

        }
        #endregion

        #region ShowDifferencies
        /// <summary>
        /// Handler for comparing an object's state. While connected, it queues three commands:
        /// verbose status on, a status read answered by EqDiffExtendedStatus, and an equalizer
        /// filter read answered by ReadEqDesc. While offline, it opens a window built from the
        /// registered model instead.
        /// </summary>
        void ShowDifferenciesCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            UserControl element = e.Parameter as UserControl;

            if (element != null)
            {
                // A DataContext that is not a SynopticObjectViewModel makes this cast throw, and a
                // null one throws the explicit exception below.
                SynopticObjectViewModel svm = (SynopticObjectViewModel)element.DataContext;

                if( svm == null )
                {
                    throw( new Exception("null object in show differencies"));
                }

                // Objects on RS232 connections are left alone, and no command is queued for them.
                if (svm.GetController().ConnectionKind == SubnetModel.EConnectionKind.CON_RS232)
                    return;

                if (((App)Application.Current).svm.IsConnected)
                {
                    ((App)Application.Current).Log.Log("retrieving online status from obj " + svm.ObjectModel.GetByProjectCoordinate(), KindStringPair.EKind.INFO);
                    CommandModel command = new CommandModel(svm.Line, svm.ID, (byte)AlgoEntryModel.EIndex.VerboseStatus, (ushort)VerboseStatusModel.EIndex.DetailModality, new byte[1] { (byte)1 }, 4, 0, 3, 1000, true, "set verbose status 1", null, svm.ObjectModel.Identity.Description);
                    svm.GetController().CommandQueue.Enqueue(command);

                    CommandModel command2 = new CommandModel(svm.Line, svm.ID, 0, (ushort)ApplicationModel.CMD_GET_STATUS, null, 4, 0, 3, 1000, true, "get status", null, svm.ObjectModel.Identity.Description);
                    // The error count is reset before the status read is queued, so the retries in
                    // EqDiffExtendedStatus start again from zero.
                    svm.ObjectModel.ExtendedStatusErrorCount = 0;
                    command2.UserFunc = EqDiffExtendedStatus;
                    svm.GetController().CommandQueue.Enqueue(command2);

                    CommandModel command1 = new CommandModel();
                    command1.Embed(svm.Line, svm.ID, 1, PlusParApplicationProtocolModel.GenericIndexModel.EqParFilterVerbose, new byte[1], 20, 0, 3, 1600, true, "get eq filter", null, svm.ObjectModel.Identity.Description);
                    // Setting TargetModel hands ReadEqDesc this object's model as its target
                    // argument, so the reply's address bytes are not needed to find it.
                    command1.UserFunc = ReadEqDesc;
                    command1.TargetModel = svm.ObjectModel;
                    svm.GetController().CommandQueue.Enqueue(command1);

                    // The wait cursor stays in place until ReadEqDesc clears it through the
                    // dispatcher on an OK equalizer reply.
                    Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                }
                else
                {
                    ((App)Application.Current).Log.Log("retrieving offline status from obj " + svm.ObjectModel.GetByProjectCoordinate() + "(read at startup)", KindStringPair.EKind.INFO);

                    // This is the same lookup used by ShowDifferenciesCommandCanExecute, which
                    // disables the command when it returns null.
                    SynopticObjectModel som = SynopticDataSource.GetModel(svm.ID, svm.Line, svm.ControllerID, true);

                    SynopticObjectViewModel rsvm = som.ViewModelCreate(null);


                    // The equalizer is unpacked from the stored model, and RWflag is cleared on
                    // this copy before the window opens. Passing false selects the "registered
                    // object" title and the log notice.
                    rsvm.GetEqUnpack();
                    rsvm.RWflag = false;

                    DetailViewOpenRetrieved(rsvm, false);


                }


            }

        }
        /// <summary>
        /// The command is enabled only when the parameter is a UserControl whose model is found by
        /// the lookup and whose Identity.EqDescr is true.
        /// </summary>
        void ShowDifferenciesCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            UserControl element = e.Parameter as UserControl;

            if (element != null)
            {
                SynopticObjectViewModel svm = (SynopticObjectViewModel)element.DataContext;       // can't find the start time of retrieved objects

                SynopticObjectModel som = SynopticDataSource.GetModel(svm.ID, svm.Line, svm.ControllerID, true);
                if (som == null)
                {
                    e.CanExecute = false;
                }
                else
                {
                    e.CanExecute = som.Identity.EqDescr;
                }
            }
            else
            {
                e.CanExecute = false;
            }
        }
        /// <summary>
        /// Looks for an open window whose DataContext view model IsSameOf the given one.
        /// Application.Windows must be read on the dispatcher thread, so a call from any other
        /// thread re-enters this method there through a synchronous Invoke and returns its result.
        /// </summary>
        bool IsDetailViewOpened(SynopticObjectViewModel sovm)
        {
            if (Application.Current.Dispatcher.CheckAccess() == true)
            {
                bool find = false;

                foreach (Window w in Application.Current.Windows)
                {
                    var det = w.DataContext as SynopticObjectViewModel; // only master/plot view have a datacontext set

                    if (det != null)
                    {
                        if (sovm.IsSameOf(det))
                        {
                            find = true;
                            break;
                        }

                    }

                }
                return find;
            }
            else
            {
                return (bool)Application.Current.Dispatcher.Invoke(new IsOpenedDelegate(IsDetailViewOpened), sovm);
            }

        }
        /// <summary>
        /// Callback for the status-read reply. On RS232 the device id comes from the PDU address
        /// and the line is 0; on other connections the line and id are the first two data bytes.
        /// </summary>
        void EqDiffExtendedStatus(ApplicationModel.EApplicationReply i, PDU receive, ControllerViewModel sender, SynopticObjectModel target)
        {

            byte lin, id;

            if (sender.ConnectionKind == SubnetModel.EConnectionKind.CON_RS232)
            {
                id = receive.address;
                lin = 0;
            }
            else
            {
                id = receive.data[1];
                lin = receive.data[0];
            }

            if (i == ApplicationModel.EApplicationReply.OK)
            {
                byte[] buf = new byte[255];
                byte[] data255 = new byte[255];
                // RS232 payloads are copied whole from offset 0 (255 bytes). Other payloads skip a
                // 5-byte header, and 250 bytes are copied.
                if (sender.ConnectionKind == SubnetModel.EConnectionKind.CON_RS232)
                {
                    Array.Copy(receive.data, 0, data255, 0, 255);
                }
                else
                {
                    Array.Copy(receive.data, 5, data255, 0, 250);
                }


                int start = 0;

                // Leading bytes with bit 0x80 set are skipped, and buf receives the rest starting
                // at the first byte with that bit clear. For example, data255 starting {0x85,
                // 0x81, 0x01} gives start 2, so buf[0] is 0x01 and case 1 runs. If all 250 bytes
                // have the bit set, start is 250, nothing is copied, buf[0] stays 0, and the
                // default branch runs.
                for (start = 0; start < 250; start++)
                {
                    if (((data255[start]) & 0x80) != 0x80)
                    {
                        break;
                    }
                }

                Array.Copy(data255, start, buf, 0, 250 - start);

                SynopticObjectModel target1 = SynopticDataSource.GetModel(id, lin, sender.ID, true);

                if (target1 == null)
                {
                    throw (new Exception("null object in retrieve EqDifExtendedStatus"));
                }

                // Once the retry count has reached the limit, the failure is logged and shown and
                // ForceError is set. The switch still runs afterwards, but the default branch
                // queues no further retries at that count.
                if (target1.ExtendedStatusErrorCount == EXTENDED_STATUS_MAX_ERRORS)
                {
                    ((App)Application.Current).Log.Log("(eqdif) retrieve: cannot read extended status " + target1.GetStringId(), KindStringPair.EKind.DEBUG);
                    var result = MessageBox.Show("(eqdif) retrieve: cannot read extended status " + target1.GetStringId(), ((App)App.Current).svm.AppNameByVersion(), MessageBoxButton.OK, MessageBoxImage.Stop);

                    target1.ForceError = true;
                }

                switch (buf[0])
                {
                    // A buf[0] of 1 means the status is usable, and it is loaded into a fresh view
                    // model. If the diagram object is currently expanded inline, nothing more
                    // happens. Otherwise, when no window shows this object, a DetailModality
                    // command is queued (Off on non-RS232 connections).
                    case 1:
                        //
                        // fill up the view model
                        SynopticObjectViewModel vmodel = target1.ViewModelCreate(null);

                        vmodel.SetStatus(buf);

                        SynopticObjectViewModel svmToCheck;
                        svmToCheck = ((App)Application.Current).svm.GetObjectById(id, lin, sender.ID); // initial element in synoptic, it's in expanded mode, the extended status mat be useless

                        if (svmToCheck != null)
                        {
                            if (svmToCheck.detailMode == SynopticObjectViewModel.EDetailMode.ModeExpand && svmToCheck.ExpansionVisibility == Visibility.Visible)
                            {
                                break;
                            }
                        }

                        bool find = IsDetailViewOpened(vmodel);

                        if (!find)
                        {
                            CommandModel command;

                            if (sender.ConnectionKind == SubnetModel.EConnectionKind.CON_RS232)
                            {
                                command = new CommandModel((ushort)VerboseStatusModel.EIndex.DetailModality, lin, id, (byte)1, 0, 0, 0, 0);
                            }
                            else
                            {
                                command = new CommandModel(lin, id, (byte)AlgoEntryModel.EIndex.VerboseStatus, (ushort)VerboseStatusModel.EIndex.DetailModality, new byte[1] { (byte)VerboseStatusModel.EDetailModality.Off });
                            }


                            sender.CommandQueue.Enqueue(command);
                        }
                        break;

                    // Any other leading byte counts as a failed read: the status is requested
                    // again with this same method as its callback, and the count goes up until it
                    // reaches EXTENDED_STATUS_MAX_ERRORS.
                    default:
                        if (target1.ExtendedStatusErrorCount < EXTENDED_STATUS_MAX_ERRORS)
                        {
                            ((App)Application.Current).Log.Log("extended status fault, read again", KindStringPair.EKind.DEBUG);
                            target1.ExtendedStatusErrorCount++;

                            // ask for status again
                            CommandModel fcommand;

                            if (sender.ConnectionKind == SubnetModel.EConnectionKind.CON_RS232)
                            {
                                fcommand = new CommandModel((ushort)ApplicationModel.CMD_GET_STATUS, lin, id, 0, 0, 0, 0, 0);
                            }
                            else
                            {
                                fcommand = new CommandModel(lin, id, 0, (ushort)ApplicationModel.CMD_GET_STATUS, null, 4, 0, 3, 1000, true);
                            }
                            fcommand.UserFunc = new CommandModel.UserSessionDelegate(EqDiffExtendedStatus);

                            sender.CommandQueue.Enqueue(fcommand);
                        }
                        break;
                }

            }
            else
            {
                // Any non-OK reply is reported as a timeout, and no retry is queued.
                SynopticObjectModel target2 = SynopticDataSource.GetModel(id, lin, sender.ID, true);

                if (target2 == null)
                {
                    throw (new Exception("null object in retrieve: eqDiffExtendedStatus (timeout)"));
                }
                var result = MessageBox.Show("(eqdif) retrieve: timeout reading extended status " + target2.GetStringId(), ((App)App.Current).svm.AppNameByVersion(), MessageBoxButton.OK, MessageBoxImage.Stop);
            }
        }

        /// <summary>
        /// Callback for the equalizer filter read, and it acts only on an OK reply. It builds an
        /// 8-by-8 EqualizerModel from the reply data at the target's sampling frequency. If
        /// Validate fails, a new 8-by-8 model replaces it, which the log calls flat. Any warning
        /// text from Validate is logged even when validation passes. It then opens the retrieved
        /// window from a fresh view model with RWflag cleared.
        /// </summary>
        void ReadEqDesc(ApplicationModel.EApplicationReply i, PDU receive, ControllerViewModel sender, SynopticObjectModel target)
        {
            if (i == ApplicationModel.EApplicationReply.OK)
            {
                byte lin = receive.data[1];
                byte id = receive.data[0];

                SynopticObjectModel target1 = target;

                if (target1 != null)
                {
                    target1.Equalizer = new EqualizerModel(8, 8);

                    target1.Equalizer.FromBuffer(receive.data, target1.SamplingFreq);

                    string str = "";

                    if (target1.Equalizer.Validate(ref str) == false)
                    {
                        target1.Equalizer = new EqualizerModel(8, 8);
                        var logrecord = "Object " + target1.GetByProjectCoordinate() + ": error reading equalizer from device, reverting to flat";
                        ((App)Application.Current).Log.Log(logrecord, KindStringPair.EKind.DEBUG);
                    }

                    if (str.Length > 0)
                    {
                        var logrecord = "Object " + target1.GetByProjectCoordinate() + ":" + str;
                        ((App)Application.Current).Log.Log(logrecord, KindStringPair.EKind.WARNING);
                    }

                    SynopticObjectViewModel sov = target1.ViewModelCreate(null);

                    sov.GetEqUnpack();
                    sov.RWflag = false;

                    DetailViewOpenRetrieved(sov, true);
                }
                else
                {
                    throw (new Exception("null obj in ReadEqDesc, obj retrieve"));
                }

                // The cursor reset is posted to the dispatcher, so it runs on the UI thread
                // whichever thread delivers the reply.
                Application.Current.Dispatcher.BeginInvoke(new Action(() => Mouse.OverrideCursor = null));
            }
        }

        /// <summary>
        /// On the UI thread the window opens at once. From any other thread the work is posted with
        /// BeginInvoke, and this call returns without waiting for it.
        /// </summary>
        public void DetailViewOpenRetrieved(SynopticObjectViewModel sovm, bool fromOnline)
        {
            if (Application.Current.Dispatcher.CheckAccess() == true)
            {

                UIDetailViewOpenRetrieved(sovm, fromOnline);
            }
            else
            {
                Application.Current.Dispatcher.BeginInvoke(new Action<SynopticObjectViewModel,bool>(UIDetailViewOpenRetrieved), sovm, fromOnline);
            }
        }


        /// <summary>
        /// Builds the same kind of detail window as the default mode, but with the equalizer column
        /// forced open at 800 and a title that names the data source. It also sets
        /// dontAskForCompactStatus, and it leaves out the expand button, the verbose status request
        /// and InitDetailView.
        /// </summary>
        public void UIDetailViewOpenRetrieved(SynopticObjectViewModel sovm, bool fromOnline)
        {

            if (sovm.DetailView != null)
            {
                sovm.DetailView.Activate();
                return ;
            }

                Type vtype = sovm.DetailViewType;

                if (vtype == null) vtype = typeof(DefaultDetailView);

                UserControl view1 = (UserControl)Activator.CreateInstance(vtype);

                ObjectDetailView view = new ObjectDetailView();

                view.DataContext = sovm;
                view.Owner = Application.Current.MainWindow;

                Grid orig = view.Content as Grid;
                if (fromOnline == true)
                {
                    // fromOnline is true only for windows opened from ReadEqDesc; the offline path
                    // passes false and also logs that the stored status may be out of date.
                    view.Title = sovm.StringID + " - Retrieved Status";
                }
                else
                {
                    view.Title = sovm.StringID + " - Status from registered object (see info)";
                    ((App)Application.Current).Log.Log("This is the object status when it has been registered. It may have been modified. Go online if you want to be sure the status is up to date.", KindStringPair.EKind.INFO);
                }

                if (orig != null)
                {
                    Grid.SetColumn(view1, 0);    // mandatory to specify column if grid has more columns
                    orig.Children.Add(view1);

                    view1.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                    view.InsertEqViewIntoObjDetailView(sovm);
                }
                object elem;
                elem = orig.FindName("EqualizerPlaceHolder");
                if (elem != null)
                {
                    Decorator frame = elem as Decorator;
                    if (frame != null)
                    {
                        frame.Visibility = Visibility.Visible;

                        if (orig != null)
                            orig.ColumnDefinitions[1].Width = new GridLength(800);           // restore equalizer colum
                        view.FirstResize = true;
                    }
                }

                // Storing DetailView lets a later call for this same view model activate the
                // window instead of creating another.
                sovm.DetailView = view;
                view.DataContext = sovm;
                view.dontAskForCompactStatus = true;
                view.Show();

        }
        #endregion

        #region OpenDetailView
        /// <summary>
        /// The command parameter here is the view model itself, not its control.
        /// </summary>
        void OpenGroupDetailCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var sender1 = e.Parameter as SynopticObjectViewModel;

            if (sender1 != null)
            {
                sender1.GroupDetailViewOpen();
            }
        }
        /// <summary>
        /// Enabled only for a view model whose Group is not 0; elsewhere in this class, Group 0 is
        /// treated as having no group.
        /// </summary>
        void OpenGroupDetailCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var selected = e.Parameter as SynopticObjectViewModel;

            if (selected != null)
            {
                e.CanExecute = true;

                if (selected.Group == 0)
                {
                    e.CanExecute = false;
                }
            }
            else
            {
                e.CanExecute = false;
            }
        }

        #endregion OpenDetailView

        #region Group
        /// <summary>
        /// Gives every selected object the chosen group's number; a parameter of any other type
        /// leaves the selection unchanged.
        /// </summary>
        void ChooseGroupCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var objectGroup = e.Parameter as SynopticObjectGroup;

            if (objectGroup != null)
            {
                foreach (var o in Selection)
                {
                    o.Group = objectGroup.Group;
                }
            }

        }
        /// <summary>
        /// Disabled as soon as any selected object has GroupEnable false; an empty selection leaves
        /// the command enabled.
        /// </summary>
        void ChooseGroupCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            foreach (var o in Selection)
            {
                if (o.GroupEnable == false)
                {
                    e.CanExecute = false;
                    return;
                }
            }

            e.CanExecute = true;

        }
        #endregion

        #region Algorithm
        void AlgoNewCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // The parameter must be a boxed EAlgoKind, and the unboxing cast throws for anything
            // else. The same rule holds in the CanExecute handler below.
            var kind = (AlgorithmDataSource.EAlgoKind)e.Parameter;
            AlgoNew(kind);
        }

        void AlgoNewCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var kind = (AlgorithmDataSource.EAlgoKind)e.Parameter;
            e.CanExecute = CheckAlgoFilter(kind);
        }

        void AlgoAddToCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var algo = e.Parameter as AlgorithmViewModel;
            AlgoAddTo(algo);
        }
        /// <summary>
        /// Removes each selected object from the algorithm passed as the parameter.
        /// </summary>
        void AlgoRemoveFromCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var algo = e.Parameter as AlgorithmViewModel;

            foreach (SynopticObjectViewModel o in Selection)
            {
                algo.ObjDel(o, true);
            }


        }
        #endregion

        #region SelectionCopy
        /// <summary>
        /// Enabled whenever Selection exists, even if it is empty.
        /// </summary>
        void SelectionCopyCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (Selection == null)    
            {
                e.CanExecute = false;
            }
            else
            {
                e.CanExecute = true;
            }

        }
        /// <summary>
        /// Copies the selection only if every algorithm is either fully selected or not selected at
        /// all. The first object decides which check applies. For an algorithm over A, B and C, the
        /// selections {A,B,C} and {} pass, while {A,B} and {B} show the message and stop. Stopping
        /// leaves both copy lists cleared.
        /// </summary>
        void SelectionCopyExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Group g is counted at index g-1, so valid groups run from 1 to TOT_GROUPS-1, and 0
            // means the object has no group.
            int[] group = new int[ApplicationModel.TOT_GROUPS - 1];

            if (SelectionCopy == null)
                SelectionCopy = new List<SynopticObjectViewModel>();
            else
                SelectionCopy.Clear();

            if (AlgoCopyList == null)
                AlgoCopyList = new List<AlgorithmModel>();
            else
                AlgoCopyList.Clear();

            foreach (var algo in AlgorithmDataSource.AlgoModelList)
            {
                bool full = true;

                if (Selection.Contains(GetObjectByUniqueId(algo.ObjList[0].UniqueId)) == true)
                {
                    for (int i = 1; i < algo.ObjList.Count; i++)
                    {
                        if (Selection.Contains(GetObjectByUniqueId(algo.ObjList[i].UniqueId)) == false)
                        {
                            full = false;
                            // Setting i to Count ends the inner loop at the first mismatch.
                            i = algo.ObjList.Count;
                        }
                    }
                    if (full == true)
                    {
                        AlgoCopyList.Add(algo);
                    }
                    else
                    {
                        MessageBox.Show("Some algorithm elements not selected", ((App)Application.Current).svm.AppNameByVersion(), MessageBoxButton.OK, MessageBoxImage.Stop);
                        return;
                    }
                }
                else
                {
                    for (int i = 1; i < algo.ObjList.Count; i++)
                    {
                        if (Selection.Contains(GetObjectByUniqueId(algo.ObjList[i].UniqueId)) == true)
                        {
                            full = false;
                            i = algo.ObjList.Count;
                        }
                    }
                    if (full == false)
                    {
                        MessageBox.Show("Some algorithm elements not selected", ((App)Application.Current).svm.AppNameByVersion(), MessageBoxButton.OK, MessageBoxImage.Stop);
                        return;
                    }
                }
            }

            foreach (SynopticObjectViewModel ob in Selection)
            {
                SelectionCopy.Add(ob);

                if (ob.Group != 0)
                {
                    group[ob.Group - 1]++;
                }

            }

            // GroupSizeArrayFill runs only when at least one selected object belongs to a group;
            // the counts themselves are used only for this test.
            if (group.Sum() != 0)
            {
                GroupSizeArrayFill();
            }
        }
        /// <summary>
        /// Paste is enabled only after a copy has stored at least one object.
        /// </summary>
        void SelectionPasteCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (SelectionCopy == null || SelectionCopy.Count == 0)
            {
                e.CanExecute = false;
            }
            else
            {
                e.CanExecute = true;
            }

        }
        #endregion

    }
}
