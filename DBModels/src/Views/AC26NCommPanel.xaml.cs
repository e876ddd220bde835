/*
 * Drives the common settings panel of an AC26N unit. The constructor fills three combo boxes with
 * fixed item lists before any binding exists. When the DataContext becomes an AC26NViewModel, it
 * binds their SelectedIndex to integer properties, so list position is the stored value. The
 * caption, mute, fault and lock controls are bound or adjusted in the same pass. On Loaded, the
 * panel hides most of its sections if it sits inside an AC26NMultiView.
 */
using System.Windows.Controls;
using System.Windows;
using DBModels.ViewModels;
using DBModels.Utils;
using NorroVia.Converters;

namespace DBModels.Views
{
    /// <summary>
    /// Codice di interazione per AC26NCommPanel.xaml
    /// </summary>
    public partial class AC26NCommPanel : UserControl
    {
        public AC26NCommPanel()
        {
            this.InitializeComponent();

            setComponent();

            DataContextChanged += new DependencyPropertyChangedEventHandler(AC26NCommPanel_DataContextChanged);

            this.Loaded += AC26NCommPanel_Loaded;
        }

        void AC26NCommPanel_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // This is checked on Loaded rather than in the constructor because Parent is only set
            // once the panel is placed in the tree.
            if (isMultiViewContainer())
            {
                this.grdComm.Visibility = System.Windows.Visibility.Collapsed;
                this.grdComm.Margin = new System.Windows.Thickness(0);
                this.grdProcessing.Visibility = System.Windows.Visibility.Collapsed;
                this.grdPresets.Visibility = System.Windows.Visibility.Collapsed;
                this.grdAudioPath.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Item order matters: with SelectedIndex bound to IntInputSource, picking "Digital In"
        /// writes 1. On dgtOutCnfCombo, "Input A-B" is index 5.
        /// </summary>
        void setComponent()
        {
            string[] comboSrcArray = { "Analog In", "Digital In" };
            Utilities.FillCombo(comboSrcArray, this.inpSrcCombo);

            comboSrcArray = new string[] { "Analog In", "Digital In", "Output 1-2", "Output 3-4", "Output 5-6", "Input A-B" };
            Utilities.FillCombo(comboSrcArray, this.dgtOutCnfCombo);

            comboSrcArray = new string[] { "No Pad", "-20dB Pad" };
            Utilities.FillCombo(comboSrcArray, this.dgtInPad);
        }

        bool isMultiViewContainer()
        {
            var prt = this.Parent as FrameworkElement;
            // The test compares exact types, so a subclass of AC26NMultiView as grandparent does
            // not count as a multi-view container.
            return prt.Parent.GetType() == typeof(AC26NMultiView);
        }

        void AC26NCommPanel_DataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            AC26NViewModel vm = this.DataContext as AC26NViewModel;

            if (vm == null)
                return;

            this.commBorder.Background = vm.CommChnBackground;

            // The three combos bind SelectedIndex, not the selected item, so the view model's
            // integers must stay in step with the lists in setComponent.
            DependencyProperty prop = System.Windows.Controls.Primitives.Selector.SelectedIndexProperty;
            Utilities.SetFrameworkElementBinding(this.inpSrcCombo, prop, this.DataContext, "IntInputSource");
            Utilities.SetFrameworkElementBinding(this.dgtOutCnfCombo, prop, this.DataContext, "IntDigOutConf");
            Utilities.SetFrameworkElementBinding(this.dgtInPad, prop, this.DataContext, "IntDigInPad");

            prop = TextBox.TextProperty;
            System.Windows.Data.UpdateSourceTrigger sourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged;
            Utilities.SetFrameworkElementBinding(this.boxCaption, prop, this.DataContext, "Name", null, null, sourceTrigger);

            prop = System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty;
            Utilities.SetFrameworkElementBinding(this.commCumm.muteButton, prop, this.DataContext, "Mute");

            prop = VisibilityProperty;
            VisibilityConverter cvv = new VisibilityConverter();
            cvv.Inverse = true;
            // Visibility of the mute button follows Locked through a converter with Inverse set,
            // reversing that converter's default mapping.
            Utilities.SetFrameworkElementBinding(this.commCumm.muteButton, prop, this.DataContext, "Locked", cvv, null, System.Windows.Data.UpdateSourceTrigger.Default, false, false, System.Windows.Data.BindingMode.TwoWay);

            prop = System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty;
            Utilities.SetFrameworkElementBinding(this.commCumm.status, prop, this.DataContext, "Fault");

            // Hidden keeps the solo button's layout space, while the EQ sync control is collapsed
            // and takes no space.
            this.commCumm.soloButton.Visibility = System.Windows.Visibility.Hidden;

            this.commCumm.eqSync.Visibility = System.Windows.Visibility.Collapsed;

            // The fault status toggle is moved to grid row 1 within the channel strip after its
            // bindings are set.
            Grid.SetRow(this.commCumm.status, 1);
        }

        private void lockButton_Click(object sender, RoutedEventArgs e)
        {
            AC26NViewModel vm = this.DataContext as AC26NViewModel;

            if (vm == null)
                return;

            // The handler returns early without a view model. Otherwise it hands the lock/unlock
            // password flow to the view model.
            vm.ShowLockUnlockPasswordView();

        }

        /// <summary>
        /// A double-click selects the whole text of the TextBox that raised the event.
        /// </summary>
        private void TextBox_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            (sender as TextBox).SelectAll();
        }
    }
}
