/*
 * Binds an AC26N processor's model to its views and to its device commands. Each channel gets a
 * view model, and changes from it or its equalizer are passed on as flat per-channel properties of
 * the strip. Mute, solo, source and device switches become mute masks and SET_SWITCH commands.
 * Status frames and answers to reads come back through SetStatus and SetBridge. In the multi view
 * an edit is set by reflection on every selected device, and reads come from the first of them.
 * Tool windows are built on first show and reused until closed, and the preset list starts with
 * empty entries whose names are replaced as the device answers.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using DBModels.Interfaces;
using DBModels.Models;
using DBModels.Utils;
using DBModels.Views;
using NorroVia;
using NorroVia.Commands;
using NorroVia.Models;

namespace DBModels.ViewModels
{
    /// <summary>
    /// View model of the AC26N processor (2 inputs, 6 outputs, 48 kHz): the channel strip, the
    /// windows of the equalizers, crossover and compressors, the presets stored in the device and
    /// its lock. Channels 0 and 1 are inputs A and B, 2 to 7 outputs 1 to 6.
    /// </summary>
    class AC26NViewModel : DBSynopticObjectViewModel
    {
        public enum EViewType { CMP, EXT }

        /// <summary>
        /// Switches of the SET_SWITCH command [switch, value]: the input source, the digital out
        /// configuration, the digital in pad, then the source of each output.
        /// </summary>
        const byte INPUT_SOURCE_SWITCH = 0;
        const byte DIG_OUT_CONF_SWITCH = 1;
        const byte DIG_IN_PAD_SWITCH = 2;
        /// <summary>
        /// Output sources use one switch each, counting up from this one. Channel c takes switch 3
        /// + c − 2, so output 1 (channel 2) is switch 3 and output 6 (channel 7) is switch 8.
        /// </summary>
        const byte OUTPUT_SOURCE_SWITCH = 3;

        /// <summary>
        /// The suffixes of the channels' binding paths, e.g. AudioChannelMute_Output1.
        /// </summary>
        static readonly string[] CHANNEL_NAMES = { "InputA", "InputB", "Output1", "Output2", "Output3", "Output4", "Output5", "Output6" };

        /// <summary>
        /// These brushes are shared by every instance. MainBackground also paints each tool window
        /// that showWnd creates; the other three are only exposed for the views to bind.
        /// </summary>
        static readonly Brush mainBackground = new SolidColorBrush(Color.FromRgb(0x3C, 0x3C, 0x3C));
        static readonly Brush commChnBackground = new SolidColorBrush(Color.FromRgb(0x2E, 0x4A, 0x62));
        static readonly Brush inChnBackground = new SolidColorBrush(Color.FromRgb(0x2E, 0x5E, 0x3A));
        static readonly Brush outChnBackground = new SolidColorBrush(Color.FromRgb(0x5E, 0x45, 0x2E));

        /// <summary>
        /// The model this instance edits and sends for. In the multi view, reads go through
        /// shown.mdl instead, so they come from the first selected device.
        /// </summary>
        private AC26NModel mdl;
        /// <summary>
        /// Each window field is null until its window is first shown, and again once it closes
        /// (wnd_Closed). Hiding keeps the instance, so a hidden window comes back as it was.
        /// </summary>
        private Window eqsWnd, cmpsWnd, xosEqWnd, presetWnd;
        /// <summary>
        /// Set by the preset view through PresetTextBox and PresetsDataGrid; the preset commands
        /// read both.
        /// </summary>
        private TextBox presetTextBox;
        private DataGrid presetsDataGrid;
        /// <summary>
        /// Null until GetPresetsInfoList builds it. SetBridge, storePreset and clearPreset replace
        /// entries in place by preset index, so the grid bound to it updates row by row.
        /// </summary>
        private ObservableCollection<PresetInfo> presets;

        public AC26NViewModel(AC26NModel mdl)
            : base(mdl)
        {
            this.mdl = mdl;

            // One view model per channel, at the same index as the model's AudioChannelsMdl, so a
            // channel number means the same on both sides.
            AudioChannelsVm = new AudioChannelViewModel[AC26NModel.AUDIO_CHANNELS_COUNT];
            for (ushort i = 0; i < AC26NModel.AUDIO_CHANNELS_COUNT; i++)
            {
                // The for variable i is a single variable shared across iterations, so the lambdas
                // below capture this copy. Capturing i would hand every handler the loop's final
                // value.
                int c = i;
                AudioChannelViewModel ch = new AudioChannelViewModel(mdl.AudioChannelsMdl[i], this, i, SamplingFreq);
                ch.PropertyChanged += (s, e) => channelChanged(c, e.PropertyName);
                // Both the channel and its equalizer feed channelChanged, which passes on only the
                // names it knows. The strip therefore hears of gain, delay and phase changes
                // whichever of the two raises them.
                ch.EqVm.PropertyChanged += (s, e) => channelChanged(c, e.PropertyName);
                // Every tool of the channel reports its drags here, so one set of handlers holds
                // back and times the sends of all of them.
                ch.AudioToolDragStartedEvent += audioTool_DragStarted;
                ch.AudioToolDragCompletedEvent += audioTool_DragCompleted;
                ch.AudioToolTickEvent += audioTool_Tick;
                AudioChannelsVm[i] = ch;
            }

            // The crossover is one tool of the device rather than of a channel, and it joins the
            // same drag handling as the channels.
            XOsEqVm = new XOversEqualizerViewModel(mdl.XOversEqMdl, this, SamplingFreq);
            XOsEqVm.GenEq = new AC26NXOversEqualizer(XOsEqVm, true);
            XOsEqVm.AudioToolDragStartedEvent += audioTool_DragStarted;
            XOsEqVm.AudioToolDragCompletedEvent += audioTool_DragCompleted;
            XOsEqVm.AudioToolTickEvent += audioTool_Tick;
        }

        public static string ChannelIndexToString(ushort index)
        {
            // With two inputs, index 0 gives "Input A" and 1 gives "Input B", while index 4 gives
            // "Output 3" (4 − 2 + 1). An index past the last channel falls back to its plain
            // number.
            if (index < AC26NModel.INPUT_AUDIO_CHANNELS)
                return "Input " + (char)('A' + index);
            if (index < AC26NModel.AUDIO_CHANNELS_COUNT)
                return "Output " + (index - AC26NModel.INPUT_AUDIO_CHANNELS + 1);
            return index.ToString();
        }

        #region channels
        public AudioChannelViewModel[] AudioChannelsVm { get; private set; }

        public XOversEqualizerViewModel XOsEqVm { get; private set; }

        /// <summary>
        /// There is no range check: an index past the last channel throws IndexOutOfRangeException
        /// from the array.
        /// </summary>
        public AudioChannelViewModel GetAudioChannel(byte index)
        {
            return AudioChannelsVm[index];
        }

        public double SamplingFreq
        {
            get { return mdl.SamplingFreq; }
        }

        /// <summary>
        /// Goes through shown, so in the multi view the strip reads the first selected device's
        /// equalizer. The setters only reach it outside the multi view, where shown is this
        /// instance.
        /// </summary>
        private NewEqualizerViewModel eq(int c)
        {
            return shown.AudioChannelsVm[c].EqVm;
        }

        /// <summary>
        /// Passes a change of a channel or of its equalizer on to the binding path of the strip.
        /// </summary>
        private void channelChanged(int c, string name)
        {
            // Other names are ignored. For example, channel 3 raising "Delay" makes the strip
            // re-read AudioChannelDelay_Output2, and a "Source" change of channel 2 raises
            // IntAudioChannelSource_Output1.
            switch (name)
            {
                case "Mute":
                case "Solo":
                case "Name":
                case "Gain":
                case "Delay":
                case "InvertedPhase":
                    OnPropertyChanged("AudioChannel" + name + "_" + CHANNEL_NAMES[c]);
                    break;
                case "Source":
                    OnPropertyChanged("IntAudioChannelSource_" + CHANNEL_NAMES[c]);
                    break;
            }
        }

        /// <summary>
        /// The mute command carries every channel as one bit of a mask (bit 0 input A ... bit 7
        /// output 6); the device mute mutes them all.
        /// </summary>
        private void sendMutes()
        {
            // Example: with the device unmuted and only input B and output 1 muted, bits 1 and 2
            // are set and the mask is 6. With the device muted, all eight bits are set, giving
            // 0xFF. A null Mute counts as not muted.
            uint mask = 0;
            for (int c = 0; c < AC26NModel.AUDIO_CHANNELS_COUNT; c++)
                if (mdl.Mute == true || AudioChannelsVm[c].Mute == true)
                    mask |= 1u << c;
            SendMute(mask, true);
        }

        private void setChannelMute(int c, bool? value)
        {
            // An unchanged value sends nothing. A change always sends the whole mask, since the
            // command carries every channel at once.
            if (AudioChannelsVm[c].Mute != value)
            {
                AudioChannelsVm[c].Mute = value;
                sendMutes();
            }
        }

        /// <summary>
        /// While a channel of the inputs or of the outputs is soloed, the others of its kind are
        /// muted. The first solo saves the mutes, which come back when the last solo ends.
        /// </summary>
        private void setChannelSolo(int c, bool? value)
        {
            if (AudioChannelsVm[c].Solo == value)
                return;
            // Saving only while no channel is soloed yet means a second solo does not overwrite
            // the mutes taken before the first. This check has to run before Solo is set below.
            if (!AudioChannelsVm.Any(ch => ch.Solo == true))
            {
                mdl.InputMuteStatesSaved = muteBits(0, AC26NModel.INPUT_AUDIO_CHANNELS);
                mdl.OutputMuteStatesSaved = muteBits(AC26NModel.INPUT_AUDIO_CHANNELS, AC26NModel.OUTPUT_AUDIO_CHANNELS);
            }
            AudioChannelsVm[c].Solo = value;
            // Example: soloing output 3 (channel 4) mutes outputs 1, 2, 4, 5 and 6 and unmutes
            // output 3. Both inputs stay as they were, because soloMutes acts on a group only when
            // one of its own channels is soloed.
            if (AudioChannelsVm.Any(ch => ch.Solo == true))
            {
                soloMutes(0, AC26NModel.INPUT_AUDIO_CHANNELS);
                soloMutes(AC26NModel.INPUT_AUDIO_CHANNELS, AC26NModel.OUTPUT_AUDIO_CHANNELS);
            }
            else
            {
                // Both groups get their saved bits back, so mute changes made while any solo was
                // active do not survive the end of the last solo.
                restoreMutes(0, AC26NModel.INPUT_AUDIO_CHANNELS, mdl.InputMuteStatesSaved);
                restoreMutes(AC26NModel.INPUT_AUDIO_CHANNELS, AC26NModel.OUTPUT_AUDIO_CHANNELS, mdl.OutputMuteStatesSaved);
            }
            // Solo is not a device command of its own: the device learns of it only through the
            // resulting mute mask.
            sendMutes();
        }

        private uint muteBits(int first, int count)
        {
            // Bits are relative to first: for the outputs (first 2), output 1 is bit 0 and output
            // 6 is bit 5. So these words do not use the bit layout of sendMutes.
            uint bits = 0;
            for (int c = 0; c < count; c++)
                if (AudioChannelsVm[first + c].Mute == true)
                    bits |= 1u << c;
            return bits;
        }

        private void soloMutes(int first, int count)
        {
            // A view over the group's slice of the array, so setting Mute below changes the
            // channels themselves.
            ArraySegment<AudioChannelViewModel> chs = new ArraySegment<AudioChannelViewModel>(AudioChannelsVm, first, count);
            // A soloed channel gets Mute false and every other channel of the group gets Mute
            // true. A group with no soloed channel is left alone.
            if (chs.Any(ch => ch.Solo == true))
                foreach (AudioChannelViewModel ch in chs)
                    ch.Mute = ch.Solo != true;
        }

        private void restoreMutes(int first, int count, uint bits)
        {
            // Bit c of the saved word restores channel first + c, the inverse of muteBits. Every
            // channel comes back as true or false, never null.
            for (int c = 0; c < count; c++)
                AudioChannelsVm[first + c].Mute = ((bits >> c) & 1) == 1;
        }

        private void setChannelSource(int c, int value)
        {
            // Only outputs are set through here, since the IntAudioChannelSource properties below
            // exist for outputs only. The int is narrowed to a byte for both the channel and the
            // command.
            if (AudioChannelsVm[c].Source != value)
            {
                AudioChannelsVm[c].Source = (byte)value;
                SendPreset(mdl, AC26NModel.SET_SWITCH_CMD, (byte)value, (byte)(OUTPUT_SOURCE_SWITCH + c - AC26NModel.INPUT_AUDIO_CHANNELS), "set source " + ChannelIndexToString((ushort)c));
            }
        }
        #endregion

        #region channel strip
        /// <summary>
        /// Each strip property binds one channel by its suffix. The getter reads the shown device;
        /// the setter either fans the value out to the selection (multi view) or writes this
        /// device's equalizer.
        /// </summary>
        public float? AudioChannelGain_InputA { get { return eq(0).Gain; } set { if (!toSelection(value)) eq(0).Gain = value; } }
        public float? AudioChannelGain_InputB { get { return eq(1).Gain; } set { if (!toSelection(value)) eq(1).Gain = value; } }
        public float? AudioChannelGain_Output1 { get { return eq(2).Gain; } set { if (!toSelection(value)) eq(2).Gain = value; } }
        public float? AudioChannelGain_Output2 { get { return eq(3).Gain; } set { if (!toSelection(value)) eq(3).Gain = value; } }
        public float? AudioChannelGain_Output3 { get { return eq(4).Gain; } set { if (!toSelection(value)) eq(4).Gain = value; } }
        public float? AudioChannelGain_Output4 { get { return eq(5).Gain; } set { if (!toSelection(value)) eq(5).Gain = value; } }
        public float? AudioChannelGain_Output5 { get { return eq(6).Gain; } set { if (!toSelection(value)) eq(6).Gain = value; } }
        public float? AudioChannelGain_Output6 { get { return eq(7).Gain; } set { if (!toSelection(value)) eq(7).Gain = value; } }

        public uint? AudioChannelDelay_InputA { get { return eq(0).Delay; } set { if (!toSelection(value)) eq(0).Delay = value; } }
        public uint? AudioChannelDelay_InputB { get { return eq(1).Delay; } set { if (!toSelection(value)) eq(1).Delay = value; } }
        public uint? AudioChannelDelay_Output1 { get { return eq(2).Delay; } set { if (!toSelection(value)) eq(2).Delay = value; } }
        public uint? AudioChannelDelay_Output2 { get { return eq(3).Delay; } set { if (!toSelection(value)) eq(3).Delay = value; } }
        public uint? AudioChannelDelay_Output3 { get { return eq(4).Delay; } set { if (!toSelection(value)) eq(4).Delay = value; } }
        public uint? AudioChannelDelay_Output4 { get { return eq(5).Delay; } set { if (!toSelection(value)) eq(5).Delay = value; } }
        public uint? AudioChannelDelay_Output5 { get { return eq(6).Delay; } set { if (!toSelection(value)) eq(6).Delay = value; } }
        public uint? AudioChannelDelay_Output6 { get { return eq(7).Delay; } set { if (!toSelection(value)) eq(7).Delay = value; } }

        public bool? AudioChannelInvertedPhase_InputA { get { return eq(0).InvertedPhase; } set { if (!toSelection(value)) eq(0).InvertedPhase = value; } }
        public bool? AudioChannelInvertedPhase_InputB { get { return eq(1).InvertedPhase; } set { if (!toSelection(value)) eq(1).InvertedPhase = value; } }
        public bool? AudioChannelInvertedPhase_Output1 { get { return eq(2).InvertedPhase; } set { if (!toSelection(value)) eq(2).InvertedPhase = value; } }
        public bool? AudioChannelInvertedPhase_Output2 { get { return eq(3).InvertedPhase; } set { if (!toSelection(value)) eq(3).InvertedPhase = value; } }
        public bool? AudioChannelInvertedPhase_Output3 { get { return eq(4).InvertedPhase; } set { if (!toSelection(value)) eq(4).InvertedPhase = value; } }
        public bool? AudioChannelInvertedPhase_Output4 { get { return eq(5).InvertedPhase; } set { if (!toSelection(value)) eq(5).InvertedPhase = value; } }
        public bool? AudioChannelInvertedPhase_Output5 { get { return eq(6).InvertedPhase; } set { if (!toSelection(value)) eq(6).InvertedPhase = value; } }
        public bool? AudioChannelInvertedPhase_Output6 { get { return eq(7).InvertedPhase; } set { if (!toSelection(value)) eq(7).InvertedPhase = value; } }

        /// <summary>
        /// Mute and solo go through setChannelMute and setChannelSolo rather than straight to the
        /// channel, because both end in one mute mask sent for the whole device.
        /// </summary>
        public bool? AudioChannelMute_InputA { get { return shown.AudioChannelsVm[0].Mute; } set { if (!toSelection(value)) setChannelMute(0, value); } }
        public bool? AudioChannelMute_InputB { get { return shown.AudioChannelsVm[1].Mute; } set { if (!toSelection(value)) setChannelMute(1, value); } }
        public bool? AudioChannelMute_Output1 { get { return shown.AudioChannelsVm[2].Mute; } set { if (!toSelection(value)) setChannelMute(2, value); } }
        public bool? AudioChannelMute_Output2 { get { return shown.AudioChannelsVm[3].Mute; } set { if (!toSelection(value)) setChannelMute(3, value); } }
        public bool? AudioChannelMute_Output3 { get { return shown.AudioChannelsVm[4].Mute; } set { if (!toSelection(value)) setChannelMute(4, value); } }
        public bool? AudioChannelMute_Output4 { get { return shown.AudioChannelsVm[5].Mute; } set { if (!toSelection(value)) setChannelMute(5, value); } }
        public bool? AudioChannelMute_Output5 { get { return shown.AudioChannelsVm[6].Mute; } set { if (!toSelection(value)) setChannelMute(6, value); } }
        public bool? AudioChannelMute_Output6 { get { return shown.AudioChannelsVm[7].Mute; } set { if (!toSelection(value)) setChannelMute(7, value); } }

        public bool? AudioChannelSolo_InputA { get { return shown.AudioChannelsVm[0].Solo; } set { if (!toSelection(value)) setChannelSolo(0, value); } }
        public bool? AudioChannelSolo_InputB { get { return shown.AudioChannelsVm[1].Solo; } set { if (!toSelection(value)) setChannelSolo(1, value); } }
        public bool? AudioChannelSolo_Output1 { get { return shown.AudioChannelsVm[2].Solo; } set { if (!toSelection(value)) setChannelSolo(2, value); } }
        public bool? AudioChannelSolo_Output2 { get { return shown.AudioChannelsVm[3].Solo; } set { if (!toSelection(value)) setChannelSolo(3, value); } }
        public bool? AudioChannelSolo_Output3 { get { return shown.AudioChannelsVm[4].Solo; } set { if (!toSelection(value)) setChannelSolo(4, value); } }
        public bool? AudioChannelSolo_Output4 { get { return shown.AudioChannelsVm[5].Solo; } set { if (!toSelection(value)) setChannelSolo(5, value); } }
        public bool? AudioChannelSolo_Output5 { get { return shown.AudioChannelsVm[6].Solo; } set { if (!toSelection(value)) setChannelSolo(6, value); } }
        public bool? AudioChannelSolo_Output6 { get { return shown.AudioChannelsVm[7].Solo; } set { if (!toSelection(value)) setChannelSolo(7, value); } }

        /// <summary>
        /// Names are written to this device's channel only; nothing is sent to the device from
        /// here.
        /// </summary>
        public string AudioChannelName_InputA { get { return shown.AudioChannelsVm[0].Name; } set { if (!toSelection(value)) AudioChannelsVm[0].Name = value; } }
        public string AudioChannelName_InputB { get { return shown.AudioChannelsVm[1].Name; } set { if (!toSelection(value)) AudioChannelsVm[1].Name = value; } }
        public string AudioChannelName_Output1 { get { return shown.AudioChannelsVm[2].Name; } set { if (!toSelection(value)) AudioChannelsVm[2].Name = value; } }
        public string AudioChannelName_Output2 { get { return shown.AudioChannelsVm[3].Name; } set { if (!toSelection(value)) AudioChannelsVm[3].Name = value; } }
        public string AudioChannelName_Output3 { get { return shown.AudioChannelsVm[4].Name; } set { if (!toSelection(value)) AudioChannelsVm[4].Name = value; } }
        public string AudioChannelName_Output4 { get { return shown.AudioChannelsVm[5].Name; } set { if (!toSelection(value)) AudioChannelsVm[5].Name = value; } }
        public string AudioChannelName_Output5 { get { return shown.AudioChannelsVm[6].Name; } set { if (!toSelection(value)) AudioChannelsVm[6].Name = value; } }
        public string AudioChannelName_Output6 { get { return shown.AudioChannelsVm[7].Name; } set { if (!toSelection(value)) AudioChannelsVm[7].Name = value; } }

        /// <summary>
        /// The channel's byte Source is exposed as an int here and narrowed back to a byte in
        /// setChannelSource.
        /// </summary>
        public int IntAudioChannelSource_Output1 { get { return shown.AudioChannelsVm[2].Source; } set { if (!toSelection(value)) setChannelSource(2, value); } }
        public int IntAudioChannelSource_Output2 { get { return shown.AudioChannelsVm[3].Source; } set { if (!toSelection(value)) setChannelSource(3, value); } }
        public int IntAudioChannelSource_Output3 { get { return shown.AudioChannelsVm[4].Source; } set { if (!toSelection(value)) setChannelSource(4, value); } }
        public int IntAudioChannelSource_Output4 { get { return shown.AudioChannelsVm[5].Source; } set { if (!toSelection(value)) setChannelSource(5, value); } }
        public int IntAudioChannelSource_Output5 { get { return shown.AudioChannelsVm[6].Source; } set { if (!toSelection(value)) setChannelSource(6, value); } }
        public int IntAudioChannelSource_Output6 { get { return shown.AudioChannelsVm[7].Source; } set { if (!toSelection(value)) setChannelSource(7, value); } }
        #endregion

        #region multi selection
        /// <summary>
        /// The multi view's own object stands for no device: there an edit is set, through the same
        /// property, on every selected device, which sends it, and nothing is sent from here; the
        /// view shows the first selected device. False outside the multi view.
        /// </summary>
        private bool toSelection(object value, [CallerMemberName] string property = null)
        {
            // Outside the multi view Selection is null, so the calling setter goes on with its own
            // work.
            if (Selection == null)
                return false;
            // The flag silences vm_PropertyChanged while every selected device raises its own
            // change, so the multi view raises one notification at the end instead of one per
            // device.
            readBackBlock = true;
            foreach (AC26NViewModel vm in Selection)
                typeof(AC26NViewModel).GetProperty(property).SetValue(vm, value);
            readBackBlock = false;
            OnPropertyChanged(property);
            return true;
        }

        /// <summary>
        /// The device whose settings the view shows: in the multi view the first selected one.
        /// </summary>
        private AC26NViewModel shown
        {
            // Selection[0] requires a non-empty selection whenever Selection is set.
            get { return Selection != null ? (AC26NViewModel)Selection[0] : this; }
        }

        /// <summary>
        /// A change of a selected device (passed on by the multi manager) is shown in the multi
        /// view too.
        /// </summary>
        protected override void vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.vm_PropertyChanged(sender, e);
            // While toSelection is writing, readBackBlock is set and the echo is dropped.
            // Otherwise a selected device's change is re-raised under the same name, which the
            // multi view's properties share.
            if (!readBackBlock)
                OnPropertyChanged(e.PropertyName);
        }
        #endregion

        #region device
        public int IntInputSource
        {
            // Reads come from the shown device's model, so the multi view shows the first selected
            // device's switch.
            get { return shown.mdl.InputSource; }
            set
            {
                if (toSelection(value))
                    return;
                // An equal value is not sent again. The int is narrowed to a byte before it is
                // stored and sent as the value of switch 0.
                if (mdl.InputSource != value)
                {
                    mdl.InputSource = (byte)value;
                    SendPreset(mdl, AC26NModel.SET_SWITCH_CMD, mdl.InputSource, INPUT_SOURCE_SWITCH, "set input source");
                    OnPropertyChanged("IntInputSource");
                }
            }
        }

        public int IntDigOutConf
        {
            get { return shown.mdl.DigOutConf; }
            set
            {
                if (toSelection(value))
                    return;
                // Same pattern as IntInputSource, on switch 1.
                if (mdl.DigOutConf != value)
                {
                    mdl.DigOutConf = (byte)value;
                    SendPreset(mdl, AC26NModel.SET_SWITCH_CMD, mdl.DigOutConf, DIG_OUT_CONF_SWITCH, "set digital out");
                    OnPropertyChanged("IntDigOutConf");
                }
            }
        }

        public int IntDigInPad
        {
            get { return shown.mdl.DigInPad; }
            set
            {
                if (toSelection(value))
                    return;
                // Same pattern as IntInputSource, on switch 2.
                if (mdl.DigInPad != value)
                {
                    mdl.DigInPad = (byte)value;
                    SendPreset(mdl, AC26NModel.SET_SWITCH_CMD, mdl.DigInPad, DIG_IN_PAD_SWITCH, "set digital in pad");
                    OnPropertyChanged("IntDigInPad");
                }
            }
        }

        public string Name
        {
            get { return shown.mdl.Name; }
            set
            {
                if (toSelection(value))
                    return;
                // The device name is kept in the model only; unlike the switches, it is not sent
                // to the device.
                if (mdl.Name != value)
                {
                    mdl.Name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        public override bool? Mute
        {
            get { return shown.mdl.Mute; }
            set
            {
                if (toSelection(value))
                    return;
                // The device mute has no command of its own. sendMutes sets every bit of the mask
                // while it is true, and each channel's own mute shows through again once it is
                // false.
                if (mdl.Mute != value)
                {
                    mdl.Mute = value;
                    OnPropertyChanged("Mute");
                    sendMutes();
                }
            }
        }

        public override void WriteMute()
        {
            // Rebuilds and sends the whole mask from the current device and channel mutes.
            sendMutes();
        }

        /// <summary>
        /// A loaded workspace gives the device its saved settings: the channels (with their
        /// equalizers and compressors), the crossover, the input source, the digital out
        /// configuration and in pad, the name and the mute. They are shown, not sent.
        /// </summary>
        public override void CopyFrom(SynopticObjectModel _src)
        {
            base.CopyFrom(_src);
            AC26NModel src = _src as AC26NModel;
            if (src != null)
            {
                // Channels are copied by index, so the saved model must hold AUDIO_CHANNELS_COUNT
                // channels in the same order.
                for (int c = 0; c < AC26NModel.AUDIO_CHANNELS_COUNT; c++)
                    AudioChannelsVm[c].CopyFrom(src.AudioChannelsMdl[c]);
                XOsEqVm.CopyFrom(src.XOversEqMdl);
                // The switches and the mute go straight into the model, bypassing their setters,
                // so no SET_SWITCH or mute mask is sent; their changes are raised by hand below.
                // Name goes through its property, which raises its own change.
                mdl.InputSource = src.InputSource;
                mdl.DigOutConf = src.DigOutConf;
                mdl.DigInPad = src.DigInPad;
                mdl.Mute = src.Mute;
                Name = src.Name;
                OnPropertyChanged("IntInputSource");
                OnPropertyChanged("IntDigOutConf");
                OnPropertyChanged("IntDigInPad");
                OnPropertyChanged("Mute");
            }
        }

        public bool Locked
        {
            get { return mdl.Locked; }
            set
            {
                // In this class Locked changes only when SetBridge gets the device's answer to a
                // lock or unlock command, not when the password is sent.
                if (mdl.Locked != value)
                {
                    mdl.Locked = value;
                    OnPropertyChanged("Locked");
                }
            }
        }

        /// <summary>
        /// Set from the status: a channel reporting a fault.
        /// </summary>
        public override bool Fault
        {
            get { return mdl.Fault; }
            set
            {
                if (mdl.Fault != value)
                {
                    mdl.Fault = value;
                    OnPropertyChanged("Fault");
                }
            }
        }

        public bool IsGroupEqDisabled
        {
            get { return NotGrouped; }
        }

        public Brush MainBackground { get { return mainBackground; } }
        public Brush CommChnBackground { get { return commChnBackground; } }
        public Brush InChnBackground { get { return inChnBackground; } }
        public Brush OutChnBackground { get { return outChnBackground; } }

        /// <summary>
        /// Frame: byte 0 is the frame id, then 4 bytes of Signal. Frame 1 goes on with the 4-byte
        /// status of each channel in channel order.
        /// </summary>
        public override void SetStatus(byte[] data)
        {
            // Example: frame 1 is 1 + 4 + 8 × 4 = 37 bytes (the id, the signal, then eight channel
            // statuses). Any other id is read only as far as its signal.
            int index = 0;
            byte id = data[index++];
            Signal.FromBuffer(data, index);
            index += 4;
            // PsuOn is raised only when the state changes. A Signal.Status of 0 counts as the
            // power supply on; anything else counts as off.
            bool psu = Signal.Status == 0;
            if (psuOn != psu)
            {
                psuOn = psu;
                OnPropertyChanged("PsuOn");
            }
            if (id == 1)
            {
                foreach (AudioChannelViewModel ch in AudioChannelsVm)
                {
                    // Each channel reads its status at index and moves index past it, so the order
                    // of AudioChannelsVm is the order of the frame.
                    ch.SetStatus(data, ref index);
                    ch.UIUpdateSignalRMS();
                }
                // Fault is recomputed from all channels on every frame 1, so it clears once no
                // channel reports one.
                Fault = AudioChannelsVm.Any(ch => ch.Fault);
            }
            // Raised for every frame, whatever its id.
            onSetStatusEvent();
        }

        /// <summary>
        /// The answers to the reads: the descriptors of an equalizer, of the crossover of an output
        /// pair and of a compressor (each after the 2-byte channel index), a preset's name, and the
        /// lock.
        /// </summary>
        public override void SetBridge(PDU receive)
        {
            // i points at the embedded answer in receive.data. The two-byte index is read by
            // BitConverter in the machine's byte order.
            int i = receive.EmbeddedDataIndex;
            switch (receive.EmbeddedCommand)
            {
                case NewEqualizerModel.GET_12EQ_FILTER_DESCRIPTOR_CMD:
                    eq(BitConverter.ToUInt16(receive.data, i)).Load12EqFilterDataFromDescriptor(i + 2, receive.data);
                    break;
                case XOversEqualizerModel.GET_XOVER_FILTER_DESCRIPTOR_CMD:
                    XOsEqVm.LoadXOverFilterDataFromDescriptor(BitConverter.ToUInt16(receive.data, i), i + 2, receive.data);
                    break;
                case CompressorModel.GET_DRC_DESCRIPTOR_CMD:
                    AudioChannelsVm[BitConverter.ToUInt16(receive.data, i)].CmpVm.LoadValuesFromDescriptors(i + 2, receive.data);
                    break;
                case AC26NModel.GET_ADV_PRESET_CMD:
                    // The answer holds the preset index, then PRESET_NAME_LEN bytes of ASCII name.
                    // Trailing NULs and spaces are trimmed, so an empty slot shows an empty name.
                    // The entry is replaced rather than edited, because PresetInfo is read-only
                    // and the replacement makes the bound grid refresh the row.
                    byte n = receive.data[i];
                    presets[n] = new PresetInfo(n, Encoding.ASCII.GetString(receive.data, i + 1, AC26NModel.PRESET_NAME_LEN).TrimEnd('\0', ' '));
                    break;
                case AC26NModel.LOCK_PROCESSOR_PW8_CMD:
                    Locked = true;
                    break;
                case AC26NModel.UNLOCK_PROCESSOR_PW8_CMD:
                    Locked = false;
                    break;
                default:
                    base.SetBridge(receive);
                    break;
            }
        }

        /// <summary>
        /// Reads the equalizers, the crossover and the compressors back from the device.
        /// </summary>
        private void readSettings()
        {
            // Only sends the read requests; the values arrive later, one answer at a time, through
            // SetBridge.
            foreach (AudioChannelViewModel ch in AudioChannelsVm)
            {
                ch.EqVm.EqGet();
                ch.CmpVm.CmpGet();
            }
            XOsEqVm.EqGet();
        }
        #endregion

        #region drag
        /// <summary>
        /// While a thumb of a tool is dragged its sends are held back and go out on the drag timer
        /// instead, then once more when the drag ends.
        /// </summary>
        private void audioTool_DragStarted(object audTool, object sender, DragStartedEventArgs e)
        {
            // audTool is the tool that raised the drag (an equalizer, the crossover or a
            // compressor), so one set of handlers serves every channel.
            IAudioTool tool = (IAudioTool)audTool;
            tool.DisableSendData = true;
            tool.ThumbDragTimer.Start();
        }

        private void audioTool_Tick(object audTool, object sender, EventArgs e)
        {
            ((IAudioTool)audTool).SendData();
        }

        private void audioTool_DragCompleted(object audTool, object sender, DragCompletedEventArgs e)
        {
            IAudioTool tool = (IAudioTool)audTool;
            // Stopping the timer first keeps a late tick from following the final send. The flag
            // is cleared before that send, so the tool is back to sending on its own from here on.
            tool.ThumbDragTimer.Stop();
            tool.DisableSendData = false;
            tool.SendData();
        }
        #endregion

        #region windows
        private DelegateCommand showEqsWndCommand, showXosEqWndCommand, showCmpsWndCommand, showPresetWndCommand;

        public ICommand ShowEqsWndCommand
        {
            // Each command is built on first use and then reused, so every binding that reads the
            // property gets the same instance.
            get { return showEqsWndCommand ?? (showEqsWndCommand = new DelegateCommand(ShowEqsWnd)); }
        }

        public ICommand ShowXosEqWndCommand
        {
            get { return showXosEqWndCommand ?? (showXosEqWndCommand = new DelegateCommand(ShowXosEqWnd)); }
        }

        public ICommand ShowCmpsWndCommand
        {
            get { return showCmpsWndCommand ?? (showCmpsWndCommand = new DelegateCommand(ShowCmpsWnd)); }
        }

        public ICommand ShowPresetWndCommand
        {
            get { return showPresetWndCommand ?? (showPresetWndCommand = new DelegateCommand(ShowPresetWnd)); }
        }

        /// <summary>
        /// The equalizers of the channels, one tab each; online they are read from the device.
        /// </summary>
        public void ShowEqsWnd()
        {
            // The content factory runs only when the window is created; an existing or hidden
            // window is simply shown again. Online, the equalizers are read again each time.
            eqsWnd = showWnd(eqsWnd, "Equalizers", () => channelTabs(ch => new AC26NEqualizerView(ch.EqVm)));
            if (IsOnlineMode)
                foreach (AudioChannelViewModel ch in AudioChannelsVm)
                    ch.EqVm.EqGet();
        }

        public void ShowXosEqWnd()
        {
            xosEqWnd = showWnd(xosEqWnd, "Crossover", () => new AC26NXOversEqualizerView(XOsEqVm));
            if (IsOnlineMode)
                XOsEqVm.EqGet();
        }

        /// <summary>
        /// The channel strip of the compressors above the compressor of each channel.
        /// </summary>
        public void ShowCmpsWnd()
        {
            cmpsWnd = showWnd(cmpsWnd, "Compressors", () =>
            {
                DockPanel panel = new DockPanel();
                AC26NCmpChnsPanel chns = new AC26NCmpChnsPanel();
                // The channel list binds to this view model, so it works through the same strip
                // properties as the main view.
                chns.DataContext = this;
                // Docked at the top. The tab control added last fills the rest, since DockPanel
                // fills its last child by default.
                DockPanel.SetDock(chns, Dock.Top);
                panel.Children.Add(chns);
                panel.Children.Add(channelTabs(ch => new AC26NCompressorInterfaceView(ch.CmpVm)));
                return panel;
            });
            if (IsOnlineMode)
                foreach (AudioChannelViewModel ch in AudioChannelsVm)
                    ch.CmpVm.CmpGet();
        }

        public void ShowPresetWnd()
        {
            // The preset window is its own Window type, so it is built here rather than by
            // showWnd. It may also have been handed in through PresetWnd.
            if (presetWnd == null)
            {
                presetWnd = new AC26NPresetManagementView();
                presetWnd.DataContext = this;
                presetWnd.Closed += wnd_Closed;
            }
            presetWnd.Show();
            presetWnd.Activate();
        }

        /// <summary>
        /// Hiding keeps the window and its field, so the next ShowEqsWnd brings back the same
        /// window; only closing lets it be rebuilt.
        /// </summary>
        public void HideEqsWnd()
        {
            if (eqsWnd != null)
                eqsWnd.Hide();
        }

        public void HideXosEqWnd()
        {
            if (xosEqWnd != null)
                xosEqWnd.Hide();
        }

        public void HideCmpsWnd()
        {
            if (cmpsWnd != null)
                cmpsWnd.Hide();
        }

        public void CloseOpenWindows()
        {
            // The fields are copied into an array first, because wnd_Closed sets them to null as
            // each window closes.
            foreach (Window wnd in new Window[] { eqsWnd, xosEqWnd, cmpsWnd, presetWnd })
                if (wnd != null)
                    wnd.Close();
        }

        /// <summary>
        /// Returns the window, new or reused, for the caller to keep in its field. The title joins
        /// the device's Description and the tool's name.
        /// </summary>
        private Window showWnd(Window wnd, string title, Func<object> content)
        {
            if (wnd == null)
            {
                wnd = new Window();
                wnd.Title = Description + " - " + title;
                wnd.Icon = ((App)Application.Current).svm.AppIconByVersion();
                wnd.Background = MainBackground;
                wnd.Content = content();
                wnd.Closed += wnd_Closed;
            }
            wnd.Show();
            wnd.Activate();
            return wnd;
        }

        private TabControl channelTabs(Func<AudioChannelViewModel, object> view)
        {
            TabControl tabs = new TabControl();
            foreach (AudioChannelViewModel ch in AudioChannelsVm)
                tabs.Items.Add(new TabItem { Header = ChannelIndexToString((ushort)ch.Index), Content = view(ch) });
            return tabs;
        }

        private void wnd_Closed(object sender, EventArgs e)
        {
            // A window that is none of the four leaves every field as it is.
            if (sender == eqsWnd) eqsWnd = null;
            if (sender == xosEqWnd) xosEqWnd = null;
            if (sender == cmpsWnd) cmpsWnd = null;
            if (sender == presetWnd) presetWnd = null;
        }
        #endregion

        #region presets
        /// <summary>
        /// A preset stored in the device: its number (from 1) and name.
        /// </summary>
        public class PresetInfo
        {
            public PresetInfo(byte index, string name)
            {
                Index = index;
                Name = name;
            }

            internal byte Index { get; private set; }

            public int Number
            {
                // Index counts from 0 in the commands, and Number shows it from 1, so index 0 is
                // preset 1.
                get { return Index + 1; }
            }

            public string Name { get; private set; }
        }

        public TextBox PresetTextBox
        {
            set { presetTextBox = value; }
        }

        public DataGrid PresetsDataGrid
        {
            set { presetsDataGrid = value; }
        }

        public Window PresetWnd
        {
            set { presetWnd = value; }
        }

        public bool IsPresetSelected2
        {
            // False before the view hands in its grid and while no row is selected. The three
            // preset commands use it as their CanExecute.
            get { return presetsDataGrid != null && presetsDataGrid.SelectedItem is PresetInfo; }
        }

        /// <summary>
        /// Fills the grid with the 32 presets and asks the device for their names.
        /// </summary>
        public void GetPresetsInfoList()
        {
            // A new list of empty entries gives the grid a row for every preset at once. The names
            // fill in as SetBridge replaces entries with the device's answers, one GET per preset.
            presets = new ObservableCollection<PresetInfo>();
            for (byte i = 0; i < AC26NModel.PRESETS_MAX_NUMBER; i++)
                presets.Add(new PresetInfo(i, ""));
            presetsDataGrid.ItemsSource = presets;
            for (byte i = 0; i < AC26NModel.PRESETS_MAX_NUMBER; i++)
                SendPreset(mdl, AC26NModel.GET_ADV_PRESET_CMD, i, null, "get preset");
        }

        /// <summary>
        /// The name of the selected preset, as it may be stored.
        /// </summary>
        public string FilterPresetName2()
        {
            // Empty when nothing is selected; otherwise the stored name, passed through the same
            // filter that storePreset uses.
            return IsPresetSelected2 ? filterPresetName(((PresetInfo)presetsDataGrid.SelectedItem).Name) : "";
        }

        /// <summary>
        /// A preset name is at most 16 printable ASCII characters.
        /// </summary>
        private static string filterPresetName(string name)
        {
            // Keeps only characters 32 to 126, then cuts to PRESET_NAME_LEN. For example,
            // "Main\tHall" becomes "MainHall", and a 20-character name keeps its first 16.
            string ascii = new string(name.Where(ch => ch >= ' ' && ch < 127).ToArray());
            return ascii.Length > AC26NModel.PRESET_NAME_LEN ? ascii.Substring(0, AC26NModel.PRESET_NAME_LEN) : ascii;
        }

        private PresetInfo selectedPreset
        {
            // Used only by the preset commands, which run only while IsPresetSelected2 holds, so
            // the cast always sees a PresetInfo.
            get { return (PresetInfo)presetsDataGrid.SelectedItem; }
        }

        private DelegateCommand recallPresetCommand, storePresetCommand, clearPresetCommand;

        public ICommand RecallPresetCommand
        {
            get { return recallPresetCommand ?? (recallPresetCommand = new DelegateCommand(recallPreset, () => IsPresetSelected2)); }
        }

        public ICommand StorePresetCommand
        {
            get { return storePresetCommand ?? (storePresetCommand = new DelegateCommand(storePreset, () => IsPresetSelected2)); }
        }

        public ICommand ClearPresetCommand
        {
            get { return clearPresetCommand ?? (clearPresetCommand = new DelegateCommand(clearPreset, () => IsPresetSelected2)); }
        }

        /// <summary>
        /// The device takes the preset's settings, which are then read back.
        /// </summary>
        private void recallPreset()
        {
            PresetInfo p = selectedPreset;
            // The active preset is recorded in the model right after the recall is sent, before
            // any answer. readSettings then asks for the equalizers, crossover and compressors
            // that the recall has changed.
            SendPreset(mdl, AC26NModel.RECALL_ADV_PRESET_CMD, p.Index, null, "recall preset");
            mdl.ActiveStoredPresetID = p.Index;
            mdl.ActiveStoredPresetName = p.Name;
            readSettings();
        }

        /// <summary>
        /// Stores the device's present settings as the selected preset, under the typed name:
        /// [preset, name in 16 bytes].
        /// </summary>
        private void storePreset()
        {
            PresetInfo p = selectedPreset;
            string name = filterPresetName(presetTextBox.Text);
            // The buffer starts zeroed, so a name shorter than PRESET_NAME_LEN is padded with zero
            // bytes. The filter keeps the name ASCII and within that length, so it fits. E.g.
            // "Live" stored as preset 3 gives [2, 'L', 'i', 'v', 'e', then 12 zeros].
            byte[] data = new byte[1 + AC26NModel.PRESET_NAME_LEN];
            data[0] = p.Index;
            Encoding.ASCII.GetBytes(name).CopyTo(data, 1);
            Send(mdl, AC26NModel.STORE_ADV_PRESET_CMD, data, "store preset");
            // The grid is updated locally with the name sent; it is not read back from the device.
            presets[p.Index] = new PresetInfo(p.Index, name);
        }

        private void clearPreset()
        {
            PresetInfo p = selectedPreset;
            SendPreset(mdl, AC26NModel.CLEAR_ADV_PRESET_CMD, p.Index, null, "clear preset");
            // The entry is emptied locally at once, as storePreset does with the new name.
            presets[p.Index] = new PresetInfo(p.Index, "");
        }
        #endregion

        #region lock
        /// <summary>
        /// Asks for the password and sends it to lock the processor, or to unlock it when locked.
        /// The device keeps the password and checks it; its answer sets Locked.
        /// </summary>
        public void ShowLockUnlockPasswordView()
        {
            // The prompt's title and the command sent both follow the present lock state: when
            // locked, unlock is sent; when unlocked, lock is sent.
            string text = ((App)Application.Current).AskPassword("Password:", (Locked ? "Unlock " : "Lock ") + Description, 8);
            // A null answer sends nothing.
            if (text != null)
            {
                // Eight bytes, zero padded: "1234" gives its four ASCII bytes followed by four
                // zeros.
                byte[] password = new byte[8];
                Encoding.ASCII.GetBytes(text).CopyTo(password, 0);
                if (Locked)
                    Send(mdl, AC26NModel.UNLOCK_PROCESSOR_PW8_CMD, password, "unlock processor");
                else
                    Send(mdl, AC26NModel.LOCK_PROCESSOR_PW8_CMD, password, "lock processor");
            }
        }
        #endregion
    }
}
