/*
 * Presents a unit with two subwoofer outputs and a crossover output to the UI, wrapping a
 * DBSubSynopticObjectModel. SetStatus decodes incoming status packets into input, output,
 * temperature, power, revision and preset values, and the properties defined here notify only when
 * a value changes. User edits to mutes and to the crossover, delay and phase presets become
 * commands on the controller's CommandQueue. Preset sends save the previous value so
 * SetBridgeError can roll it back, and they open a 400 ms window during which status packets do
 * not overwrite the new preset. With several objects selected, preset edits fan out through
 * MultiSelectionChange and are gathered back through MultiSelectionUpdate, guarded by the
 * writeBlock and readBackBlock flags.
 */
namespace DBModels.ViewModels
{
    using DBModels.Models;
    using NorroVia;
    using NorroVia.Models;
    using NorroVia.ViewModels;    
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Runtime.Serialization;

    [DataContract()]
    class DBSubSynopticObjectViewModel:DBSynopticObjectViewModel
    {
        /// <summary>
        /// Same model passed to the base constructor, kept with its concrete type so presets,
        /// temperatures and identity can be read and written directly. It stays null after the
        /// parameterless constructor; getPresetList builds instances that way and only reads
        /// presetArr from them.
        /// </summary>
        protected DBSubSynopticObjectModel mdl;
        #region constants

        /// <summary>
        /// Selector sent with command 39 to say which preset is being changed. SetBridgeError reads
        /// it back from the error payload, so the values used in SendPreset calls and in that
        /// switch must match.
        /// </summary>
        const byte XOVER_PRESET_SWITCH_INDEX = 0;
        const byte DELAY_PRESET_SWITCH_INDEX = 1;
        const byte PHASE_PRESET_SWITCH_INDEX = 2;
        /// <summary>
        /// Values of the first status byte; each selects a different layout for the rest of the
        /// packet in SetStatus.
        /// </summary>
        const byte STATE_EAS_RF_OUT_TFT = 0;
        const byte STATE_EAS_RF_OUTPUT_AMP = 1;

        public const byte PHASE_INVERTED = (byte)0;
        public const byte PHASE_NOT_INVERTED = (byte)0;

        #endregion

        #region initialization
        /// <summary>
        /// Virtual so a subtype can offer its own labels. PresetDelay indexes this list and
        /// delayTimeArr in parallel, so both must keep the same length and order.
        /// </summary>
        protected virtual string[] delayPresetArr
        {
            get
            {
                return new string[] { " 0mS", " 0.5mS", " 1mS", " 1.5mS", " 2mS", " 2.5mS", " 3mS", " 3.5mS", " 4mS", " 4.5mS" };
            }
        }

        /// <summary>
        /// Crossover preset labels, indexed by Preset. getPresetList creates an instance of each
        /// selected subtype just to read its override.
        /// </summary>
        protected virtual string[] presetArr
        {
            get { return new string[] { "75Hz", "80Hz", "85Hz", "90Hz", "95Hz", "100Hz", "105Hz", "110Hz", "115Hz", "120Hz" }; }
        }
        /// <summary>
        /// Delay in milliseconds for the delayPresetArr entry at the same index; presetDelaySamples
        /// converts it at 96 samples per ms.
        /// </summary>
        double[] delayTimeArr = new double[] { 0.0, 0.5, 1.0, 1.5, 2.0, 2.5, 3.0, 3.5, 4.0, 4.5 };
        public DBSubSynopticObjectViewModel() { }
        /// <summary>
        /// Both ignore times are set one second in the past so the first status packet may load the
        /// delay and phase presets at once. Each output gets its own mute bit (subwoofer 1 0x01,
        /// subwoofer 2 0x02, crossover 0x04), and the mute setters OR these into a single
        /// CMD_SET_MUTE mask.
        /// </summary>
        public DBSubSynopticObjectViewModel(DBSubSynopticObjectModel obj)
            : base(obj)
        {
            mdl = obj;
            ignorePresetDelayTime = DateTime.Now.Subtract(new TimeSpan(0, 0, 1));
            ignorePresetPhaseTime = DateTime.Now.Subtract(new TimeSpan(0,0,1));
            SetStatusEvent += new SetStatusEventHandler(DBSubSynopticObjectViewModel_SetStatusEvent);

            XoverOut = new AudioSignalViewModel(mdl.XoverOut, this);
            Subwoofer1 = new AudioSignalViewModel(mdl.Subwoofer1, this);
            Subwoofer2 = new AudioSignalViewModel(mdl.Subwoofer2, this);

            Subwoofer1.MuteOverride = true;
            Subwoofer1.MuteMask = 0x01;

            XoverOut.MuteOverride = true;
            XoverOut.MuteMask = 0x04;

            Subwoofer2.MuteOverride = true;
            Subwoofer2.MuteMask = 0x02;

            // The input's MuteOverride is set as well; Signal_PropertyChanged reacts to its
            // MuteOverrided notification by calling signalMute.
            Signal.MuteOverride = true;
        }
        ~DBSubSynopticObjectViewModel()
        {
            SetStatusEvent -= new SetStatusEventHandler(DBSubSynopticObjectViewModel_SetStatusEvent);
        }
        #endregion
        /// <summary>
        /// Delay and phase values saved just before a send; SetBridgeError restores them when
        /// command 39 comes back with an error.
        /// </summary>
        private byte delayPresetPrev { get; set; }
        private byte phasePresetPrev { get; set; }
        /// <summary>
        /// Stored in the model. SetStatus writes raw byte minus 40, so a raw 65 becomes 25 and the
        /// range is -40 to 215.
        /// </summary>
        public short SUB1Temperature
        {
            get { return mdl.SUB1Temperature; }
            set
            {
                if (value != mdl.SUB1Temperature)
                {
                    mdl.SUB1Temperature = value;
                    OnPropertyChanged("SUB1Temperature");
                }
            }
        }
        public short SUB2Temperature
        {
            get { return mdl.SUB2Temperature; }
            set
            {
                if (value != mdl.SUB2Temperature)
                {
                    mdl.SUB2Temperature = value;
                    OnPropertyChanged("SUB2Temperature");

                }
            }
        }
        /// <summary>
        /// Handler for SetStatusEvent, subscribed in the constructor; it hands the current mute
        /// states of both subwoofers and the crossover to manageMutes.
        /// </summary>
        void DBSubSynopticObjectViewModel_SetStatusEvent()
        {
            manageMutes(Subwoofer1.Mute, XoverOut.Mute, Subwoofer2.Mute);
        }

