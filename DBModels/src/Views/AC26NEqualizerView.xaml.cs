/*
 * Builds a WPF equalizer graph: gain and frequency grid lines with labels, one curve and one
 * draggable edit point per filter, a per-filter control panel, and a combined result curve. The
 * constructor sets the view model as DataContext and calls AttachVm, which creates the per-filter
 * views and keeps them in lists. When the control is loaded, CreateGraph sizes the canvases, draws
 * the grid, adds the stored views to m_filterList and asks the view model to recalculate and draw.
 * Edit point positions and filter values stay in step through two PropertyChanged handlers, one
 * for each direction.
 */
using NorroVia;
using NorroVia.Converters;
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.IO;
using DBModels.ViewModels;
using DBModels.Converters;
using ColorIsCurrentConverter = DBModels.Converters.ColorIsCurrentConverter;
using System.Windows.Controls.Primitives;

namespace DBModels.Views
{
	/// <summary>
	/// Interaction logic for AC26NEqualizerView.xaml
	/// </summary>
	/// 
	public partial class AC26NEqualizerView : UserControl
	{
        /// <summary>
        /// Null until AttachVm runs; CreateGraph returns early while it is null.
        /// </summary>
        private NewEqualizerViewModel eqVm;
        /// <summary>
        /// Holds one curve per filter, in filter order, filled by addFilterViews and placed on
        /// m_filterList only by CreateGraph.
        /// </summary>
        private List<Polyline> _curveList;
        private List<Thumb> _thumbList;
        /// <summary>
        /// Indexed by filter position; equalizerView_PropertyChanged looks entries up by the
        /// filter's Index, so each Index must equal that filter's position in eqVm.Filters.
        /// </summary>
        private List<AC26NEditPointView> _editPointList;
        private Polyline _result;

        /// <summary>
        /// The source is the Application object, so the path resolves through its Option property,
        /// and the four buttons are enabled only while IsFilterEditable is true.
        /// </summary>
        private void CreateBinding()
        {
            Binding bind = new Binding();
            bind.Path = new PropertyPath("Option.IsFilterEditable");
            bind.Source = Application.Current;
            btn_flatten.SetBinding(Button.IsEnabledProperty, bind);
            btn_load.SetBinding(Button.IsEnabledProperty, bind);
            btn_disable.SetBinding(ToggleButton.IsEnabledProperty, bind);
            SendButton.SetBinding(Button.IsEnabledProperty, bind);
        }

        /// <summary>
        /// Removes the IsEnabled bindings set by CreateBinding; Button.IsEnabledProperty and
        /// ToggleButton.IsEnabledProperty name the same inherited property, so btn_disable is
        /// cleared too.
        /// </summary>
        private void ClearBinding()
        {
            BindingOperations.ClearBinding(btn_flatten, Button.IsEnabledProperty);
            BindingOperations.ClearBinding(btn_load, Button.IsEnabledProperty);
            BindingOperations.ClearBinding(btn_disable, Button.IsEnabledProperty);
            BindingOperations.ClearBinding(SendButton, Button.IsEnabledProperty);
        }

        /// <summary>
        /// Keeps the first five children of controlGrid and drops every later one, which removes
        /// the FilterViews added by an earlier AttachVm; the grid must hold at least five children
        /// or the count passed to RemoveRange is negative.
        /// </summary>
        private void Reset()
        {
            //시작하기전에 혹시있을지 모르는 잔여물 찌꺼기를 깨끗이 청소한다
            var controlGridChildrenCount = this.controlGrid.Children.Count;
            controlGrid.Children.RemoveRange(5, controlGridChildrenCount - 5);
        }

