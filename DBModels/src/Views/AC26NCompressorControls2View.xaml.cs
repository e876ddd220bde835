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
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(AC26NCompressorControls2View_DataContextChanged);
        }

        void AC26NCompressorControls2View_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The view model only gates the setup: these ranges apply only when it is a
            // CompressorViewModel, and no drag handlers are attached here.
            var vm = DataContext as CompressorViewModel;
            if (vm == null) return;

                timeAttSlider.Minimum = 1;
                timeAttSlider.Maximum = 200;
                timeAttSlider.LargeChange = 20;
                timeAttSlider.TickFrequency = 10;

                timeRelSlider.Minimum = 1;
                timeRelSlider.Maximum = 1000;
                timeRelSlider.LargeChange = 100;
                timeRelSlider.TickFrequency = 100;

                // Hold can go to 0 while attack and release stop at 1.
                HoldTimeSlider.Minimum = 0;
                HoldTimeSlider.Maximum = 1000;
                HoldTimeSlider.LargeChange = 100;
                HoldTimeSlider.TickFrequency = 100;
        }

        /// <summary>
        /// Return commits the typed text to the binding source at once instead of on lost focus.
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

                if (expression != null)
                    expression.UpdateSource();
            }

        }
    }
}
