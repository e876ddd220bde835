/*
 * Code-behind for a panel of eight audio channel strips, two inputs (A, B) and six outputs (1 to
 * 6), each an AC26NExtChn control that it wires to an AC26NViewModel. The constructor fills the
 * output source combos and hides the input ones, then waits for DataContext to become an
 * AC26NViewModel. At that point each strip gets its channel object, tag, background, slider range,
 * and a set of bindings to per-channel model properties named with an InputA/InputB/Output1 to
 * Output6 suffix. Whether the grandparent is exactly an AC26NMultiView decides which control
 * carries the gain binding. On Loaded, it also decides whether the equalizer sliders and meter
 * grids are collapsed. The sampling frequency read at context change is kept in convPar for the
 * delay converters.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using DBModels.Converters;
using DBModels.ViewModels;
using DBModels.Utils;

namespace DBModels.Views
{
    public partial class AC26NExtChnsPanel
    {
        /// <summary>
        /// Holds the model's SamplingFreq. It is captured in the DataContextChanged handler just
        /// before the delay bindings are built and handed to both delay converters with them. It
        /// stays null until an AC26NViewModel arrives.
        /// </summary>
        private object convPar = null;
        /// <summary>
        /// setComponent runs right after InitializeComponent because it touches the named strips
        /// that the XAML creates. The combo items are filled here once, independent of any model,
        /// so they already exist when the SelectedIndex bindings are attached on a later context
        /// change.
        /// </summary>
        public AC26NExtChnsPanel()
        {
            InitializeComponent();
            setComponent();
            DataContextChanged += AC26NExtChnsPanel_DataContextChanged;
            Loaded += AC26NExtChnsPanel_Loaded;
        }

        /// <summary>
        /// Compares the exact runtime type of the panel's grandparent, so a type derived from
        /// AC26NMultiView would not match. It needs the direct Parent to be a FrameworkElement
        /// whose own Parent is set. The answer reflects the visual tree at the moment of the call,
        /// and the Loaded and DataContextChanged handlers each ask separately.
        /// </summary>
        private bool isMultiViewContainer()
        {
            return (this.Parent as FrameworkElement).Parent.GetType() == typeof(AC26NMultiView);
        }

        private void AC26NExtChnsPanel_Loaded(object sender, RoutedEventArgs e)
        {
            // In the multi-view host each strip loses its equalizer slider and meter grid.
            // Collapsed, unlike Hidden, frees their layout space. Gain stays editable there
            // through ud_gain, which the context handler binds straight to the model in that case.
            if (isMultiViewContainer())
            {
                var v = Visibility.Collapsed;
                inp_A_audSig.EqualizerGain.Visibility = v;
                inp_B_audSig.EqualizerGain.Visibility = v;
                out_1_audSig.EqualizerGain.Visibility = v;
                out_2_audSig.EqualizerGain.Visibility = v;
                out_3_audSig.EqualizerGain.Visibility = v;
                out_4_audSig.EqualizerGain.Visibility = v;
                out_5_audSig.EqualizerGain.Visibility = v;
                out_6_audSig.EqualizerGain.Visibility = v;

                inp_A_audSig.grdVumeters.Visibility = v;
                inp_B_audSig.grdVumeters.Visibility = v;
                out_1_audSig.grdVumeters.Visibility = v;
                out_2_audSig.grdVumeters.Visibility = v;
                out_3_audSig.grdVumeters.Visibility = v;
                out_4_audSig.grdVumeters.Visibility = v;
                out_5_audSig.grdVumeters.Visibility = v;
                out_6_audSig.grdVumeters.Visibility = v;
            }
        }

        private void setComponent()
        {
            // Input strips have no source choice. Hidden rather than Collapsed keeps the space the
            // combo and label take, and no SelectedIndex binding is made for inputs later.
            inp_A_audSig.srcCombo.Visibility = inp_B_audSig.srcCombo.Visibility = inp_A_audSig.srcLabel.Visibility = inp_B_audSig.srcLabel.Visibility = Visibility.Hidden;
            // Item order matters: each output combo's SelectedIndex is bound to
            // IntAudioChannelSource_OutputN. Index 0 shows "A", 1 shows "B" and 2 shows "A+B", so
            // reordering this array changes what each stored integer displays.
            string[] srcParts = { "A", "B", "A+B" };
            
            Utilities.FillCombo(srcParts, out_1_audSig.srcCombo);
            Utilities.FillCombo(srcParts, out_2_audSig.srcCombo);
            Utilities.FillCombo(srcParts, out_3_audSig.srcCombo);
            Utilities.FillCombo(srcParts, out_4_audSig.srcCombo);
            Utilities.FillCombo(srcParts, out_5_audSig.srcCombo);
            Utilities.FillCombo(srcParts, out_6_audSig.srcCombo);
        }

        private void AC26NExtChnsPanel_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            AC26NViewModel model = DataContext as AC26NViewModel;
            // Any other context, including null, returns without touching anything. Whatever was
            // bound for the previous model stays in place.
            if (model == null)
            {
                return;
            }

            // Read once per context change, before the delay bindings that receive it are created
            // further down.
            convPar = model.SamplingFreq;

            // Channel indices run 0 to 7 in strip order: 0 and 1 are inputs A and B, and 2 to 7
            // are outputs 1 to 6. Each strip's own DataContext becomes its channel object, which
            // the RMS meter bindings below use. Most other bindings here name the panel's model
            // explicitly as their source instead.
            inp_A_audSig.DataContext = model.GetAudioChannel(0);
            inp_B_audSig.DataContext = model.GetAudioChannel(1);
            out_1_audSig.DataContext = model.GetAudioChannel(2);
            out_2_audSig.DataContext = model.GetAudioChannel(3);
            out_3_audSig.DataContext = model.GetAudioChannel(4);
            out_4_audSig.DataContext = model.GetAudioChannel(5);
            out_5_audSig.DataContext = model.GetAudioChannel(6);
            out_6_audSig.DataContext = model.GetAudioChannel(7);

            // Each slider's Tag repeats the strip's channel index from above; for example, out_3
            // gets 4, matching GetAudioChannel(4). Code reading the Tag can therefore find the
            // channel. The cast stores a boxed byte, not an int, so a reader must unbox it as
            // byte.
            inp_A_audSig.EqualizerGain.Tag = (byte)0;
            inp_B_audSig.EqualizerGain.Tag = (byte)1;
            out_1_audSig.EqualizerGain.Tag = (byte)2;
            out_2_audSig.EqualizerGain.Tag = (byte)3;
            out_3_audSig.EqualizerGain.Tag = (byte)4;
            out_4_audSig.EqualizerGain.Tag = (byte)5;
            out_5_audSig.EqualizerGain.Tag = (byte)6;
            out_6_audSig.EqualizerGain.Tag = (byte)7;
            
            // Inputs and outputs take different brushes from the model, read once per context
            // change; swapping the brush on the model later is not picked up here.
            inp_A_audSig.chnBorder.Background = model.InChnBackground;
            inp_B_audSig.chnBorder.Background = model.InChnBackground;
            out_1_audSig.chnBorder.Background = model.OutChnBackground;
            out_2_audSig.chnBorder.Background = model.OutChnBackground;
            out_3_audSig.chnBorder.Background = model.OutChnBackground;
            out_4_audSig.chnBorder.Background = model.OutChnBackground;
            out_5_audSig.chnBorder.Background = model.OutChnBackground;
            out_6_audSig.chnBorder.Background = model.OutChnBackground;

            // Sets the range before the gain binding is attached below. Slider's default range is
            // 0 to 10, so a stored gain of -20 would otherwise be coerced to 0 when the binding
            // first pushes it in.
            setAudioChannelEqualizerGain(inp_A_audSig);
            setAudioChannelEqualizerGain(inp_B_audSig);
            setAudioChannelEqualizerGain(out_1_audSig);
            setAudioChannelEqualizerGain(out_2_audSig);
            setAudioChannelEqualizerGain(out_3_audSig);
            setAudioChannelEqualizerGain(out_4_audSig);
            setAudioChannelEqualizerGain(out_5_audSig);
            setAudioChannelEqualizerGain(out_6_audSig);

            // Mute, solo and phase toggles are bound by name against the panel's model, one
            // property per channel, with the name's suffix choosing the channel. For example,
            // out_4's mute button uses AudioChannelMute_Output4, so a mismatched suffix silently
            // drives another channel.
            DependencyProperty prop = ToggleButton.IsCheckedProperty;
            Utilities.SetFrameworkElementBinding(inp_A_audSig.muteButton, prop, DataContext, "AudioChannelMute_InputA");
            Utilities.SetFrameworkElementBinding(inp_B_audSig.muteButton, prop, DataContext, "AudioChannelMute_InputB");
            Utilities.SetFrameworkElementBinding(out_1_audSig.muteButton, prop, DataContext, "AudioChannelMute_Output1");
            Utilities.SetFrameworkElementBinding(out_2_audSig.muteButton, prop, DataContext, "AudioChannelMute_Output2");
            Utilities.SetFrameworkElementBinding(out_3_audSig.muteButton, prop, DataContext, "AudioChannelMute_Output3");
            Utilities.SetFrameworkElementBinding(out_4_audSig.muteButton, prop, DataContext, "AudioChannelMute_Output4");
            Utilities.SetFrameworkElementBinding(out_5_audSig.muteButton, prop, DataContext, "AudioChannelMute_Output5");
            Utilities.SetFrameworkElementBinding(out_6_audSig.muteButton, prop, DataContext, "AudioChannelMute_Output6");

            prop = ToggleButton.IsCheckedProperty;
            Utilities.SetFrameworkElementBinding(inp_A_audSig.soloButton, prop, DataContext, "AudioChannelSolo_InputA");
            Utilities.SetFrameworkElementBinding(inp_B_audSig.soloButton, prop, DataContext, "AudioChannelSolo_InputB");
            Utilities.SetFrameworkElementBinding(out_1_audSig.soloButton, prop, DataContext, "AudioChannelSolo_Output1");
            Utilities.SetFrameworkElementBinding(out_2_audSig.soloButton, prop, DataContext, "AudioChannelSolo_Output2");
            Utilities.SetFrameworkElementBinding(out_3_audSig.soloButton, prop, DataContext, "AudioChannelSolo_Output3");
            Utilities.SetFrameworkElementBinding(out_4_audSig.soloButton, prop, DataContext, "AudioChannelSolo_Output4");
            Utilities.SetFrameworkElementBinding(out_5_audSig.soloButton, prop, DataContext, "AudioChannelSolo_Output5");
            Utilities.SetFrameworkElementBinding(out_6_audSig.soloButton, prop, DataContext, "AudioChannelSolo_Output6");

            // Only the six output combos are bound; the inputs' combos stay hidden and unbound.
            prop = Selector.SelectedIndexProperty;
            Utilities.SetFrameworkElementBinding(out_1_audSig.srcCombo, prop, DataContext, "IntAudioChannelSource_Output1");
            Utilities.SetFrameworkElementBinding(out_2_audSig.srcCombo, prop, DataContext, "IntAudioChannelSource_Output2");
            Utilities.SetFrameworkElementBinding(out_3_audSig.srcCombo, prop, DataContext, "IntAudioChannelSource_Output3");
            Utilities.SetFrameworkElementBinding(out_4_audSig.srcCombo, prop, DataContext, "IntAudioChannelSource_Output4");
            Utilities.SetFrameworkElementBinding(out_5_audSig.srcCombo, prop, DataContext, "IntAudioChannelSource_Output5");
            Utilities.SetFrameworkElementBinding(out_6_audSig.srcCombo, prop, DataContext, "IntAudioChannelSource_Output6");

            // In the multi-view host the slider gets collapsed on Loaded. So ud_gain binds two-way
            // straight to the model through one GainConverter instance shared by all eight strips.
            if (isMultiViewContainer())
            {
                var gc = new GainConverter();
                prop = NorroVia.UserControls.UpDown.ValueProperty;
                Utilities.SetFrameworkElementBinding(inp_A_audSig.ud_gain, prop, DataContext, "AudioChannelGain_InputA", gc, null, UpdateSourceTrigger.Default, false, true, BindingMode.TwoWay);
                Utilities.SetFrameworkElementBinding(inp_B_audSig.ud_gain, prop, DataContext, "AudioChannelGain_InputB", gc, null, UpdateSourceTrigger.Default, false, true, BindingMode.TwoWay);
                Utilities.SetFrameworkElementBinding(out_1_audSig.ud_gain, prop, DataContext, "AudioChannelGain_Output1", gc, null, UpdateSourceTrigger.Default, false, true, BindingMode.TwoWay);
                Utilities.SetFrameworkElementBinding(out_2_audSig.ud_gain, prop, DataContext, "AudioChannelGain_Output2", gc, null, UpdateSourceTrigger.Default, false, true, BindingMode.TwoWay);
                Utilities.SetFrameworkElementBinding(out_3_audSig.ud_gain, prop, DataContext, "AudioChannelGain_Output3", gc, null, UpdateSourceTrigger.Default, false, true, BindingMode.TwoWay);
                Utilities.SetFrameworkElementBinding(out_4_audSig.ud_gain, prop, DataContext, "AudioChannelGain_Output4", gc, null, UpdateSourceTrigger.Default, false, true, BindingMode.TwoWay);
                Utilities.SetFrameworkElementBinding(out_5_audSig.ud_gain, prop, DataContext, "AudioChannelGain_Output5", gc, null, UpdateSourceTrigger.Default, false, true, BindingMode.TwoWay);
                Utilities.SetFrameworkElementBinding(out_6_audSig.ud_gain, prop, DataContext, "AudioChannelGain_Output6", gc, null, UpdateSourceTrigger.Default, false, true, BindingMode.TwoWay);
            }
            else
            {
                // Otherwise the slider owns the model binding, and ud_gain binds two-way to the
                // slider's Value, keeping model, slider and up-down on one value. Dragging the
                // slider updates both, and typing in ud_gain writes through the slider to the
                // model. Here no GainConverter is involved.
                prop = RangeBase.ValueProperty;
                Utilities.SetFrameworkElementBinding(inp_A_audSig.EqualizerGain, prop, DataContext, "AudioChannelGain_InputA");
                Utilities.SetFrameworkElementBinding(inp_B_audSig.EqualizerGain, prop, DataContext, "AudioChannelGain_InputB");
                Utilities.SetFrameworkElementBinding(out_1_audSig.EqualizerGain, prop, DataContext, "AudioChannelGain_Output1");
                Utilities.SetFrameworkElementBinding(out_2_audSig.EqualizerGain, prop, DataContext, "AudioChannelGain_Output2");
                Utilities.SetFrameworkElementBinding(out_3_audSig.EqualizerGain, prop, DataContext, "AudioChannelGain_Output3");
                Utilities.SetFrameworkElementBinding(out_4_audSig.EqualizerGain, prop, DataContext, "AudioChannelGain_Output4");
                Utilities.SetFrameworkElementBinding(out_5_audSig.EqualizerGain, prop, DataContext, "AudioChannelGain_Output5");
                Utilities.SetFrameworkElementBinding(out_6_audSig.EqualizerGain, prop, DataContext, "AudioChannelGain_Output6");
                
                prop = NorroVia.UserControls.UpDown.ValueProperty;
                Utilities.SetFrameworkElementBinding(inp_A_audSig.ud_gain, prop, inp_A_audSig.EqualizerGain, "Value", null, null, UpdateSourceTrigger.Default, false, true, BindingMode.TwoWay);
                Utilities.SetFrameworkElementBinding(inp_B_audSig.ud_gain, prop, inp_B_audSig.EqualizerGain, "Value", null, null, UpdateSourceTrigger.Default, false, true, BindingMode.TwoWay);
                Utilities.SetFrameworkElementBinding(out_1_audSig.ud_gain, prop, out_1_audSig.EqualizerGain, "Value", null, null, UpdateSourceTrigger.Default, false, true, BindingMode.TwoWay);
                Utilities.SetFrameworkElementBinding(out_2_audSig.ud_gain, prop, out_2_audSig.EqualizerGain, "Value", null, null, UpdateSourceTrigger.Default, false, true, BindingMode.TwoWay);
                Utilities.SetFrameworkElementBinding(out_3_audSig.ud_gain, prop, out_3_audSig.EqualizerGain, "Value", null, null, UpdateSourceTrigger.Default, false, true, BindingMode.TwoWay);
                Utilities.SetFrameworkElementBinding(out_4_audSig.ud_gain, prop, out_4_audSig.EqualizerGain, "Value", null, null, UpdateSourceTrigger.Default, false, true, BindingMode.TwoWay);
                Utilities.SetFrameworkElementBinding(out_5_audSig.ud_gain, prop, out_5_audSig.EqualizerGain, "Value", null, null, UpdateSourceTrigger.Default, false, true, BindingMode.TwoWay);
                Utilities.SetFrameworkElementBinding(out_6_audSig.ud_gain, prop, out_6_audSig.EqualizerGain, "Value", null, null, UpdateSourceTrigger.Default, false, true, BindingMode.TwoWay);
            }

            // Both delay up-downs of a strip bind to the same AudioChannelDelay property: one
            // through DelayTimeConverter, the other through DelayDistanceConverter, each given
            // convPar. An edit in either goes to that one source property, which is also where the
            // other reads its value from.
            var delayTimeConv = new DelayTimeConverter();
            prop = NorroVia.UserControls.UpDown.ValueProperty;
            Utilities.SetFrameworkElementBinding(inp_A_audSig.ud_delay, prop, DataContext, "AudioChannelDelay_InputA", delayTimeConv, convPar, UpdateSourceTrigger.Default, false, true, BindingMode.TwoWay);
            Utilities.SetFrameworkElementBinding(inp_B_audSig.ud_delay, prop, DataContext, "AudioChannelDelay_InputB", delayTimeConv, convPar, UpdateSourceTrigger.Default, false, true, BindingMode.TwoWay);
            Utilities.SetFrameworkElementBinding(out_1_audSig.ud_delay, prop, DataContext, "AudioChannelDelay_Output1", delayTimeConv, convPar, UpdateSourceTrigger.Default, false, true, BindingMode.TwoWay);
            Utilities.SetFrameworkElementBinding(out_2_audSig.ud_delay, prop, DataContext, "AudioChannelDelay_Output2", delayTimeConv, convPar, UpdateSourceTrigger.Default, false, true, BindingMode.TwoWay);
            Utilities.SetFrameworkElementBinding(out_3_audSig.ud_delay, prop, DataContext, "AudioChannelDelay_Output3", delayTimeConv, convPar, UpdateSourceTrigger.Default, false, true, BindingMode.TwoWay);
            Utilities.SetFrameworkElementBinding(out_4_audSig.ud_delay, prop, DataContext, "AudioChannelDelay_Output4", delayTimeConv, convPar, UpdateSourceTrigger.Default, false, true, BindingMode.TwoWay);
            Utilities.SetFrameworkElementBinding(out_5_audSig.ud_delay, prop, DataContext, "AudioChannelDelay_Output5", delayTimeConv, convPar, UpdateSourceTrigger.Default, false, true, BindingMode.TwoWay);
            Utilities.SetFrameworkElementBinding(out_6_audSig.ud_delay, prop, DataContext, "AudioChannelDelay_Output6", delayTimeConv, convPar, UpdateSourceTrigger.Default, false, true, BindingMode.TwoWay);

            // Same source properties as the time bindings just above, shown as a distance instead;
            // editing here changes the delay that ud_delay displays.
            var delayDistanceConv = new DelayDistanceConverter();
            prop = NorroVia.UserControls.UpDown.ValueProperty;
            Utilities.SetFrameworkElementBinding(inp_A_audSig.ud_delayMeters, prop, DataContext, "AudioChannelDelay_InputA", delayDistanceConv, convPar, UpdateSourceTrigger.Default, false, true, BindingMode.TwoWay);
            Utilities.SetFrameworkElementBinding(inp_B_audSig.ud_delayMeters, prop, DataContext, "AudioChannelDelay_InputB", delayDistanceConv, convPar, UpdateSourceTrigger.Default, false, true, BindingMode.TwoWay);
            Utilities.SetFrameworkElementBinding(out_1_audSig.ud_delayMeters, prop, DataContext, "AudioChannelDelay_Output1", delayDistanceConv, convPar, UpdateSourceTrigger.Default, false, true, BindingMode.TwoWay);
            Utilities.SetFrameworkElementBinding(out_2_audSig.ud_delayMeters, prop, DataContext, "AudioChannelDelay_Output2", delayDistanceConv, convPar, UpdateSourceTrigger.Default, false, true, BindingMode.TwoWay);
            Utilities.SetFrameworkElementBinding(out_3_audSig.ud_delayMeters, prop, DataContext, "AudioChannelDelay_Output3", delayDistanceConv, convPar, UpdateSourceTrigger.Default, false, true, BindingMode.TwoWay);
            Utilities.SetFrameworkElementBinding(out_4_audSig.ud_delayMeters, prop, DataContext, "AudioChannelDelay_Output4", delayDistanceConv, convPar, UpdateSourceTrigger.Default, false, true, BindingMode.TwoWay);
            Utilities.SetFrameworkElementBinding(out_5_audSig.ud_delayMeters, prop, DataContext, "AudioChannelDelay_Output5", delayDistanceConv, convPar, UpdateSourceTrigger.Default, false, true, BindingMode.TwoWay);
            Utilities.SetFrameworkElementBinding(out_6_audSig.ud_delayMeters, prop, DataContext, "AudioChannelDelay_Output6", delayDistanceConv, convPar, UpdateSourceTrigger.Default, false, true, BindingMode.TwoWay);

            prop = ToggleButton.IsCheckedProperty;
            Utilities.SetFrameworkElementBinding(inp_A_audSig.invPhsButton, prop, DataContext, "AudioChannelInvertedPhase_InputA");
            Utilities.SetFrameworkElementBinding(inp_B_audSig.invPhsButton, prop, DataContext, "AudioChannelInvertedPhase_InputB");
            Utilities.SetFrameworkElementBinding(out_1_audSig.invPhsButton, prop, DataContext, "AudioChannelInvertedPhase_Output1");
            Utilities.SetFrameworkElementBinding(out_2_audSig.invPhsButton, prop, DataContext, "AudioChannelInvertedPhase_Output2");
            Utilities.SetFrameworkElementBinding(out_3_audSig.invPhsButton, prop, DataContext, "AudioChannelInvertedPhase_Output3");
            Utilities.SetFrameworkElementBinding(out_4_audSig.invPhsButton, prop, DataContext, "AudioChannelInvertedPhase_Output4");
            Utilities.SetFrameworkElementBinding(out_5_audSig.invPhsButton, prop, DataContext, "AudioChannelInvertedPhase_Output5");
            Utilities.SetFrameworkElementBinding(out_6_audSig.invPhsButton, prop, DataContext, "AudioChannelInvertedPhase_Output6");

            // Only the two inputs get RMS meter bindings. These take the strip's channel object
            // rather than the panel's model as source.
            Utilities.SetInputRmsVumeterBindings(inp_A_audSig.rmsVumeter, inp_A_audSig.DataContext, AC26NViewModel.EViewType.EXT);
            Utilities.SetInputRmsVumeterBindings(inp_B_audSig.rmsVumeter, inp_B_audSig.DataContext, AC26NViewModel.EViewType.EXT);

            prop = TextBox.TextProperty;
            // Names use PropertyChanged instead of TextBox's default LostFocus trigger, so the
            // model receives each keystroke while a caption is being edited.
            UpdateSourceTrigger updSrc = UpdateSourceTrigger.PropertyChanged;
            Utilities.SetFrameworkElementBinding(inp_A_audSig.boxCaption, prop, DataContext, "AudioChannelName_InputA", null, null, updSrc);
            Utilities.SetFrameworkElementBinding(inp_B_audSig.boxCaption, prop, DataContext, "AudioChannelName_InputB", null, null, updSrc);
            Utilities.SetFrameworkElementBinding(out_1_audSig.boxCaption, prop, DataContext, "AudioChannelName_Output1", null, null, updSrc);
            Utilities.SetFrameworkElementBinding(out_2_audSig.boxCaption, prop, DataContext, "AudioChannelName_Output2", null, null, updSrc);
            Utilities.SetFrameworkElementBinding(out_3_audSig.boxCaption, prop, DataContext, "AudioChannelName_Output3", null, null, updSrc);
            Utilities.SetFrameworkElementBinding(out_4_audSig.boxCaption, prop, DataContext, "AudioChannelName_Output4", null, null, updSrc);
            Utilities.SetFrameworkElementBinding(out_5_audSig.boxCaption, prop, DataContext, "AudioChannelName_Output5", null, null, updSrc);
            Utilities.SetFrameworkElementBinding(out_6_audSig.boxCaption, prop, DataContext, "AudioChannelName_Output6", null, null, updSrc);
        }

        private void setIsEnabledPropertyAudioChannelBinding(AC26NExtChn extChnn)
        {
            FrameworkElement fe = null;
            DependencyProperty prop = UIElement.IsEnabledProperty;
            var ctx = DataContext;
            const string src = "IsGroupEqDisabled";

            fe = extChnn.EqualizerGain;
            Utilities.SetFrameworkElementBinding(fe, prop, ctx, src);

            fe = extChnn.EqualizerGain;
            Utilities.SetFrameworkElementBinding(fe, prop, ctx, src);

            fe = extChnn.ud_gain;
            Utilities.SetFrameworkElementBinding(fe, prop, ctx, src);

            fe = extChnn.ud_delayMeters;
            Utilities.SetFrameworkElementBinding(fe, prop, ctx, src);

            fe = extChnn.ud_delay;
            Utilities.SetFrameworkElementBinding(fe, prop, ctx, src);

            fe = extChnn.invPhsButton;
            Utilities.SetFrameworkElementBinding(fe, prop, ctx, src);
        }

        /// <summary>
        /// Fixes the slider to the range -40 to 10, reapplied on every context change. A large step
        /// of 5 means a click on the track beside the thumb moves 5, so going from 0 to -40 takes
        /// eight such clicks. Tick marks are spaced 20 apart counted from -40, giving -40, -20 and
        /// 0.
        /// </summary>
        private void setAudioChannelEqualizerGain(AC26NExtChn chn)
        {
            chn.EqualizerGain.Minimum = -40.0;
            chn.EqualizerGain.Maximum = 10.0;
            chn.EqualizerGain.LargeChange = 5.0;
            chn.EqualizerGain.TickFrequency = 20.0;
        }
    }
}
