/*
 * Code-behind for one filter editor bound to a FilterViewModel, where three rotary dials edit
 * frequency, gain and bandwidth. Each dial works in three steps: a start handler loads the view
 * model value into the dial, each dial step writes the dial value into the model and calls the
 * matching Fire method, and the end handler sets ReqSend. Frequency is dialed on a log10 scale,
 * while gain and bandwidth use a linear one.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using NorroVia.UserControls;
using NorroVia.ViewModels;

namespace NorroVia.Views
{
    /// <summary>
    /// Interaction logic for FilterView.xaml
    /// </summary>
    public partial class FilterView : UserControl
    {
        /// <summary>
        /// Stacking value sent with the z-index event when the pointer enters the border; only the
        /// property setter changes it.
        /// </summary>
        private int _zindex = 0;
        public int zindex
        {
            get { return _zindex; }
            set { _zindex = value; }
        }

        public FilterView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Return makes the Text binding push its value to the source at once, instead of waiting
        /// for the binding's usual trigger, for a plain TextBox or the TextBox inside an UpDown.
        /// </summary>
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                UpDown ud = sender as UpDown;
                TextBox tb = sender as TextBox;
                System.Windows.Data.BindingExpression be = null;
                if(ud != null)
                    be = ud.TextBox.GetBindingExpression(TextBox.TextProperty);
                if (tb != null)
                    be = tb.GetBindingExpression(TextBox.TextProperty);
                if(be != null)
                    be.UpdateSource();
            }
        }
        private void Border_MouseEnter(object sender, MouseEventArgs e)
        {
            // Acts only when the data context is a FilterViewModel with its interface enabled, and
            // then sets the current filter before the border raises the z-index event.
            FilterViewModel fvm = this.DataContext as FilterViewModel;
            if (fvm != null)
            {
                if (fvm.IsInterfaceEnabled)
                {
                    fvm.EVM.UpdateCurrentFilter(fvm);
                    ((sender as MyBorder)).RaiseZindexEvent(_zindex);
                }
            }
        }


        private void MyRotaryView_Dial(object sender, RoutedEventArgs e)
        {
            Rotary2View rv = (Rotary2View)sender;

            FilterViewModel myVM = (FilterViewModel)DataContext;
            // The dial value is a base-10 exponent: 3.0 gives 1000, and 2.5 gives about 316.2,
            // which the int cast truncates to 316.
            startFreq = Math.Pow(10, rv.valoreAttuale);
            myVM.Model.Freq = (int)startFreq;
            myVM.FireFreq();
        }

        double startFreq;
        private void MyRotaryView_StartDial_1(object sender, RoutedEventArgs e)
        {
            Rotary2View rv = (Rotary2View)sender;
            FilterViewModel myVM = (FilterViewModel)DataContext;
            startFreq = myVM.Freq;
            // Bounds and position are set in log10 space so the dial moves evenly across decades;
            // a range of 20 to 20000 becomes about 1.30 to 4.30.
            rv.MinValue = Math.Log10(myVM.FreqMin);
            rv.MaxValue = Math.Log10(myVM.FreqMax);
            rv.valoreAttuale = Math.Log10(startFreq);
        }



        private void MyRotaryView_Dial_1(object sender, RoutedEventArgs e)
        {
            Rotary2View rv = (Rotary2View)sender;

            FilterViewModel myVM = (FilterViewModel)DataContext;
            startGain = rv.valoreAttuale;
            myVM.Model.Gain = startGain;
            myVM.FireGain();
        }

        double startGain;
        private void MyRotaryView_StartDial(object sender, RoutedEventArgs e)
        {
            Rotary2View rv = (Rotary2View)sender;
            FilterViewModel myVM = (FilterViewModel)DataContext;
            startGain = myVM.Gain;
            rv.valoreAttuale = startGain;
        }

        private void MyRotaryView_Dial_2(object sender, RoutedEventArgs e)
        {
            FilterViewModel myVM = (FilterViewModel)DataContext;
            Rotary2View rv = (Rotary2View)sender;
            startBw = rv.valoreAttuale;
            // Writing and firing only on a change keeps repeated dial events at the same value
            // from calling FireBw again.
            if (myVM.Model.Bw != startBw)
            {
                myVM.Model.Bw = startBw;
                myVM.FireBw();
            }
        }

        double startBw;
        private void MyRotaryView_StartDial_2(object sender, RoutedEventArgs e)
        {
            FilterViewModel myVM = (FilterViewModel)DataContext;
            startBw = myVM.Bw;
            Rotary2View rv = (Rotary2View)sender;
            rv.valoreAttuale = startBw;
        }

        private void MyRotaryView_EndDialBw(object sender, RoutedEventArgs e)
        {
            FilterViewModel myVM = (FilterViewModel)DataContext;
            // Only the release sets ReqSend, because the step handlers leave it alone, so it is
            // raised once per drag; the gain and frequency end handlers do the same.
            myVM.ReqSend = true;
        }

        private void MyRotaryView_EndDialGain(object sender, RoutedEventArgs e)
        {
            FilterViewModel myVM = (FilterViewModel)DataContext;
            myVM.ReqSend = true;
        }

        private void MyRotaryView_EndDialFreq(object sender, RoutedEventArgs e)
        {
            FilterViewModel myVM = (FilterViewModel)DataContext;
            myVM.ReqSend = true;
        }

        private void TextBox_PreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if(tb != null)
                tb.SelectAll();
        }

        private void TextBox_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb != null)
            {
                tb.Focus();
                tb.SelectAll();
                // Marking the event handled stops the default mouse-down handling, which would
                // place the caret and undo the SelectAll just made.
                e.Handled = true;
            }
        }

    }
}