        #region Sub1 Power property
        /// <summary>
        /// Power readings live in view-model fields, not in the model. SetStatus fills them as raw
        /// byte times 4, so 50 becomes 200 and the range is 0 to 1020.
        /// </summary>
        ushort sub1Power;
        public ushort SUB1Power
        {
            get { return sub1Power; }
            set
            {
                if (sub1Power != value)
                {
                    sub1Power = value;
                    OnPropertyChanged("SUB1Power");
                }
            }
        }
        #endregion

        #region Sub2 power property
        ushort sub2Power;
        public ushort SUB2Power
        {
            get
            {
                return sub2Power;
            }
            set
            {
                if (sub2Power != value)
                {
                    sub2Power = value;
                    OnPropertyChanged("SUB2Power");
                }
            }
        }
        #endregion

        #region XOVER power property
        ushort xoverPower;
        public ushort XOVERPower
        {
            get
            {
                return xoverPower;
            }
            set
            {
                if (xoverPower != value)
                {
                    xoverPower = value;
                    OnPropertyChanged("XOVERPower");
                }
            }
        }
        #endregion

        #region Driver Temperature Property
        public System.Int16 XOVERTemperature
        {
            get
            {
                return mdl.XOVERTemperature;
            }
            set
            {
                if (value != mdl.XOVERTemperature)
                {
                    mdl.XOVERTemperature = value;
                    OnPropertyChanged("XOVERTemperature");
                }
            }
        }
        #endregion

        #region PSU Temperature Property
        /// <summary>
        /// Kept only in the view model; SetStatus assembles it from two nibbles and subtracts 40.
        /// </summary>
        short psuTemperature;
        public System.Int16 PsuTemperature
        {
            get
            {
                return psuTemperature;
            }
            set
            {
                if (value != psuTemperature)
                {
                    psuTemperature = value;
                    OnPropertyChanged("PsuTemperature");
                }
            }
        }
        #endregion

        /// <summary>
        /// Two-bit engine status, 0 to 3; both packet layouts carry it, at different bit positions.
        /// </summary>
        byte statusEngine;
        public byte StatusEngine
        {
            get
            {
                return statusEngine;
            }
            set
            {
                if (statusEngine != value)
                {
                    statusEngine = value;
                    OnPropertyChanged("StatusEngine");
                }
            }
        }

