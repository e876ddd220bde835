/*
 * View model for one audio channel that wraps an AudioChannelModel and passes its Solo, Mute,
 * Locked, Name and Source straight through to the model, raising a change notice only when a value
 * really changes. The constructor builds an equalizer and a compressor view model from the model's
 * own sub-models and subscribes to their drag and tick events, which are re-raised through this
 * class's events. An IsActivated change reaches both child view models through this object's own
 * PropertyChanged handler. SetStatus decodes 4-byte status records into inherited level and flag
 * properties, and UIUpdateSignalRMS turns them into a displayed level.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.Serialization;
using NorroVia;
using NorroVia.ViewModels;
using DBModels.Models;
using NorroVia.Utils;

namespace DBModels.ViewModels
{
    [DataContractAttribute]
    public class AudioChannelViewModel:AudioSignalViewModel
    {  
        /// <summary>
        /// These four events re-raise the drag and tick events of both the equalizer and the
        /// compressor, so a listener subscribes once here instead of on each child.
        /// </summary>
        public event AudioTool.AudioToolDragStartedEventHandler AudioToolDragStartedEvent;
        public event AudioTool.AudioToolDragDeltaEventHandler AudioToolDragDeltaEvent;
        public event AudioTool.AudioToolDragCompletedEventHandler AudioToolDragCompletedEvent;
        public event AudioTool.AudioToolTickEventHandler AudioToolTickEvent;

        private SynopticObjectViewModel sovm;
        private NewEqualizerViewModel eqVm;
        private CompressorViewModel cmpVm;
        private ushort index;
        /// <summary>
        /// The model is serialized through this private field, while Locked, Index and IsActivated
        /// carry no DataMember and are left out of the data contract.
        /// </summary>
        [DataMember]
        private AudioChannelModel mdl;
        private bool isActivated;

        public AudioChannelModel Mdl
        {
            get { return mdl; }
        }

        [DataMember]public CompressorViewModel CmpVm
        {
            get 
            { 
                return cmpVm; 
            }
        }

        [DataMember]public NewEqualizerViewModel EqVm
        {
            get
            {
                return eqVm;
            }
        }
        /// <summary>
        /// Solo 
        /// </summary>
        [DataMember]public Nullable<bool> Solo
        {
            get
            {
                return mdl.Solo;
            }
            set
            {
             if (value != mdl.Solo)
             {
                mdl.Solo = value;
                OnPropertyChanged("Solo");
             }   
            }
        }
        [DataMember]public override Nullable<bool> Mute
        {
            get
            {
                return mdl.Mute;
            }
            set
            {
                if (value != mdl.Mute )
                {
                    mdl.Mute = value;
                    OnPropertyChanged("Mute");
                }
            }
        }
        /// <summary>
        /// Not touched by CopyFrom, so copying another channel keeps this channel's lock state.
        /// </summary>
        public bool Locked
        {
            get
            {
                return mdl.Locked;
            }
            set
            {
                if (Locked != value)
                {
                    mdl.Locked = value;
                    OnPropertyChanged("Locked");
                }
            }
        }
        [DataMember]public string Name
        {
            get
            {
                return mdl.Name;
            }
            set
            {
                if (value != mdl.Name)
                {
                    mdl.Name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        [DataMember]public Byte Source
        {
            get { return mdl.Source; }
            set
            {
                if (value != mdl.Source)
                {
                    mdl.Source = value;
                    OnPropertyChanged("Source");
                }
            }
        }


        /// <summary>
        /// Stored as the ushort passed to the constructor and widened to int here; it never changes
        /// after construction.
        /// </summary>
        public int Index
        {
            get { return index; }
        }

        public bool IsActivated
        {
            get { return isActivated; }
            set 
            {
                if (IsActivated != value)
                {
                    isActivated = value;
                    OnPropertyChanged("IsActivated");
                }
            }
        }

        public AudioChannelViewModel(AudioChannelModel mdl,SynopticObjectViewModel sovm,ushort index, double samplingFreq, bool eqDrawable = true,bool isActivated=true)
            : base(mdl,sovm)
        {
            this.mdl = mdl;
            this.sovm=sovm;
           this.index=index;
           // These writes go through the setters, so the model's Source, Solo and Mute are reset
           // to 0, false and false whatever the passed model held.
           Source = 0;
           Solo = false;
           Mute = false;
           // Set before the PropertyChanged handler is attached at the end, because the handler
           // reads eqVm and cmpVm, which do not exist yet; the children get the initial value
           // through their constructor argument instead.
           IsActivated = isActivated;
           eqVm = new NewEqualizerViewModel(this.mdl.EqMdl, sovm, index, samplingFreq, eqDrawable,IsActivated);
           eqVm.GenEq = new DBModels.Utils.AC26NEqualizer(eqVm, true);
           // Each child event is routed to a relay method that re-raises it with the original tool
           // and sender.
           eqVm.AudioToolDragStartedEvent += audioTool_ThumbDragStartedEvent;
           eqVm.AudioToolDragDeltaEvent += audioTool_ThumbDragDeltaEvent;
           eqVm.AudioToolDragCompletedEvent += audioTool_ThumbDragCompletedEvent;
           eqVm.AudioToolTickEvent += audioTool_ThumbDragTimerTickEvent;

           cmpVm = new CompressorViewModel(this.mdl.CmpMdl, sovm, index, samplingFreq,IsActivated);
           cmpVm.AudioToolDragStartedEvent += audioTool_ThumbDragStartedEvent;
           cmpVm.AudioToolDragDeltaEvent += audioTool_ThumbDragDeltaEvent;
           cmpVm.AudioToolDragCompletedEvent += audioTool_ThumbDragCompletedEvent;
           cmpVm.AudioToolTickEvent += audioTool_ThumbDragTimerTickEvent;
           PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(AudioChannelViewModel_PropertyChanged);


        }

        /// <summary>
        /// Removes the same handlers the constructor added; the new delegate on the last line still
        /// matches, because delegates with the same target and method compare equal.
        /// </summary>
        ~AudioChannelViewModel()
        {
            eqVm.AudioToolDragStartedEvent -= audioTool_ThumbDragStartedEvent;
            eqVm.AudioToolDragDeltaEvent -= audioTool_ThumbDragDeltaEvent;
            eqVm.AudioToolDragCompletedEvent -= audioTool_ThumbDragCompletedEvent;
            eqVm.AudioToolTickEvent -= audioTool_ThumbDragTimerTickEvent;

            cmpVm.AudioToolDragStartedEvent -= audioTool_ThumbDragStartedEvent;
            cmpVm.AudioToolDragDeltaEvent -= audioTool_ThumbDragDeltaEvent;
            cmpVm.AudioToolDragCompletedEvent -= audioTool_ThumbDragCompletedEvent;
            cmpVm.AudioToolTickEvent -= audioTool_ThumbDragTimerTickEvent;
            PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(AudioChannelViewModel_PropertyChanged);
        }

        /// <summary>
        /// Keeps both child view models in step with this channel's activation, for example
        /// IsActivated false makes eqVm.IsActivated and cmpVm.IsActivated false.
        /// </summary>
        void AudioChannelViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName== "IsActivated")
            {
                eqVm.IsActivated = IsActivated;
                cmpVm.IsActivated = IsActivated;
            }
        }
        /// <summary>
        /// Decodes one 4-byte status record at data[i]..data[i+3], read from the highest byte down,
        /// then advances i by 4. The array must hold at least i+4 bytes or an
        /// IndexOutOfRangeException is thrown. Every bit of the record is taken by the levels and
        /// flags, so Source keeps the chosen value.
        /// </summary>
        public void SetStatus(Byte[] data, ref int i)
        {
            // Decoding starts at the highest byte of the record and moves down through pos.
            // Example with bytes i..i+3 = 0x0B, 0x40, 0x2C, 0x51: Zero 10, RMS 300, DBR 128,
            // Status 0, Mute true, Fault false, GP1 true, GP2 true.
            int pos = i + 3;

            Zero = (byte)((data[pos] & 0xF8) >> 3);//Zero (20dB) 0-16 (Rezolution ==5/2dB, 16==-40dBFS)

            // RMS is 11 bits, the low 3 bits of byte i+3 above all of byte i+2, so 0 to 2047.
            UInt16 l = (ushort)((data[pos--] & 0x07) << 8); l |= (data[pos--]);                     //RMS level
            RMS = l;

            // DBR is 9 bits, byte i+1 shifted left once plus bit 7 of byte i, so 0 to 511; pos
            // stays on byte i for the remaining fields.
            DBR = (UInt16)(data[pos--] << 1); DBR |= (ushort)((data[pos] & 0x80) >> 7);    //Dynamic Range

            Status = (byte)((data[pos] & 0x70) >> 4);//Status 0-none, 1-silence, 2-inhibited, 3-defected, 4-RFI

            // Assigned through the property so a change in the hardware mute bit raises a Mute
            // notice for bound views.
            Nullable<bool> m = ((data[pos] & 0x08) == 0x08);//Mute Enable
            if (Mute != m)
                Mute = m;

            Fault = ((data[pos] & 0x04) == 0x04);//Compressor error

            GP1 = ((data[pos] & 0x02) == 0x02);//Peak Limit 

            GP2 = ((data[pos] & 0x01) == 0x01);//Signal Present

            i += 4;
        }

        private void audioTool_ThumbDragCompletedEvent(Object audTool,object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            // Each relay does nothing when no listener is attached and passes the original tool
            // and sender unchanged.
            if (AudioToolDragCompletedEvent != null)
               AudioToolDragCompletedEvent(audTool, sender, e);
        }

        private void audioTool_ThumbDragDeltaEvent(Object audTool, object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            if (AudioToolDragDeltaEvent != null)
              AudioToolDragDeltaEvent(audTool, sender, e);
        }

        private void audioTool_ThumbDragStartedEvent(Object audTool, object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            if (AudioToolDragStartedEvent != null)
                        AudioToolDragStartedEvent(audTool, sender, e);
        }

        private void audioTool_ThumbDragTimerTickEvent(Object audTool, object sender, EventArgs e)
        {
            if (AudioToolTickEvent != null)
                        AudioToolTickEvent(audTool, sender, e);
        }

        /// <summary>
        /// A null source leaves the channel unchanged; every setter still raises a notice only for
        /// values that differ, and the children copy from the source's own sub-models.
        /// </summary>
        public void CopyFrom(AudioChannelModel src)
        {
            if (src != null)
            {
                Solo = (src.Solo);
                Source = (src.Source);
                Mute = (src.Mute);
                Name = (src.Name);
                EqVm.CopyFrom(src.EqMdl);
                CmpVm.CopyFrom(src.CmpMdl);
            }
        }
        /// <summary>
        /// Raises a Solo notice without changing the value, so bindings re-read mdl.Solo.
        /// </summary>
        internal void FireSoloProperty()
        {
            OnPropertyChanged("Solo");
       } 
        /// <summary>
        /// Raises a Mute notice without changing the value, so bindings re-read mdl.Mute.
        /// </summary>
        internal void FireMuteProperty()
        {
                    OnPropertyChanged("Mute");
        }
        /// <summary>
        /// Passes the request to both child view models; this channel raises nothing itself.
        /// </summary>
        internal void FirePairProperties()
        {  
            eqVm.FirePairProperties();
            cmpVm.FirePairProperties();
        }
        #region RMS Bar 
        public short RMSDigiMin { get; set; }
        public short RMSDigiMax { get; set; }
        /// <summary>
        /// The decoded RMS counts tenths below the Zero reference, so Zero 10 and RMS 300 give 10 -
        /// 30.0 = -20.
        /// </summary>
        public override void UIUpdateSignalRMS()
        {
            SignalRMS = Zero - RMS * .1;
        } 
        #endregion
    }
}
