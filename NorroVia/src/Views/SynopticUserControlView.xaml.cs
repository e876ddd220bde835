using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using NorroVia.Models;
using NorroVia.Utils;
using NorroVia.ViewModels;

namespace NorroVia.Views
{
    /// <summary>
    /// The synoptic canvas: one view per object of the SynopticViewModel (the plug-in's view, or
    /// LowResDeviceView when there is none or the zoom is low with RenderOptimize), placed at the
    /// object's X and Y. The canvas is scaled by Zoom and moved by ViewPoint. A click selects, a
    /// drag moves the selection (snapped to the grid), a drag on the background selects by a
    /// rectangle, or pans or zooms as EditStatus says; the wheel zooms.
    /// </summary>
    public partial class SynopticUserControlView : UserControl
    {
        #region Fields
        const double GAP = 5;
        const double FIT_MARGIN = 20;
        const double LOW_RES_ZOOM = 0.5;

        enum EDrag { NONE, OBJECTS, PAN, BAND }

        SynopticViewModel svm;
        Dictionary<SynopticObjectViewModel, UserControl> views = new Dictionary<SynopticObjectViewModel, UserControl>();
        bool lowRes;

        EDrag drag;
        Point dragStart;
        Point viewPointStart;
        SynopticObjectViewModel dragObject;
        bool dragObjectWasSelected;
        /// <summary>A control in the tile took the press: the click and the selection are its own.</summary>
        bool innerPress;
        bool moved;
        Dictionary<SynopticObjectViewModel, Point> startPos = new Dictionary<SynopticObjectViewModel, Point>();
        List<SynopticObjectViewModel> bandBase = new List<SynopticObjectViewModel>();

        /// <summary>
        /// Edit mode to return to when the space bar (held for panning) is released.
        /// </summary>
        SynopticViewModel.EEditStatus? spaceStatus;
        #endregion

        public SynopticUserControlView()
        {
            InitializeComponent();
            DataContextChanged += SynopticUserControlView_DataContextChanged;
        }

        static Options2Model Options
        {
            get { return ((App)Application.Current).Options2; }
        }

        void SynopticUserControlView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (svm != null)
            {
                svm.SynopticObjects.CollectionChanged -= SynopticObjects_CollectionChanged;
                svm.PropertyChanged -= svm_PropertyChanged;
                foreach (SynopticObjectViewModel sovm in views.Keys.ToList())
                    RemoveView(sovm);
            }
            svm = DataContext as SynopticViewModel;
            if (svm == null)
                return;
            svm.SynopticObjects.CollectionChanged += SynopticObjects_CollectionChanged;
            svm.PropertyChanged += svm_PropertyChanged;
            // Copy, paste, properties and the other object commands raised from the objects'
            // context menus bubble up to this control.
            svm.CommandBindingsUpdate(this);
            CreateBinding();
            lowRes = IsLowRes();
            foreach (SynopticObjectViewModel sovm in svm.SynopticObjects)
                AddView(sovm);
            SnapGridDraw();
            if (Options.RenderCacheEnabled)
                BitmapCacheEnable();
        }

        /// <summary>
        /// Binds the canvas transform to Zoom and ViewPoint.
        /// </summary>
        public void CreateBinding()
        {
            if (svm == null)
                return;
            BindingOperations.SetBinding(m_scale, ScaleTransform.ScaleXProperty, new Binding("Zoom") { Source = svm });
            BindingOperations.SetBinding(m_scale, ScaleTransform.ScaleYProperty, new Binding("Zoom") { Source = svm });
            BindingOperations.SetBinding(m_translate, TranslateTransform.XProperty, new Binding("ViewPoint.X") { Source = svm });
            BindingOperations.SetBinding(m_translate, TranslateTransform.YProperty, new Binding("ViewPoint.Y") { Source = svm });
        }

