/*
 * Builds and drives an interactive equalizer editor. AttachVm creates three things for each filter
 * of an EqualizerViewModel: a side control, a curve drawn from the filter's points, and a
 * draggable edit point. CreateGraph, rerun on every resize, sizes the canvases, draws the gain,
 * phase and frequency grid, and places those elements together with the combined response and
 * phase curves. Moving an edit point is turned into frequency and gain on its filter, and filter
 * changes are copied back onto the edit point, both through PropertyChanged events. Gain and delay
 * drags from sliders and up-down controls hold off equalizer sending until the drag ends, then may
 * send once. The drag and button handlers read the view model attached by AttachVm, so it must be
 * attached before the view is used.
 */
using NorroVia.Converters;
using NorroVia.Models;
using NorroVia.UserControls;
using NorroVia.Utils;
using NorroVia.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;


namespace NorroVia.Views {

    /// <summary>
    /// EqualizerView3
    /// </summary>
    public partial class EqualizerView3 : System.Windows.Controls.UserControl {

        /// <summary>
        /// View model set by AttachVm. It is null until then, which CreateGraph and the Unloaded
        /// handler check for.
        /// </summary>
        private EqualizerViewModel vm;
        /// <summary>
        /// Per-filter curves in the same order as vm.Filters. AttachVm rebuilds them and
        /// CreateGraph adds them to m_filterList.
        /// </summary>
        private List<Polyline> myCurveList;
        private List<Thumb> myThumbList;
        /// <summary>
        /// Edit points in the same order as vm.Filters. filterViewModel_PropertyChanged looks them
        /// up by FilterViewModel.Index, so that index must equal the filter's position in the list.
        /// </summary>
        private List<EditPointView> myEditPointList;
        /// <summary>
        /// Combined response curve drawn from vm.Points. It is red unless a FilterResultBrush
        /// resource exists.
        /// </summary>
        private Polyline result;
        /// <summary>
        /// Phase of the combined response, drawn from vm.PointsPhase and placed in its own canvas,
        /// m_filterListPhase.
        /// </summary>
        private Polyline resultPhase;

        /// <summary>
        /// Leaves vm unset, so AttachVm must be called before the graph, buttons or drag handlers
        /// are used.
        /// </summary>
        public EqualizerView3() {
            InitializeComponent();
            CreateBinding();
            ViewUtil.CreateSliderTickbar(EqualizerGain);
        }

        /// <summary>
        /// Same as the parameterless constructor, except that the view model is attached before the
        /// bindings and tick bar are set up.
        /// </summary>
        public EqualizerView3(EqualizerViewModel _vm) {
            InitializeComponent();
            AttachVm(_vm);
            CreateBinding();
            ViewUtil.CreateSliderTickbar(EqualizerGain);
        }

        /// <summary>
        /// Enables each editing control only while Application.Current.Option.IsFilterEditable is
        /// true. One Binding object serves all eleven SetBinding calls, and its path is resolved
        /// against the application object itself.
        /// </summary>
        private void CreateBinding() {
            Binding editableBinding = new Binding();
            editableBinding.Path = new PropertyPath("Option.IsFilterEditable", new object[0]);
            editableBinding.Source = Application.Current;
            EqualizerDelay.SetBinding(UIElement.IsEnabledProperty, editableBinding);
            ud_delayMeters.SetBinding(UIElement.IsEnabledProperty, editableBinding);
            ud_gain.SetBinding(UIElement.IsEnabledProperty, editableBinding);
            EqualizerGain.SetBinding(UIElement.IsEnabledProperty, editableBinding);
            ud_delay.SetBinding(UIElement.IsEnabledProperty, editableBinding);
            btn_invPhase.SetBinding(UIElement.IsEnabledProperty, editableBinding);
            btn_flatten.SetBinding(UIElement.IsEnabledProperty, editableBinding);
            btn_load.SetBinding(UIElement.IsEnabledProperty, editableBinding);
            btn_disable.SetBinding(UIElement.IsEnabledProperty, editableBinding);
            SendButton.SetBinding(UIElement.IsEnabledProperty, editableBinding);
            SaveButton.SetBinding(UIElement.IsEnabledProperty, editableBinding);
        }