        #region data parsing method
        /// <summary>
        /// parsing of command with different state.
        /// </summary>
        /// <param name="data"></param>
        public override void SetStatus(byte[] data)
        {
            // Byte 0 picks the layout and bytes 1 to 4 always describe the input signal. Layout 0
            // needs at least 8 bytes and layout 1 at least 30; a shorter array throws
            // IndexOutOfRangeException before onSetStatusEvent is reached. Any other state value
            // decodes only the input.
            int index = 0;
            Int16 i; // 16-bit signed temp variable
            byte state = data[index++];
            byte d; // bit mask
            bool psu;
            UInt16 tempFwRev;
            UInt16 tempDspRev;
            byte tempPhase;
            byte presetDelay;
            byte presetIndex;
            System.DateTime now = System.DateTime.Now;

            // INPUT
            Signal.FromBuffer(data, index);
            index += 4;

            // The PSU counts as on when the input status is 0; PsuOn is notified only when this
            // flips.
            psu = Signal.Status == 0;
            if (psu != psuOn)
            {
                psuOn = psu;
                OnPropertyChanged("PsuOn");
            }
            
            switch (state)
            {
                case STATE_EAS_RF_OUT_TFT:
                    //  Driver_Out status...
                    {
                        // Byte 5: bits 7-5 are subwoofer 1 status, bit 4 its mute, bits 3-1
                        // subwoofer 2 status and bit 0 its mute. For 0xB3 that gives status 5
                        // muted and status 1 muted.
                        d = data[index++];
                        Subwoofer1.Status = (Byte)((d & 0xe0) >> 5);
                        Subwoofer1.Mute = (d & 0x10) == 0x10;
                        Subwoofer2.Status = (Byte)((d & 0x0e) >> 1);
                        Subwoofer2.Mute = (d & 0x1) == 0x1;

                    }

                    //  Output_Out status
                    {
                        // Byte 6: bits 7-5 are crossover status, bit 4 its mute and bits 3-2
                        // StatusEngine. Bits 1-0 stay in d as the top of the angle.
                        d = data[index++];
                        XoverOut.Status = (Byte)((d & 0xe0) >> 5);
                        XoverOut.Mute = (d & 0x10) == 0x10;

                        StatusEngine = (Byte)((d & 0xc)>>2);
                    }
                    //  TFT LCD Angle Indicator
                    {
                        // Ten-bit angle: bits 1-0 of byte 6 moved up 8 and ORed with byte 7,
                        // giving 0 to 1023. For example 0b10 and 0x2C give 0x22C, which is 556.
                        i = (Int16)((d & 0x3) << 8);
                        d = data[index++];
                        i |= (Int16)d;
                        Angle = i;
                    }
                    break;

                case STATE_EAS_RF_OUTPUT_AMP:
                    // DRIVER
                    Subwoofer1.FromBuffer(data, index);

                    index += 4;
                    d = data[index++];
                    SUB1Power = (ushort)(d * 4);
                    d = data[index++];
                    SUB1Temperature = (short)(d - 40);

                    // MID
                    Subwoofer2.FromBuffer(data, index);
                    index += 4;
                    d = data[index++];
                    SUB2Power = (ushort)(d * 4);
                    d = data[index++];
                    SUB2Temperature = (short)(d - 40);

                    // CROSSOVER
                    XoverOut.FromBuffer(data, index);
                    index += 4;
                    d = data[index++];
                    XOVERPower = (ushort)(d * 4);
                    d = data[index++];
                    XOVERTemperature = (short)(d - 40);

                    // Byte 23: bits 7-6 are StatusEngine in this layout.
                    d = data[index++];
                    StatusEngine = (byte)((d & 0xC0) >> 6);

                    i = (Int16)((d & 0x3f) << 4);
                    d = data[index++];
                    i |= (Int16)((d & 0xf0) >> 4);

                    // The low nibble of byte 24 is the delay preset. It is applied only after the
                    // ignore window from a local send has passed, so a packet still carrying the
                    // old value does not snap the UI back. It is written to the model directly,
                    // because going through the PresetDelay setter would send it back to the
                    // device.
                    presetDelay = (byte)(d & 0x0f);
                    if (now > ignorePresetDelayTime && presetDelay != PresetDelay)
                    {
                        mdl.PresetDelay = presetDelay;
                        OnPropertyChanged("PresetDelay");
                        OnPropertyChanged("PresetDelayInt");
                    }

                    d = data[index++];
                    // The high nibble of byte 25 is the crossover preset index, gated by
                    // ignorePresetTime in the same way.
                    presetIndex = (byte)((d & 0xf0) >> 4);
                    if (now > ignorePresetTime && presetIndex != Preset)
                    {
                        mdl.Preset = presetIndex;
                        OnPropertyChanged("Preset");
                        OnPropertyChanged("PresetInt");
                    }

                    // PSU temperature is the low nibble of byte 25 above the high nibble of byte
                    // 26, minus 40. For example 0x4 and 0x1 give 0x41, which is 65, so the value
                    // is 25.
                    i = (Int16)((d & 0x0f) << 4);
                    d = data[index++];
                    i |= (Int16)((d & 0xf0) >> 4);
                    PsuTemperature = (Int16)(i - 40);

                    // Firmware revision is 12 bits: the low nibble of byte 26 above byte 27.
                    tempFwRev = (UInt16)((d & 0x0f) << 8);
                    d = data[index++];
                    tempFwRev |= d;
                    if (tempFwRev != FwRev) FwRev = tempFwRev;

                    // DSP revision is also 12 bits: byte 28 moved up 4, plus the high nibble of
                    // byte 29.
                    d = data[index++];
                    tempDspRev = (UInt16)(d << 4);
                    d = data[index++];
                    tempDspRev |= (UInt16)((d & 0xf0) >> 4);

                    // Bit 3 of byte 29 is the phase preset, gated by ignorePresetPhaseTime. Bits 3
                    // and 2 of the same byte also set MainPsuFault and DspFault, and bits 2-1 go
                    // to setPresetCardioid.
                    tempPhase = (byte)((d & 0x8) >> 3);
                    if (now > ignorePresetPhaseTime && tempPhase != PresetPhase)
                    {
                        mdl.PresetPhase = tempPhase;
                        OnPropertyChanged("PresetPhase");
                    }
                    if (dspRev != tempDspRev)
                    {
                        dspRev = tempDspRev;
                        OnPropertyChanged("DspRev");
                    }

                    MainPsuFault = (d & 0x8) == 0x8;
                    DspFault = (d & 0x4) == 0x4;
                    setPresetCardioid((byte)((d & 0x6) >> 1));
                    break;
                
            }

            // Reached for every state value, including ones neither case handles.
            onSetStatusEvent();
        }

