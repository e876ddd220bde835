using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Media;
using DBModels.Models;
using DBModels.Utils;
using NorroVia;
using NorroVia.Models;
using NorroVia.ViewModels;
using NorroVia.Views;

namespace DBModels.ViewModels
{
    /// <summary>
    /// Raised by a device view model once a status frame has been read.
    /// </summary>
    public delegate void SetStatusEventHandler();

    /// <summary>
    /// Base of the plug-in's device view models: the status event, the PSU, DSP and firmware state
    /// read from the status frames, the presets sent through the bridge and the led brushes.
    /// </summary>
    [DataContract]
    internal class DBSynopticObjectViewModel : SynopticObjectViewModel
    {
        #region led brushes
        /// <summary>
        /// Shared by every device. A subclass may replace them, e.g. black with the skin's led.
        /// </summary>
        internal static RadialGradientBrush greenBrush = ledBrush(Colors.Lime);
        internal static RadialGradientBrush redBrush = ledBrush(Colors.Red);
        internal static RadialGradientBrush blackBrush = ledBrush(Colors.Black);

        private static RadialGradientBrush ledBrush(Color color)
        {
            GradientStopCollection coll = new GradientStopCollection();
            coll.Add(new GradientStop(Colors.White, 0.0));
            coll.Add(new GradientStop(color, 0.5));
            RadialGradientBrush brush = new RadialGradientBrush(coll);
            brush.GradientOrigin = new Point(0.5, 0.3);
            brush.RadiusX = 0.7;
            brush.RadiusY = 0.7;
            return brush;
        }
        #endregion

        #region constructors
        public DBSynopticObjectViewModel()
        {
        }

        public DBSynopticObjectViewModel(SynopticObjectModel obj)
            : base(obj)
        {
        }
        #endregion

        #region status event
        public event SetStatusEventHandler SetStatusEvent;

        protected void onSetStatusEvent()
        {
            if (SetStatusEvent != null)
                SetStatusEvent();
        }
        #endregion

        #region presets
        /// <summary>
        /// Until this time the preset read from the status frames is ignored, so that a value just
        /// sent is not overwritten by a frame sent before the device took it.
        /// </summary>
        protected DateTime ignorePresetTime { get; set; }

        /// <summary>
        /// The preset before the last send, restored when the bridge reports an error.
        /// </summary>
        protected byte presetPrev { get; set; }

        protected bool validatePresetIndex(byte index, List<string> presets)
        {
            return index < presets.Count;
        }

        /// <summary>
        /// Sends a preset through the bridge: [switchIndex, value] when a switch index is given
        /// (e.g. the preset switch 39), else [value]. False when writing is off or the queue did
        /// not take the command.
        /// </summary>
        public bool SendPreset(DBSynopticObjectModel mdl, int cmd, byte value, byte? switchIndex, string desc)
        {
            byte[] data = switchIndex.HasValue ? new byte[] { switchIndex.Value, value } : new byte[] { value };
            return Send(mdl, cmd, data, desc);
        }

        /// <summary>
        /// Sends a command with its data through the bridge. False when writing is off or the
        /// queue did not take the command.
        /// </summary>
        protected bool Send(DBSynopticObjectModel mdl, int cmd, byte[] data, string desc)
        {
            if (RWflag == false)
                return false;

            CommandModel c = new CommandModel();
            c.Embed(mdl.SlaveLine, mdl.SlaveID, (byte)data.Length, (ushort)cmd, data, 20, 0, 3, 1600, true, desc, null, mdl.Identity.Description);
            GetController().CommandQueue.Enqueue(c);
            return GetController().CommandQueue.Success;
        }

