using System.Windows.Controls;
using System.Windows.Input;
using DBModels.ViewModels;

namespace DBModels.Views
{
    /// <summary>
    /// The panel of one AC26N filter over its NewFilterViewModel: on/off, type, order, frequency,
    /// gain and bandwidth. Each change sets the filter's ReqSend, on which its equalizer sends it.
    /// </summary>
    public partial class FilterView : UserControl
    {
        public FilterView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The panel's place in the z-order of the equalizer's grid.
        /// </summary>
        public int ZIndex
        {
            get { return Panel.GetZIndex(this); }
            set { Panel.SetZIndex(this, value); }
        }

        /// <summary>
        /// Enter pushes the typed value to the filter at once.
        /// </summary>
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                ((TextBox)sender).GetBindingExpression(TextBox.TextProperty).UpdateSource();
        }

        /// <summary>
        /// The hovered filter becomes the current one of its equalizer.
        /// </summary>
        private void Border_MouseEnter(object sender, MouseEventArgs e)
        {
            NewFilterViewModel fvm = DataContext as NewFilterViewModel;
            if (fvm != null && fvm.EqVm != null)
                fvm.EqVm.UpdateCurrentFilter(fvm);
        }
    }
}