        /// <summary>
        /// Bits 2-1 of the last amplifier status byte; only the DVAS2585 has a cardioid preset.
        /// </summary>
        protected virtual void setPresetCardioid(byte preset)
        {
        }
        #endregion

        #region outputs
        public AudioSignalViewModel Subwoofer1 { get; set; }
        public AudioSignalViewModel XoverOut { get; set; }
        public AudioSignalViewModel Subwoofer2 { get; set; }

        /// <summary>
        /// Makes both subwoofer mutes follow the input mute, while the crossover bit follows its
        /// own current state. The result is sent as one mask covering all three outputs. With the
        /// input muted and the crossover not, the mask is 0x03, which BitConverter turns into four
        /// bytes in machine byte order. Nothing is sent while a multi-selection is active.
        /// </summary>
        protected virtual void signalMute()
        {
            uint command_mask = 0;

            if (this.Signal.Mute == true)
            {
                Subwoofer1.Mute = true;
                Subwoofer2.Mute = true;
                command_mask |= Subwoofer1.MuteMask;
                command_mask |= Subwoofer2.MuteMask;
            }
            else
            {
                Subwoofer1.Mute = false;
                Subwoofer2.Mute = false;
                
            }
            
            if (XoverOutMute == true)
            {
                command_mask |= XoverOut.MuteMask;
            }

            if (Selection == null)
            {
                byte[] val = BitConverter.GetBytes(command_mask);
                GetController().CommandQueue.Enqueue(new CommandModel(Line, ID, 4, ApplicationModel.CMD_SET_MUTE, val, 4, 0, 3, 1000, true, "set mute", null, mdl.Identity.Description));
                Subwoofer1.MuteStartIgnore();
                Subwoofer2.MuteStartIgnore();
            }
        }
        //xover
        public bool? XoverOutMute 
        {
            get { return XoverOut.Mute; }
            // Every mute setter sends the full mask rather than only its own bit, rebuilding it
            // from the other outputs' current states. For example, muting the crossover while
            // subwoofer 1 is muted sends 0x05. A command is queued only when the value actually
            // changes.
            set
            {
                if (XoverOutMute != value)
                {
                    XoverOut.Mute = value;
                    uint command_mask = 0;
                    if (value == true)
                        command_mask |= XoverOut.MuteMask;
                    if (Subwoofer1Mute == true)
                        command_mask |= Subwoofer1.MuteMask;
                    if (Subwoofer2Mute == true)
                        command_mask |= Subwoofer2.MuteMask;

                    byte[] val = BitConverter.GetBytes(command_mask);
                    GetController().CommandQueue.Enqueue(new CommandModel(Line, ID, 4, ApplicationModel.CMD_SET_MUTE, val, 4, 0, 3, 1000, true, "set mute", "xover", mdl.Identity.Description));
                    XoverOut.MuteStartIgnore();
                }
            }
        }

