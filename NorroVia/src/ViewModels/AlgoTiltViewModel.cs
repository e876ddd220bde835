/*
 * A tilt delay algorithm: from a spacing and an angle, it gives each object in its list a delay
 * that grows linearly with the object's position. Distance and Angle write straight into the
 * AlgoTiltModel and keep the change only if CheckAlgo accepts it. An accepted change then updates
 * the CRC and, with live delay enabled, reapplies the algorithm. Apply computes the delay for one
 * object's equalizer from that object's index in ObjList.
 */
using System;
using System.Linq;
using NorroVia.Models;
using System.Windows;
using NorroVia.Commands;
using System.Windows.Media.Media3D;

namespace NorroVia.ViewModels
{
    class AlgoTiltViewModel : AlgorithmViewModel
    {
        public AlgoTiltViewModel(AlgoTiltModel _mdl, Type viewType)
            : base(_mdl, viewType)
        {
        }

        public double Distance
        {
            get { return (mdl as AlgoTiltModel).Distance; }
            // Values below 0.001, including zero and negatives, become 1.0 before any comparison.
            // A change that CheckAlgo rejects is rolled back and announced, and CheckAlgo runs
            // again on the restored value.
            set
            {
                if (value < 0.001)
                    value = 1.0;
                if (this.Distance != value)
                {
                    double prev = (mdl as AlgoTiltModel).Distance;
                    (mdl as AlgoTiltModel).Distance = value;
                    if (CheckAlgo())
                    {
                        this.OnPropertyChanged("Distance");
                        this.CrcUpdate();
                        if ((Application.Current as App).Option.EqDelayLive == true)
                        {
                            AlgoApply();
                        }
                    }
                    else
                    {
                        (mdl as AlgoTiltModel).Distance = prev;
                        this.OnPropertyChanged("Distance");
                        algorithmNotApplicableMsgBox();
                        CheckAlgo();
                    }
                }
            }
        }
        public double Angle
        {
            get { return (mdl as AlgoTiltModel).Angle; }
            set
            {
                // Same accept-or-roll-back flow as Distance, with no range limit on the angle.
                if (this.Angle != value)
                {
                    double prev = (mdl as AlgoTiltModel).Angle;
                    (mdl as AlgoTiltModel).Angle = value;
                    if (CheckAlgo())
                    {
                        this.OnPropertyChanged("Angle");
                        this.CrcUpdate();
                        if ((Application.Current as App).Option.EqDelayLive == true)
                        {
                            AlgoApply();
                        }
                    }
                    else
                    {
                        (mdl as AlgoTiltModel).Angle = prev;
                        this.OnPropertyChanged("Angle");
                        algorithmNotApplicableMsgBox();
                        CheckAlgo();
                    }
                }
            }
        }
        internal override void Apply(EqualizerViewModel evmCalc)
        {
            ObjRefModel eqObjRef = new ObjRefModel(evmCalc.SOVM.UniqueId);

            // Finds the object's position in ObjList; an object not in the list gets no delay and
            // nothing changes.
            int i = 0;
            for (i = 0; i < this.ObjList.Count; i++)
            {
                if (this.ObjList[i].UniqueId == evmCalc.SOVM.UniqueId)
                {
                    break;
                }
            }
            if (i == this.ObjList.Count)
            {
                return;
            }

            // 角度チェンジの場合、グループ内の先頭で d=0 になるように、Angleをプラス側に作る
            double plustop = 0;
            // Trace with Distance 1, Angle 30 and four objects: sin(-30°) is -0.5, plustop is
            // -(1*3)*(-0.5) = 1.5, and d for i = 0..3 is 1.5, 1.0, 0.5, 0. With Angle -30, plustop
            // stays 0 and d is 0, 0.5, 1.0, 1.5. For angles between -180 and 180, d is never
            // negative.
            if (this.Angle > 0)
            {
                plustop = -(Distance * (this.ObjList.Count - 1)) * Math.Sin(-this.Angle / 180.0 * Math.PI);
            }
            double d = Distance * i * Math.Sin(-this.Angle / 180.0 * Math.PI);
            d += plustop;

            // [INFO] Speed 
            double samplingRate = 96000;
            ushort speedOfSound = (Application.Current as App).Options2.SoundSpeed;
            // Converts metres to samples at 96 kHz. For example, d = 0.5 with a sound speed of 340
            // gives 0.5 / 340 * 96000 = 141.18, truncated to 141.
            uint dly = (uint)(d / (double)speedOfSound * samplingRate);
            // A disabled algorithm still adds a zero delay, which clears Disabled on the
            // equalizer, while LocalDelayMeters below still receives the computed distance.
            if (Disabled == true)
            {
                evmCalc.AddDelay(0u);   // to clear Disabled
            }
            else
            {
                evmCalc.AddDelay(dly);
            }

            this.ObjList[i].LocalDelayMeters = d;

            evmCalc.SOVM.totDelay = evmCalc.Delay;
        }

        // チャンネルごとに設定時のヘルパ
        public override void SetDefault(SynopticObjectViewModel sovm)
        {
            // Goes through the setter, so the 0.001 clamp and CheckAlgo apply to the object's
            // height.
            Distance = sovm.Height;
        }
        public override void CopyParamFrom(AlgorithmViewModel arg)
        {
            // arg must be an AlgoTiltViewModel. Angle is copied before Distance, each through its
            // own validated setter.
            Angle = (arg as AlgoTiltViewModel).Angle;
            Distance = (arg as AlgoTiltViewModel).Distance;
        }
    }
}
