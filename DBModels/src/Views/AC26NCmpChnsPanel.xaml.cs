/*
 * Connects a compact channel panel to an AC26NViewModel whenever its DataContext changes, and
 * otherwise does nothing. The handler first gives each of the eight channel strips (inputs A and
 * B, then outputs 1 to 6) its own channel object, taken by index 0 to 7 from the view model. It
 * then sets the strip backgrounds and the input level meters. Last, it binds each strip's caption,
 * mute and solo controls to named properties on the panel's own view model, not on the strip's
 * channel object.
 */
using System.Windows.Controls;
using DBModels.ViewModels;
using DBModels.Utils;

namespace DBModels.Views
{
    /// <summary>
    /// Codice di interazione per AC26NCmpChnsPanel.xaml
    /// </summary>
    public partial class AC26NCmpChnsPanel : UserControl
    {
        public AC26NCmpChnsPanel()
        {
            this.InitializeComponent();

            // The handler runs on each DataContext change, so a new view model rewires every
            // strip, and setting the same one again is ignored by WPF.
            this.DataContextChanged += new System.Windows.DependencyPropertyChangedEventHandler(AC26NCmpChnsPanel_DataContextChanged);
        }

        void AC26NCmpChnsPanel_DataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            // A DataContext of any other type, or null, fails the cast and leaves the strips
            // exactly as they were.
            AC26NViewModel vm = this.DataContext as AC26NViewModel;

            if (vm == null)
                return;

            // Index order maps each strip to a channel: 0 and 1 are inputs A and B, 2 to 7 are
            // outputs 1 to 6, so out_3_audSig gets channel 4.
            inp_A_audSig.DataContext = vm.GetAudioChannel(0);
            inp_B_audSig.DataContext = vm.GetAudioChannel(1);
            out_1_audSig.DataContext = vm.GetAudioChannel(2);
            out_2_audSig.DataContext = vm.GetAudioChannel(3);
            out_3_audSig.DataContext = vm.GetAudioChannel(4);
            out_4_audSig.DataContext = vm.GetAudioChannel(5);
            out_5_audSig.DataContext = vm.GetAudioChannel(6);
            out_6_audSig.DataContext = vm.GetAudioChannel(7);

            // Inputs share the view model's input brush and all six outputs share its output
            // brush, so the two groups can be told apart by color.
            inp_A_audSig.chnBorder.Background = vm.InChnBackground;
            inp_B_audSig.chnBorder.Background = vm.InChnBackground;
            out_1_audSig.chnBorder.Background = vm.OutChnBackground;
            out_2_audSig.chnBorder.Background = vm.OutChnBackground;
            out_3_audSig.chnBorder.Background = vm.OutChnBackground;
            out_4_audSig.chnBorder.Background = vm.OutChnBackground;
            out_5_audSig.chnBorder.Background = vm.OutChnBackground;
            out_6_audSig.chnBorder.Background = vm.OutChnBackground;

            // Only the two input strips get meter bindings here, in the CMP view type. Each takes
            // the strip's DataContext, so this must run after the assignments above, or it would
            // receive the old channel object.
            Utilities.SetInputRmsVumeterBindings(inp_A_audSig.rmsVumeter, inp_A_audSig.DataContext, AC26NViewModel.EViewType.CMP);
            Utilities.SetInputRmsVumeterBindings(inp_B_audSig.rmsVumeter, inp_B_audSig.DataContext, AC26NViewModel.EViewType.CMP);

