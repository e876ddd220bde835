/*
 * Code-behind for a compressor panel that sets the ranges of the attack, release and hold sliders
 * once a CompressorViewModel becomes the data context, and commits typed text when Return is
 * pressed. The constructor subscribes to DataContextChanged. The handler reads every value from
 * static constants on CompressorViewModel, so the view model instance serves only as a type check.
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
    /// AC26NCompressorControls2View.xaml 的交互逻辑
    /// </summary>
    public partial class AC26NCompressorControls2View : UserControl
    {
        public AC26NCompressorControls2View()
        {
           
            InitializeComponent();
            // Ranges are set in the handler because the data context is not known at construction.
            // The handler runs again on each later change.
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(AC26NCompressorControls2View_DataContextChanged);
        }

        void AC26NCompressorControls2View_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var vm = DataContext as CompressorViewModel;
            // A null or other data context leaves the sliders with whatever range they already
            // have.
            if (vm == null) return;

                timeAttSlider.Minimum = CompressorViewModel.ATTACK_TIME_MINIMUM_VALUE;
                timeAttSlider.Maximum = CompressorViewModel.ATTACK_TIME_MAXIMUM_VALUE;
                timeAttSlider.LargeChange = CompressorViewModel.ATTACK_TIME_LARGECHANGE_VALUE;
                timeAttSlider.TickFrequency = CompressorViewModel.ATTACK_TIME_TICKFREQUENCY_VALUE;

                timeRelSlider.Minimum = CompressorViewModel.RELEASE_TIME_MINIMUM_VALUE;
                timeRelSlider.Maximum = CompressorViewModel.RELEASE_TIME_MAXIMUM_VALUE;
                timeRelSlider.LargeChange = CompressorViewModel.RELEASE_TIME_LARGECHANGE_VALUE;
                timeRelSlider.TickFrequency = CompressorViewModel.RELEASE_TIME_TICKFREQUENCY_VALUE;

                HoldTimeSlider.Minimum = CompressorViewModel.HOLD_TIME_MINIMUM_VALUE;
                HoldTimeSlider.Maximum = CompressorViewModel.HOLD_TIME_MAXIMUM_VALUE;
                HoldTimeSlider.LargeChange = CompressorViewModel.HOLD_TIME_LARGECHANGE_VALUE;
                HoldTimeSlider.TickFrequency = CompressorViewModel.HOLD_TIME_TICKFREQUENCY_VALUE;
        }

        /// <summary>
        /// On Return, the Text binding is pushed to its source at once through UpdateSource, and
        /// other keys pass through. An UpDown sender gives its inner TextBox binding. Both casts
        /// cannot succeed at once, so at most one branch sets the expression.
        /// </summary>
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            //system adds UpDown uIn the paramter 'sender'
            //However, when clicking the small button next to the upDown control the data type is TextBox
            UpDown ud = sender as UpDown;
            TextBox txb = sender as TextBox;
            BindingExpression expression = null;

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

                // A box with no binding on Text yields null, and the key press then does nothing.
                if (expression != null)
                    expression.UpdateSource();
            }

        }
    }
}
