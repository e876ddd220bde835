/*
 * Computes a delay for each object so that a straight line of grouped objects behaves like a
 * circular arc, and exposes the arc settings for binding. The Angle, Distance and GroupBy setters
 * write the new value to the model. They keep it only if CheckAlgo accepts it; otherwise they
 * restore the old value and show a warning. Apply handles one equalizer at a time. It first runs
 * CalcAux, then CalcDelayLen turns the object's axis position into a path length measured against
 * the center object. MaxFreqPatternControl derives a frequency figure from the element spacing.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using NorroVia.Models;
using System.Windows;
using NorroVia.Commands;

namespace NorroVia.ViewModels
{
    class AlgoCurveViewModel : AlgorithmViewModel
    {
        public AlgoCurveViewModel(AlgoCurveModel _mdl, Type viewType) : base(_mdl, viewType) { }
        /// <summary>
        /// This override does not call the base handler, so this class raises only
        /// MaxFreqPatternControl when the model list changes, not Count or SlaveName.
        /// </summary>
        internal override void ObjList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("MaxFreqPatternControl");
        }

        /// <summary>
        /// CalcMaxDist reads both radius and ly, so the order of these three calls matters.
        /// </summary>
        private void CalcAux()
        {
            CalcRadius();
            CalcLy();
            CalcMaxDist();
        }
        private double[] ly;
        private double radius;
        private void CalcRadius()
        {
            // Example: Distance 0.5, 8 objects, GroupBy 2 gives 0.5*8/2 = 2.0, and Angle 60 gives
            // sin(30°) = 0.5, so radius = 2.0/2/0.5 = 2.0.
            double sideLength = Distance * ObjList.Count / GroupBy;
            // Angle*PI/360 is half the angle in radians.
            radius = sideLength / 2 / Math.Sin(Angle * Math.PI / 360);
        }
        private void CalcLy()
        {
            // The axis count rounds up, so 7 objects in groups of 2 give 4 axes, not 3.
            int axisN = ObjList.Count / GroupBy;
            if (ObjList.Count % GroupBy > 0) axisN++;

            ly = new double[axisN];
            if (ObjList.Count == 0) return;

            double sideLen = Distance * axisN;

            // ly runs evenly from +sideLen/2 down to -sideLen/2. With 4 axes and Distance 0.5,
            // sideLen is 2.0 and ly is 1.0, 0.333, -0.333, -1.0. With a single axis the loop does
            // not run and only ly[0] is set.
            ly[0] = sideLen / 2;
            for (int i = 1; i < axisN; i++)
            {
                ly[i] = ly[i - 1] - (sideLen / (axisN - 1));
            }
        }
        public double Angle
        {
            get { return (mdl as AlgoCurveModel).Angle; }
            set
            {
                if (Angle != value)
                {
                    double oldAngle = (mdl as AlgoCurveModel).Angle;
                    (mdl as AlgoCurveModel).Angle = value;
                    if (CheckAlgo() == true)
                    {
                        (mdl as AlgoCurveModel).Angle = value;
                        OnPropertyChanged("Angle");
                        CrcUpdate();
                        if ((Application.Current as App).Option.EqDelayLive == true) AlgoApply();
                    }
                    else
                    {
                        (mdl as AlgoCurveModel).Angle = oldAngle;
                        OnPropertyChanged("Angle");
                        AlgorithmViewModel.algorithmNotApplicableMsgBox();
                        CheckAlgo();
                    }
                }
            }
        }
        public double Distance
        {
            get { return (mdl as AlgoCurveModel).Distance; }
            set
            {
                if (value < 0.001) { value = 1.0; }
                if (Distance != value)
                {
                    double oldDist = (mdl as AlgoCurveModel).Distance;
                    (mdl as AlgoCurveModel).Distance = value;
                    if (CheckAlgo() == true)
                    {
                        OnPropertyChanged("Distance");
                        OnPropertyChanged("MaxFreqPatternControl");
                        CrcUpdate();
                        if ((Application.Current as App).Option.EqDelayLive == true) AlgoApply();
                    }
                    else
                    {
                        (mdl as AlgoCurveModel).Distance = oldDist;
                        OnPropertyChanged("Distance");
                        OnPropertyChanged("MaxFreqPatternControl");
                        AlgorithmViewModel.algorithmNotApplicableMsgBox();
                        CheckAlgo();
                    }
                }
            }
        }
        public int GroupBy
        {
            get { return (mdl as AlgoCurveModel).GroupBy; }
            set
            {
                if (value <= 0) { value = 1; }
                if (ObjList.Count > 0) { if (value > ObjList.Count) { value = ObjList.Count; } }
                if (GroupBy != value)
                {
                    int oldGrp = (mdl as AlgoCurveModel).GroupBy;
                    (mdl as AlgoCurveModel).GroupBy = value;
                    if (CheckAlgo() == true)
                    {
                        OnPropertyChanged("GroupBy");
                        OnPropertyChanged("MaxFreqPatternControl");
                        CrcUpdate();
                        if ((Application.Current as App).Option.EqDelayLive == true) AlgoApply();
                    }
                    else
                    {
                        (mdl as AlgoCurveModel).GroupBy = oldGrp;
                        OnPropertyChanged("GroupBy");
                        OnPropertyChanged("MaxFreqPatternControl");
                        AlgorithmViewModel.algorithmNotApplicableMsgBox();
                        CheckAlgo();
                    }
                }
            }
        }
        private double maxDist;
        private void CalcMaxDist()
        {
            if (ObjList.Count == 0) return;
            // This is the hypotenuse over the outermost offset ly[0] minus the radius. With radius
            // 2.0 and ly[0] 1.0 it is sqrt(5) - 2 ≈ 0.236.
            maxDist = -radius + Math.Sqrt(radius * radius + ly[0] * ly[0]);
        }
        public double MaxFreqPatternControl
        {
            get
            {
                int axisN  = mdl.ObjList.Count / GroupBy;
                double sideLen = Distance * axisN;
                // Integer division here does not round up, unlike CalcLy. Example: 8 objects,
                // GroupBy 2, Distance 0.5 give 4 axes, spacing 2.0/3 ≈ 0.667, and 344/(1.71*0.667)
                // ≈ 301.8.
                double MaxFreq = 344 / (1.71 * sideLen / (axisN - 1));
                return(MaxFreq);
            }
        }
        internal override void Apply(EqualizerViewModel evmCalc)
        {
            // Apply returns early if the equalizer's object is not a member of this algorithm.
            ObjRefModel obj = new ObjRefModel(evmCalc.SOVM.UniqueId);
            int objIndex = 0;
            for (objIndex = 0; objIndex < ObjList.Count; objIndex++)
            {
                if (ObjList[objIndex].UniqueId == evmCalc.SOVM.UniqueId) break;
            }
            if (objIndex == ObjList.Count) return;

            CalcAux();
            // The center index is ((Count+1)/2)-1, so both 7 and 8 objects give 3. The center
            // object itself keeps a delay length of 0.
            int center = ((ObjList.Count + 1) / 2) - 1;
            double delayLenCenter = 0.0;
            double delayLenObj = 0.0;
            if (center != objIndex)
            {
                delayLenCenter = CalcDelayLen(center);
                // The delay is relative to the center object. Example: the outer axis gives 0.236,
                // the center's axis (ly 0.333) gives ≈0.0135, so the object's delay is ≈0.2225 m.
                delayLenObj = CalcDelayLen(objIndex) - delayLenCenter;
            }
            // Convert from meters to samples
            double fs = 96000;
            UInt16 SoundSpeed = (Application.Current as App).Options2.SoundSpeed;
            // Example: 0.2225 m at a sound speed of 343 is 0.2225/343*96000 ≈ 62 samples after
            // truncation.
            uint samps = (uint)((delayLenObj / SoundSpeed) * fs);
            // When Disabled is set, no delay is added, but LocalDelayMeters below still records
            // the computed length.
            if (Disabled)
            {
                evmCalc.AddDelay(0);
            }
            else
            {
                evmCalc.AddDelay(samps);
            }
            ObjList[objIndex].LocalDelayMeters = delayLenObj;
            evmCalc.SOVM.totDelay = evmCalc.Delay;
        }
        /// <summary>
        /// This relies on ly and maxDist from CalcAux; the caller must run CalcAux first. The index
        /// i is first mapped to its axis, so every object in a group gets the same value.
        /// </summary>
        private double CalcDelayLen(int i)
        {
            int axisNum = i / GroupBy;
            // Calculating the correction
            // Calculating the distance of source traveling inside the PCS streamer.
            // (Modeled as a circle, where the longer the path the less curvature it has)
            int axisN = ObjList.Count / GroupBy;
            if (ObjList.Count % GroupBy > 0) axisN++;
            double sideLen = Distance * axisN;
            // The result is maxDist*(1 - sqrt(1 - (ly/half-side)²)). It is 0 at the middle of the
            // line and maxDist at either end. Example: ly 0.333, half-side 1.0 gives 0.236 -
            // sqrt(0.889)*0.236 ≈ 0.0135.
            double distanceInsideTheStreamer = maxDist -
                  (Math.Sqrt(Math.Abs(
                      (1.0 -
                          (((ly[axisNum]) * (ly[axisNum])) /
                          ((sideLen / 2) * (sideLen / 2))
                          )
                      )
                  * maxDist * maxDist)));
            return (distanceInsideTheStreamer);
        }
        /// <summary>
        /// The argument is expected to be an AlgoCurveViewModel. Each value passes through its
        /// setter, so each one is checked, and possibly rejected, separately. GroupBy is clamped
        /// against this instance's object count.
        /// </summary>
        public override void CopyParamFrom(AlgorithmViewModel arg)
        {
            AlgoCurveViewModel acvm = arg as AlgoCurveViewModel;
            Angle = acvm.Angle;
            GroupBy = acvm.GroupBy;
            Distance = acvm.Distance;
        }
    }
}
