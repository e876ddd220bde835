/*
 * Wraps a NewEqualizerModel held in mdl as a bindable equalizer for one audio channel, exposing
 * master gain, delay, phase inversion, a disabled flag and a list of filter view models. Property
 * setters write into mdl and then either send the whole equalizer at once or tell the synoptic
 * object that the screen changed, depending on the EqGainLive option. Bulk updates (CopyFrom,
 * EqFlatten, Load12EqFilterDataFromDescriptor) set DisableSend first so the individual setters
 * stay quiet, then clear it. The class also converts values to and from the device's 16-bit
 * little-endian descriptor fields, packs a binary buffer through ToBuffer, and saves or loads the
 * model as JSON .rde files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DBModels.Interfaces;
using NorroVia;
using System.Windows.Threading;
using DBModels.Models;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Windows.Input;
using Microsoft.Win32;
using System.IO;
using NorroVia.ViewModels;
using System.Windows;
using NorroVia.Models;
using DBModels.Utils;

namespace DBModels.ViewModels
{
    /// <summary>
    /// Only mdl is marked as a data member here, so serialising this view model carries the model
    /// and none of the view-side state.
    /// </summary>
    [DataContract]
    public class NewEqualizerViewModel : Equalizer, IAudioTool
    {
        /// <summary>
        /// Raised by eqSend after the send, with this instance as the argument.
        /// </summary>
        public event EqSendCommandEventHandler EqSendCommandEvent;
        /// <summary>
        /// Defaults to true; a change notification is raised only when the value actually differs.
        /// </summary>
        public bool IsActivated
        {
            get
            {
                return isActivated;
            }
            set
            {
                if (IsActivated != value)
                {
                    isActivated = value;
                    OnPropertyChanged("IsActivated");
                }
            }
        }
        private bool isActivated = true;
        /// <summary>
        /// Line, Id and Index are stored in the model, not in this class; their setters write only
        /// on a change and raise no property notification.
        /// </summary>
        public byte Line
        {
            get
            {
                return mdl.Line;
            }
            set
            {
                if (mdl.Line != value)
                    mdl.Line = value;
            }
        }
        public byte Id
        {
            get
            {
                return mdl.Id;
            }
            set
            {
                if (mdl.Id != value)
                    mdl.Id = value;
            }
        }
        /// <summary>
        /// Channel index: it is the two-byte payload of the descriptor request and the key into
        /// AudioChannelsVm and the pair lookup.
        /// </summary>
        public ushort Index
        {
            get
            {
                return mdl.Index;
            }
            set
            {
                if (mdl.Index != value)
                    mdl.Index = value;
            }
        }
        /// <summary>
        ///     电平模式改变事件
        /// </summary>
        internal void RefreshModeRelatedStuff()
        {
            // IsDelayEnabled is not declared in this class; the notification lets bindings re-read
            // it, and each filter then refreshes its own mode-dependent values.
            OnPropertyChanged("IsDelayEnabled");
            foreach (var t in Filters)
            {
                t.RefreshModeRelatedStuff();
            }
        }

        /// <summary>
        /// Only queues the descriptor request; no data comes back through this call.
        /// </summary>
        public override void EqGet()
        {
            getDescriptor_12EqFilters();
        }
        public override void EqClose()
        {
            (sovm as AC26NViewModel).HideEqsWnd();
        }
        public override void EqCheck()
        {
            if (SOVM != null)
                SOVM.CheckEq();
        }
        private const uint MAX_DELAY_SAMPLES = 6000;

        /// <summary>
        /// Sends with SEND_ONLY through EqSend2, then raises EqSendCommandEvent.
        /// </summary>
        protected override void eqSend()
        {
            EqSend2();
            notifyEqSendCommandEvent();
        }
        /// <summary>
        /// The confirmation value passed by reference is not inspected afterwards, so an UNDO
        /// answer has no effect on this path.
        /// </summary>
        public void EqSend2()
        {
            SynopticObjectViewModel.EConfirm econf = SynopticObjectViewModel.EConfirm.SEND_ONLY;
            eqSend(ref econf);
        }
        /// <summary>
        /// Only enabled filters go back to their default type and frequency; DisableSend keeps each
        /// filter change from sending on its own, and EqSend2 then sends the result once.
        /// </summary>
        public override void EqFlatten()
        {
            DisableSend = true;
            foreach (NewFilterViewModel nfvm in Filters)
            {
                if (nfvm.IsEnabled)
                {
                    nfvm.FilterType = nfvm.DefaultFilterType;
                    nfvm.Freq = nfvm.DefaultFreq;
                    nfvm.calcDefault();
                }
            }
            DisableSend = false;
            EqSend2();

        }
        /// <summary>
        /// Cancelling the dialog changes nothing. A read or parse error restores the cursor before
        /// showing the message, so the wait cursor is not left on screen.
        /// </summary>
        public override void EqLoad()
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "Equalizer json file(*.rde) |*.rde";
            string docPath = App.GetMyDocPath();

            dlg.InitialDirectory = docPath;

            if (dlg.ShowDialog() == true)
            {
                Mouse.OverrideCursor = Cursors.Wait;
                string fname = dlg.FileName;
                NewEqualizerModel eq;
                try
                {
                    eq = eqLoad(fname);
                }
                catch (Exception ex)
                {
                    Mouse.OverrideCursor = null;
                    MessageBox.Show(ex.Message);
                    return;
                }
                // CopyFrom applies the loaded values without per-property sends, and EqSend2 then
                // pushes the whole equalizer once.
                CopyFrom(eq);
                EqSend2();
                Mouse.OverrideCursor = null;
            }
        }
        public override void EqSave()
        {
            // The wait cursor is set before the dialog opens and is cleared after it closes,
            // whether or not a file was chosen.
            Mouse.OverrideCursor = Cursors.Wait;
            SaveFileDialog dlg = new SaveFileDialog();

            dlg.Filter = "Equalizer json file(*.rde) |*.rde";
            string docPath = App.GetMyDocPath();

            dlg.InitialDirectory = docPath;
            if (dlg.ShowDialog() == true)
            {
                string fname = dlg.FileName;

                dlg.AddExtension = true;

                eqSave(fname);

            }

            Mouse.OverrideCursor = null;

        }
        private void eqSave(string file)
        {
            // Version is a static on the model type, so the current format version is set on the
            // type just before writing mdl.
            NewEqualizerModel.Version = NewEqualizerModel.CURRENT_EQ_VERSION;
            using (FileStream fstream = File.Create(file))
            {
                DataContractJsonSerializer jsonSerializer = new DataContractJsonSerializer(typeof(NewEqualizerModel));
                jsonSerializer.WriteObject(fstream, mdl);
            }
        }

        /// <summary>
        /// The payload is the two bytes of Index in BitConverter order, so dataIndex ends at 2 and
        /// is passed as the payload length.
        /// </summary>
        private void getDescriptor_12EqFilters()
        {
            PDU pdu = new PDU();
            int dataIndex = 0;
            byte[] data = BitConverter.GetBytes(Index);
            data.CopyTo(pdu.data, dataIndex);
            dataIndex += data.Length;
            CommandModel cmd = new CommandModel();
            cmd.Embed(Line, Id, (byte)dataIndex, (ushort)NewEqualizerModel.GET_12EQ_FILTER_DESCRIPTOR_CMD, pdu.data, (byte)ObjectModel.EDescriptorAccessType.SET_GET, 0, (byte)EMsgType.CMD_INFO, 1600, true, "get peq filter desc ", AC26NViewModel.ChannelIndexToString(Index), sovm.ObjectModel.Identity.Description);
            // The command is queued on the controller rather than sent at once.
            sovm.GetController().CommandQueue.Enqueue(cmd,false);
        }
        private NewEqualizerModel eqLoad(string file)
        {
            // Resets the static Version before reading, so a value left by an earlier save or load
            // does not carry into this read.
            NewEqualizerModel.Version = 0;//Assume 0
            NewEqualizerModel eq;
            using (FileStream fstream = File.OpenRead(file))
            {
                DataContractJsonSerializer jsonSerializer = new DataContractJsonSerializer(typeof(NewEqualizerModel));
                eq = (NewEqualizerModel)jsonSerializer.ReadObject(fstream);
            }
            return eq;
        }
        private void notifyEqSendCommandEvent()
        {
            // With no subscribers the event is skipped.
            if (EqSendCommandEvent != null)
                EqSendCommandEvent(this);
        }

        /// <summary>
        /// Backing store for every equalizer property; nearly all members dereference it, so it
        /// must be set before use.
        /// </summary>
        [DataMember]
        protected NewEqualizerModel mdl;
        public void CopyFrom(NewEqualizerModel src)
        {
            DisableSend = true;
            // Copies by position over src.Filters.Count, so Filters must hold at least that many
            // entries or the indexer throws.
            for (int i = 0; i < src.Filters.Count; i++)
            {
                Filters[i].CopyFrom(src.Filters[i]);
            }
            Gain = src.Gain;
            Delay = src.Delay;
            InvertedPhase = src.InvertedPhase;
            // Unlike the setters above, the Disabled setter does not check DisableSend, so a
            // change here sends immediately even in the middle of the copy.
            Disabled = src.Disabled;
            DisableSend = false;
        }
        /// <summary>
        /// forceEqGainLive skips the option check. When live sending is off, only
        /// SOVM.ScreenEqualizerChanged(false) is called, and nothing happens if SOVM is null.
        /// </summary>
        public void SendEqManagement(bool forceEqGainLive = false)
        {
            bool egl = false;
            if (forceEqGainLive) egl = true;
            else
                egl = (App.Current as NorroVia.App).Option.EqGainLive;
            if (egl)
            {
                EqSend2();
            }
            else
            {
                if (SOVM != null)
                    SOVM.ScreenEqualizerChanged(false);
            }
        }
        /// <summary>
        /// Setter order: model, then the optional send, then notification, then Changed. A send
        /// therefore sees the new value before the UI does.
        /// </summary>
        public float? Gain
        {
            get
            {
                return mdl.Gain;
            }
            set
            {
                if (value != mdl.Gain)
                {
                    mdl.Gain = value;

                    if (!DisableSend)
                        SendEqManagement(false);
                    OnPropertyChanged("Gain");
                    Changed = true;
                }
            }
        }
        /// <summary>
        /// Held in samples, as the descriptor conversions show: at 48 kHz, 480 samples becomes 10
        /// ms.
        /// </summary>
        public uint? Delay
        {
            get
            {
                return mdl.Delay;
            }
            set
            {
                if (value != mdl.Delay)
                {
                    mdl.Delay = value;

                    if (!DisableSend)
                        SendEqManagement(false);
                    OnPropertyChanged("Delay");
                    Changed = true;
                }
            }
        }
        /// <summary>
        /// Builds a throwaway view model over a fresh model. When enabled it copies mdl and takes
        /// the generator's sampling rate; when disabled the fresh model is sent unchanged, so the
        /// device receives that default model in place of the user's settings.
        /// </summary>
        protected override void sendGenEq(ref SynopticObjectViewModel.EConfirm safe)
        {
            NewEqualizerViewModel sendVm = new NewEqualizerViewModel(new NewEqualizerModel());
            if (Disabled == false)
            {
                sendVm.mdl.CopyFrom(mdl);
                sendVm.Freq = GenEq.Fs;
            }
            sendVm.RecalcAllFilterCoef(GenEq.Fs);
            // GenEq must be an AC26NEqualizer; its index, line, id, rate, synoptic object and
            // SendEqDisabled flag are copied onto the temporary generator, and the caller's
            // confirmation value is passed through.
            AC26NEqualizer genEq = GenEq as AC26NEqualizer;
            sendVm.GenEq = new AC26NEqualizer(genEq.Index, genEq.Line, genEq.Id, genEq.Fs, sendVm, genEq.Sovm, genEq.SendEqDisabled);
            sendVm.GenEq.SendEq(ref safe);
        }
        public bool Disabled
        {
            get
            {
                return mdl.Disabled;
            }
            set
            {
                // This setter always sends on a change and ignores DisableSend. If the
                // confirmation comes back as UNDO and SOVM exists, the old value is restored and
                // the screen is told it changed.
                if (value != mdl.Disabled)
                {
                    bool prev = mdl.Disabled;
                    mdl.Disabled = value;
                    SynopticObjectViewModel.EConfirm econf = SynopticObjectViewModel.EConfirm.SEND_ONLY;
                    eqSend(ref econf);
                    if (SOVM != null)
                    {
                        if (econf == SynopticObjectViewModel.EConfirm.UNDO)
                        {
                            mdl.Disabled = prev;
                            SOVM.ScreenEqualizerChanged(false);
                        }
                    }
                    OnPropertyChanged("Disabled");
                    // Changed ends up false when the change was undone, so a rejected toggle does
                    // not mark the equalizer as modified.
                    Changed = prev == mdl.Disabled ? false : true;
                }
            }
        }
        /// <summary>
        /// Same pattern as Gain; null is a valid value because the model field is nullable.
        /// </summary>
        public bool? InvertedPhase
        {
            get
            {
                return mdl.InvertedPhase;
            }
            set
            {
                if (value != mdl.InvertedPhase)
                {
                    mdl.InvertedPhase = value;

                    if (!DisableSend)
                        SendEqManagement(false);
                    OnPropertyChanged("InvertedPhase");
                    Changed = true;
                }
            }
        }
        /// <summary>
        /// The base list is prepared first; then one NewFilterViewModel is created per model filter
        /// in model order, so Filters[i] matches mdl.Filters[i].
        /// </summary>
        protected override void initFilters()
        {
            base.initFilters();
            foreach (NewFilterModel fmdl in mdl.Filters)
            {
                NewFilterViewModel f = new NewFilterViewModel(fmdl, this);
                Filters.Add(f);
            }
        }
        /// <summary>
        /// Leaves mdl null; any property that reads the model throws until it is assigned.
        /// </summary>
        public NewEqualizerViewModel() : base() { }
        /// <summary>
        /// Minimal form used by sendGenEq: no synoptic object, and Line, Id and Index keep whatever
        /// the model holds.
        /// </summary>
        public NewEqualizerViewModel(NewEqualizerModel mdl)
            : base()
        {
            this.mdl = mdl;

            modelAssign();
        }
        /// <summary>
        /// mdl must be assigned first because the Index, Line and Id setters write into it. Line
        /// and Id then overwrite the model's values with those of sovm, which must not be null.
        /// </summary>
        public NewEqualizerViewModel(NewEqualizerModel mdl, SynopticObjectViewModel sovm, ushort index, double samplingFreq, bool drawable = true, bool isActivated = true)
        {
            this.mdl = mdl;
            this.sovm = sovm;
            Index = index;
            Freq = samplingFreq;
            Drawable = drawable;

            Line = sovm.Line;
            Id = sovm.ID;
            IsActivated = isActivated;

            modelAssign();
        }
        ~NewEqualizerViewModel()
        {
            // Clears the filter list when the object is finalised.
            clearFilters();
        }
        public AudioChannelViewModel ChnVm
        {
            get
            {
                // Returns null when the synoptic object is not an AC26NViewModel; otherwise Index
                // must be a valid channel index.
                AC26NViewModel ac26n = (SOVM as AC26NViewModel);
                if (ac26n == null)
                    return null;
                return ac26n.AudioChannelsVm[Index];
            }
        }

        /// <summary>
        /// Layout from dataIndex, with each field two bytes little-endian: gain, delay, invert,
        /// then type, width, gain and frequency for each STANDARD filter. Other filter kinds
        /// consume no bytes. dataIndex is passed by value, so the caller's position does not move.
        /// </summary>
        public void Load12EqFilterDataFromDescriptor(int dataIndex, byte[] data)
        {
            DisableSend = true;
            NewFilterModel.EFilterType type = NewFilterModel.EFilterType.DISABLED;
            float gain = 0;
            uint delay = 0;
            bool invert = false;
            double bw = 0;
            double gaind = 0;
            int freq = 0;
            gain = getEqGainFromDescriptor(ref dataIndex, data);
            delay = getEqDelayFromDescriptor(ref dataIndex, data);
            invert = Convert.ToBoolean(getEqInvPhaseFromDescriptor(ref dataIndex, data));
            // DisableSend is true here, so these setters update the model and notify without
            // sending.
            Gain = gain;
            Delay = delay;
            InvertedPhase = invert;
            foreach (NewFilterViewModel f in Filters)
            {
                if (f.FilterMainType == NewFilterModel.EFilterMainType.STANDARD)
                {
                    type = getFilterTypeFromDescriptor(ref dataIndex, data);
                    bw = getFilterBwFromDescriptor(ref dataIndex, data);
                    gaind = getFilterGainFromDescriptor(ref dataIndex, data);
                    freq = getFilterFreqFromDescriptor(ref dataIndex, data);
                    // A decoded DISABLED type marks the filter inactive; the type is still stored
                    // on it.
                    f.IsActive = type == NewFilterModel.EFilterType.DISABLED ? false : true;
                    f.Freq = freq;
                    f.Bw = bw;
                    f.Gain = gaind;
                    f.FilterType = type;
                }
            }
            DisableSend = false;
        }
        /******
         * ******
         * ***
         * EQ global gain
         * 
         * Data Type:			Signed 16-Bit Integer (I2)

         Real Value:			Real

         Value description:		2's complement 16 bit

         Value range:			0x0000...0x7FFF ; 0x8000...0xFFFF

         Formula:			realvalue = (signed short) value / 100.0

         Note:				-1  <  realvalue  <  1
         * ***
         ***********/
        public short CalcEqGainAsDescriptor()
        {
            // Gain must have a value. The value is scaled by 100 and truncated toward zero, so
            // -3.456 dB becomes -345.
            return (short)((float)Gain * 100.0f);
        }
        /************
         * ****
         * EQ DELAY 

         Data Type:			Unsigned 16-Bit Integer (U2)

         Real Value:			Real

         Value description:		Unsigned integer scaled in point 01 microsecond

         Value range:			0x0000...0xFFFF

         Formula:			realvalue = value / 10.0 / (FsSetting / 1000)
         * 
         Note:				1  <=  realvalue  <=  32767
         ****
         * ********/
        public ushort CalcEqDelayAsDescriptor()
        {
            // Converts samples to milliseconds, then to tenths: 480 samples at Freq 48000 gives
            // 480 / 48 = 10 ms and then 100. Delay must have a value.
            return (ushort)((Delay / (Freq / 1000.0)) * 10.0);
        }
        /////////////
        //FILTERS
        /////////////
        /******
           * EQ FILTER TYPE
         *************************
         * ****
         * 
         * Data Type:			Word  (16 bit compound unsigned value)

         Real Value:			Integer

         Value description:		see tPEQFilterType definition

         Value range:			0x0000...0xFFFF

         Formula:			realvalue = value
         * ***
         * *******/
        public ushort CalcFilterTypeAsDescriptor(NewFilterViewModel f)
        {
            // An inactive filter is reported as 0 whatever its stored type; an active one sends
            // the enum's numeric value.
            if (f.IsActive == false)
            {
                return (ushort)0;
            }
            return (ushort)f.FilterType;
        }
        /**********
           * EQ FILTER WIDTH
         *************
         * *****
         * 
         * Data Type:			Unsigned 16-Bit Integer (U2)

         Real Value:			Real

         Value description:		Unsigned integer scaled in hundred's

         Value range:			0x0000...0xFFFF

         Formula:			realvalue = value / 100.0

         Note:				1 <= realvalue <= 32768
         * ******
         ***********/
        public ushort CalcFilterBwAsDescriptor(NewFilterViewModel f)
        {
            // Truncating scale by 100: a width of 1.414 becomes 141 and reads back as 1.41.
            return (ushort)(f.Bw * 100.0);
        }
        /*******
         * EQ FILTER GAIN
         **************
         * ********
         * 
         * Data Type:			Signed 16-Bit Integer (I2)

         Real Value:			Real

         Value description:		2's complement 16 bit

         Value range:			0x0000...0x7FFF ; 0x8001...0xFFFF

         Formula:			realvalue = (signed short) value / 100.0

         Note:				-327   ≤   realvalue   ≤   +327
         * ***
         * ********/
        public short CalcFilterGainAsDescriptor(NewFilterViewModel f)
        {
            // Signed scale by 100: -6.5 becomes -650.
            return (short)(f.Gain * 100.0);
        }
        /************
           * EQ FILTER FREQUENCY
         **********************
         * *******
         * 
         * Data Type:			Unsigned 16-Bit Integer (U2)

         Real Value:			Real

         Value description:		Unsigned integer scaled in Hertz

         Value range:			0x0000...0xFFFF

         Formula:			realvalue = value 

         Note:				20   ≤   realvalue   ≤   20,000
         * ****
         * **********/
        public ushort CalcFilterFreqAsDescriptor(NewFilterViewModel f)
        {
            // Truncates to whole hertz.
            return (ushort)f.Freq;
        }
        /// <summary>
        /// Each getter below reads a 16-bit little-endian value at dataIndex and advances it by 2.
        /// The short versions are signed, so bytes 0x38 0xFF give -200.
        /// </summary>
        private NewFilterModel.EFilterType getFilterTypeFromDescriptor(ref int dataIndex, byte[] data)
        {
            ushort s;
            s = (ushort)(data[dataIndex + 1] << 8);
            s |= data[dataIndex];
            dataIndex += 2;
            return (NewFilterModel.EFilterType)s;
        }
        /// <summary>
        /// Any nonzero value becomes true once the caller passes it to Convert.ToBoolean.
        /// </summary>
        private short getEqInvPhaseFromDescriptor(ref int dataIndex, byte[] data)
        {
            short s;
            s = (short)(data[dataIndex + 1] << 8);
            s |= data[dataIndex];
            dataIndex += 2;
            return s;
        }
        private float getEqGainFromDescriptor(ref int dataIndex, byte[] data)
        {
            short s;
            s = (short)(data[dataIndex + 1] << 8);
            s |= data[dataIndex];
            dataIndex += 2;
            // With the bytes above, -200 becomes -2.0.
            return s / 100.0f;
        }
        private uint getEqDelayFromDescriptor(ref int dataIndex, byte[] data)
        {
            ushort s = 0;
            uint delay = 0;
            s = (ushort)(data[dataIndex + 1] << 8);
            s |= data[dataIndex];
            dataIndex += 2;
            // Inverse of CalcEqDelayAsDescriptor: 100 at Freq 48000 gives 10 × 48 = 480 samples,
            // with any fraction dropped.
            delay = (uint)((s / 10.0f) * (Freq / 1000.0));
            return delay;
        }
        private double getFilterBwFromDescriptor(ref int dataIndex, byte[] data)
        {
            ushort s;
            s = (ushort)(data[dataIndex + 1] << 8);
            s |= data[dataIndex];
            dataIndex += 2;
            return Convert.ToDouble(s) / 100.0;
        }
        private double getFilterGainFromDescriptor(ref int dataIndex, byte[] data)
        {
            short s;
            s = (short)(data[dataIndex + 1] << 8);
            s |= data[dataIndex];
            dataIndex += 2;
            return Convert.ToDouble(s) / 100.0;
        }
        private int getFilterFreqFromDescriptor(ref int dataIndex, byte[] data)
        {
            ushort s;
            s = (ushort)(data[dataIndex + 1] << 8);
            s |= data[dataIndex];
            dataIndex += 2;
            return s;
        }


        /// <summary>
        /// Delegates directly to the base implementation.
        /// </summary>
        public override void RecalcAllFilterCoef(double samplingFreq)
        {
            base.RecalcAllFilterCoef(samplingFreq);
        }

        internal void ModifyInvertPhase(bool _invert)
        {
            // XOR on a nullable bool: null stays null, and true flips the stored value. The write
            // goes straight to mdl, so nothing is sent and Changed is not set.
            mdl.InvertedPhase = mdl.InvertedPhase ^ _invert;
            OnPropertyChanged("InvertedPhase");
        }

        /// <summary>
        /// Writes a 4-byte float linear gain, then the 4-byte Delay, then exactly eight filters,
        /// advancing index. Gain and Delay must have values, and data must have room for everything
        /// written.
        /// </summary>
        public void ToBuffer(byte[] data, ref int index)
        {
            float linearGain;
            byte[] fbytes;
            // Decibels to linear: -6 dB gives 10^(-0.3) ≈ 0.501. Phase inversion is encoded as a
            // negative multiplier.
            linearGain = (float)Math.Pow(10.0, ((float)Gain / 20.0));
            if (InvertedPhase == true)
                linearGain = -linearGain;
            fbytes = BitConverter.GetBytes(linearGain);
            data[index++] = fbytes[0];
            data[index++] = fbytes[1];
            data[index++] = fbytes[2];
            data[index++] = fbytes[3];
            fbytes = BitConverter.GetBytes(Delay.Value);
            data[index++] = fbytes[0];
            data[index++] = fbytes[1];
            data[index++] = fbytes[2];
            data[index++] = fbytes[3];
            if (Disabled == true)
            {
                // A disabled equalizer writes eight filters built on fresh models, so the layout
                // stays the same size while the user's filters are left out.
                for (int i = 0; i < 8; i++)
                {
                    NewFilterModel fmdl = new NewFilterModel();
                    NewFilterViewModel f = new NewFilterViewModel(fmdl, this);
                    f.ToBuffer(data, ref index);
                }
            }
            else
            {
                for (int i = 0; i < 8; i++)
                {
                    // Assumes Filters holds at least eight entries.
                    Filters[i].ToBuffer(data, ref index);
                }
            }
        }

        #region IAudioTool Members

        void IAudioTool.SendData()
        {
            // Follows the same option-dependent path as a property change.
            SendEqManagement(false);
        }

        bool IAudioTool.DisableSendData
        {
            get
            {
                return DisableSend;
            }
            set
            {
                // Maps straight onto DisableSend, so an IAudioTool caller can suppress sends
                // during its own bulk updates.
                if (DisableSend != value)
                    DisableSend = value;
            }
        }

        IAudioTool IAudioTool.GetPairAudioTool()
        {
            // The paired tool is the equalizer of the channel at Index + 1; the sum is cast to
            // byte.
            return (sovm as AC26NViewModel).GetAudioChannel((byte)(Index + 1)).EqVm;
        }

        int IAudioTool.ChnIndex
        {
            get { return Index; }
        }

        #endregion

        DispatcherTimer IAudioTool.ThumbDragTimer
        {
            get
            {
                // Exposes the timer that this class inherits.
                return ThumbDragTimer;
            }
        }

        internal void FirePairProperties()
        {
            // Raises notifications for Gain and Delay only, with no send, and then asks each
            // filter to do the same.
            OnPropertyChanged("Gain");
            OnPropertyChanged("Delay");
            foreach (var t in Filters)
            {
                t.FirePairProperties();
            }
        }
    }
}