        /// <summary>
        /// Removes the IsEnabled bindings from the controls listed here; it is called when the view
        /// unloads.
        /// </summary>
        private void ClearBinding() {
            BindingOperations.ClearBinding(EqualizerDelay, UIElement.IsEnabledProperty);
            BindingOperations.ClearBinding(ud_delayMeters, UIElement.IsEnabledProperty);
            BindingOperations.ClearBinding(ud_delay, UIElement.IsEnabledProperty);
            BindingOperations.ClearBinding(btn_invPhase, UIElement.IsEnabledProperty);
            BindingOperations.ClearBinding(btn_flatten, UIElement.IsEnabledProperty);
            BindingOperations.ClearBinding(btn_load, UIElement.IsEnabledProperty);
            BindingOperations.ClearBinding(btn_disable, UIElement.IsEnabledProperty);
            BindingOperations.ClearBinding(SendButton, UIElement.IsEnabledProperty);
            BindingOperations.ClearBinding(SaveButton, UIElement.IsEnabledProperty);
        }

        /// <summary>
        /// Keeps the first six children of controlGrid and removes every later one, which are the
        /// filter views an earlier AttachVm added. The grid must hold at least six children, or
        /// RemoveRange throws. Unhooking graph_MouseDown here stops AttachVm from subscribing it
        /// twice.
        /// </summary>
        private void Reset() {
            int count = controlGrid.Children.Count;
            controlGrid.Children.RemoveRange(6, count - 6);
            graph.MouseDown -= graph_MouseDown;
        }