        //woofers
        public bool? SubwoofersMute
        {
            // Reports subwoofer 2 only. The setter goes through both per-output setters, so it can
            // queue two commands: muting from both unmuted sends 0x02 and then 0x03, plus 0x04 if
            // the crossover is muted.
            get { return Subwoofer2.Mute; }
            set
            {
                if (SubwoofersMute != value)
                {
                    Subwoofer2Mute = value;
                    Subwoofer1Mute = value;
                }
            }
        }

        public bool? Subwoofer1Mute
        {
            get { return Subwoofer1.Mute; }
            set
            {
                if (Subwoofer1Mute != value)
                {
                    // The output's own state is updated first, so the mask built here and any
                    // setter called afterwards see the new value.
                    Subwoofer1.Mute = value;
                    uint command_mask = 0;

                    
                    if (value == true)
                        command_mask |= Subwoofer1.MuteMask;

                    if (XoverOutMute == true)
                        command_mask |= XoverOut.MuteMask;

                    if (Subwoofer2Mute == true)
                        command_mask |= Subwoofer2.MuteMask;



                    byte[] val = BitConverter.GetBytes(command_mask);
                    GetController().CommandQueue.Enqueue(new CommandModel(Line, ID, 4, ApplicationModel.CMD_SET_MUTE, val, 4, 0, 3, 1000, true, "set mute", "woofer 1", mdl.Identity.Description));
                    Subwoofer1.MuteStartIgnore();

                }
            }
        }

        public bool? Subwoofer2Mute
        {
            get { return Subwoofer2.Mute; }
            set
            {
                if (Subwoofer2Mute != value)
                {
                    Subwoofer2.Mute = value;
                    uint command_mask = 0;
                    if (value == true)
                        command_mask |= Subwoofer2.MuteMask;
                    if (Subwoofer1Mute == true)
                        command_mask |= Subwoofer1.MuteMask;
                    if (XoverOutMute == true)
                        command_mask |= XoverOut.MuteMask;

                    byte[] val = BitConverter.GetBytes(command_mask);
                    GetController().CommandQueue.Enqueue(new CommandModel(Line, ID, 4, ApplicationModel.CMD_SET_MUTE, val, 4, 0, 3, 1000, true, "set mute", "woofer 2", mdl.Identity.Description));
                    Subwoofer2.MuteStartIgnore();
                }
            }
        }
        #endregion

        private uint filterDelaySamples()
        {
            return 0;
        }

        public List<string> PresetList { get { return getPresetList(); } }
        /// <summary>
        /// With no selection, or only one runtime type selected, this is the object's own
        /// presetArr. With several types, it creates a throwaway instance of each and keeps only
        /// the labels every type offers, in the first type's order. Indices into this list can
        /// therefore differ from a single member's own list.
        /// </summary>
        private List<string> getPresetList()
        {
            IEnumerable<string> ieret = presetArr.ToList<string>();
            if (Selection != null)
            {
                IEnumerable<Type> ietyp = Selection.Select(vm => vm.GetType()).Distinct();
                if (ietyp.Count() > 1)
                {
                    var act = (DBSubSynopticObjectViewModel)Activator.CreateInstance(ietyp.ToList()[0]);
                    ieret = act.presetArr.ToList();
                    foreach (var typ in ietyp)
                    {
                        List<string> typePresets = (Activator.CreateInstance(typ) as DBSubSynopticObjectViewModel).presetArr.ToList();
                        ieret = ieret.Intersect(typePresets);
                    }
                }
            }
            return ieret.ToList();
        }
        public List<string> DelayPresetList { get { return delayPresetArr.ToList(); } }

        /// <summary>
        /// Until these times SetStatus ignores the device's delay and phase presets; a local change
        /// pushes them 400 ms ahead.
        /// </summary>
        protected DateTime ignorePresetDelayTime { get; set; }
        protected DateTime ignorePresetPhaseTime { get; set; }


        /// <summary>
        /// Returns the label of Preset in PresetList, or null when Preset is 0xff, which
        /// MultiSelectionUpdate uses for a mixed selection. The setter stores the label's index; an
        /// unknown label makes IndexOf return -1, which the byte cast turns into 0xff in an
        /// unchecked context.
        /// </summary>
        public object PresetItem
        {
            get
            {
                if (Preset == 0xff)
                    return null;

                return PresetList.ElementAt(Preset);
            }
            set
            {
                Preset = (byte)PresetList.IndexOf((string)value);
            }
        }


        /// <summary>
        /// Exposes 0xff as -1 for binding; setting -1 casts back to 0xff.
        /// </summary>
        public int PresetDelayInt
        {
            get 
            {
                if (PresetDelay == 0xff)
                    return -1;
                else
                    return PresetDelay;
            }
            set { PresetDelay = (byte)value; }                
        }