        /// <summary>
        /// Restores the device's factory settings (command 0xF0), after the user's consent when
        /// confirm is set.
        /// </summary>
        public void SendFactoryDefault(bool confirm)
        {
            if (confirm && MessageBox.Show("Restore the factory default settings of " + Description + "?",
                    ((App)Application.Current).svm.AppNameByVersion(), MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;
            Utilities.SendFactoryDefault(this);
        }
        #endregion

        #region custom equalizer
        /// <summary>
        /// A custom equalizer is shared through the equalizer function of its id
        /// (AlgorithmDataSource.GetAlgoEq): its name, multicast address and window are the
        /// function's.
        /// </summary>
        protected override string getCustomEqName(int? id, CustomEqualizerModel custEq)
        {
            bool isEqCopied;
            return AlgorithmDataSource.GetAlgoEq(id, custEq, out isEqCopied).Name;
        }

        protected override byte getCustomEqMulticastAddress(int? id, CustomEqualizerModel custEq)
        {
            bool isEqCopied;
            return AlgorithmDataSource.GetAlgoEq(id, custEq, out isEqCopied).MulticastAddress;
        }

        protected override void resetCustomEq(int? id)
        {
            AlgorithmDataSource.ResetAlgoEq(id);
        }

        protected override void customEqNotifyChanged()
        {
            AlgorithmDataSource.NotifyChanged();
        }

        protected override void customEqDrawFilterLayer()
        {
            foreach (Window w in Application.Current.Windows)
            {
                AlgoEqView view = w as AlgoEqView;
                if ((view != null) && (((AlgoEqViewModel)view.DataContext).ID == CustomEqId))
                {
                    view.DrawFilterLayer();
                    break;
                }
            }
        }
        #endregion

        /// <summary>
        /// The device mute shown follows its outputs once they all agree; mixed states leave it
        /// alone. Only the display changes: the outputs' state came from the device.
        /// </summary>
        protected void manageMutes(bool? mute1, bool? mute2, bool? mute3)
        {
            if (mute1.HasValue && mute1 == mute2 && mute2 == mute3 && ObjectModel.Signal.Mute != mute1)
            {
                ObjectModel.Signal.Mute = mute1;
                FireMute();
            }
        }

        /// <summary>
        /// The state of a device that does not answer: PSU off and no signal.
        /// </summary>
        protected virtual void init()
        {
            psuOn = false;
            OnPropertyChanged("PsuOn");
            Signal.Init();
        }

        #region status
        protected bool psuOn;
        public bool PsuOn
        {
            get { return psuOn; }
        }

        protected ushort dspRev;
        public ushort DspRev
        {
            get { return dspRev; }
        }

        private ushort fwRev;
        public ushort FwRev
        {
            get { return fwRev; }
            set
            {
                if (fwRev != value)
                {
                    fwRev = value;
                    OnPropertyChanged("FwRev");
                }
            }
        }

        private short angle;
        public short Angle
        {
            get { return angle; }
            set
            {
                if (angle != value)
                {
                    angle = value;
                    OnPropertyChanged("Angle");
                }
            }
        }

        private bool fault;
        /// <summary>
        /// Set from the DSP and main PSU faults; subclasses with other faults override it.
        /// </summary>
        public virtual bool Fault
        {
            get { return fault; }
            set
            {
                if (fault != value)
                {
                    fault = value;
                    OnPropertyChanged("Fault");
                }
            }
        }

        private bool dspFault;
        public bool DspFault
        {
            get { return dspFault; }
            set
            {
                if (dspFault != value)
                {
                    dspFault = value;
                    OnPropertyChanged("DspFault");
                    Fault = dspFault || mainPsuFault;
                }
            }
        }

        private bool mainPsuFault;
        public bool MainPsuFault
        {
            get { return mainPsuFault; }
            set
            {
                if (mainPsuFault != value)
                {
                    mainPsuFault = value;
                    OnPropertyChanged("MainPsuFault");
                    Fault = dspFault || mainPsuFault;
                }
            }
        }

        /// <summary>
        /// Online: the controller of the device is connected, so settings go to the device and
        /// come back with its status.
        /// </summary>
        public bool IsOnlineMode
        {
            get { return IsControllerConnected; }
        }
        #endregion
    }
}