        /// <summary>
        /// For filter i it builds a DBFilterView in grid column i+1, a curve, and an EditPointView
        /// numbered i+1 with z-index i+1, so higher-numbered points lie on top. Nothing goes onto
        /// the graph canvases here; CreateGraph places these elements.
        /// </summary>
        public void AttachVm(EqualizerViewModel _vm) {
            vm = _vm;
            this.DataContext = vm;
            vm.PropertyChanged += eqvm_PropertyChanged;
            Reset();
            myCurveList = new List<Polyline>();
            myThumbList = new List<Thumb>();
            myEditPointList = new List<EditPointView>();
            // The converter's brushes are static, so these defaults, or the theme resources below,
            // apply to every ColorIsCurrentConverter instance at once.
            ColorIsCurrentConverter.current = new SolidColorBrush(Colors.Blue);
            ColorIsCurrentConverter.notCurrent = new SolidColorBrush(Colors.Gray);
            if (Application.Current.Resources.Contains("SelectedFilterBrush")) {
                ColorIsCurrentConverter.current = (Brush)Application.Current.FindResource("SelectedFilterBrush");
            }
            if (Application.Current.Resources.Contains("UnselectedFilterBrush")) {
                ColorIsCurrentConverter.notCurrent = (Brush)Application.Current.FindResource("UnselectedFilterBrush");
            }
            // Each pass appends to myCurveList and myEditPointList at index i, which keeps both
            // aligned with vm.Filters.
            for (int i = 0; i < vm.Filters.Count; i++) {
                DBFilterView filterView = new DBFilterView();
                filterView.DataContext = vm.Filters[i];
                filterView.zindex = i + 1;
                Grid.SetRow(filterView, 0);
                Grid.SetColumn(filterView, i + 1);
                Grid.SetRowSpan(filterView, 7);
                controlGrid.Children.Add(filterView);

                // The curve takes its thickness and colour from IsCurrent and its visibility from
                // IsVisible. Selecting or hiding a filter therefore restyles it without rebuilding
                // the graph.
                Polyline curve = new Polyline();
                curve.Points = vm.Filters[i].Points;
                curve.Stroke = Brushes.White;
                Binding thicknessBinding = new Binding();
                thicknessBinding.Source = vm.Filters[i];
                thicknessBinding.Path = new PropertyPath("IsCurrent", new object[0]);
                thicknessBinding.Mode = BindingMode.OneWay;
                thicknessBinding.Converter = new NorroVia.Converters.ThicknessConverter();
                curve.SetBinding(Shape.StrokeThicknessProperty, thicknessBinding);
                Binding strokeBinding = new Binding();
                strokeBinding.Source = vm.Filters[i];
                strokeBinding.Path = new PropertyPath("IsCurrent", new object[0]);
                strokeBinding.Mode = BindingMode.OneWay;
                strokeBinding.Converter = new ColorIsCurrentConverter();
                curve.SetBinding(Shape.StrokeProperty, strokeBinding);
                Binding curveVisibilityBinding = new Binding();
                curveVisibilityBinding.Source = vm.Filters[i];
                curveVisibilityBinding.Path = new PropertyPath("IsVisible", new object[0]);
                curveVisibilityBinding.Mode = BindingMode.OneWay;
                curveVisibilityBinding.Converter = new VisibilityConverter();
                curve.SetBinding(UIElement.VisibilityProperty, curveVisibilityBinding);
                curve.Opacity = 0.7;
                myCurveList.Add(curve);

                // The edit point starts at the filter's handle position and normalized bandwidth.
                // epvm_PropertyChanged then carries later moves back to the filter.
                EditPointViewModel editPointVm = new EditPointViewModel();
                editPointVm.Filter = vm.Filters[i];
                EditPointView editPoint = new EditPointView();
                editPoint.DataContext = editPointVm;
                editPointVm.CenterX = vm.Filters[i].FilterHandleX;
                editPointVm.CenterY = vm.Filters[i].FilterHandleY;
                editPointVm.SetNormalizedLen(vm.Filters[i].BwNormalized);
                editPoint.MouseEnter += epv_MouseEnter;
                // ApplyTemplate builds the thumb's template now, before the thumb is in the visual
                // tree, so FindName can reach the filterNumber text. If the template has no such
                // element, the number is simply not set.
                editPoint.th_center.ApplyTemplate();
                TextBlock filterNumber = editPoint.th_center.Template.FindName("filterNumber", editPoint.th_center) as TextBlock;
                if (filterNumber != null) {
                    filterNumber.Text = (i + 1).ToString();
                }
                Panel.SetZIndex(editPoint, i + 1);
                editPointVm.PropertyChanged += epvm_PropertyChanged;
                myEditPointList.Add(editPoint);

                Binding pointVisibilityBinding = new Binding();
                pointVisibilityBinding.Source = vm.Filters[i];
                pointVisibilityBinding.Path = new PropertyPath("IsVisible", new object[0]);
                pointVisibilityBinding.Converter = new VisibilityConverter();
                editPoint.SetBinding(UIElement.VisibilityProperty, pointVisibilityBinding);
                // The centre thumb and both side thumbs share one background binding on IsCurrent,
                // so all three change colour together.
                Binding backgroundBinding = new Binding();
                backgroundBinding.Source = vm.Filters[i];
                backgroundBinding.Path = new PropertyPath("IsCurrent", new object[0]);
                backgroundBinding.Mode = BindingMode.OneWay;
                backgroundBinding.Converter = new ColorIsCurrentConverter();
                BindingOperations.SetBinding(editPoint.th_center, Control.BackgroundProperty, backgroundBinding);
                BindingOperations.SetBinding(editPoint.th_left, Control.BackgroundProperty, backgroundBinding);
                BindingOperations.SetBinding(editPoint.th_right, Control.BackgroundProperty, backgroundBinding);
                // Handle, bandwidth and Q changes on the filter are copied to the edit point by
                // filterViewModel_PropertyChanged. The Unloaded handler removes this subscription.
                vm.Filters[i].PropertyChanged += filterViewModel_PropertyChanged;
            }
            result = new Polyline();
            result.Points = vm.Points;
            result.Stroke = Brushes.Red;
            result.StrokeThickness = 3;
            resultPhase = new Polyline();
            resultPhase.Points = vm.PointsPhase;
            resultPhase.Stroke = Brushes.Yellow;
            resultPhase.StrokeThickness = 2;
            resultPhase.Opacity = 0.5;
            if (Application.Current.Resources.Contains("FilterResultBrush")) {
                result.Stroke = (Brush)Application.Current.FindResource("FilterResultBrush");
            }
            // Reset removed this handler beforehand, so after any number of attaches it is
            // subscribed once.
            graph.MouseDown += graph_MouseDown;
            // Hooks the drag start and end events of the gain and delay controls.
            CreateHandler();
        }