        /// <summary>
        /// With a selection active, only the model is updated, the ignore window is opened and the
        /// value is fanned out. With none, the value goes to the device, and the model changes only
        /// if the send succeeds.
        /// </summary>
        public byte Preset
        {
            get { return mdl.Preset; }
            set
            {
                if (value != mdl.Preset)
                {
                    if (Selection != null)
                    {
                        ignorePresetTime = DateTime.Now.AddMilliseconds(400);
                        mdl.Preset = value;
                        OnPropertyChanged("Preset");
                        OnPropertyChanged("PresetItem");


                        MultiSelectionChange();
                    }
                    else
                    {
                        sendXoverPreset(value);
                    }
                }
            }
        }

        public byte PresetDelay
        {
            get { return mdl.PresetDelay; }
            set
            {
                if (value != mdl.PresetDelay)
                {
                    if (Selection != null)
                    {
                        ignorePresetDelayTime = DateTime.Now.AddMilliseconds(400);
                        mdl.PresetDelay = value;
                        OnPropertyChanged("PresetDelay");
                        OnPropertyChanged("PresetDelayInt");
                        
                        MultiSelectionChange();
                    }
                    else
                    {
                        delayPresetPrev = mdl.PresetDelay;
                        sendDelayPreset(value);
                    }
                    // Both paths can change the delay that totDelay adds in, so its notification
                    // and GetEqCrc run either way.
                    OnPropertyChanged("totDelay");
                    GetEqCrc();
                }
            }
        }


        /// <summary>
        /// Delay in samples at 96 per ms: index 3 is 1.5 ms, which is 144 samples. An index of 0xff
        /// lies outside delayTimeArr and throws, and CustomDelay turns that into 0.
        /// </summary>
        private uint presetDelaySamples
        {
            get
            {
                double tm= delayTimeArr[PresetDelay];
                return (uint)(tm * 96); // sample / mS
            }
        }

        /// <summary>
        /// Follows the same two paths as Preset. Phase is a 0/1 flag, and totPhase is notified
        /// because it XORs this value in.
        /// </summary>
        public byte PresetPhase
        {
            get { return mdl.PresetPhase; }
            set
            {
                if (value != mdl.PresetPhase)
                {
                                       
                    if (Selection != null)
                    {
                        mdl.PresetPhase = value;
                        OnPropertyChanged("PresetPhase");
                        ignorePresetPhaseTime = DateTime.Now.AddMilliseconds(400);
                        
                        MultiSelectionChange();
                    }
                    else
                    {
                        phasePresetPrev = mdl.PresetPhase;
                        sendPhasePreset(value);
                    }
                    OnPropertyChanged("totPhase");
                }
            }
        }


        /// <summary>
        /// A rejected value raises notifications without changing the model, so bound controls read
        /// back and show the old preset. When SendPreset returns true, presetPrev keeps the old
        /// value for SetBridgeError, and the 400 ms window stops the next status packet from
        /// overwriting the new one.
        /// </summary>
        private void sendXoverPreset(byte value)
        {
            if (!validatePresetIndex(value, PresetList))
            {
                OnPropertyChanged("Preset");
                OnPropertyChanged("PresetItem");
                return;
            }

            presetPrev = mdl.Preset;

            if (SendPreset(mdl, 39, value, new byte?(XOVER_PRESET_SWITCH_INDEX), "set xover preset"))
            {
                ignorePresetTime = DateTime.Now.AddMilliseconds(400);
                mdl.Preset = value;
                OnPropertyChanged("Preset");
                OnPropertyChanged("PresetItem");
                
            }
        }

        private void sendDelayPreset(byte value)
        {
            if (!validatePresetIndex(value, DelayPresetList))
            {
                OnPropertyChanged("PresetDelay");
                OnPropertyChanged("PresetDelayInt");
                return;
            }
            delayPresetPrev = mdl.PresetDelay;
            if (SendPreset(mdl, 39, value, new byte?(DELAY_PRESET_SWITCH_INDEX), "set delay preset"))
            {
                ignorePresetDelayTime = DateTime.Now.AddMilliseconds(400);
                mdl.PresetDelay = value;
                OnPropertyChanged("PresetDelay");
                OnPropertyChanged("PresetDelayInt");
            }
        }