        #region CreateDraw
        private Polyline createFilterPolylineView(PointCollection plPoints, object bndSource)
        {
            Binding _bind = null;
            var _pl = new Polyline();
            _pl.Points = plPoints;
            // This white stroke only lasts until the IsCurrent binding below supplies the stroke.
            _pl.Stroke = Brushes.White;

            // set filter Stroke as binding
            _bind = new Binding();
            // Thickness and colour both follow the filter's IsCurrent flag, so the selected
            // filter's curve is drawn differently from the others.
            _bind.Source = bndSource;
            _bind.Path = new PropertyPath("IsCurrent");
            _bind.Mode = BindingMode.OneWay;
            _bind.Converter = new NorroVia.Converters.ThicknessConverter();
            _pl.SetBinding(Polyline.StrokeThicknessProperty, _bind);

            _bind = new Binding();
            _bind.Source = bndSource;
            _bind.Path = new PropertyPath("IsCurrent");
            _bind.Mode = BindingMode.OneWay;
            _bind.Converter = new ColorIsCurrentConverter();
            _pl.SetBinding(Polyline.StrokeProperty, _bind);

            // set filter IsVisible as binding
            _bind = new Binding();
            _bind.Source = bndSource;
            _bind.Path = new PropertyPath("IsVisible");
            _bind.Mode = BindingMode.OneWay;
            _bind.Converter = new VisibilityConverter();
            _pl.SetBinding(Polyline.VisibilityProperty, _bind);

            return _pl;
        }
        /// <summary>
        /// Creates the three views for filter i and stores them; only the FilterView goes into the
        /// visual tree here, because the curve and edit point are added to m_filterList later by
        /// CreateGraph.
        /// </summary>
        void addFilterViews(int i)
        {
            var fltView = createFilterView(this.eqVm.Filters[i], i);
            this.controlGrid.Children.Add(fltView);

            var plView = createFilterPolylineView(this.eqVm.Filters[i].Points, this.eqVm.Filters[i]);
            _curveList.Add(plView);

            var epView = createFilterEditPointView(this.eqVm.Filters[i], i);
            _editPointList.Add(epView);

            //filter가 추가될 때 마다 각 필터의 view는 propertyChanged리스너를 갈아줘야한다
            //새로운 필터의 이동좌표대로 자신을 이동하기 위해.
            eqVm.Filters[i].PropertyChanged += equalizerView_PropertyChanged;
        }

        /// <summary>
        /// Filter i goes into grid column i + 1 and spans rows 0 to 5, with a 1-based caption, e.g.
        /// i = 2 gives column 3 and "Filter 3".
        /// </summary>
        private FilterView createFilterView(object dc, int i)
        {
            FilterView filterView = new FilterView();
            filterView.DataContext = dc;
            filterView.ZIndex = i + 1;
            filterView.filterCaption.Text = "Filter " + (i + 1);
            Grid.SetRow(filterView, 0);
            Grid.SetRowSpan(filterView, 6);
            Grid.SetColumn(filterView, i + 1);
            return filterView;
        }

        /// <summary>
        /// Builds an edit point whose view model starts at the filter's handle position and
        /// normalized bandwidth; its changes are converted back into filter values by
        /// epvm_PropertyChanged, and its thumb drag events are passed straight to the equalizer
        /// view model.
        /// </summary>
        private AC26NEditPointView createFilterEditPointView(NewFilterViewModel fltVm, int i)
        {
            Binding bind = new Binding();
            // 1
            var epvm = new AC26NEditPointViewModel();
            epvm.Filter = fltVm;
            epvm.CenterX = fltVm.FilterHandleX;
            epvm.CenterY = fltVm.FilterHandleY;
            epvm.SetNormalizedLen(fltVm.BwNormalized);
            epvm.PropertyChanged += epvm_PropertyChanged;

            //thumb 관련 이벤트 리스너
            epvm.ThumbDragStartedEvent += eqVm.Thumb_DragStarted;
            epvm.ThumbDragDeltaEvent += eqVm.Thumb_DragDelta;
            epvm.ThumbDragCompletedEvent += eqVm.Thumb_DragCompleted;

            // 2
            var epv = new AC26NEditPointView();
            epv.DataContext = epvm;

            epv.MouseEnter += epv_MouseEnter;
            // The template must be applied before Template.FindName can find the "filterNumber"
            // text block; the null check leaves the number unset if the template has no such part.
            epv.th_center.ApplyTemplate();
            var fltNumTxt = (TextBlock)epv.th_center.Template.FindName("filterNumber", epv.th_center);
            if (fltNumTxt != null)
            {
                fltNumTxt.FontSize = 10;
                fltNumTxt.Text = (i + 1).ToString();
            }
            Panel.SetZIndex(epv, i + 1);
            // set filter IsVisible as binding
            bind = new Binding();
            bind.Source = fltVm;
            bind.Path = new PropertyPath("IsVisible");
            bind.Converter = new VisibilityConverter();
            epv.SetBinding(AC26NEditPointView.VisibilityProperty, bind);

            bind = new Binding();
            bind.Source = fltVm;
            bind.Path = new PropertyPath("IsCurrent");
            bind.Mode = BindingMode.OneWay;
            bind.Converter = new ColorIsCurrentConverter();
            // One binding drives all three thumbs, so the center, left and right handles change
            // colour together when the filter becomes current.
            BindingOperations.SetBinding(epv.th_center, Thumb.BackgroundProperty, bind);
            BindingOperations.SetBinding(epv.th_left, Thumb.BackgroundProperty, bind);
            BindingOperations.SetBinding(epv.th_right, Thumb.BackgroundProperty, bind);

            //FilterType에 따라서 PEQcontrol의 Left, right의 visibility 변경
            bind = new Binding();
            bind.Source = fltVm;
            bind.Path = new PropertyPath("FilterType");
            bind.Mode = BindingMode.OneWay;
            // The left and right thumbs, used for bandwidth, are shown or hidden from the filter
            // type through IsPEQConverter.
            bind.Converter = new IsPEQConverter();
            BindingOperations.SetBinding(epv.th_left, Thumb.VisibilityProperty, bind);
            BindingOperations.SetBinding(epv.th_right, Thumb.VisibilityProperty, bind);

            return epv;
        }
        #endregion