        void svm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only these two concern the canvas; the controller thread raises many others.
            if (e.PropertyName != "Zoom" && e.PropertyName != "RequestMenu")
                return;
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => svm_PropertyChanged(sender, e)));
                return;
            }
            if (e.PropertyName == "Zoom" && IsLowRes() != lowRes)
                SwitchAllObjects();
            // A camera preset recalled sets the view point unannounced and raises only "Zoom".
            if (e.PropertyName == "Zoom")
            {
                BindingOperations.GetBindingExpression(m_translate, TranslateTransform.XProperty).UpdateTarget();
                BindingOperations.GetBindingExpression(m_translate, TranslateTransform.YProperty).UpdateTarget();
            }
            // Menus are rebuilt with the new skin, or with the log entries once enabled.
            if (e.PropertyName == "RequestMenu" && svm.RequestMenu)
                foreach (UserControl uc in views.Values)
                    svm.DBCreateContextMenu(uc, LogMenuVisible());
        }

        void SynopticObjects_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (SynopticObjectViewModel sovm in e.NewItems)
                        AddView(sovm);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (SynopticObjectViewModel sovm in e.OldItems)
                        RemoveView(sovm);
                    break;
                default:
                    foreach (SynopticObjectViewModel sovm in views.Keys.ToList())
                        RemoveView(sovm);
                    foreach (SynopticObjectViewModel sovm in svm.SynopticObjects)
                        AddView(sovm);
                    break;
            }
        }

        #region Object views
        /// <summary>
        /// The log entries of the context menu show once the log menu of the main window is shown.
        /// </summary>
        static bool LogMenuVisible()
        {
            FrameworkElement mi = Application.Current.MainWindow == null ? null : Application.Current.MainWindow.FindName("mi_logMenu") as FrameworkElement;
            return mi != null && mi.Visibility == Visibility.Visible;
        }

        bool IsLowRes()
        {
            return Options.RenderOptimize && svm != null && svm.Zoom < LOW_RES_ZOOM;
        }

        void AddView(SynopticObjectViewModel sovm)
        {
            Type t = (lowRes && sovm.ObjectModel.LowResEnable) ? null : sovm.ObjectModel.ViewType;
            UserControl uc = t != null ? (UserControl)Activator.CreateInstance(t) : new LowResDeviceView();
            uc.DataContext = sovm;
            uc.Tag = sovm;
            sovm.UC = uc;
            sovm.ContainerView = this;
            // The status icons (match, functions, ignore, bypass override, firmware, not synchronised).
            sovm.UserControlCreated(uc);
            uc.SetBinding(Canvas.LeftProperty, new Binding("X") { Source = sovm });
            uc.SetBinding(Canvas.TopProperty, new Binding("Y") { Source = sovm });
            uc.SetBinding(Panel.ZIndexProperty, new Binding("ZOrder") { Source = sovm });
            // A button in the tile marks the press handled: it keeps its click, and a drag still
            // moves the tile.
            uc.AddHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(View_MouseLeftButtonDown), true);
            uc.AddHandler(UIElement.MouseMoveEvent, new MouseEventHandler(View_MouseMove), true);
            uc.AddHandler(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventHandler(View_MouseLeftButtonUp), true);
            uc.MouseRightButtonDown += View_MouseRightButtonDown;
            views[sovm] = uc;
            m_canvas.Children.Add(uc);
            svm.DBCreateContextMenu(uc, LogMenuVisible());
            // Objects created without a position (-1) go to the bottom of their column.
            if (sovm.X < 0 || sovm.Y < 0)
            {
                Point p = NextPos(sovm.ControllerID, sovm.Line, sovm);
                sovm.X = p.X;
                sovm.Y = p.Y;
            }
        }

        void RemoveView(SynopticObjectViewModel sovm)
        {
            UserControl uc;
            if (!views.TryGetValue(sovm, out uc))
                return;
            views.Remove(sovm);
            m_canvas.Children.Remove(uc);
            BindingOperations.ClearAllBindings(uc);
            if (sovm.UC == uc)
                sovm.UC = null;
            if (sovm.ContainerView == this)
                sovm.ContainerView = null;
        }

        /// <summary>
        /// Builds every object's view again, full or low resolution as the zoom now asks.
        /// </summary>
        public void SwitchAllObjects()
        {
            lowRes = IsLowRes();
            foreach (SynopticObjectViewModel sovm in views.Keys.ToList())
            {
                RemoveView(sovm);
                AddView(sovm);
            }
        }

        static Size ViewSize(UserControl uc)
        {
            if (uc.ActualWidth > 0)
                return new Size(uc.ActualWidth, uc.ActualHeight);
            uc.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            return uc.DesiredSize;
        }

        Rect ContentBounds()
        {
            Rect r = Rect.Empty;
            foreach (KeyValuePair<SynopticObjectViewModel, UserControl> kv in views)
                r.Union(new Rect(new Point(kv.Key.X, kv.Key.Y), ViewSize(kv.Value)));
            return r;
        }
        #endregion

        #region Columns and next device
        /// <summary>
        /// The grid the layout snaps to, 0 when snapping is off.
        /// </summary>
        static ushort GridX
        {
            get { return Options.SnapToGrid ? Options.GridX : (ushort)0; }
        }

        static ushort GridY
        {
            get { return Options.SnapToGrid ? Options.GridY : (ushort)0; }
        }

        /// <summary>
        /// The columns of PositionManager: one per controller and line in use, in that order, each
        /// as wide as its widest object.
        /// </summary>
        void PositionsUpdate()
        {
            PositionManager.Reset();
            foreach (KeyValuePair<SynopticObjectViewModel, UserControl> kv in views)
                PositionManager.Update(kv.Key.ControllerID, kv.Key.Line, ViewSize(kv.Value).Width);
        }

        /// <summary>
        /// Where the next object of this controller and line goes: in its column, under the
        /// objects already there, leaving out one object.
        /// </summary>
        Point NextPos(byte controllerId, byte line, SynopticObjectViewModel except)
        {
            PositionsUpdate();
            PositionManager.Update(controllerId, line, 0);
            PositionManager.Sort();
            foreach (KeyValuePair<SynopticObjectViewModel, UserControl> kv in views)
                if (kv.Key != except && kv.Key.ControllerID == controllerId && kv.Key.Line == line)
                    PositionManager.GetHeight(controllerId, line, GAP, ViewSize(kv.Value).Height, GridY);
            return new Point(PositionManager.GetWidth(controllerId, line, GAP, GridX), PositionManager.GetHeight(controllerId, line, GAP, 0, GridY));
        }

        /// <summary>
        /// Shows where the next object added on this controller and line will be placed.
        /// </summary>
        public void UpdateNextDevicePos(byte prevCid, byte prevLine, byte currentControllerID, byte currentLine)
        {
            Point p = NextPos(currentControllerID, currentLine, null);
            Canvas.SetLeft(m_nextDevice, p.X);
            Canvas.SetTop(m_nextDevice, p.Y);
            m_nextDevice.Visibility = Visibility.Visible;
        }

        public void ResetNextDevicePos()
        {
            m_nextDevice.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Puts every object in its column, one under the other in ID order.
        /// </summary>
        public void Rearrange()
        {
            PositionsUpdate();
            PositionManager.Sort();
            foreach (SynopticObjectViewModel sovm in views.Keys.OrderBy(x => x.ID))
            {
                sovm.X = PositionManager.GetWidth(sovm.ControllerID, sovm.Line, GAP, GridX);
                sovm.Y = PositionManager.GetHeight(sovm.ControllerID, sovm.Line, GAP, ViewSize(views[sovm]).Height, GridY);
            }
            svm.Changed = true;
            SnapGridDraw();
        }

        /// <summary>
        /// Draws the snap grid (GridX by GridY) over the objects and a margin, when snapping is on.
        /// </summary>
        public void SnapGridDraw()
        {
            GeometryGroup lines = new GeometryGroup();
            if (Options.SnapToGrid && Options.GridX > 0 && Options.GridY > 0)
            {
                Rect r = ContentBounds();
                double w = Math.Max(2000, (r.IsEmpty ? 0 : r.Right) + 10 * Options.GridX);
                double h = Math.Max(2000, (r.IsEmpty ? 0 : r.Bottom) + 10 * Options.GridY);
                for (double x = 0; x <= w; x += Options.GridX)
                    lines.Children.Add(new LineGeometry(new Point(x, 0), new Point(x, h)));
                for (double y = 0; y <= h; y += Options.GridY)
                    lines.Children.Add(new LineGeometry(new Point(0, y), new Point(w, y)));
            }
            m_gridLines.Data = lines;
        }

        /// <summary>
        /// Shows the button of the matched plus window while some registered device is not in the
        /// system.
        /// </summary>
        public void FireMatchedPlusVisibility()
        {
            bool plus;
            lock (SynopticDataSource.RegisteredObjects)
            {
                plus = SynopticDataSource.RegisteredObjects.Any(x => x.Matched == SynopticObjectModel.EMatchStatus.NOT_MATCHED_PLUS);
            }
            m_matchedPlus.Visibility = plus ? Visibility.Visible : Visibility.Collapsed;
        }
        #endregion

        #region Zoom
        public void ZoomFit()
        {
            Rect r = ContentBounds();
            if (r.IsEmpty)
            {
                svm.Zoom = 1.0;
                svm.ViewPoint = new Point();
                return;
            }
            if (ActualWidth <= 0 || ActualHeight <= 0)
                return;
            r.Inflate(FIT_MARGIN, FIT_MARGIN);
            svm.Zoom = Math.Min(ActualWidth / r.Width, ActualHeight / r.Height);
            svm.ViewPoint = new Point(-r.X * svm.Zoom, -r.Y * svm.Zoom);
        }

        /// <summary>
        /// Fits only when some object is out of view.
        /// </summary>
        public void ZoomFitMin()
        {
            Rect r = ContentBounds();
            if (r.IsEmpty)
                return;
            Rect visible = new Rect(-svm.ViewPoint.X / svm.Zoom, -svm.ViewPoint.Y / svm.Zoom, ActualWidth / svm.Zoom, ActualHeight / svm.Zoom);
            if (!visible.Contains(r))
                ZoomFit();
        }

        /// <summary>
        /// Changes the zoom keeping the canvas point under p (in this control) where it is.
        /// </summary>
        void ZoomAt(Point p, Action zoomChange)
        {
            double z0 = svm.Zoom;
            Point c = new Point((p.X - svm.ViewPoint.X) / z0, (p.Y - svm.ViewPoint.Y) / z0);
            zoomChange();
            svm.ViewPoint = new Point(p.X - c.X * svm.Zoom, p.Y - c.Y * svm.Zoom);
        }

        public void BitmapCacheEnable()
        {
            m_canvas.CacheMode = new BitmapCache(Options.RenderCacheFactor > 0 ? Options.RenderCacheFactor : 1);
        }

        public void BitmapCacheDisable()
        {
            m_canvas.CacheMode = null;
        }
        #endregion

        #region Detail views
        public void DetailViewOpen(SynopticObjectViewModel sovm)
        {
            UserControl uc;
            views.TryGetValue(sovm, out uc);
            svm.DetailViewOpen(sovm, uc);
        }

        public void DetailViewOpen(UserControl uc)
        {
            svm.DetailViewOpen(uc);
        }
        #endregion

        #region Keyboard
        /// <summary>
        /// The main window passes every key: Delete deletes the selection, Escape clears it, and the
        /// space bar held pans. Keys typed into a text box are left alone.
        /// </summary>
        public void SynopticUserControlView_KeyDown(object sender, KeyEventArgs e)
        {
            if (svm == null || Keyboard.FocusedElement is TextBox)
                return;
            switch (e.Key)
            {
                case Key.Delete:
                    if (svm.DeleteSelectionCommand.CanExecute(null))
                        svm.DeleteSelectionCommand.Execute(null);
                    break;
                case Key.Escape:
                    svm.SelectionClear();
                    break;
                case Key.Space:
                    if (spaceStatus == null)
                    {
                        spaceStatus = svm.EditStatus;
                        svm.EditStatus = SynopticViewModel.EEditStatus.pan;
                    }
                    break;
            }
        }

        public void SynopticUserControlView_KeyUp(object sender, KeyEventArgs e)
        {
            if (svm != null && e.Key == Key.Space && spaceStatus != null)
            {
                svm.EditStatus = spaceStatus.Value;
                spaceStatus = null;
            }
        }
        #endregion

        #region Mouse
        void View_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Pan and zoom modes act on the canvas, whatever is under the mouse.
            if (svm.EditStatus != SynopticViewModel.EEditStatus.select)
                return;
            SynopticObjectViewModel sovm = (SynopticObjectViewModel)((UserControl)sender).Tag;
            // A button that loses the focus drops its press, and its click with it.
            innerPress = e.Handled;
            e.Handled = true;
            if (!innerPress)
                Focus();
            if (e.ClickCount == 2)
            {
                sovm.OpenDetailCommand.Execute(null);
                return;
            }
            bool ctrl = (Keyboard.Modifiers & ModifierKeys.Control) != 0;
            dragObjectWasSelected = sovm.Selected;
            if (!innerPress)
                svm.Select(sovm, ctrl, false, false, false);
            dragObject = sovm;
            moved = false;
            drag = EDrag.OBJECTS;
            dragStart = e.GetPosition(m_canvas);
            startPos = svm.Selection.ToDictionary(x => x, x => new Point(x.X, x.Y));
        }

        /// <summary>
        /// A button pressed in a tile keeps the mouse and marks its moves and release handled; they
        /// still drag the tile and end the click.
        /// </summary>
        void View_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Handled)
                Root_MouseMove(sender, e);
        }

        void View_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (e.Handled)
                Root_MouseLeftButtonUp(sender, e);
        }

        void View_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            SynopticObjectViewModel sovm = (SynopticObjectViewModel)((UserControl)sender).Tag;
            svm.Select(sovm, (Keyboard.Modifiers & ModifierKeys.Control) != 0, true, null, false);
        }

        private void Root_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (svm == null)
                return;
            Focus();
            Point p = e.GetPosition(this);
            switch (svm.EditStatus)
            {
                case SynopticViewModel.EEditStatus.pan:
                    drag = EDrag.PAN;
                    viewPointStart = svm.ViewPoint;
                    break;
                case SynopticViewModel.EEditStatus.zoom:
                    bool shift = (Keyboard.Modifiers & ModifierKeys.Shift) != 0;
                    ZoomAt(p, () => svm.Zoom += shift ? -0.1 : 0.1);
                    return;
                default:
                    if ((Keyboard.Modifiers & ModifierKeys.Control) == 0)
                        svm.SelectionClear();
                    bandBase = new List<SynopticObjectViewModel>(svm.Selection);
                    drag = EDrag.BAND;
                    break;
            }
            dragStart = p;
            CaptureMouse();
        }

        private void Root_MouseMove(object sender, MouseEventArgs e)
        {
            if (drag == EDrag.NONE || e.LeftButton != MouseButtonState.Pressed)
                return;
            switch (drag)
            {
                case EDrag.OBJECTS:
                    Vector d = e.GetPosition(m_canvas) - dragStart;
                    if (svm.LockedSynoptic || (!moved && d.Length < 3))
                        return;
                    // The mouse is taken only once the drag starts, so a click reaches the tile's
                    // own handlers.
                    if (!moved)
                    {
                        // A drag from a button selects the tile as a plain press would have.
                        if (innerPress)
                        {
                            svm.Select(dragObject, (Keyboard.Modifiers & ModifierKeys.Control) != 0, false, false, false);
                            startPos = svm.Selection.ToDictionary(x => x, x => new Point(x.X, x.Y));
                        }
                        CaptureMouse();
                    }
                    moved = true;
                    // Status frames are skipped while objects move.
                    svm.move = true;
                    foreach (KeyValuePair<SynopticObjectViewModel, Point> kv in startPos)
                    {
                        kv.Key.X = kv.Value.X + d.X;
                        kv.Key.Y = kv.Value.Y + d.Y;
                    }
                    break;
                case EDrag.PAN:
                    svm.ViewPoint = viewPointStart + (e.GetPosition(this) - dragStart);
                    break;
                case EDrag.BAND:
                    Point p = e.GetPosition(this);
                    Rect band = new Rect(dragStart, p);
                    m_band.Margin = new Thickness(band.X, band.Y, 0, 0);
                    m_band.Width = band.Width;
                    m_band.Height = band.Height;
                    m_band.Visibility = Visibility.Visible;
                    Rect r = new Rect(TranslatePoint(dragStart, m_canvas), TranslatePoint(p, m_canvas));
                    svm.SelectionTemp.Clear();
                    svm.SelectionTemp.AddRange(bandBase);
                    foreach (KeyValuePair<SynopticObjectViewModel, UserControl> kv in views)
                        if (!bandBase.Contains(kv.Key) && r.IntersectsWith(new Rect(new Point(kv.Key.X, kv.Key.Y), ViewSize(kv.Value))))
                            svm.SelectionTemp.Add(kv.Key);
                    svm.SelectionMatch();
                    break;
            }
        }

        private void Root_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (drag == EDrag.OBJECTS)
            {
                bool ctrl = (Keyboard.Modifiers & ModifierKeys.Control) != 0;
                if (moved)
                {
                    if (Options.SnapToGrid && Options.GridX > 0 && Options.GridY > 0)
                        foreach (SynopticObjectViewModel sovm in startPos.Keys)
                        {
                            sovm.X = PositionManager.SnapToGridCenter(sovm.X, Options.GridX);
                            sovm.Y = PositionManager.SnapToGridCenter(sovm.Y, Options.GridY);
                        }
                    svm.Changed = true;
                }
                // A plain click ends with the clicked object alone selected; a control-click on
                // an object already selected deselects it. A click on a button in the tile leaves
                // the selection to the button.
                else if (!ctrl && !innerPress)
                    svm.Select(dragObject, false, false, true, false);
                else if (dragObjectWasSelected && !innerPress)
                    svm.Select(dragObject, true, false, true, false);
                svm.move = false;
            }
            m_band.Visibility = Visibility.Collapsed;
            drag = EDrag.NONE;
            ReleaseMouseCapture();
        }

        private void Root_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (svm == null)
                return;
            ZoomAt(e.GetPosition(this), () => svm.MouseWheel(e));
            e.Handled = true;
        }
        #endregion
    }
}