        /// <summary>
        /// Only 0 and 1 are sent; any other value just re-notifies so the UI shows the model's
        /// phase again.
        /// </summary>
        private void sendPhasePreset(byte value)
        {
            if (value != 1 && value != 0)
            {
                OnPropertyChanged("PresetPhase");
                return;
            }
            phasePresetPrev = mdl.PresetPhase;
            if (SendPreset(mdl, 39, value, new byte?(PHASE_PRESET_SWITCH_INDEX), "set delay preset"))
            {
                ignorePresetPhaseTime = DateTime.Now.AddMilliseconds(400);
                mdl.PresetPhase = value;
                OnPropertyChanged("PresetPhase");
            }
        }
        public override void Offline()
        {
            init();
        }
        /// <summary>
        /// After the base reset, all three outputs are marked faulted with DBR 0 and RMS 1000, and
        /// both subwoofer temperatures are cleared; the presets are left as they are.
        /// </summary>
        protected override void init()
        {
            base.init();

            Subwoofer1.DBR = (ushort)0;
            Subwoofer1.RMS = (ushort)1000;
            Subwoofer1.Fault = true;
            Subwoofer2.DBR = (ushort)0;
            Subwoofer2.RMS = (ushort)1000;
            Subwoofer2.Fault = true;

            XoverOut.DBR = (ushort)0;
            XoverOut.RMS = (ushort)1000;
            XoverOut.Fault = true;
            SUB1Temperature = 0;
            SUB2Temperature = 0;
            
        }
        public override bool AddMatchIconToImagesPanel
        {
            get { return false; }
        }
        /// <summary>
        /// Copies the three presets straight into the model and only notifies; nothing is sent to
        /// the device, unlike CopyFrom.
        /// </summary>
        public override void MatchFrom(SynopticObjectModel _src)
        {
            base.MatchFrom(_src);
            var src = _src as DBSubSynopticObjectModel;
            if (src != null)
            {
                mdl.Preset = src.Preset;
                OnPropertyChanged("Preset");
                OnPropertyChanged("PresetItem");

                mdl.PresetDelay = src.PresetDelay;
                OnPropertyChanged("PresetDelay");
                OnPropertyChanged("PresetDelayInt");
                

                mdl.PresetPhase = src.PresetPhase;
                OnPropertyChanged("PresetPhase");
                
            }

        }
        public override void WriteMute()
        {
            signalMute();

        }
        /// <summary>
        /// Re-raises the preset-related names on top of the base set so bound controls refresh
        /// together.
        /// </summary>
        public override void FireAllProperties()
        {
            base.FireAllProperties();

            OnPropertyChanged("PresetItem");
            OnPropertyChanged("PresetDelay");
            OnPropertyChanged("PresetDelayInt");
            OnPropertyChanged("PresetPhase");
        }
        /// <summary>
        /// Sends this object's current presets wherever they differ from the source, using the same
        /// validation and rollback bookkeeping as a UI edit.
        /// </summary>
        public override void MatchWrite(SynopticObjectModel _src)
        {
            base.MatchWrite(_src);
            var src = _src as DBSubSynopticObjectModel;
            if (src != null)
            {
                if (Preset != src.Preset)
                {
                    sendXoverPreset(Preset);
                }

                if (PresetDelay != src.PresetDelay)
                {
                    sendDelayPreset(PresetDelay);
                }

                if (PresetPhase != src.PresetPhase)
                {
                    sendPhasePreset(PresetPhase);
                }
            }
        }
        /// <summary>
        /// Assigns through the public setters, so each differing value is either sent to the device
        /// or fanned out across the selection.
        /// </summary>
        public override void CopyFrom(SynopticObjectModel _src)
        {
            base.CopyFrom(_src);
            var src = _src as DBSubSynopticObjectModel;
            if (src != null)
            {
                {
                    Preset = src.Preset;
                    PresetDelay = src.PresetDelay;
                    PresetPhase = src.PresetPhase;
                }
            }
        }

