/*
 * Code-behind for the compressor level panel. When the data context becomes a CompressorViewModel,
 * it sets range and step values on the threshold, ratio and post-gain sliders from static
 * constants and fills in their unit captions. It also routes each slider's thumb drag events to
 * that view model. Pressing Return in a bound text box, or in an UpDown's inner box, pushes its
 * Text to the binding source immediately.
 */
using NorroVia.UserControls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using DBModels;
using DBModels.ViewModels;

namespace DBModels.Views
{
    /// <summary>
    /// AC26NCompressorControlsView.xaml 的交互逻辑
    /// </summary>
    public partial class AC26NCompressorControlsView : UserControl
    {
        public AC26NCompressorControlsView()
        {
           
            InitializeComponent();
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(AC26NCompressorControlsView_DataContextChanged);
        }

        void AC26NCompressorControlsView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var vm = DataContext as CompressorViewModel;
            // A null or other data context returns before both the range setup and the handler
            // wiring below, so drag events are then routed to no view model.
            if (vm == null) return;

                thrSlider.Minimum = CompressorViewModel.THRESHOLD_MINIMUM_VALUE;
                thrSlider.Maximum = CompressorViewModel.THRESHOLD_MAXIMUM_VALUE;
                thrSlider.LargeChange = CompressorViewModel.THRESHOLD_LARGECHANGE_VALUE;
                thrSlider.TickFrequency = CompressorViewModel.THRESHOLD_TICKFREQUENCY_VALUE;
                // UMA and Tag are set to empty strings on the threshold slider, and the same is
                // done for post-gain; the ratio slider keeps its own values.
                thrSlider.UMA = "";
                thrSlider.Tag = "";

                // Threshold and post-gain both show the dBu caption, while ratio uses the :1
                // suffix.
                thrUdTxt.Text = "dBu";

                ratioSlider.Minimum = CompressorViewModel.RATIO_MINIMUM_VALUE;
                ratioSlider.Maximum = CompressorViewModel.RATIO_MAXIMUM_VALUE;
                ratioSlider.LargeChange = CompressorViewModel.RATIO_LARGECHANGE_VALUE;
                ratioSlider.TickFrequency = CompressorViewModel.RATIO_TICKFREQUENCY_VALUE;

                ratioUdTxt.Text = ":1";

                postGainSlider.Minimum = CompressorViewModel.POSTGAIN_MINIMUM_VALUE;
                postGainSlider.Maximum = CompressorViewModel.POSTGAIN_MAXIMUM_VALUE;
                postGainSlider.LargeChange = CompressorViewModel.POSTGAIN_LARGECHANGE_VALUE;
                postGainSlider.TickFrequency = CompressorViewModel.POSTGAIN_TICKFREQUENCY_VALUE;
                postGainSlider.UMA = "";
                postGainSlider.Tag = "";

                postGainUdTxt.Text = "dBu";


            // AddHandler attaches to the routed Thumb drag events raised inside each slider. All
            // three sliders share one set of view model methods, and those methods receive the
            // slider as sender.
            ratioSlider.AddHandler(Thumb.DragStartedEvent, new DragStartedEventHandler(vm.Thumb_DragStarted));
            ratioSlider.AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(vm.Thumb_DragDelta));
            ratioSlider.AddHandler(Thumb.DragCompletedEvent, new DragCompletedEventHandler(vm.Thumb_DragCompleted));

            thrSlider.AddHandler(Thumb.DragStartedEvent, new DragStartedEventHandler(vm.Thumb_DragStarted));
            thrSlider.AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(vm.Thumb_DragDelta));
            thrSlider.AddHandler(Thumb.DragCompletedEvent, new DragCompletedEventHandler(vm.Thumb_DragCompleted));

            postGainSlider.AddHandler(Thumb.DragStartedEvent, new DragStartedEventHandler(vm.Thumb_DragStarted));
            postGainSlider.AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(vm.Thumb_DragDelta));
            postGainSlider.AddHandler(Thumb.DragCompletedEvent, new DragCompletedEventHandler(vm.Thumb_DragCompleted));
        }

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            //system adds UpDown uin the paramter 'sender'
            //However, when clicking the small button next to the upDown control the data type is TextBox
            UpDown ud = sender as UpDown;
            TextBox txb = sender as TextBox;
            BindingExpression expression = null;

            // Only Return triggers the update. An UpDown sender contributes its inner TextBox
            // binding, and a plain TextBox contributes its own.
            if (e.Key == Key.Return)
            {

                if (ud != null)
                {
                    expression = ud.TextBox.GetBindingExpression(TextBox.TextProperty);
                }

                if (txb != null)
                {
                    expression = txb.GetBindingExpression(TextBox.TextProperty);
                }

                if (expression != null)
                    expression.UpdateSource();
            }

        }
    }
}
