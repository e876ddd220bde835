/*
 * Adapts a delay-and-gain model for a group of synoptic objects, keeping its objects' list, mute
 * state, gain, phase and delay consistent with the view. Collection changes subscribe to each
 * object's property changes, so the aggregated Mute and InvertedPhase re-notify the view. Gain and
 * delay setters clamp the new value against limits from GetGmin and GetDmin, then update the CRC
 * and call AlgoApply when the matching live option is on. Apply later folds the stored values into
 * an EqualizerViewModel and copies its totals back to the object.
 */
using System;
using System.Xml;
using System.Windows;
using System.Collections.Specialized;
using NorroVia.Models;
using NorroVia.Views;
using System.Windows.Threading;
using System.Collections.Generic;
using System.ComponentModel;

namespace NorroVia.ViewModels
{
    internal class AlgoDelayViewModel : AlgorithmViewModel
    {
        public AlgoDelayViewModel(AlgoDelayModel _mdl, Type viewType) : base(_mdl, viewType)
        {
        }

        /// <summary>
        /// Runs the base handling first, then handles only Add and Remove. Unsubscribing with a new
        /// delegate still detaches the earlier handler, because delegates with the same target and
        /// method compare equal.
        /// </summary>
        internal override void ObjList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            App app = Application.Current as App;

            base.ObjList_CollectionChanged(sender, e);

            if (e.Action == NotifyCollectionChangedAction.Add)
                foreach (ObjRefModel objModel in e.NewItems)
                {
                    SynopticObjectViewModel vm = app.svm.GetObjectByUniqueId(objModel.UniqueId);
                    if (vm != null)
                        vm.PropertyChanged += new PropertyChangedEventHandler(vm_PropertyChanged);
                }