        /// <summary>
        /// Only command 39 errors that carry a payload are handled here, returning true after
        /// restoring the preset that the switch index names. Everything else, including unknown
        /// indices, goes to the base.
        /// </summary>
        public override bool SetBridgeError(PDU pDU)
        {
            ushort embeddedCommand = pDU.EmbeddedCommand;
            byte[] data = pDU.data;
            switch (embeddedCommand)
            {
                case 39:
                    if (data != null)
                    {
                        // The first payload byte (after the bridge header) is the switch index sent
                        // with command 39. It selects which preset to roll back to its value from
                        // before the send.
                        switch (pDU.data[pDU.EmbeddedDataIndex])
                        {
                            case XOVER_PRESET_SWITCH_INDEX: //preset xover
                                mdl.Preset = presetPrev;
                                OnPropertyChanged("Preset");
                                OnPropertyChanged("PresetItem");

                                return true;

                            case DELAY_PRESET_SWITCH_INDEX: //preset                            
                                mdl.PresetDelay = delayPresetPrev;
                                OnPropertyChanged("PresetDelay");
                                OnPropertyChanged("PresetDelayInt");
                                

                                return true;

                            case PHASE_PRESET_SWITCH_INDEX:
                                mdl.PresetPhase = phasePresetPrev;
                                OnPropertyChanged("PresetPhase");
                                

                                return true;
                            default:
                                return base.SetBridgeError(pDU);
                        }
                    }
                    else
                        return base.SetBridgeError(pDU);
                default:
                    return base.SetBridgeError(pDU);
            }
        }
        /// <summary>
        /// Adds the preset delay in samples to the base total; the setter writes only the base
        /// part.
        /// </summary>
        public override uint totDelay
        {
            get
            {
                return base.totDelay+CustomDelay;
            }
            set
            {
                base.totDelay=value;                
            }
        }
        /// <summary>
        /// Preset phase 1 inverts the base polarity: base true with phase 1 reads false.
        /// </summary>
        public override bool totPhase
        {
            get
            {
                return base.totPhase ^ CustomPhase;
            }
            set
            {
                base.totPhase = value;
            }
        }
        /// <summary>
        /// Any nonzero PresetPhase counts as inverted.
        /// </summary>
        public override bool CustomPhase
        {
            get
            {
                try
                {
                    return Convert.ToBoolean(PresetPhase);
                }
                catch
                {
                    return false;
                }
            }
        }
        public override uint CustomDelay
        {
            get
            {
                try
                {
                    return presetDelaySamples;
                }
                catch
                {
                    return 0;
                }
            }
        }
        /// <summary>
        /// A MuteOverrided change on the input re-sends the combined mute through signalMute and
        /// starts the input's mute ignore. Status and Fault changes are only written to debug
        /// output.
        /// </summary>
        public override void Signal_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.Signal_PropertyChanged(sender, e);

            if (e.PropertyName == "MuteOverrided")
            {
                signalMute();
                Signal.MuteStartIgnore();
            }
            if (e.PropertyName == "Status")
            {
                Debug.WriteLine("Status " + base.Signal.Status.ToString());
            }
            if (e.PropertyName == "Fault")
            {
                Debug.WriteLine("Fault " + Signal.Fault.ToString());
            }
        }


        /// <summary>
        /// Pushes this object's presets to every selected object. It returns at once while
        /// MultiSelectionUpdate is writing aggregated values, so mixed markers are not pushed out.
        /// readBackBlock stops each member's change notification from re-aggregating in the middle
        /// of the loop. Presets are matched by label, because a member's list can be ordered
        /// differently from the intersected list. Delay is skipped when mixed (0xff), while phase
        /// is always pushed.
        /// </summary>
        public override void MultiSelectionChange()
        {
            base.MultiSelectionChange();

            if (writeBlock) return;
            readBackBlock = true;
            foreach (DBSubSynopticObjectViewModel vm in Selection)
            {
                //presets
                if (Preset != 0xff)
                {
                    vm.Preset = (byte)vm.PresetList.IndexOf((string)PresetItem);
                }
                if (PresetDelay != 0xff)
                {
                    vm.PresetDelay = PresetDelay;
                }
                {
                    vm.PresetPhase = PresetPhase;

                }

            }
            readBackBlock = false;
        }

        /// <summary>
        /// Compares every selected object with the first: a differing preset becomes 0xff, a
        /// differing delay 0xff and a differing phase 0. Setting these with writeBlock raised takes
        /// each setter's Selection branch, which updates the model and notifies, but
        /// MultiSelectionChange then returns without writing back.
        /// </summary>
        public override void MultiSelectionUpdate()
        {
            base.MultiSelectionUpdate();


            DBSubSynopticObjectViewModel first = (DBSubSynopticObjectViewModel)Selection[0];

            //presets
            object pres = first.PresetItem;
            byte ind = (byte)PresetList.IndexOf((string)pres);
            byte del = first.PresetDelay;
            byte phs = first.PresetPhase;
            foreach (DBSubSynopticObjectViewModel vm in Selection)
            {
                if (vm.PresetItem != pres)
                    ind = 0xff;

                if (vm.PresetDelay != del)
                    del = 0xff;

                if (vm.PresetPhase != phs)
                    phs = 0;



            }
            writeBlock = true;
            Preset = ind;
            PresetDelay = del;
            PresetPhase = phs;
            writeBlock = false;

        }
        /// <summary>
        /// A preset change reported by a selected object re-aggregates the selection, except while
        /// MultiSelectionChange is itself writing to the members.
        /// </summary>
        protected override void vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.vm_PropertyChanged(sender, e);
            if (e.PropertyName == "Preset" || e.PropertyName == "PresetDelay" || e.PropertyName == "PresetPhase")
            {
                if (!readBackBlock)
                {
                    MultiSelectionUpdate();
                }
            }


        }
    }
}
