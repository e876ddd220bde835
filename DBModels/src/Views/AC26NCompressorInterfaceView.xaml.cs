/*
 * Builds a compressor control panel and wires it to a CompressorViewModel given to the
 * constructor. The constructor subscribes to DataContextChanged before it assigns the view model,
 * so the first assignment already runs the handler that points the graph at vm.GraphVm.
 * createBindings then binds each slider in the A_Controls and timeControls parts to a compressor
 * property on that same DataContext and sets the labels. setThumbContent writes a letter into the
 * template of the graph's threshold and ratio thumbs.
 */
using System.Windows;
using System.Windows.Controls;
using DBModels.Views;


using NorroVia;
using DBModels.ViewModels;
using System.Windows.Controls.Primitives;
using DBModels.Utils;

namespace DBModels.Views
{
    /// <summary>
    /// Interaction logic for AC26NCompressorInterfaceView.xaml
    /// </summary>
    public partial class AC26NCompressorInterfaceView : UserControl
    {

        public AC26NCompressorInterfaceView(CompressorViewModel cmpVm)
        {

            // InitializeComponent must run first so that graph, A_Controls, timeControls and
            // CloseButton exist before they are used below.
            InitializeComponent();
            DataContextChanged += AC26NCompressorInterfaceView_DataContextChanged;
            // Must precede createBindings, which passes the DataContext value it holds at that
            // moment as the binding source.
            setDataContext(cmpVm);
            createBindings();
            // Hidden rather than Collapsed, so the button still keeps its layout space.
            CloseButton.Visibility = System.Windows.Visibility.Hidden;

        }

        private void setDataContext(CompressorViewModel cmpVm)
        {
            this.DataContext = cmpVm;

        }

        public void AC26NCompressorInterfaceView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

            CompressorViewModel vm = this.DataContext as CompressorViewModel;
            // Any other DataContext, including null, leaves the graph's context as it was.
            if (vm == null)
            {
                return;
            }

            this.graph.DataContext = vm.GraphVm;

        }

        /// <summary>
        /// ApplyTemplate builds the template's visual tree so FindName can find the named part.
        /// </summary>
        private void setThumbContent(Thumb thumbControl, string thumbContentName, string thumbContentText)
        {
            //SetThumbContent:Compressor
            //Thumbs in the template don't automatically allocate the 
            //fields in the ThumbControl template, so we neeed to make them to work. 

            // First make sure we have loaded, otherwise FindName() 
            // may fail. 

            thumbControl.ApplyTemplate();
            TextBlock thumbContent =
            (TextBlock)thumbControl.Template.FindName(thumbContentName, thumbControl);
            // When the template has no element with that name, the thumb is left without text.
            if (thumbContent != null)
            { thumbContent.Text = thumbContentText; }

        }

        private void createBindings()
        {

            // Each binding uses the DataContext value at call time, so a later change of
            // DataContext does not retarget these sliders.
            Utilities.SetFrameworkElementBinding(this.A_Controls.thrSlider, Slider.ValueProperty, DataContext, "CMPthreshold");
            this.A_Controls.thrTxt.Text = "Threshold"; setThumbContent(this.graph.ThresholdThumb, "thumbContent", "T");

            Utilities.SetFrameworkElementBinding(this.A_Controls.ratioSlider, Slider.ValueProperty, DataContext, "CMPratio");
            this.A_Controls.ratioTxt.Text = "Ratio"; setThumbContent(this.graph.RatioThumb, "thumbContent", "R");;

            Utilities.SetFrameworkElementBinding(this.A_Controls.postGainSlider, Slider.ValueProperty, DataContext, "CMPPostGain");
            this.A_Controls.postGainTxt.Text = "Makeup Gain";


            Utilities.SetFrameworkElementBinding(this.timeControls.timeAttSlider, Slider.ValueProperty, DataContext, "CMPattack");
            this.timeControls.timeAttTxt.Text = "Attack Time";


            Utilities.SetFrameworkElementBinding(this.timeControls.timeRelSlider, Slider.ValueProperty, DataContext, "CMPrelease");
            this.timeControls.timeRelTxt.Text = "Release Time"; 


            Utilities.SetFrameworkElementBinding(this.timeControls.HoldTimeSlider, Slider.ValueProperty, DataContext, "CMPhold");
            this.timeControls.HoldTimeTxt.Text = "Hold Time";

        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
          
        }

    }
}
