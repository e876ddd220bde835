/*
 * Code-behind for a filter editor control. It fills the filter type and order combo boxes from
 * their enums, commits typed text to its binding when Return is pressed, and makes the hovered
 * filter the EVM's current filter. It also pauses equalizer sending while an UpDown is dragged.
 * The drag-started and drag-completed handlers work as a pair: the first sets SendEqDisabled on
 * the SOVM and GenEq objects reached through the FilterViewModel's EVM, and the second clears
 * those flags and, depending on application options, sends the final values once.
 */
namespace NorroVia.Views {
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using NorroVia.Models;
    using NorroVia.ViewModels;
    using System.Windows.Documents;
    using System.Windows.Input;
    using NorroVia.UserControls;
    using System.Windows.Media.Animation;

    /// <summary>
    /// Interaction logic for DBFilterView.xaml
    /// </summary>
    public partial class DBFilterView : System.Windows.Controls.UserControl {
        public DBFilterView() {
            this.InitializeComponent();
            // The combos list every value of each enum, so a new enum member appears in the list
            // with no change here.
            filterTypeCombo.ItemsSource = Enum.GetValues(typeof(FilterModel.EFilterType));
            filterOrderCombo.ItemsSource = Enum.GetValues(typeof(FilterModel.EFilterOrder));
        }

        /// <summary>
        /// Z-index handed to the hovered MyBorder; it is only stored through zindex and read in
        /// Border_MouseEnter.
        /// </summary>
        private int _zindex;

        public int zindex
        {
            get { return _zindex; }
            set { _zindex = value; }
        }

        /// <summary>
        /// Return pushes the text into the bound property at once instead of waiting for the
        /// binding's own update trigger. For an UpDown the binding sits on its inner TextBox; for a
        /// plain TextBox it sits on the box itself. Other senders and other keys do nothing.
        /// </summary>
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                NorroVia.UserControls.UpDown ud = sender as NorroVia.UserControls.UpDown;
                TextBox tb = sender as TextBox;
                System.Windows.Data.BindingExpression be = null;
                if (ud != null)
                    be = ud.TextBox.GetBindingExpression(TextBox.TextProperty);
                if (tb != null)
                    be = tb.GetBindingExpression(TextBox.TextProperty);
                //update bound property value
                if(be != null)
                    be.UpdateSource();
            }
        }

        private void Border_MouseEnter(object sender, MouseEventArgs e)
        {
            FilterViewModel f = this.DataContext as FilterViewModel;
            // Nothing happens when the DataContext is not a FilterViewModel or its interface is
            // disabled.
            if (f != null && f.IsInterfaceEnabled)
            {
                // The hovered filter becomes the EVM's current filter before the border is asked
                // to raise itself with the stored z-index.
                f.EVM.UpdateCurrentFilter(f);
                (sender as MyBorder).RaiseZindexEvent(_zindex);
            }
        }

        /// <summary>
        /// Blocks equalizer sends on both targets while the value is dragged, so intermediate
        /// values are not sent; each target is skipped when null.
        /// </summary>
        private void UpDown_DragStartedEvent(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            FilterViewModel f = this.DataContext as FilterViewModel;
            if (f != null)
            {
                if (f.EVM.SOVM != null)
                {
                    f.EVM.SOVM.SendEqDisabled = true;
                }
                if (f.EVM.GenEq != null)
                {
                    f.EVM.GenEq.SendEqDisabled = true;
                }
            }
        }

        /// <summary>
        /// Re-enables sending and refreshes the SOVM's screen equalizer. The final value is sent
        /// only when the matching live option is on: EqFilterLive for SOVM, EqDelayLive for GenEq.
        /// </summary>
        private void UpDown_DragCompletedEvent(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            FilterViewModel f = this.DataContext as FilterViewModel;
            if (f != null)
            {
                if (f.EVM.SOVM != null)
                {
                    f.EVM.SOVM.SendEqDisabled = false;
                    f.EVM.SOVM.ScreenEqualizerChanged(false);
                    if (((App)App.Current).Option.EqFilterLive)
                    {
                        // result starts as UNK and is passed by ref so SendEq can set it; it is
                        // not read afterwards here.
                        SynopticObjectViewModel.EConfirm result = SynopticObjectViewModel.EConfirm.UNK;
                        f.EVM.SOVM.SendEq(false, ref result);
                    }
                }
                if (f.EVM.GenEq != null)
                {
                    f.EVM.GenEq.SendEqDisabled = false;
                    if (((App)App.Current).Option.EqDelayLive)
                    {
                        SynopticObjectViewModel.EConfirm result = SynopticObjectViewModel.EConfirm.UNK;
                        // GenEq's send takes a filter header that EVM builds at the moment of
                        // sending.
                        List<byte> filterHeader = f.EVM.CreateFilterHeader();
                        f.EVM.GenEq.SendEq(ref result, filterHeader);
                    }
                }
            }
        }
    }
}
