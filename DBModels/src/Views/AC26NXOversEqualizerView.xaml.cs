/*
 * Builds and drives an editable crossover and equalizer graph for one XOversEqualizerViewModel.
 * AttachVm runs once from the constructor and creates, for each filter, a FilterView panel, a
 * curve polyline and a draggable edit point. CreateGraph runs on Loaded and on each later call. It
 * clears the canvases, draws the gain and frequency grid, and then re-adds those per-filter
 * elements on top. Two property-change handlers keep edit points and filters in step. Handle moves
 * become frequency and gain through GraphData, and filter handle changes move the edit points
 * back. A dashed layer shows the MinFreq/MaxFreq band of the synoptic object, or of every object
 * in its group.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Documents;
using System;
using System.Windows.Markup;
using System.Windows.Data;
using System.ComponentModel;
using System.Windows.Controls.Primitives;
using NorroVia.Converters;
using DBModels.Utils;
using NorroVia.ViewModels;


namespace DBModels.Views
{
    #region AC26NOversEqualizerView
    public partial class AC26NXOversEqualizerView : UserControl
    {
        /// <summary>
        /// Equalizer view model set by AttachVm. CreateGraph and the event handlers read it, so
        /// AttachVm must run before any of them.
        /// </summary>
        DBModels.ViewModels.XOversEqualizerViewModel xosEqVm;
        /// <summary>
        /// One curve per filter, in Filters order. CreateGraph re-adds each curve to m_filterList
        /// on every redraw.
        /// </summary>
        List<Polyline> curveList;
        /// <summary>
        /// Created empty by AttachVm. CreateGraph adds whatever it holds to m_filterList after the
        /// curves.
        /// </summary>
        List<Thumb> thumbList;
        /// <summary>
        /// One edit point per filter, in Filters order. fltVm_PropertyChanged indexes it by the
        /// filter's Index, so that Index must equal the filter's position in Filters.
        /// </summary>
        List<AC26NEditPointView> editPointList;
        /// <summary>
        /// Combined response curve that AttachVm builds on xosEqVm.Points. It is red with thickness
        /// 3 unless the application defines FilterResultBrush.
        /// </summary>
        Polyline result;

        private void createBindings()
        {
            // The source is the Application object, so both buttons are enabled only while
            // Option.IsFilterEditable on it is true.
            Binding bnd = new Binding("Option.IsFilterEditable");
            bnd.Source = Application.Current;
            btn_load.SetBinding(Button.IsEnabledProperty, bnd);
            SendButton.SetBinding(Button.IsEnabledProperty, bnd);
        }

        private void clearBindings()
        {
            // Undoes createBindings and leaves the two buttons at their current IsEnabled state.
            BindingOperations.ClearBinding(btn_load, Button.IsEnabledProperty);
            BindingOperations.ClearBinding(SendButton, Button.IsEnabledProperty);
        }

        private void Reset()
        {
            // Keeps the first five children of controlGrid and removes the rest, such as the
            // FilterView panels that AttachVm appends. It assumes at least five children exist.
            controlGrid.Children.RemoveRange(5, controlGrid.Children.Count-5);
        }


        /// <summary>
        /// Builds one filter's curve on the filter's own PointCollection, so point updates in the
        /// view model show in the curve. Its thickness, colour and visibility are all one-way
        /// bindings to bndSource.
        /// </summary>
        private Polyline createFilterPolylineView(PointCollection plPoints, object bndSource, IValueConverter IConv)
        {
            Binding bnd = null;
            Polyline plView = new Polyline();
            plView.Points = plPoints;
            plView.Stroke = Brushes.White;
            bnd = new Binding();
            bnd.Source = bndSource;
            bnd.Path = new PropertyPath("IsCurrent");
            bnd.Mode = BindingMode.OneWay;
            // The thickness comes from IsCurrent, so the selected filter's curve stands out by its
            // line width.
            bnd.Converter = new NorroVia.Converters.ThicknessConverter();
            plView.SetBinding(Polyline.StrokeThicknessProperty, bnd);
            bnd = new Binding();
            bnd.Source = bndSource;
            bnd.Path = new PropertyPath("IsCurrent");
            bnd.Mode = BindingMode.OneWay;
            // AttachVm passes a converter whose Current and NotCurrent brushes are the same, so
            // the curve colour stays fixed and only the thickness reacts to IsCurrent.
            bnd.Converter = IConv;
            plView.SetBinding(Polyline.StrokeProperty, bnd);

            // The curve is shown only through IsVisibleMultiConverter combining IsVisible and
            // IsActivated. The same rule drives the handle in createFilterEditPointView.
            MultiBinding mbVis = new MultiBinding();
            Binding bnd1 = new Binding();
            bnd1.Source = bndSource;
            bnd1.Mode = BindingMode.OneWay;
            bnd1.Path = new PropertyPath("IsVisible");
            Binding bnd2 = new Binding();
            bnd2.Source = bndSource;
            bnd2.Mode = BindingMode.OneWay;
            bnd2.Path = new PropertyPath("IsActivated");
            mbVis.Bindings.Add(bnd1);
            mbVis.Bindings.Add(bnd2);
            mbVis.Converter = new DBModels.Converters.IsVisibleMultiConverter();
            plView.SetBinding(Polyline.VisibilityProperty, mbVis);
            return plView;
        }

        /// <summary>
        /// Builds the side panel for filter i, where i is zero-based. After i++, the column and
        /// ZIndex are one-based and the caption alternates within a pair. For example, i=0 gives
        /// column 1 and "Filter 1", i=1 gives column 2 and "Filter 2", and i=2 gives column 3 and
        /// "Filter 1".
        /// </summary>
        private FilterView createFilterView(object dc, int i, IValueConverter IConv)
        {
            int nn = 0;
            i++;
            if (i % 2 != 0)
                nn = 1;
            else
                nn = 2;

            FilterView fltView = new FilterView();
            fltView.DataContext = dc;
            fltView.ZIndex = i;
            fltView.filterCaption.Text = "Filter " + nn.ToString();

            Grid.SetRow(fltView, 0);
            Grid.SetRowSpan(fltView, 6);
            Grid.SetColumn(fltView, i);
            // Collapses the gain row to zero height, so no gain controls show in these panels.
            fltView.gainRow.Height = new GridLength(0);
                       
            // The border background follows IsCurrent through IConv. It shows the pair's bright
            // colour when the filter is current and the darker one otherwise.
            DBModels.Utils.Utilities.SetFrameworkElementBinding(fltView.isCurrentBorder,
                    Border.BackgroundProperty, fltView.DataContext, "IsCurrent", IConv, null, UpdateSourceTrigger.Default,
                    false, false, BindingMode.OneWay);

            return fltView;
        }

        /// <summary>
        /// Creates the draggable handle for one filter. Its view model starts at the filter's
        /// handle position and normalized bandwidth. Its property changes go to
        /// epvm_PropertyChanged and its thumb drag events go to the equalizer view model.
        /// </summary>
        private AC26NEditPointView createFilterEditPointView(DBModels.ViewModels.NewFilterViewModel fltVm, int i, IValueConverter IConv)
        {
            Binding bnd = new Binding();
            DBModels.ViewModels.AC26NEditPointViewModel epvm = new DBModels.ViewModels.AC26NEditPointViewModel();
            epvm.Filter = fltVm;
            epvm.CenterX = fltVm.FilterHandleX;
            epvm.CenterY = fltVm.FilterHandleY;
            epvm.SetNormalizedLen(fltVm.BwNormalized);
            epvm.PropertyChanged += new PropertyChangedEventHandler(epvm_PropertyChanged);
            epvm.ThumbDragStartedEvent += new DragStartedEventHandler(xosEqVm.Thumb_DragStarted);
            epvm.ThumbDragDeltaEvent += new DragDeltaEventHandler(xosEqVm.Thumb_DragDelta);
            epvm.ThumbDragCompletedEvent += new DragCompletedEventHandler(xosEqVm.Thumb_DragCompleted);

            AC26NEditPointView epv = new AC26NEditPointView();
            epv.DataContext = epvm;
            epv.MouseEnter += new MouseEventHandler(epv_MouseEnter);
            // The template must be applied before Template.FindName can find filterNumber. Without
            // this call the lookup returns null and the number is never set.
            epv.th_center.ApplyTemplate();
            TextBlock fnum = (TextBlock)epv.th_center.Template.FindName("filterNumber", epv.th_center);
            // Here i is still zero-based, so even i shows "1" and odd i shows "2". This matches
            // the captions that createFilterView gives after its own increment.
            int nn = 0;
            if (i % 2 == 0)
                nn = 1;
            else
                nn = 2;
            if (fnum != null)
            {
                fnum.Foreground = new SolidColorBrush(Colors.White);
                fnum.FontSize = 10;
                fnum.Text = nn.ToString();
            }

            MultiBinding mbVis = new MultiBinding();
            Binding bnd1 = new Binding();
            bnd1.Source = fltVm;
            bnd1.Path = new PropertyPath("IsVisible");
            Binding bnd2 = new Binding();
            bnd2.Source = fltVm;
            bnd2.Path = new PropertyPath("IsActivated");
            mbVis.Bindings.Add(bnd1);
            mbVis.Bindings.Add(bnd2);
            mbVis.Converter = new DBModels.Converters.IsVisibleMultiConverter();
            epv.SetBinding(AC26NEditPointView.VisibilityProperty, mbVis);
            

            // All three thumbs share one colour binding, so they change colour together when the
            // filter becomes current.
            bnd = new Binding();
            bnd.Source = fltVm;
            bnd.Path = new PropertyPath("IsCurrent");
            bnd.Mode = BindingMode.OneWay;
            bnd.Converter = IConv;
            BindingOperations.SetBinding(epv.th_center, Thumb.BackgroundProperty, bnd);
            BindingOperations.SetBinding(epv.th_left, Thumb.BackgroundProperty, bnd);
            BindingOperations.SetBinding(epv.th_right, Thumb.BackgroundProperty, bnd);

            // Only the side thumbs depend on FilterType, through IsPEQConverter. The centre thumb
            // stays visible whenever the handle itself is visible.
            bnd = new Binding();
            bnd.Source = fltVm;
            bnd.Path = new PropertyPath("FilterType");
            bnd.Mode = BindingMode.OneWay;
            bnd.Converter = new DBModels.Converters.IsPEQConverter();
            BindingOperations.SetBinding(epv.th_left, Thumb.VisibilityProperty, bnd);
            BindingOperations.SetBinding(epv.th_right, Thumb.VisibilityProperty, bnd);

            return epv;
        }

        /// <summary>
        /// Filters are handled in pairs that share colour index j. For example, i=0 and i=1 use j=0
        /// (red), and i=2 and i=3 use j=1. Each colour array has six entries, so more than twelve
        /// filters would push j past the end and throw.
        /// </summary>
        public void AttachVm(DBModels.ViewModels.XOversEqualizerViewModel eqVm)
        {
            int i;
            this.DataContext = eqVm;
            xosEqVm = eqVm;
            curveList = new List<Polyline>();
            thumbList = new List<Thumb>();
            editPointList = new List<AC26NEditPointView>();

            // notCurrent is static, so this brush applies to every user of that converter type. It
            // stays BlueViolet unless the application defines UnselectedFilterBrush.
            ColorIsCurrentConverter.notCurrent = new SolidColorBrush(Colors.BlueViolet);
            if (Application.Current.Resources.Contains("UnselectedFilterBrush"))
            {
                ColorIsCurrentConverter.notCurrent = (Brush)Application.Current.FindResource("UnselectedFilterBrush");
            }

            // cs1 holds the bright colour each pair uses when a filter is current. cs2 holds the
            // darker variant of the same hue used when it is not.
            Color[] cs1 = new Color[] { Colors.Red, (Color)ColorConverter.ConvertFromString("#FF03FF03"), Colors.Blue, Colors.Fuchsia, Colors.Aqua, Colors.DarkOrange };
            Color[] cs2 = new Color[] { (Color)ColorConverter.ConvertFromString("#FFC80000"), (Color)ColorConverter.ConvertFromString("#FF03C803"), (Color)ColorConverter.ConvertFromString("#FF0000C8"), 
                (Color)ColorConverter.ConvertFromString("#FFC800C8"), (Color)ColorConverter.ConvertFromString("#FF00C8C8"), (Color)ColorConverter.ConvertFromString("#FFC76B00") };
            DBModels.Converters.ColorIsCurrentConverter IConv1 = null;
            DBModels.Converters.ColorIsCurrentConverter IConv2 = null;
            
            int j = -1;
            i = 0;
            int row = 2;
            TextBlock txtBlock;
            foreach (DBModels.ViewModels.NewFilterViewModel fltVm in xosEqVm.Filters)
            {
                // j advances only on even i, so both filters of a pair get the same colours.
                if (i % 2 == 0)
                    j++;
                IConv1 = new DBModels.Converters.ColorIsCurrentConverter();
                IConv1.Current = new SolidColorBrush(cs1[j]);
                IConv1.NotCurrent = new SolidColorBrush(cs2[j]);
                IConv2 = new DBModels.Converters.ColorIsCurrentConverter();
                IConv2.Current = new SolidColorBrush(cs1[j]);
                // Both states use the same brush, so curves built with IConv2 keep their pair
                // colour whether or not they are current.
                IConv2.NotCurrent = IConv2.Current;
                if (i % 2 == 0)
                {
                    // A header is added once per pair, on the pair's first filter. It is numbered
                    // j+1 and placed in controlGrid2 at rows 2, 3, 4 and so on.
                    txtBlock = (this.DataContext as DBModels.ViewModels.XOversEqualizerViewModel).CreateOutputFiltersHeader(j + 1, row, cs2[j], (Color)ColorConverter.ConvertFromString("#FF8D8D8D"));
                    row++;
                    controlGrid2.Children.Add(txtBlock);
                }

                FilterView filterView = this.createFilterView(fltVm, i, IConv1);

                controlGrid.Children.Add(filterView);
                Polyline pl = createFilterPolylineView(fltVm.Points, fltVm, IConv2);
                curveList.Add(pl);

                AC26NEditPointView editPointView = createFilterEditPointView(fltVm, i, IConv1);
                editPointList.Add(editPointView);
                // Lets fltVm_PropertyChanged move the edit point when the filter's handle position
                // or IsCurrent changes.
                fltVm.PropertyChanged += new PropertyChangedEventHandler(fltVm_PropertyChanged);

                i++;
            }
            result = new Polyline();
            result.Points = xosEqVm.Points;
            result.Stroke = Brushes.Red;
            result.StrokeThickness = 3;
            if (Application.Current.Resources.Contains("FilterResultBrush"))
            {
                result.Stroke = (Brush)Application.Current.FindResource("FilterResultBrush");
            }
        }

        public void ModifyGraphic()
        {
            Grid.SetColumn(FiltersGrid, 0);
            Grid.SetColumnSpan(FiltersGrid, 2);
        }

        /// <summary>
        /// InitializeComponent must run first because AttachVm and createBindings use the named
        /// elements it creates. The close button is hidden in this view.
        /// </summary>
        public AC26NXOversEqualizerView(DBModels.ViewModels.XOversEqualizerViewModel eqVm)
        {
            InitializeComponent();
            AttachVm(eqVm);
            createBindings();
            CloseButton.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Hovering over a handle makes its filter the current one through the filter's own
        /// equalizer view model. Any missing link in the chain ends the call quietly.
        /// </summary>
        void epv_MouseEnter(object sender, MouseEventArgs e)
        {
            AC26NEditPointView epv = sender as AC26NEditPointView;
            if (epv == null) return;
            ViewModels.AC26NEditPointViewModel epvm = epv.DataContext as ViewModels.AC26NEditPointViewModel;
            if (epvm == null) return;
            ViewModels.NewFilterViewModel fltVm = epvm.Filter;
            if (fltVm == null) return;
            fltVm.EqVm.UpdateCurrentFilter(fltVm);
        }

        /// <summary>
        /// Turns handle moves into filter settings. A CenterX change sets the frequency and a
        /// CenterY change sets the gain, both read from the current screen position through
        /// GraphData.
        /// </summary>
        void epvm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            DBModels.ViewModels.AC26NEditPointViewModel epvm = sender as DBModels.ViewModels.AC26NEditPointViewModel;
            if (epvm != null)
            {
                if (e.PropertyName == "CenterX")
                {
                    double x = epvm.CenterX;
                    double y = epvm.CenterY;
                    // The cast truncates the frequency toward zero, so a position that maps to
                    // 1234.9 sets 1234.
                    int freq = (int)xosEqVm.GraphData.ScreenToFreq(x, y);
                    epvm.Filter.SetFreq(freq);
                }
                if (e.PropertyName == "CenterY")
                {
                    double x = epvm.CenterX;
                    double y = epvm.CenterY;
                    double gain = xosEqVm.GraphData.ScreenToGain(x, y);
                    epvm.Filter.SetGain(gain);
                }
                if (e.PropertyName == "ReqSend")
                {
                    // The edit point's ReqSend event is passed on as a request flag on its filter.
                    epvm.Filter.ReqSend = true;
                }
            }
        }

        void MyEqualizerView_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        void fltVm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ViewModels.NewFilterViewModel fltVm = sender as ViewModels.NewFilterViewModel;
            if (fltVm == null) return;
            // Finds the handle by position, which relies on editPointList being in the same order
            // as the filters' Index values.
            ViewModels.AC26NEditPointViewModel epvm = editPointList[fltVm.Index].DataContext as ViewModels.AC26NEditPointViewModel;
            if (epvm == null) return;
            if (e.PropertyName == "FilterHandleX")
            {
                epvm.CenterX = fltVm.FilterHandleX;
            }
            if (e.PropertyName == "FilterHandleY")
            {
                epvm.CenterY = fltVm.FilterHandleY;
            }
            if (e.PropertyName == "IsCurrent")
            {
                // All handles drop to ZIndex 0 first, then the current filter's handle is raised
                // to 1 so it stays on top when handles overlap.
                foreach (AC26NEditPointView epv in editPointList)
                    Panel.SetZIndex(epv, 0);
                if (fltVm.IsCurrent)
                    Panel.SetZIndex(editPointList[fltVm.Index], 1);
            }
        }

        ///This code creates graph's grid
        public void CreateGraph()
        {
            // Returns early before AttachVm or before layout, while the control has zero size. In
            // that case nothing is cleared or drawn.
            if (xosEqVm == null)
                return;

            if (this.ActualWidth == 0 || this.ActualHeight == 0)
                return;

            // Clears the grid and the per-filter canvas so that repeated calls do not pile up
            // duplicate lines and labels.
            graph.Children.Clear();
            m_filterList.Children.Clear();
            // GraphData has to be rescaled to the current size before any ScaleX, ScaleY or
            // *ToScreen value below is read.
            xosEqVm.GraphData.UpdateParameters(m_root.ActualHeight, m_root.ActualWidth);


            graph.Width = m_root.ActualWidth;
            graph.Height = m_root.ActualHeight - xosEqVm.GraphData.Border.Bottom;
            m_filterList.Width = m_root.ActualWidth;
            m_filterList.Height = m_root.ActualHeight - xosEqVm.GraphData.Border.Bottom;
            m_filter.Width = m_root.ActualWidth;
            m_filter.Height = m_root.ActualHeight - xosEqVm.GraphData.Border.Bottom;
            
            DrawFilterLayer();

            //Draws horizontal Lines for Gain axis
             
            double scaleY = xosEqVm.GraphData.ScaleY;
            int gainNum = xosEqVm.GraphData.Spectrum.GainMax;
            // Draws one line every three gain steps from the top border downward, labelled from
            // GainMax down by 3. For example, GainMax 12 gives 12, 9, 6 and so on. The +1 allows
            // for rounding at the bottom edge, and the 0 line is drawn white.
            for (double y_pos = xosEqVm.GraphData.Border.Top; y_pos <= (m_root.ActualHeight - xosEqVm.GraphData.Border.Bottom + 1); y_pos += scaleY * 3)
            {
                Line line = new Line();

                line.X1 = xosEqVm.GraphData.Border.Left;
                line.X2 = m_root.ActualWidth - xosEqVm.GraphData.Border.Right;
                line.Y1 = y_pos;
                line.Y2 = y_pos;

                if (gainNum == 0)
                    line.Stroke = Brushes.White;
                else
                    line.Stroke = Brushes.Gray;

                graph.Children.Add(line);
                Label lbl = new Label();

                lbl.Content = gainNum.ToString();
                lbl.Foreground = Brushes.Gray;
                lbl.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                Rect sz = new Rect(lbl.DesiredSize);
                lbl.Arrange(sz);
                Canvas.SetLeft(lbl, line.X2);
                Canvas.SetTop(lbl, line.Y1 - sz.Height / 2);
                graph.Children.Add(lbl);
                gainNum -= 3;
            }

            //Draws vertical Lines for Freq axis
            double scaleX = xosEqVm.GraphData.ScaleX;
            double minVal = double.MaxValue;
            // Walks frequencies from FreqMax down with a step that depends on size. From 20000 it
            // goes to 10000, 9000 and so on down to 1000, then 900 down to 100, then 90, 80 and so
            // on. It stops once the value falls below FreqMin.
            for (double x_pos = xosEqVm.GraphData.Spectrum.FreqMax; x_pos >= xosEqVm.GraphData.Spectrum.FreqMin; )
            {
                Line line = new Line();

                line.Y1 = xosEqVm.GraphData.Border.Top;
                line.Y2 = m_root.ActualHeight - xosEqVm.GraphData.Border.Bottom;
                line.X1 = xosEqVm.GraphData.FreqToScreen(x_pos);
                line.X2 = line.X1;
                line.Stroke = Brushes.Gray;

                string caption;
                // Values of 1000 and above are shown in thousands, so 20000 gives "20k" and 1500
                // gives "1.5k".
                if (x_pos >= 1000)
                    caption = (x_pos / 1000).ToString() + "k";
                else
                    caption = x_pos.ToString();

                // The caption is built before the decrement so it names the line being drawn. The
                // step is chosen with a strict ">", so 10000 steps by 1000 and 1000 steps by 100.
                if (x_pos > 10000)
                    x_pos -= 10000;
                else
                    if (x_pos > 1000)
                        x_pos -= 1000;
                else
                    if (x_pos > 100)
                        x_pos -= 100;
                else
                    x_pos -= 10;

                graph.Children.Add(line);
                Label lbl = new Label();

                lbl.Content = caption;
                lbl.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                Rect sz = new Rect(lbl.DesiredSize);
                lbl.Arrange(sz);
                lbl.Foreground = Brushes.Gray;
                double xx = line.X1 - sz.Width / 2;

                // Lines are drawn right to left, and minVal holds the left edge of the last placed
                // label. A label is placed only if its right edge lies left of that edge. For
                // example, with a last left edge of 300, a 20-wide label centred at 305 ends at
                // 315 and is skipped.
                if (minVal > (xx + sz.Width)) 
                {
                    Canvas.SetLeft(lbl, line.X1 - sz.Width / 2);
                    Canvas.SetTop(lbl, line.Y2);
                    graph.Children.Add(lbl);
                    minVal = xx;
                }
            }
            // Curves, thumbs and then handles are added after the grid is drawn, so the handles
            // sit above the curves.
            foreach (Polyline curve in curveList)
                m_filterList.Children.Add(curve);
            foreach (Thumb th in thumbList)
                m_filterList.Children.Add(th);
            // Screen bounds of the plot area. The Y values are swapped by name because GainMax
            // maps to the top of the screen.
            double minX = xosEqVm.GraphData.FreqToScreen(xosEqVm.GraphData.Spectrum.FreqMin);
            double maxX = xosEqVm.GraphData.FreqToScreen(xosEqVm.GraphData.Spectrum.FreqMax);
            double maxY = xosEqVm.GraphData.GainToScreen(xosEqVm.GraphData.Spectrum.GainMax);
            double minY = xosEqVm.GraphData.GainToScreen(xosEqVm.GraphData.Spectrum.GainMin);
            foreach (AC26NEditPointView epv in editPointList)
            {
                m_filterList.Children.Add(epv);
                DBModels.ViewModels.AC26NEditPointViewModel epvm = epv.DataContext as DBModels.ViewModels.AC26NEditPointViewModel;
                // Limits each handle to the plot area. The arguments go in the order minX, maxX,
                // maxY, minY.
                epvm.SetMinMax(minX, maxX, maxY, minY);
            }
            // Filters are recalculated for the new scale before they are drawn.
            xosEqVm.RecalcAllFilters();
            xosEqVm.DrawAllFilters();
        }

        /// <summary>
        /// Removes a common filter layer drawn from a synoptic object
        /// </summary>
        public void RemoveFilterLayer()
        {
            // Stops listening to the synoptic objects that DrawFilterLayer subscribed to. For
            // group 0 only the own object is affected. Otherwise every object in the container
            // with the same Group is affected.
            if (xosEqVm.SOVM != null)
            {
                if (xosEqVm.SOVM.Group == 0)
                    RemoveFilterLayer(xosEqVm.SOVM);
                else // other groups
                {
                    if (xosEqVm.SOVM.ContainerViewModel != null)
                        foreach (SynopticObjectViewModel som in xosEqVm.SOVM.ContainerViewModel.SynopticObjects)
                            if (som.Group == xosEqVm.SOVM.Group)
                                RemoveFilterLayer(som);
                }
            }
        }

        /// <summary>
        /// Draws the common filter layer of all the sync objects in the main panel.
        /// </summary>
        public void DrawFilterLayer()
        {
            // Cleared first so that each redraw, including those from vm_PropertyChanged, replaces
            // the band layer instead of adding to it.
            m_filter.Children.Clear();
            if (xosEqVm.SOVM != null)
            {
                if (xosEqVm.SOVM.Group == 0) // alone panel
                    AddFilterLayer(xosEqVm.SOVM);
                else // other groups
                {
                    if (xosEqVm.SOVM.ContainerViewModel != null)
                        foreach (SynopticObjectViewModel som in xosEqVm.SOVM.ContainerViewModel.SynopticObjects)
                            if (som.Group == xosEqVm.SOVM.Group)
                                AddFilterLayer(som);
                }
            }
        }

        /// <summary>
        /// Adds the single synoptic object graph to the common filter layer
        /// Called from Draw Filter Layer
        /// </summary>
        /// <param name="vm">the synoptic object</param>
        private void AddFilterLayer(SynopticObjectViewModel vm)
        {
            // Objects with MinFreq of 0 or less add no band and are not subscribed.
            if (vm.MinFreq > 0)
            {
                // Removing before adding keeps a single subscription when the layer is drawn
                // again.
                vm.PropertyChanged -= vm_PropertyChanged;
                vm.PropertyChanged += vm_PropertyChanged;
                // The object's band: the first pair's high pass at MinFreq and, when the object
                // has one, its low pass at MaxFreq, on this graph's scale.
                ViewModels.XOversEqualizerViewModel vm_tmp = new ViewModels.XOversEqualizerViewModel(new Models.XOversEqualizerModel(), vm, xosEqVm.Freq);
                // Uses the same m_root size as the main graph so that the band lines up with its
                // grid.
                vm_tmp.GraphData.UpdateParameters(m_root.ActualHeight, m_root.ActualWidth);
                vm_tmp.Filters[0].Freq = vm.MinFreq;
                vm_tmp.Filters[0].IsActive = true;
                if (vm.MaxFreq > 0)
                {
                    vm_tmp.Filters[1].Freq = vm.MaxFreq;
                    vm_tmp.Filters[1].IsActive = true;
                }
                vm_tmp.RecalcAllFilters();
                vm_tmp.DrawResult();
                // A local curve that is separate from the result field. It is drawn white and
                // dashed, with 10-unit dashes and gaps.
                Polyline result = new Polyline();
                result.Points = vm_tmp.Points;
                result.Stroke = Brushes.White;
                result.StrokeDashArray.Add(10);
                result.StrokeDashArray.Add(10);
                m_filter.Children.Add(result);
            }
        }

        /// <summary>
        /// Uses the same MinFreq test as AddFilterLayer, so it unsubscribes exactly the objects
        /// that AddFilterLayer subscribed.
        /// </summary>
        private void RemoveFilterLayer(SynopticObjectViewModel vm)
        {
            if (vm.MinFreq > 0)
            {
                vm.PropertyChanged -= vm_PropertyChanged;
            }
        }

        /// <summary>
        /// A Preset change on any subscribed object redraws the band layer. An object whose Group
        /// becomes 0 has left the group, so it is unsubscribed before the redraw.
        /// </summary>
        void vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Preset")
            {
                System.Diagnostics.Debug.WriteLine("cambia il preset {0}", xosEqVm.SOVM.ID);
                DrawFilterLayer();
            }
            if (e.PropertyName == "Group")
            {
                SynopticObjectViewModel vm = sender as SynopticObjectViewModel;
                if (vm != null && vm.Group == 0)
                {
                    vm.PropertyChanged -= vm_PropertyChanged;
                    DrawFilterLayer();
                }
            }
        }

        /// <summary>
        /// If window is resized...
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        /// <summary>
        /// Listener for Loaded event of the equalizer. Called when the equalizer becomes visible.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // By the time Loaded is raised the control normally has its size, so the zero-size
            // check in CreateGraph does not stop it.
            CreateGraph();
        }
    }
    #endregion
}