        /// <summary>
        /// Redraws the filter layer into m_filter when the view model raises DrawFilterLayer, so
        /// the view model can ask for a redraw without holding the canvas.
        /// </summary>
        private void eqvm_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            EqualizerViewModel equalizer = sender as EqualizerViewModel;
            if (equalizer != null && e.PropertyName == "DrawFilterLayer") {
                equalizer.DrawFilterLayer(m_filter);
            }
        }

        /// <summary>
        /// Compact layout that hides the gain and delay panel and lets FiltersGrid take that column
        /// as well.
        /// </summary>
        public void ModifyGraphic() {
            GainDelayBorder.Visibility = Visibility.Collapsed;
            Grid.SetColumn(FiltersGrid, 0);
            Grid.SetColumnSpan(FiltersGrid, 2);
        }

        /// <summary>
        /// Hovering an edit point makes its filter the current one, which restyles its curve and
        /// thumbs through the IsCurrent bindings.
        /// </summary>
        private void epv_MouseEnter(object sender, MouseEventArgs e) {
            EqualizerViewModel equalizer = this.DataContext as EqualizerViewModel;
            if (equalizer != null) {
                EditPointView editPoint = sender as EditPointView;
                if (editPoint != null) {
                    EditPointViewModel editPointVm = editPoint.DataContext as EditPointViewModel;
                    if (editPointVm != null) {
                        FilterViewModel filter = editPointVm.Filter;
                        if (filter != null) {
                            equalizer.UpdateCurrentFilter(filter);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Screen x and y go through GraphData to a frequency, cut to whole Hz by the int cast, and
        /// to a gain; SetFreqGain applies both to the filter. A ReqSend notification from the edit
        /// point only raises the filter's ReqSend flag.
        /// </summary>
        private void epvm_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            EditPointViewModel editPointVm = sender as EditPointViewModel;
            if (editPointVm != null) {
                if (e.PropertyName == "CenterX" || e.PropertyName == "CenterY") {
                    double x = editPointVm.CenterX;
                    double y = editPointVm.CenterY;
                    int freq = (int)vm.GraphData.ScreenToFreq(x, y);
                    double gain = vm.GraphData.ScreenToGain(x, y);
                    editPointVm.Filter.SetFreqGain(freq, gain);
                }
                if (e.PropertyName == "ReqSend") {
                    editPointVm.Filter.ReqSend = true;
                }
            }
        }

        private void graph_MouseDown(object sender, MouseButtonEventArgs e) {
        }

        /// <summary>
        /// Removes the subscriptions and bindings AttachVm and CreateBinding placed on objects that
        /// outlive the view, then removes the filter layer. Nothing happens if no view model was
        /// attached.
        /// </summary>
        private void MyEqualizerView_Unloaded(object sender, RoutedEventArgs e) {
            if (vm == null) {
                return;
            }
            for (int i = 0; i < vm.Filters.Count; i++) {
                vm.Filters[i].PropertyChanged -= filterViewModel_PropertyChanged;
            }
            vm.RemoveFilterLayer();
            ClearBinding();
            vm.PropertyChanged -= eqvm_PropertyChanged;
        }

        /// <summary>
        /// Copies filter changes onto the matching edit point, found by filter.Index; an Index
        /// outside myEditPointList throws. Bw and Q both set the handle length, taken from
        /// BwNormalized or QNormalized according to which one changed. Other property names are
        /// ignored.
        /// </summary>
        private void filterViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            FilterViewModel filter = sender as FilterViewModel;
            if (filter != null) {
                int index = filter.Index;
                if (e.PropertyName == "FilterHandleX") {
                    (myEditPointList[index].DataContext as EditPointViewModel).CenterX = filter.FilterHandleX;
                    return;
                }
                if (e.PropertyName == "FilterHandleY") {
                    (myEditPointList[index].DataContext as EditPointViewModel).CenterY = filter.FilterHandleY;
                    return;
                }
                if (e.PropertyName == "Bw") {
                    (myEditPointList[index].DataContext as EditPointViewModel).SetNormalizedLen(filter.BwNormalized);
                    return;
                }
                if (e.PropertyName == "Q") {
                    (myEditPointList[index].DataContext as EditPointViewModel).SetNormalizedLen(filter.QNormalized);
                }
            }
        }

        /// <summary>
        /// Rebuilds every graph layer from scratch for the current size of m_root. The canvases are
        /// cleared first because the same curve and edit point objects are re-added each time, and
        /// a WPF element can have only one parent.
        /// </summary>
        public void CreateGraph() {
            graph.Children.Clear();
            m_phaseLabel.Children.Clear();
            m_filterList.Children.Clear();
            m_filterListPhase.Children.Clear();
            if (vm == null) {
                return;
            }
            // UpdateGraphParameters sets the scale and borders, so it must run before any
            // GraphData value or conversion used below.
            vm.UpdateGraphParameters(m_root.ActualHeight, m_root.ActualWidth);
            graph.Width = m_root.ActualWidth;
            // Every layer is as wide as m_root and as tall as m_root minus the bottom border,
            // which leaves room for the frequency labels under the grid.
            graph.Height = m_root.ActualHeight - vm.GraphData.Border.Bottom;
            m_phaseLabel.Width = m_root.ActualWidth;
            m_phaseLabel.Height = m_root.ActualHeight - vm.GraphData.Border.Bottom;
            m_filterList.Width = m_root.ActualWidth;
            m_filterList.Height = m_root.ActualHeight - vm.GraphData.Border.Bottom;
            m_filterListPhase.Width = m_root.ActualWidth;
            m_filterListPhase.Height = m_root.ActualHeight - vm.GraphData.Border.Bottom;
            m_filter.Width = m_root.ActualWidth;
            m_filter.Height = m_root.ActualHeight - vm.GraphData.Border.Bottom;
            vm.DrawFilterLayer(m_filter);

            double scaleY = vm.GraphData.ScaleY;
            int gain = vm.GraphData.Spectrum.GainMax;
            double y = vm.GraphData.Border.Top;
            double phase = vm.GraphData.Spectrum.PhaseMax;
            // Draws one gain line per 3 dB and splits the phase range into the same number of
            // steps, so each gain line also carries a phase value. For example, GainMax 12 and
            // GainMin -12 give lineCount 8. With PhaseMax 180 and PhaseMin -180, phaseStep is then
            // 45, and the lines read 180, 135, 90, 45, 0 and so on down to -180.
            int gainStep = 3;
            int lineCount = (vm.GraphData.Spectrum.GainMax - vm.GraphData.Spectrum.GainMin) / gainStep;
            double phaseStep = (phase - vm.GraphData.Spectrum.PhaseMin) / lineCount;
            // Only these phase values get a label. With a range of ±15 dB, phaseStep is 36, so
            // only 180, 0 and -180 are reached.
            double[] phaseLabels = new double[] { 180, 90, 0, -90, -180 };
            double bottom = m_root.ActualHeight - vm.GraphData.Border.Bottom;
            // y advances gainStep * scaleY per line, so scaleY is pixels per dB. The extra pixel
            // keeps the GainMin line when rounding puts y just past the bottom.
            while (y <= bottom + 1) {
                Line gainLine = new Line();
                gainLine.X1 = vm.GraphData.Border.Left;
                gainLine.X2 = m_root.ActualWidth - vm.GraphData.Border.Right;
                gainLine.Y1 = y;
                gainLine.Y2 = y;
                // The 0 dB line is white so it stands out from the grey grid. Gain falls in steps
                // of 3 from GainMax, so a line lands on 0 only when GainMax is a multiple of 3.
                if (gain == 0) {
                    gainLine.Stroke = Brushes.White;
                } else {
                    gainLine.Stroke = Brushes.Gray;
                }
                y += gainStep * scaleY;
                graph.Children.Add(gainLine);

                // Each label is measured and arranged by hand so its size is known before placing
                // it. It sits right-aligned against the left end of its line and is centred on it
                // vertically.
                Label gainLabel = new Label();
                gainLabel.Content = gain.ToString();
                gainLabel.Foreground = Brushes.Gray;
                gainLabel.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                Rect gainBounds = new Rect(gainLabel.DesiredSize);
                gainLabel.Arrange(gainBounds);
                Canvas.SetLeft(gainLabel, gainLine.X1 - gainBounds.Width);
                Canvas.SetTop(gainLabel, gainLine.Y1 - gainBounds.Height / 2);
                graph.Children.Add(gainLabel);
                gain -= gainStep;

                // The match uses the phase cut toward zero, so a label appears only when that
                // integer part is exactly one of the listed values. The label is placed at the
                // right end of the line.
                int phaseValue = (int)phase;
                if (phaseLabels.Contains((double)phaseValue)) {
                    Label phaseLabel = new Label();
                    phaseLabel.Content = phaseValue.ToString();
                    phaseLabel.Foreground = Brushes.Gray;
                    phaseLabel.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                    Rect phaseBounds = new Rect(phaseLabel.DesiredSize);
                    phaseLabel.Arrange(phaseBounds);
                    Canvas.SetLeft(phaseLabel, gainLine.X2);
                    Canvas.SetTop(phaseLabel, gainLine.Y1 - phaseBounds.Height / 2);
                    m_phaseLabel.Children.Add(phaseLabel);
                }
                phase -= phaseStep;
            }

            // Vertical lines run down from FreqMax. The step is 10000 above 10 kHz, 1000 above 1
            // kHz, 100 above 100 Hz and 10 otherwise. Starting from 20000 this gives 20000, 10000,
            // 9000 … 1000, 900 … 100, 90 … until the value drops below FreqMin. The text is taken
            // before the step, so the first line reads 20k.
            double freq = vm.GraphData.Spectrum.FreqMax;
            double lastLabelLeft = double.MaxValue;
            while (freq >= vm.GraphData.Spectrum.FreqMin) {
                Line freqLine = new Line();
                freqLine.Y1 = vm.GraphData.Border.Top;
                freqLine.Y2 = m_root.ActualHeight - vm.GraphData.Border.Bottom;
                freqLine.X1 = vm.GraphData.FreqToScreen(freq);
                freqLine.X2 = freqLine.X1;
                freqLine.Stroke = Brushes.Gray;
                string text;
                // Values from 1000 up are shown in thousands with a k suffix; because freq is a
                // double, 1500 would read 1.5k.
                if (freq >= 1000) {
                    text = (freq / 1000).ToString() + "k";
                } else {
                    text = freq.ToString();
                }
                if (freq > 10000) {
                    freq -= 10000;
                } else if (freq > 1000) {
                    freq -= 1000;
                } else if (freq > 100) {
                    freq -= 100;
                } else {
                    freq -= 10;
                }
                graph.Children.Add(freqLine);

                Label freqLabel = new Label();
                freqLabel.Content = text;
                freqLabel.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                Rect freqBounds = new Rect(freqLabel.DesiredSize);
                freqLabel.Arrange(freqBounds);
                freqLabel.Foreground = Brushes.Gray;
                // Labels are placed from right to left, and lastLabelLeft holds the left edge of
                // the last label shown. A new label is added only if its right edge lies strictly
                // left of that edge, so labels that would overlap are left out while their lines
                // are still drawn.
                double left = freqLine.X1 - freqBounds.Width / 2;
                if (lastLabelLeft > left + freqBounds.Width) {
                    Canvas.SetLeft(freqLabel, freqLine.X1 - freqBounds.Width / 2);
                    Canvas.SetTop(freqLabel, freqLine.Y2);
                    graph.Children.Add(freqLabel);
                    lastLabelLeft = left;
                }
            }

            // Curves are added first and edit points after them, so the points draw above the
            // curves. result is added last to m_filterList and therefore lies above everything
            // else in it.
            foreach (Polyline curve in myCurveList) {
                m_filterList.Children.Add(curve);
            }
            foreach (Thumb thumb in myThumbList) {
                m_filterList.Children.Add(thumb);
            }
            // The screen positions of the frequency and gain limits are handed to each edit
            // point's view model through SetMinMax.
            double leftX = vm.GraphData.FreqToScreen(vm.GraphData.Spectrum.FreqMin);
            double rightX = vm.GraphData.FreqToScreen(vm.GraphData.Spectrum.FreqMax);
            double topY = vm.GraphData.GainToScreen(vm.GraphData.Spectrum.GainMax);
            double bottomY = vm.GraphData.GainToScreen(vm.GraphData.Spectrum.GainMin);
            foreach (EditPointView editPoint in myEditPointList) {
                m_filterList.Children.Add(editPoint);
                EditPointViewModel editPointVm = editPoint.DataContext as EditPointViewModel;
                editPointVm.SetMinMax(leftX, rightX, topY, bottomY);
            }
            m_filterList.Children.Add(result);
            m_filterListPhase.Children.Add(resultPhase);
            vm.DrawAll();
        }

        /// <summary>
        /// The whole graph is rebuilt on every size change, because all positions are derived from
        /// the actual size of m_root.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e) {
            CreateGraph();
        }

        private void Button_Click(object sender, RoutedEventArgs e) {
            // Resets the equalizer's filters through the view model.
            vm.Flatten();
        }

        /// <summary>
        /// Load takes an equalizer file's settings as edits and sends them once; Save writes the
        /// equalizer to a file; Send sends it and then asks the device to store it.
        /// </summary>
        private void LoadButton_Click(object sender, RoutedEventArgs e) {
            // Cancelling the dialog does nothing. Any exception from reading the file or copying
            // it into the view model is caught and shown in a message box.
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Filter = "Equalizer json file(*.rde) |*.rde";
            // Both dialogs open in the folder App.GetMyDocPath returns and show only .rde files.
            dialog.InitialDirectory = App.GetMyDocPath();
            if (dialog.ShowDialog() == true) {
                try {
                    vm.CopyFrom(SynopticDataSource.EqLoad(dialog.FileName));
                }
                catch (Exception ex) {
                    MessageBox.Show(ex.Message);
                }
            }
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e) {
            Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();
            dialog.Filter = "Equalizer json file(*.rde) |*.rde";
            dialog.InitialDirectory = App.GetMyDocPath();
            if (dialog.ShowDialog() == true) {
                SynopticDataSource.EqSave(dialog.FileName, vm);
            }
        }

        private void SendButton_Click(object sender, RoutedEventArgs e) {
            vm.EqSend();
            vm.EqStore();
        }

        /// <summary>
        /// On Return, pushes the edited text to its binding source at once, whatever update trigger
        /// the binding uses. For UpDown and UpDown2 the binding lives on their inner TextBox. Other
        /// keys and other sender types are left alone, and the key is not marked as handled.
        /// </summary>
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e) {
            UpDown upDown = sender as UpDown;
            TextBox textBox = sender as TextBox;
            UpDown2 upDown2 = sender as UpDown2;
            BindingExpression expression = null;
            if (e.Key == Key.Return) {
                if (upDown != null) {
                    expression = upDown.TextBox.GetBindingExpression(TextBox.TextProperty);
                } else if (textBox != null) {
                    expression = textBox.GetBindingExpression(TextBox.TextProperty);
                } else if (upDown2 != null) {
                    expression = upDown2.TextBox.GetBindingExpression(TextBox.TextProperty);
                }
                if (expression != null) {
                    expression.UpdateSource();
                }
            }
        }

        /// <summary>
        /// The sliders receive Thumb drag events as routed events bubbling up from their thumb,
        /// while the up-down controls raise their own events. Delay controls finish with
        /// delayDragCompleted and gain controls with gainDragCompleted, so each obeys its own live
        /// option.
        /// </summary>
        private void CreateHandler() {
            if (EqualizerDelay != null) {
                EqualizerDelay.AddHandler(Thumb.DragStartedEvent, new DragStartedEventHandler(dragStarted));
                EqualizerDelay.AddHandler(Thumb.DragCompletedEvent, new DragCompletedEventHandler(delayDragCompleted));
            }
            if (EqualizerGain != null) {
                EqualizerGain.AddHandler(Thumb.DragStartedEvent, new DragStartedEventHandler(dragStarted));
                EqualizerGain.AddHandler(Thumb.DragCompletedEvent, new DragCompletedEventHandler(gainDragCompleted));
            }
            if (ud_gain != null) {
                ud_gain.DragStartedEvent += dragStarted;
                ud_gain.DragCompletedEvent += gainDragCompleted;
            }
            if (ud_delay != null) {
                ud_delay.DragStartedEvent += dragStarted;
                ud_delay.DragCompletedEvent += delayDragCompleted;
            }
            if (ud_delayMeters != null) {
                ud_delayMeters.DragStartedEvent += dragStarted;
                ud_delayMeters.DragCompletedEvent += delayDragCompleted;
            }
        }

        /// <summary>
        /// Turns off equalizer sending on SOVM and GenEq, whichever are set, while a drag is under
        /// way. DataContext is used without a null check, so a view model must already be attached.
        /// </summary>
        public void dragStarted(object sender, DragStartedEventArgs e) {
            EqualizerViewModel equalizer = this.DataContext as EqualizerViewModel;
            if (equalizer.SOVM != null) {
                equalizer.SOVM.SendEqDisabled = true;
            }
            if (equalizer.GenEq != null) {
                equalizer.GenEq.SendEqDisabled = true;
            }
        }

        /// <summary>
        /// Ends a delay drag. It turns sending back on, tells SOVM that the screen equalizer
        /// changed, and sends once only when the EqDelayLive option is set. The confirm value
        /// SendEq writes back is not read here.
        /// </summary>
        public void delayDragCompleted(object sender, DragCompletedEventArgs e) {
            EqualizerViewModel equalizer = this.DataContext as EqualizerViewModel;
            if (equalizer.SOVM != null) {
                equalizer.SOVM.SendEqDisabled = false;
                equalizer.SOVM.ScreenEqualizerChanged(false);
                if ((Application.Current as App).Option.EqDelayLive) {
                    SynopticObjectViewModel.EConfirm confirm = SynopticObjectViewModel.EConfirm.UNK;
                    equalizer.SOVM.SendEq(false, ref confirm);
                }
            }
            if (equalizer.GenEq != null) {
                equalizer.GenEq.SendEqDisabled = false;
                if ((Application.Current as App).Option.EqDelayLive) {
                    SynopticObjectViewModel.EConfirm confirm = SynopticObjectViewModel.EConfirm.UNK;
                    equalizer.GenEq.SendEq(ref confirm, equalizer.CreateFilterHeader());
                }
            }
        }

        /// <summary>
        /// Same steps as delayDragCompleted, except that the EqGainLive option decides whether to
        /// send.
        /// </summary>
        public void gainDragCompleted(object sender, DragCompletedEventArgs e) {
            EqualizerViewModel equalizer = this.DataContext as EqualizerViewModel;
            if (equalizer.SOVM != null) {
                equalizer.SOVM.SendEqDisabled = false;
                equalizer.SOVM.ScreenEqualizerChanged(false);
                if ((Application.Current as App).Option.EqGainLive) {
                    SynopticObjectViewModel.EConfirm confirm = SynopticObjectViewModel.EConfirm.UNK;
                    equalizer.SOVM.SendEq(false, ref confirm);
                }
            }
            if (equalizer.GenEq != null) {
                equalizer.GenEq.SendEqDisabled = false;
                if ((Application.Current as App).Option.EqGainLive) {
                    SynopticObjectViewModel.EConfirm confirm = SynopticObjectViewModel.EConfirm.UNK;
                    equalizer.GenEq.SendEq(ref confirm, equalizer.CreateFilterHeader());
                }
            }
        }
    }
}