            if (e.Action == NotifyCollectionChangedAction.Remove)
                foreach (ObjRefModel objModel in e.OldItems)
                {
                    SynopticObjectViewModel vm = app.svm.GetObjectByUniqueId(objModel.UniqueId);
                    if (vm != null)
                        vm.PropertyChanged -= new PropertyChangedEventHandler(vm_PropertyChanged);
                }
        }
        /// <summary>
        /// Maps the object's "PhaseInverted" to this class's "InvertedPhase" name, so bindings to
        /// either aggregated property are refreshed.
        /// </summary>
        private void vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Mute")
                OnPropertyChanged("Mute");
            if (e.PropertyName == "PhaseInverted")
                OnPropertyChanged("InvertedPhase");
        }

        /// <summary>
        /// Returns false when the list is empty, the shared value when all found objects agree, and
        /// null when they differ. For example, objects muted true, true, false give null. Objects
        /// not found by GetObject are skipped, and a missing first object leaves the reference
        /// value at false.
        /// </summary>
        public bool? Mute
        {
            get
            {
                if (this.ObjList.Count > 0)
                {
                    bool? toReturn = false;
                    SynopticObjectViewModel firstObj = GetObject(0);
                    if (firstObj != null)
                        toReturn = firstObj.Mute;
                    for (int i = 1; i < this.ObjList.Count; i++)
                    {
                        SynopticObjectViewModel soObj = GetObject(i);
                        if (soObj != null)
                            if (toReturn != soObj.Mute)
                                return null;
                    }
                    return toReturn;
                }
                return false;
            }
            set
            {
                // Cancelling the confirmation returns before any object is changed.
                if ((Application.Current as App).Option.MuteSendConfirm)
                    if (System.Windows.MessageBox.Show("Confirm the sending of the Mute command?", (Application.Current as App).svm.AppNameByVersion(), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                        return;
                SendMute(value);
            }
        }

        /// <summary>
        /// A null value takes the else branch, so it unmutes every object. IgnoreMuteConfirm is set
        /// only around each single assignment and cleared again at once.
        /// </summary>
        private void SendMute(bool? mute)
        {
            App app = Application.Current as App;

            foreach (ObjRefViewModel objRef in this.ObjList)
            {
                SynopticObjectViewModel soObj = app.svm.GetObjectByUniqueId(objRef.UniqueId);
                if (soObj != null)
                    if (mute == true)
                    {
                        soObj.IgnoreMuteConfirm = true;
                        soObj.Mute = true;
                        soObj.IgnoreMuteConfirm = false;
                    }
                    else
                    {
                        soObj.IgnoreMuteConfirm = true;
                        soObj.Mute = false;
                        soObj.IgnoreMuteConfirm = false;
                    }
            }
        }

        public Single Gain
        {
            get
            {
                return (mdl as AlgoDelayModel).Gain;
            }
            set
            {
                // When enabled, both limits are shifted by the current Gain, before it is
                // overwritten. For example, with Gain 0 and GetGmin giving {-80, 5}, the range is
                // -10 to 5, so 8 becomes 5. When disabled, the shift is left out.
                if (this.Gain != value)
                {
                    Single[] GMinMax = GetGmin();
                    if (!this.Disabled)
                    {

                        if (value < -90 - GMinMax[0] + this.Gain)
                            value = -90 - GMinMax[0] + this.Gain;
                        else if (value > 10 - GMinMax[1] + this.Gain)
                            value = 10 - GMinMax[1] + this.Gain;
                    }
                    else
                    {
                        if (value < -90 - GMinMax[0])
                            value = -90 - GMinMax[0];
                        else if (value > 10 - GMinMax[1])
                            value = 10 - GMinMax[1];
                    }

                    (mdl as AlgoDelayModel).Gain = value;
                    OnPropertyChanged("Gain");
                    CrcUpdate();
                    if ((Application.Current as App).Option.EqGainLive)
                        AlgoApply();
                }
            }
        }

        public Boolean InvertedPhase
        {
            get
            {
                return (mdl as AlgoDelayModel).InvertPhase;
            }
            set
            {
                if ((mdl as AlgoDelayModel).InvertPhase != value)
                {
                    (mdl as AlgoDelayModel).InvertPhase = value;
                    OnPropertyChanged("InvertedPhase");
                    CrcUpdate();
                    if ((Application.Current as App).Option.EqFilterLive)
                        AlgoApply();
                }
            }
        }

        public double DelayMeters
        {
            get
            {
                return (mdl as AlgoDelayModel).DelayMeters;
            }
            set
            {
                // Negative values become 0. The upper limit converts the GetDmin count to metres
                // at 96000 per second. For example, 9600 with SoundSpeed 343 gives 0.1 × 343 =
                // 34.3 m, plus the current DelayMeters when enabled. The 96000d literal keeps the
                // division in floating point.
                if (this.DelayMeters != value)
                {
                    if (value < 0)
                        value = 0;
                    uint Dmax = GetDmin();
                    if (!this.Disabled)
                    {
                        if (value > (Dmax / 96000d) * (Application.Current as App).Options2.SoundSpeed + this.DelayMeters)
                            value = (Dmax / 96000d) * (Application.Current as App).Options2.SoundSpeed + this.DelayMeters;
                    }
                    else
                    {
                        if (value > (Dmax / 96000d) * (Application.Current as App).Options2.SoundSpeed)
                            value = (Dmax / 96000d) * (Application.Current as App).Options2.SoundSpeed;
                    }
                    (mdl as AlgoDelayModel).DelayMeters = value;
                    OnPropertyChanged("DelayMeters");
                    CrcUpdate();
                    if ((Application.Current as App).Option.EqDelayLive)
                        AlgoApply();
                }
            }
        }

        internal override void Apply(EqualizerViewModel evmCalc)
        {
            // Ho selezionato objModel, verifico se esso è fra gli evCalc.SOVM objs list
            int i;
            for (i = 0; i < this.ObjList.Count; i++)
                if (this.ObjList[i].UniqueId == evmCalc.SOVM.UniqueId)
                    break;
            if (i == this.ObjList.Count)
                return; // Non è fra quegli object
            const double fsampling = 96000;
            ushort speed = (Application.Current as App).Options2.SoundSpeed;
            // Converts metres to samples and truncates. For example, 3.43 m at 343 gives 0.01 ×
            // 96000 = 960 samples.
            uint delay = (UInt32)(DelayMeters / speed * fsampling);
            if (!this.Disabled)
            {
                evmCalc.AddGain(this.Gain);
                evmCalc.AddDelay(delay);
                evmCalc.ModifyInvertPhase(this.InvertedPhase);
            }
            else
            {
                // When disabled, zero delay and gain are still added, and the phase is left as
                // evmCalc has it.
                evmCalc.AddDelay(0);
                evmCalc.AddGain(0);
            }

            // Runs in both cases, after the additions, so the object's totals reflect everything
            // accumulated so far in evmCalc.
            this.ObjList[i].LocalDelayMeters = DelayMeters;
            evmCalc.SOVM.totDelay = evmCalc.Delay;
            evmCalc.SOVM.totGain = evmCalc.Gain;
            evmCalc.SOVM.totPhase = evmCalc.InvertedPhase;
        }
        /// <summary>
        /// Goes through the property setters, so clamping, the CRC update and live apply all run.
        /// An argument of another type makes the cast null and the access throw.
        /// </summary>
        public override void CopyParamFrom(AlgorithmViewModel arg)
        {
            this.DelayMeters = (arg as AlgoDelayViewModel).DelayMeters;
            this.Gain = (arg as AlgoDelayViewModel).Gain;
        }

    }
}