        public AC26NEqualizerView(NewEqualizerViewModel eqVm)
        {
            InitializeComponent();

            //먼저 뷰를 세팅한다
            // attach viewmodel and finish init
            this.DataContext = eqVm;
            // When the control is built on the application's UI thread, Invoke runs AttachVm at
            // once, so the filter views exist before CreateBinding and before the Loaded event
            // calls CreateGraph.
            App.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
            {
                AttachVm(eqVm);
            }));

            CreateBinding();
            CloseButton.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Hovering over an edit point makes its filter the current one, which in turn changes the
        /// colour of that filter's curve and thumbs through the IsCurrent bindings; any missing
        /// link in the view, view model or filter chain ends the handler quietly.
        /// </summary>
        void epv_MouseEnter(object sender, MouseEventArgs e)
        {
            var view = sender as AC26NEditPointView;
            if (view == null) return;
            var vm = view.DataContext as AC26NEditPointViewModel;
            if (vm == null) return;
            var fltVm = vm.Filter;
            if (fltVm == null) return;

            //이벤트가 넘어왔다
            //현재 필터를 바꾸자
            fltVm.EqVm.UpdateCurrentFilter(fltVm);
        }

        /// <summary>
        /// Turns edit point movement into filter values: a CenterX change becomes a frequency
        /// through ScreenToFreq, truncated by the int cast (e.g. 999.8 Hz becomes 999), and a
        /// CenterY change becomes a gain through ScreenToGain.
        /// </summary>
        void epvm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var epvm = sender as AC26NEditPointViewModel;
            if (epvm == null) return;