            // Captions bind TextBox.Text with a PropertyChanged trigger, so each keystroke updates
            // the view model rather than waiting for focus loss. The source is the panel's view
            // model, with one property per channel.
            System.Windows.DependencyProperty boxProp = TextBox.TextProperty;
            System.Windows.Data.UpdateSourceTrigger boxSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged;
            Utilities.SetFrameworkElementBinding(inp_A_audSig.boxCaption, boxProp, this.DataContext, "AudioChannelName_InputA", null, null, boxSourceTrigger);
            Utilities.SetFrameworkElementBinding(inp_B_audSig.boxCaption, boxProp, this.DataContext, "AudioChannelName_InputB", null, null, boxSourceTrigger);
            Utilities.SetFrameworkElementBinding(out_1_audSig.boxCaption, boxProp, this.DataContext, "AudioChannelName_Output1", null, null, boxSourceTrigger);
            Utilities.SetFrameworkElementBinding(out_2_audSig.boxCaption, boxProp, this.DataContext, "AudioChannelName_Output2", null, null, boxSourceTrigger);
            Utilities.SetFrameworkElementBinding(out_3_audSig.boxCaption, boxProp, this.DataContext, "AudioChannelName_Output3", null, null, boxSourceTrigger);
            Utilities.SetFrameworkElementBinding(out_4_audSig.boxCaption, boxProp, this.DataContext, "AudioChannelName_Output4", null, null, boxSourceTrigger);
            Utilities.SetFrameworkElementBinding(out_5_audSig.boxCaption, boxProp, this.DataContext, "AudioChannelName_Output5", null, null, boxSourceTrigger);
            Utilities.SetFrameworkElementBinding(out_6_audSig.boxCaption, boxProp, this.DataContext, "AudioChannelName_Output6", null, null, boxSourceTrigger);

            // The mute toggles bind IsChecked to one AudioChannelMute_ property per strip. These
            // calls pass no converter or trigger arguments, unlike the caption calls.
            System.Windows.DependencyProperty btnProp = System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty;
            Utilities.SetFrameworkElementBinding(inp_A_audSig.muteButton, btnProp, this.DataContext, "AudioChannelMute_InputA");
            Utilities.SetFrameworkElementBinding(inp_B_audSig.muteButton, btnProp, this.DataContext, "AudioChannelMute_InputB");
            Utilities.SetFrameworkElementBinding(out_1_audSig.muteButton, btnProp, this.DataContext, "AudioChannelMute_Output1");
            Utilities.SetFrameworkElementBinding(out_2_audSig.muteButton, btnProp, this.DataContext, "AudioChannelMute_Output2");
            Utilities.SetFrameworkElementBinding(out_3_audSig.muteButton, btnProp, this.DataContext, "AudioChannelMute_Output3");
            Utilities.SetFrameworkElementBinding(out_4_audSig.muteButton, btnProp, this.DataContext, "AudioChannelMute_Output4");
            Utilities.SetFrameworkElementBinding(out_5_audSig.muteButton, btnProp, this.DataContext, "AudioChannelMute_Output5");
            Utilities.SetFrameworkElementBinding(out_6_audSig.muteButton, btnProp, this.DataContext, "AudioChannelMute_Output6");

            btnProp = System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty;
            // The solo toggles follow the same pattern as mute, using the AudioChannelSolo_
            // properties and the same IsChecked property.
            Utilities.SetFrameworkElementBinding(inp_A_audSig.soloButton, btnProp, this.DataContext, "AudioChannelSolo_InputA");
            Utilities.SetFrameworkElementBinding(inp_B_audSig.soloButton, btnProp, this.DataContext, "AudioChannelSolo_InputB");
            Utilities.SetFrameworkElementBinding(out_1_audSig.soloButton, btnProp, this.DataContext, "AudioChannelSolo_Output1");
            Utilities.SetFrameworkElementBinding(out_2_audSig.soloButton, btnProp, this.DataContext, "AudioChannelSolo_Output2");
            Utilities.SetFrameworkElementBinding(out_3_audSig.soloButton, btnProp, this.DataContext, "AudioChannelSolo_Output3");
            Utilities.SetFrameworkElementBinding(out_4_audSig.soloButton, btnProp, this.DataContext, "AudioChannelSolo_Output4");
            Utilities.SetFrameworkElementBinding(out_5_audSig.soloButton, btnProp, this.DataContext, "AudioChannelSolo_Output5");
            Utilities.SetFrameworkElementBinding(out_6_audSig.soloButton, btnProp, this.DataContext, "AudioChannelSolo_Output6");
        }
    }
}
