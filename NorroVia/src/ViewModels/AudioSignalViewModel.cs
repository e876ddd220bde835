using System;
using NorroVia.Models;
using NorroVia.Utils;

namespace NorroVia.ViewModels
{
    /// <summary>
    /// The signal of one channel of an object (owner): its level and state from the status frame,
    /// and its mute. Setting Mute sends the mute command of the channel's bits (MuteMask; a channel
    /// without bits sends nothing), unless MuteOverride leaves the sending to the owner, which then
    /// gets "MuteOverrided".
    /// </summary>
    public class AudioSignalViewModel : ViewModelBase
    {
        /// <summary>
        /// After a mute command the device's state is not read back for this long, so that a status
        /// frame sent before the command cannot undo it.
        /// </summary>
        private const int MUTE_IGNORE_MS = 2000;

        private AudioSignalModel model;
        private SynopticObjectViewModel owner;
        private double signalRMS;
        private DateTime muteIgnoreEnd = DateTime.MinValue;

        public AudioSignalViewModel(AudioSignalModel model, SynopticObjectViewModel owner)
        {
            this.model = model;
            this.owner = owner;
        }

        #region Level and state

        /// <summary>
        /// Optional filters of the raw RMS and DBR readings of FromBuffer (e.g. smoothing).
        /// </summary>
        public Func<ushort, ushort> MyRmsDelegate { get; set; }

        public Func<ushort, ushort> MyDbrDelegate { get; set; }

        /// <summary>
        /// The level (dB) shown as 0 on the meter.
        /// </summary>
        public byte Zero
        {
            get { return model.Zero; }
            set
            {
                if (value != model.Zero)
                {
                    model.Zero = value;
                    OnPropertyChanged("Zero");
                }
            }
        }

        /// <summary>
        /// Level below Zero in tenths of dB: 0xFFFF is no signal.
        /// </summary>
        public ushort RMS
        {
            get { return model.RMS; }
            set
            {
                if (value != model.RMS)
                {
                    model.RMS = value;
                    OnPropertyChanged("RMS");
                }
            }
        }

        /// <summary>
        /// Dynamic range.
        /// </summary>
        public ushort DBR
        {
            get { return model.DBR; }
            set
            {
                if (value != model.DBR)
                {
                    model.DBR = value;
                    OnPropertyChanged("DBR");
                }
            }
        }

        public byte Status
        {
            get { return model.Status; }
            set
            {
                if (value != model.Status)
                {
                    model.Status = value;
                    OnPropertyChanged("Status");
                }
            }
        }

        public bool Fault
        {
            get { return model.Fault; }
            set
            {
                if (value != model.Fault)
                {
                    model.Fault = value;
                    OnPropertyChanged("Fault");
                }
            }
        }

        public bool GP1
        {
            get { return model.GP1 == true; }
            set
            {
                if (value != GP1)
                {
                    model.GP1 = value;
                    OnPropertyChanged("GP1");
                }
            }
        }

        public bool GP2
        {
            get { return model.GP2; }
            set
            {
                if (value != model.GP2)
                {
                    model.GP2 = value;
                    OnPropertyChanged("GP2");
                }
            }
        }

        /// <summary>
        /// The level for the meter, in dB.
        /// </summary>
        public double SignalRMS
        {
            get { return signalRMS; }
            set
            {
                if (value != signalRMS)
                {
                    signalRMS = value;
                    OnPropertyChanged("SignalRMS");
                }
            }
        }

        public virtual void UIUpdateSignalRMS()
        {
            SignalRMS = Zero - RMS * 0.1;
        }

        /// <summary>
        /// Reads the 4-byte signal record of a status frame at data[index] (AudioSignal.FromBuffer).
        /// The device's mute is taken unless a mute was just sent; with MuteOverride a different
        /// one raises MuteOverrided, for the owner to send its own again.
        /// </summary>
        public void FromBuffer(byte[] data, int index)
        {
            byte zero, status;
            ushort rms, dbr;
            bool mute, fault, gp1, gp2;
            AudioSignal.FromBuffer(data, index, out zero, out rms, out dbr, out status, out mute, out fault, out gp1, out gp2);
            Zero = zero;
            RMS = MyRmsDelegate != null ? MyRmsDelegate(rms) : rms;
            DBR = MyDbrDelegate != null ? MyDbrDelegate(dbr) : dbr;
            Status = status;
            Fault = fault;
            GP1 = gp1;
            GP2 = gp2;
            UIUpdateSignalRMS();
            if (DateTime.Now >= muteIgnoreEnd && model.Mute != mute)
            {
                if (MuteOverride)
                {
                    OnPropertyChanged("MuteOverrided");
                }
                else
                {
                    model.Mute = mute;
                    OnPropertyChanged("Mute");
                }
            }
        }

        /// <summary>
        /// The object went offline: no level, no state.
        /// </summary>
        public void Init()
        {
            Zero = 0;
            RMS = 0xFFFF;
            DBR = 0;
            Status = 0;
            Fault = false;
            GP2 = false;
            UIUpdateSignalRMS();
        }

        #endregion

        #region Mute

        /// <summary>
        /// The bits of the mute command that this channel sets (the object's own signal: all).
        /// </summary>
        public uint MuteMask { get; set; }

        /// <summary>
        /// The owner sends the mute of this channel itself (together with other channels').
        /// </summary>
        public bool MuteOverride { get; set; }

        public virtual bool? Mute
        {
            get { return model.Mute; }
            set
            {
                if (value != model.Mute)
                {
                    model.Mute = value;
                    OnPropertyChanged("Mute");
                    if (MuteOverride)
                    {
                        OnPropertyChanged("MuteOverrided");
                    }
                    else if (MuteMask != 0)
                    {
                        uint mask = (value == true) ? MuteMask : 0;
                        owner.GetController().CommandQueue.Enqueue(new CommandModel(owner.Line, owner.ID, 4, ApplicationModel.CMD_SET_MUTE, BitConverter.GetBytes(mask),
                            4, 0, 3, 1000, true, "set mute", null, owner.ObjectModel.Identity.Description));
                        MuteStartIgnore();
                    }
                }
            }
        }

        /// <summary>
        /// A mute was sent: the device's mute is not read back for a while.
        /// </summary>
        public void MuteStartIgnore()
        {
            muteIgnoreEnd = DateTime.Now.AddMilliseconds(MUTE_IGNORE_MS);
        }

        #endregion
    }
}