            if (e.PropertyName == "CenterX")
            {
                var cx = epvm.CenterX;
                var cy = epvm.CenterY;
                var hz = this.eqVm.GraphData.ScreenToFreq(cx, cy);
                epvm.Filter.SetFreq((int)hz);
            }
            else if (e.PropertyName == "CenterY")
            {
                var cx = epvm.CenterX;
                var cy = epvm.CenterY;
                var dB = this.eqVm.GraphData.ScreenToGain(cx, cy);
                epvm.Filter.SetGain(dB);
            }
            else if (e.PropertyName == "ReqSend")
            {
                epvm.Filter.ReqSend = true;
            }
        }

        private void MyEqualizerView_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Handles the opposite direction: when a filter's handle position or bandwidth changes,
        /// the matching edit point is moved or resized so the graph follows the filter.
        /// </summary>
        private void equalizerView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var fltVm = sender as NewFilterViewModel;
            if (fltVm != null)
            {
                var idx = fltVm.Index;
                if (e.PropertyName == "FilterHandleX")
                {
                    (_editPointList[idx].DataContext as AC26NEditPointViewModel).CenterX = fltVm.FilterHandleX;
                }
                else if (e.PropertyName == "FilterHandleY")
                {
                    (_editPointList[idx].DataContext as AC26NEditPointViewModel).CenterY = fltVm.FilterHandleY;
                }
                else if (e.PropertyName == "Bw")
                {
                    (_editPointList[idx].DataContext as AC26NEditPointViewModel).SetNormalizedLen(fltVm.BwNormalized);
                }
            }
        }

        public void CreateGraph()
        {
            if (this.eqVm == null) return;

            {
                // The control must already be laid out; a zero size leaves the graph undrawn until
                // CreateGraph is called again.
                if (this.ActualWidth == 0 || this.ActualHeight == 0)
                    return;
                graph.Children.Clear();
                m_filterList.Children.Clear();
                // Graph scaling is recomputed from m_root's current size before any screen
                // coordinate below is calculated.
                eqVm.GraphData.UpdateParameters(m_root.ActualHeight, m_root.ActualWidth);
                graph.Width = m_root.ActualWidth;
                graph.Height = m_root.ActualHeight - eqVm.GraphData.Border.Bottom;
                m_filterList.Width = m_root.ActualWidth;
                m_filterList.Height = m_root.ActualHeight - eqVm.GraphData.Border.Bottom;
                m_filter.Width = m_root.ActualWidth;
                m_filter.Height = m_root.ActualHeight - eqVm.GraphData.Border.Bottom;
            }

            {
                var dbRatio = eqVm.GraphData.ScaleY;
                var ga = eqVm.GraphData.Spectrum.GainMax;
                // Draws one horizontal line every 3 dB, spaced 3 * ScaleY pixels apart and
                // starting at the top border, with the label counting down from GainMax; e.g.
                // GainMax 12 gives labels 12, 9, 6, 3, 0, -3 and so on, and only the 0 dB line is
                // white. The + 1 lets a line that falls right on the bottom edge still be drawn
                // despite rounding.
                for (var dB = eqVm.GraphData.Border.Top; dB <= m_root.ActualHeight - eqVm.GraphData.Border.Bottom + 1; dB += 3 * dbRatio)
                {
                    var line = new Line();
                    line.X1 = eqVm.GraphData.Border.Left;
                    line.X2 = m_root.ActualWidth - eqVm.GraphData.Border.Right;
                    line.Y1 = dB;
                    line.Y2 = dB;
                    if (ga == 0)
                        line.Stroke = Brushes.White;
                    else
                        line.Stroke = Brushes.Gray;
                    this.graph.Children.Add(line);

                    Label gd = new Label();
                    gd.Content = ga.ToString();
                    gd.Foreground = Brushes.Gray;
                    // The label is measured and arranged here so that its height is known before
                    // Canvas.SetTop centers it on the line.
                    gd.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                    Rect rtGd = new Rect(gd.DesiredSize);
                    gd.Arrange(rtGd);
                    Canvas.SetLeft(gd, line.X2);
                    Canvas.SetTop(gd, line.Y1 - rtGd.Height / 2);
                    graph.Children.Add(gd);
                    ga -= 3;
                }
            }

            {
                var ScaleX = eqVm.GraphData.ScaleX;
                var freq = eqVm.GraphData.Spectrum.FreqMax;
                var lastLabelLeft = Double.MaxValue;
                // Walks down from FreqMax in steps that shrink with the magnitude; e.g. FreqMax
                // 20000 gives 20000, 10000, 9000 ... 1000, 900 ... 100, 90 ... 10, stopping once
                // the value falls below FreqMin.
                while (freq >= eqVm.GraphData.Spectrum.FreqMin)
                {
                    var line = new Line();
                    line.Y1 = eqVm.GraphData.Border.Top;
                    line.Y2 = m_root.ActualHeight - eqVm.GraphData.Border.Bottom;
                    line.X1 = eqVm.GraphData.FreqToScreen(freq);
                    line.X2 = line.X1;
                    line.Stroke = Brushes.Gray;

                    string strFreq;
                    // Values from 1000 up are shown in thousands with a "k" suffix, e.g. 1000 as
                    // "1k" and 20000 as "20k"; the text is taken before freq is lowered for the
                    // next pass.
                    if (freq >= 1000)
                        strFreq = (freq / 1000d).ToString() + "k";
                    else
                        strFreq = freq.ToString();

                    if (freq > 10000)
                        freq -= 10000;
                    else if (freq > 1000)
                        freq -= 1000;
                    else if (freq > 100)
                        freq -= 100;
                    else
                        freq -= 10;

                    graph.Children.Add(line);

                    Label lbl = new Label();
                    lbl.Content = strFreq;
                    lbl.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                    Rect rt = new Rect(lbl.DesiredSize);
                    lbl.Arrange(rt);
                    lbl.Foreground = Brushes.Gray;

                    // Centers the label horizontally on its grid line.
                    var left = (line.X1 - rt.Width / 2);
                    // Labels are placed right to left, and a label is drawn only if its right edge
                    // ends before lastLabelLeft, so overlapping labels are skipped. Starting at
                    // MaxValue means the first label is always drawn.
                    if (lastLabelLeft > left + rt.Width)
                    {
                        Canvas.SetLeft(lbl, line.X1 - rt.Width / 2);
                        Canvas.SetTop(lbl, line.Y2);
                        graph.Children.Add(lbl);
                        lastLabelLeft = left;
                    }

                }
            }

            // m_filterList was cleared above, so each call adds the stored views back exactly
            // once. Curves go first and the result curve last, and the edit points carry ZIndex i
            // + 1, so they are drawn above both.
            foreach (var polyline in _curveList)
            {
                m_filterList.Children.Add(polyline);
            }
            foreach (var thumb in _thumbList)
            {
                m_filterList.Children.Add(thumb);
            }

            // Screen-space bounds of the frequency and gain range, passed to each edit point
            // model; note that maxGain is passed before minGain.
            var minFreq = eqVm.GraphData.FreqToScreen(eqVm.GraphData.Spectrum.FreqMin);
            var maxFreq = eqVm.GraphData.FreqToScreen(eqVm.GraphData.Spectrum.FreqMax);
            var maxGain = eqVm.GraphData.GainToScreen((double)eqVm.GraphData.Spectrum.GainMax);
            var minGain = eqVm.GraphData.GainToScreen((double)eqVm.GraphData.Spectrum.GainMin);

            foreach (var epv in _editPointList)
            {
                var epvm = epv.DataContext as AC26NEditPointViewModel;
                m_filterList.Children.Add(epv);
                epvm.SetMinMax(minFreq, maxFreq, maxGain, minGain);
            }
            m_filterList.Children.Add(_result);

            // draw equalizer related objects
            this.eqVm.RecalcAllFilters();
            this.eqVm.DrawAllFilters();
        }

        /// <summary>
        /// Replaces the three view lists with empty ones, so views from any earlier attach are no
        /// longer drawn by CreateGraph, and Reset removes their FilterViews from controlGrid.
        /// </summary>
        public void AttachVm(NewEqualizerViewModel eqVm)
        {
            this.eqVm = eqVm;
            Reset();


            _curveList = new List<Polyline>();
            _thumbList = new List<Thumb>();
            _editPointList = new List<AC26NEditPointView>();

            // These brushes are static and shared by every converter instance. They must be set
            // before addFilterViews creates bindings that use them, and application resources
            // override the defaults when present.
            ColorIsCurrentConverter.current = new SolidColorBrush(Colors.Blue);
            ColorIsCurrentConverter.notCurrent = new SolidColorBrush(Colors.Gray);

            if (Application.Current.Resources.Contains("SelectedFilterBrush"))
            {
                ColorIsCurrentConverter.current = (Brush)Application.Current.FindResource("SelectedFilterBrush");
            }

            if (Application.Current.Resources.Contains("UnselectedFilterBrush"))
            {
                ColorIsCurrentConverter.notCurrent = (Brush)Application.Current.FindResource("UnselectedFilterBrush");
            }

            for (var i = 0; i < this.eqVm.Filters.Count; i++)
            {
                // Invoke is synchronous here, so each call to addFilterViews receives the current
                // value of i.
                App.Current.Dispatcher.Invoke((Action)(() =>
                {
                    addFilterViews(i);
                }));
            }

            // The result curve uses the view model's combined Points and is drawn red and 3 pixels
            // wide unless the application defines a FilterResultBrush; CreateGraph adds it to the
            // canvas.
            _result = new Polyline();
            _result.Points = this.eqVm.Points;
            _result.Stroke = Brushes.Red;
            _result.StrokeThickness = 3;
            if (Application.Current.Resources.Contains("FilterResultBrush"))
            {
                _result.Stroke = (Brush)Application.Current.FindResource("FilterResultBrush");
            }
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        /// <summary>
        /// Drawing is deferred to Loaded because CreateGraph needs the control's actual size, which
        /// is still zero in the constructor.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            CreateGraph();
        }

        private void btn_disable_Checked(object sender, RoutedEventArgs e)
        {
        }
    }
}
