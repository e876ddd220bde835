/*
 * Draws a compressor transfer chart (axes, tick marks, numeric labels and a dashed grid), while an
 * AC26NCompressorGraphViewModel supplies the curve points and the polyline. A data context change
 * and the TextCanvasSizeChanged handler both lead to setGraphCurvePoints. That method rebuilds the
 * axes, copies the chart canvas size into the view model, then has it create or refresh its points
 * and draw the polyline. All dB-to-pixel mapping goes through the view model's dBToPoint with the
 * current chart canvas size, so the grid and the curve share one coordinate system.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using DBModels.ViewModels;

namespace DBModels.Views
{
    /// <summary>
    /// AC26NCompressorGraphView.xaml 的交互逻辑
    /// </summary>
    public partial class AC26NCompressorGraphView : UserControl
    {
        public AC26NCompressorGraphView()
        {
            InitializeComponent();

            this.DataContextChanged += new DependencyPropertyChangedEventHandler(AC26NCompressorGraphView_DataContextChanged);
        }

        void AC26NCompressorGraphView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // This runs before the type check because setGraphCurvePoints makes its own checks. It
            // returns early when the control has no size yet or the data context is not the graph
            // view model.
            setGraphCurvePoints();

            AC26NCompressorGraphViewModel vm = DataContext as AC26NCompressorGraphViewModel;
            if (vm == null) return;

            // Both threshold thumbs and both ratio thumbs feed the same three view model handlers,
            // which receive the thumb as sender.
            ThresholdThumb.DragStarted += new System.Windows.Controls.Primitives.DragStartedEventHandler(vm.Thumb_DragStarted);
            ThresholdThumb.DragDelta += new System.Windows.Controls.Primitives.DragDeltaEventHandler(vm.Thumb_DragDelta);
            ThresholdThumb.DragCompleted += new System.Windows.Controls.Primitives.DragCompletedEventHandler(vm.Thumb_DragCompleted);

            RatioThumb.DragStarted += new System.Windows.Controls.Primitives.DragStartedEventHandler(vm.Thumb_DragStarted);
            RatioThumb.DragDelta += new System.Windows.Controls.Primitives.DragDeltaEventHandler(vm.Thumb_DragDelta);
            RatioThumb.DragCompleted += new System.Windows.Controls.Primitives.DragCompletedEventHandler(vm.Thumb_DragCompleted);

            ThresholdThumb2.DragStarted += new System.Windows.Controls.Primitives.DragStartedEventHandler(vm.Thumb_DragStarted);
            ThresholdThumb2.DragDelta += new System.Windows.Controls.Primitives.DragDeltaEventHandler(vm.Thumb_DragDelta);
            ThresholdThumb2.DragCompleted += new System.Windows.Controls.Primitives.DragCompletedEventHandler(vm.Thumb_DragCompleted);

            RatioThumb2.DragStarted += new System.Windows.Controls.Primitives.DragStartedEventHandler(vm.Thumb_DragStarted);
            RatioThumb2.DragDelta += new System.Windows.Controls.Primitives.DragDeltaEventHandler(vm.Thumb_DragDelta);
            RatioThumb2.DragCompleted += new System.Windows.Controls.Primitives.DragCompletedEventHandler(vm.Thumb_DragCompleted);
        }

        void setGraphCurvePoints()
        {
            // Before the first layout pass both sizes are zero, so nothing is drawn until a later
            // call, such as from the size-change handler.
            if (this.ActualWidth == 0 || this.ActualHeight == 0) return;

            AC26NCompressorGraphViewModel vm = DataContext as AC26NCompressorGraphViewModel;
            if (vm == null) return;

            // RedrawChart must come first, because it sets ChartCanvas.Width and Height, which are
            // copied into the view model just below before the points are created or updated.
            RedrawChart(vm);

            vm.Height = ChartCanvas.Height;
            vm.Width = ChartCanvas.Width;

            // The first call with a size builds the points with InitPoints, and every later call
            // while IsInitialized is true uses UpdatePoints.
            if (!vm.IsInitialized)
                vm.InitPoints();
            else
                vm.UpdatePoints();

            vm.DrawPolyline();
        }


        private void TextCanvasSizeChanged(object sender, SizeChangedEventArgs e)
        {
            setGraphCurvePoints();
        }

        private void RedrawChart(AC26NCompressorGraphViewModel vm)
        {
            Brush textBrush = Brushes.White;
            double textFontSize = 9;
            FontWeight textFontWeight = FontWeights.Normal;

            // Clearing both canvases keeps repeated redraws, one per resize, from stacking
            // duplicate ticks, labels and grid lines.
            AxesCanvas.Children.Clear();
            LabelCanvas.Children.Clear();

            TextBlock txtBlock = new TextBlock();

            // AxesCanvas padding
            double top = 20;
            double left = 20;

            Canvas.SetLeft(ChartCanvas, left);
            Canvas.SetTop(ChartCanvas, top);

            Canvas.SetLeft(AxesCanvas, left);
            Canvas.SetTop(AxesCanvas, top);

            // The chart is the text canvas minus 20 px on every side, so a 300 by 200 text canvas
            // gives a 260 by 160 chart offset 20 px right and down. The label canvas spans the
            // full area so that labels can sit in the padding.
            ChartCanvas.Width = TextCanvas.ActualWidth - left * 2;
            ChartCanvas.Height = TextCanvas.ActualHeight - top * 2;
            AxesCanvas.Width = ChartCanvas.Width;
            AxesCanvas.Height = ChartCanvas.Height;

            LabelCanvas.Width = TextCanvas.ActualWidth;
            LabelCanvas.Height = TextCanvas.ActualHeight;


            //Draw axes
            Rectangle axesRect = new Rectangle();
            axesRect.Stroke = new SolidColorBrush(Colors.Black);
            axesRect.Width = ChartCanvas.Width;
            axesRect.Height = ChartCanvas.Height;
            AxesCanvas.Children.Add(axesRect);

            
            //Draw xaxis marks
            Line xaxisLine;
            // Ticks run from DBXmin to DBXmax inclusive in XTick steps, so XTick must be positive
            // for the loop to end. For example, DBXmin -60, DBXmax 0 and XTick 10 give seven
            // ticks, at -60 through 0.
            for (double x = vm.DBXmin; x <= vm.DBXmax; x += vm.XTick)
            {
                Point topPoint = vm.dBToPoint(new Point(x, vm.DBYmin), ChartCanvas.Width, ChartCanvas.Height);

                //Add tick mark
                xaxisLine = new Line();
                xaxisLine.Stroke = Brushes.White;
                xaxisLine.StrokeThickness = 0.5;
                xaxisLine.X1 = topPoint.X;
                xaxisLine.Y1 = topPoint.Y;
                xaxisLine.X2 = topPoint.X;
                // Each x tick is a 5 px stroke from the mapped point toward smaller Y, which is
                // upward on screen.
                xaxisLine.Y2 = topPoint.Y - 5;
                AxesCanvas.Children.Add(xaxisLine);

                // X Label Text
                txtBlock = new TextBlock();
                txtBlock.Text = x.ToString();
                txtBlock.Foreground = textBrush;
                txtBlock.FontSize = 9;
                txtBlock.FontWeight = FontWeights.Normal;
                txtBlock.TextAlignment = TextAlignment.Center;
                txtBlock.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                Size textSize = txtBlock.DesiredSize;

                LabelCanvas.Children.Add(txtBlock);
                // The label canvas is not offset like the chart, so the chart's left offset is
                // added back. Half the measured width is then subtracted to center the number
                // under its tick.
                Canvas.SetLeft(txtBlock, Canvas.GetLeft(ChartCanvas) + topPoint.X - textSize.Width / 2);
                Canvas.SetBottom(txtBlock, 2);
                
            }

            // This caption gives the x axis unit in the bottom right corner of the label canvas.
            txtBlock = new TextBlock();
            txtBlock.Text = "dBu";
            txtBlock.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
            Size textSize2 = txtBlock.DesiredSize;

            txtBlock.Foreground = textBrush;
            txtBlock.FontSize = textFontSize;
            txtBlock.FontWeight = textFontWeight;
            txtBlock.TextAlignment = TextAlignment.Center;
            LabelCanvas.Children.Add(txtBlock);

            Canvas.SetRight(txtBlock, 1);
            Canvas.SetBottom(txtBlock, 1);
            

            //Draw yaxis marks
            for (double y = vm.DBYmin; y <= vm.DBYmax; y += vm.YTick)
            {
                
               
                // Y ticks are mapped at x equal to DBXmin, and each stroke runs 5 px toward larger
                // X.
                Point rightPoint = vm.dBToPoint(new Point(vm.DBXmin, y), ChartCanvas.Width, ChartCanvas.Height);


                //Add tick mark
                xaxisLine = new Line();
                xaxisLine.Stroke = Brushes.White;
                xaxisLine.StrokeThickness = 0.5;
                xaxisLine.X1 = rightPoint.X;
                xaxisLine.Y1 = rightPoint.Y;
                xaxisLine.X2 = rightPoint.X + 5;
                xaxisLine.Y2 = rightPoint.Y;
                AxesCanvas.Children.Add(xaxisLine);

                // Y Label Text
                txtBlock = new TextBlock();
                txtBlock.Text = y.ToString();
                txtBlock.Foreground = textBrush;
                txtBlock.FontSize = textFontSize;
                txtBlock.FontWeight = textFontWeight;
                txtBlock.TextAlignment = TextAlignment.Right;
                txtBlock.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                Size textSize = txtBlock.DesiredSize;
                

                LabelCanvas.Children.Add(txtBlock);
                // A right offset of LabelCanvas.Width minus 15 ends each right-aligned number 15
                // px from the label canvas's left side. The top is the tick's Y plus the chart
                // offset minus half the text height, which centers the number on its tick.
                Canvas.SetRight(txtBlock, LabelCanvas.Width - 15);
                Canvas.SetTop(txtBlock, Canvas.GetTop(ChartCanvas) + rightPoint.Y - textSize.Height / 2);
            }

            txtBlock = new TextBlock();
            txtBlock.Text = "dBu";
            txtBlock.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
            Size textSize3 = txtBlock.DesiredSize;


            txtBlock.Foreground = textBrush;
            txtBlock.FontSize = textFontSize;
            txtBlock.FontWeight = textFontWeight;
            txtBlock.TextAlignment = TextAlignment.Left;
            LabelCanvas.Children.Add(txtBlock);

            // The y axis unit caption goes in the top left corner.
            Canvas.SetLeft(txtBlock, 1);
            Canvas.SetTop(txtBlock, 1);

            //// X draw grid
            Line gridLine;
            // Grid lines start one step in and stop before the maximum, so the extreme values get
            // no dashed line. With the earlier example, that gives five lines, at -50 through -10.
            for (double x = vm.DBXmin + vm.XTick; x < vm.DBXmax; x += vm.XTick)
            {
                gridLine = new Line();
                gridLine.StrokeThickness = 0.5;
                gridLine.Stroke = Brushes.White;
                gridLine.StrokeDashArray = new DoubleCollection(new double[] { 1, 2 });
                gridLine.X1 = vm.dBToPoint(new Point(x, vm.DBYmin), ChartCanvas.Width, ChartCanvas.Height).X;
                gridLine.Y1 = vm.dBToPoint(new Point(x, vm.DBYmin), ChartCanvas.Width, ChartCanvas.Height).Y;
                gridLine.X2 = vm.dBToPoint(new Point(x, vm.DBYmax), ChartCanvas.Width, ChartCanvas.Height).X;
                gridLine.Y2 = vm.dBToPoint(new Point(x, vm.DBYmax), ChartCanvas.Width, ChartCanvas.Height).Y;
                AxesCanvas.Children.Add(gridLine);
            }

            // Y draw grid
            for (double y = vm.DBYmin + vm.YTick; y < vm.DBYmax; y += vm.YTick)
            {
                // Horizontal grid lines use the same exclusive range between DBYmin and DBYmax,
                // stepping by YTick, each drawn from x equal to DBXmin to x equal to DBXmax.
                gridLine = new Line();
                gridLine.StrokeThickness = 0.5;
                gridLine.Stroke = Brushes.White;
                gridLine.StrokeDashArray = new DoubleCollection(new double[] { 1, 2 });
                gridLine.X1 = vm.dBToPoint(new Point(vm.DBXmin, y), ChartCanvas.Width, ChartCanvas.Height).X;
                gridLine.Y1 = vm.dBToPoint(new Point(vm.DBXmin, y), ChartCanvas.Width, ChartCanvas.Height).Y;
                gridLine.X2 = vm.dBToPoint(new Point(vm.DBXmax, y), ChartCanvas.Width, ChartCanvas.Height).X;
                gridLine.Y2 = vm.dBToPoint(new Point(vm.DBXmax, y), ChartCanvas.Width, ChartCanvas.Height).Y;
                AxesCanvas.Children.Add(gridLine);
            }

            
        }

    }
}
