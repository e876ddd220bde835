/*
 * A base view model for boxes with woofer, midrange and driver sections. It wraps the model's
 * three sections and derives the device mute from them after each status frame. It sends the HPF
 * and box presets through the bridge, and rolls a preset back when the bridge refuses it. In the
 * multi view, one instance holds the common presets of a Selection; writeBlock and readBackBlock
 * keep showing those values apart from writing them to every selected box. The init and Offline
 * methods reset the sections and temperatures to the state of a device that does not answer.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using DBModels.Models;
using NorroVia;
using NorroVia.Models;
using NorroVia.ViewModels;

namespace DBModels.ViewModels
{
    /// <summary>
    /// Base of the boxes with woofer, midrange and driver sections: their signals, powers and
    /// temperatures as read by the subclass from the status frames, and the HPF and box presets.
    /// </summary>
    [DataContract]
    internal class DorroFenSynopticObjectViewModel : DBSynopticObjectViewModel
    {
        /// <summary>
        /// The HPF preset goes through the preset switch command 39 [switch, value], like the
        /// subwoofers' crossover preset; the box preset through the bridge SET_PRESET 19 [value].
        /// </summary>
        const int SET_SWITCH_CMD = 39;
        const int SET_PRESET_CMD = 19;
        /// <summary>
        /// SetBridgeError checks this index too, to tell an HPF switch command apart from other
        /// switch commands.
        /// </summary>
        const byte HPF_PRESET_SWITCH_INDEX = 0;

        /// <summary>
        /// Kept as the derived model type so the setters can reach the sections, temperatures and
        /// presets.
        /// </summary>
        protected DorroFenSynopticObjectModel mdl;

        public DorroFenSynopticObjectViewModel(DorroFenSynopticObjectModel obj)
            : base(obj)
        {
            mdl = obj;
            // Both ignore times start at the current time, so no status frame is ignored after
            // construction.
            ignoreHPFPresetTime = DateTime.Now;
            ignorePresetTime = DateTime.Now;

            Woofer = new AudioSignalViewModel(mdl.Woofer, this);
            Midrange = new AudioSignalViewModel(mdl.Midrange, this);
            Driver = new AudioSignalViewModel(mdl.Driver, this);

            // After each status frame, the device mute shown is derived again from the three
            // sections.
            SetStatusEvent += new SetStatusEventHandler(DorroFenSynopticObjectViewModel_SetStatusEvent);
            // This must run after the sections are built, because the overriding init calls
            // Woofer.Init, Midrange.Init and Driver.Init.
            init();
        }

        void DorroFenSynopticObjectViewModel_SetStatusEvent()
        {
            // For example, if all three sections are muted, the device shows muted; if one
            // differs, the device mute is left as it was.
            manageMutes(Woofer.Mute, Midrange.Mute, Driver.Mute);
        }

        #region sections
        public AudioSignalViewModel Woofer { get; set; }
        public AudioSignalViewModel Midrange { get; set; }
        public AudioSignalViewModel Driver { get; set; }

        private ushort lfPower;
        public ushort LFPower
        {
            get { return lfPower; }
            set
            {
                if (lfPower != value)
                {
                    lfPower = value;
                    OnPropertyChanged("LFPower");
                }
            }
        }

        private ushort mfPower;
        public ushort MFPower
        {
            get { return mfPower; }
            set
            {
                if (mfPower != value)
                {
                    mfPower = value;
                    OnPropertyChanged("MFPower");
                }
            }
        }

        private ushort hfPower;
        public ushort HFPower
        {
            get { return hfPower; }
            set
            {
                if (hfPower != value)
                {
                    hfPower = value;
                    OnPropertyChanged("HFPower");
                }
            }
        }

        /// <summary>
        /// The temperatures live on the model, while the powers are kept only in this view model's
        /// fields.
        /// </summary>
        public short LFTemperature
        {
            get { return mdl.LFTemperature; }
            set
            {
                if (value != mdl.LFTemperature)
                {
                    mdl.LFTemperature = value;
                    OnPropertyChanged("LFTemperature");
                }
            }
        }

        public short MFTemperature
        {
            get { return mdl.MFTemperature; }
            set
            {
                if (value != mdl.MFTemperature)
                {
                    mdl.MFTemperature = value;
                    OnPropertyChanged("MFTemperature");
                }
            }
        }

        public short HFTemperature
        {
            get { return mdl.HFTemperature; }
            set
            {
                if (value != mdl.HFTemperature)
                {
                    mdl.HFTemperature = value;
                    OnPropertyChanged("HFTemperature");
                }
            }
        }

        private short psuTemperature;
        public short PsuTemperature
        {
            get { return psuTemperature; }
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

        #region presets
        /// <summary>
        /// Like ignorePresetTime, for the HPF preset read from the status frames.
        /// </summary>
        protected DateTime ignoreHPFPresetTime { get; set; }
        private byte hpfPresetPrev;

        public byte HPFPreset
        {
            get { return mdl.HPFPreset; }
        }

        public byte Preset
        {
            get { return mdl.Preset; }
        }

        public int HPFPresetInt
        {
            get { return HPFPreset; }
            set
            {
                // The value is narrowed to a byte. The multi view's 0xff for mixed presets passes
                // through as 255.
                byte preset = (byte)value;
                // An unchanged value is not sent again.
                if (preset == mdl.HPFPreset)
                    return;
                // With a selection (the multi view), the value is kept here and set on every
                // selected box, as the subs' Preset does.
                if (Selection != null)
                {
                    mdl.HPFPreset = preset;
                    OnPropertyChanged("HPFPreset");
                    OnPropertyChanged("HPFPresetInt");
                    MultiSelectionChange();
                    return;
                }
                // The current value is saved before the send so SetBridgeError can restore it.
                hpfPresetPrev = mdl.HPFPreset;
                // If the send is refused, the model keeps its old value, but the notifications
                // below still fire so the bound control returns to it.
                if (SendPreset(mdl, SET_SWITCH_CMD, preset, HPF_PRESET_SWITCH_INDEX, "set hpf preset"))
                {
                    // For 400 ms the HPF preset read from status frames is ignored, so the value
                    // just sent is not overwritten.
                    ignoreHPFPresetTime = DateTime.Now.AddMilliseconds(400);
                    mdl.HPFPreset = preset;
                }
                OnPropertyChanged("HPFPreset");
                OnPropertyChanged("HPFPresetInt");
            }
        }

        public int PresetInt
        {
            get { return Preset; }
            set
            {
                byte preset = (byte)value;
                if (preset == mdl.Preset)
                    return;
                if (Selection != null)
                {
                    mdl.Preset = preset;
                    OnPropertyChanged("Preset");
                    OnPropertyChanged("PresetInt");
                    MultiSelectionChange();
                    return;
                }
                // presetPrev is shared with the base, and SetBridgeError restores it when
                // SET_PRESET fails.
                presetPrev = mdl.Preset;
                if (SendPreset(mdl, SET_PRESET_CMD, preset, null, "set preset"))
                {
                    ignorePresetTime = DateTime.Now.AddMilliseconds(400);
                    mdl.Preset = preset;
                }
                OnPropertyChanged("Preset");
                OnPropertyChanged("PresetInt");
            }
        }

        /// <summary>
        /// Sets the multi view's presets on every selected box; writeBlock is set while
        /// MultiSelectionUpdate shows the selection's own values.
        /// </summary>
        public override void MultiSelectionChange()
        {
            base.MultiSelectionChange();
            if (writeBlock)
                return;
            // While this flag is set, vm_PropertyChanged does not call MultiSelectionUpdate, so
            // the preset changes made by this loop do not re-read the selection partway through.
            readBackBlock = true;
            foreach (DorroFenSynopticObjectViewModel vm in Selection)
            {
                // 0xff means the selected boxes differ, so nothing is set and each box keeps its
                // own preset.
                if (HPFPreset != 0xff)
                    vm.HPFPresetInt = HPFPresetInt;
                if (Preset != 0xff)
                    vm.PresetInt = PresetInt;
            }
            readBackBlock = false;
        }

        /// <summary>
        /// The multi view shows the selected boxes' presets, 0xff where they differ.
        /// </summary>
        public override void MultiSelectionUpdate()
        {
            base.MultiSelectionUpdate();
            // This needs a non-empty Selection.
            DorroFenSynopticObjectViewModel first = (DorroFenSynopticObjectViewModel)Selection[0];
            byte hpf = first.HPFPreset;
            byte pres = first.Preset;
            foreach (DorroFenSynopticObjectViewModel vm in Selection)
            {
                // For example, HPF presets 2, 2 and 3 give 0xff, while 2, 2 and 2 give 2.
                if (vm.HPFPreset != hpf)
                    hpf = 0xff;
                if (vm.Preset != pres)
                    pres = 0xff;
            }
            // With writeBlock set, the setters store the common values here and call
            // MultiSelectionChange, which returns at once, so nothing is written to the boxes.
            writeBlock = true;
            HPFPresetInt = hpf;
            PresetInt = pres;
            writeBlock = false;
        }

        protected override void vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.vm_PropertyChanged(sender, e);
            // Only the two preset properties trigger a refresh of the multi view.
            if ((e.PropertyName == "HPFPreset" || e.PropertyName == "Preset") && !readBackBlock)
                MultiSelectionUpdate();
        }

        /// <summary>
        /// A refused preset goes back to its value from before the send.
        /// </summary>
        public override bool SetBridgeError(PDU pDU)
        {
            // SendPreset puts the switch index first in the data, so a switch command whose first
            // embedded byte is 0 is the HPF preset; other switch indices fall through to the base.
            if (pDU.EmbeddedCommand == SET_SWITCH_CMD && pDU.data[pDU.EmbeddedDataIndex] == HPF_PRESET_SWITCH_INDEX)
            {
                mdl.HPFPreset = hpfPresetPrev;
                OnPropertyChanged("HPFPreset");
                OnPropertyChanged("HPFPresetInt");
                return true;
            }
            if (pDU.EmbeddedCommand == SET_PRESET_CMD)
            {
                // After restoring the old preset, the notifications let the control show it again.
                mdl.Preset = presetPrev;
                OnPropertyChanged("Preset");
                OnPropertyChanged("PresetInt");
                return true;
            }
            return base.SetBridgeError(pDU);
        }
        #endregion

        /// <summary>
        /// A loaded workspace gives the box its saved presets. They are shown, not sent.
        /// </summary>
        public override void CopyFrom(SynopticObjectModel _src)
        {
            base.CopyFrom(_src);
            DorroFenSynopticObjectModel src = _src as DorroFenSynopticObjectModel;
            if (src != null)
            {
                // The saved presets are written to the model directly rather than through the Int
                // setters, so nothing is sent to the device. If the source is another model type,
                // only the base copy is made.
                mdl.HPFPreset = src.HPFPreset;
                mdl.Preset = src.Preset;
                OnPropertyChanged("HPFPreset");
                OnPropertyChanged("HPFPresetInt");
                OnPropertyChanged("Preset");
                OnPropertyChanged("PresetInt");
            }
        }

        public override void Offline()
        {
            // Going offline shows the state of a device that does not answer.
            init();
        }

        protected override void init()
        {
            // The base init turns the PSU off and resets the signal. The temperatures are then
            // zeroed through their setters, which notify only when a value actually changes.
            base.init();
            Woofer.Init();
            Midrange.Init();
            Driver.Init();
            LFTemperature = 0;
            MFTemperature = 0;
            HFTemperature = 0;
            PsuTemperature = 0;
        }
    }
}
