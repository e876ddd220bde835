/*
 * Wraps one equalizer filter model for WPF binding. Property setters clamp and store values in the
 * NewFilterModel, raise change notifications for the properties that depend on them, and set
 * ReqSend so other code knows the filter needs sending. Calc turns the type, frequency, gain and
 * bandwidth into biquad coefficients at a fixed 96 kHz rate, checks them for stability and
 * computes each section's complex response over the equalizer's AsseX frequencies. Draw turns that
 * cascaded response into screen points on the UI thread, and ToBuffer serializes the coefficients.
 * Two flags, freezeReqSend and isGainFreqWritable, decide which setter calls mark a send or take
 * effect.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

using NorroVia.Models;
using DBModels.Models;
using NorroVia.Utils;
using NorroVia;
using NorroVia.ViewModels;

namespace DBModels.ViewModels
{
    public class NewFilterViewModel : NorroVia.ViewModels.ViewModelBase
    {
        #region filterType_as_static

        /// <summary>
        /// Held only in this view model, not in the model; the setter raises IsActivated only on a
        /// real change.
        /// </summary>
        private bool isActivated = true;

        public Equalizer EqVm { get { return eqVm; } }

        #endregion

        #region private_variables

        private NewFilterModel mdl;

        private Equalizer eqVm;

        /// <summary>
        /// While true, setters skip raising ReqSend, so a batch of changes (as in the IsActive
        /// setter) ends with one explicit ReqSend instead of one per property.
        /// </summary>
        private bool freezeReqSend = false;

        private PointCollection points;

        private double filterHandleX = 0;

        private double filterHandleY = 0;

        private bool isVisible;

        private bool reqSend;

        /// <summary>
        /// MINBW and MAXBW bound Bw in validateBw; the gap between them, 2.48, is the span that
        /// BwNormalized and SetBwNormalized map onto 0..1.
        /// </summary>
        public const double MINBW = 0.02;

        public const double MAXBW = 2.5;

        #endregion

        #region constructors

        public NewFilterViewModel(NewFilterModel mdl, Equalizer eqVm = null)
        {
            this.mdl = mdl;
            this.eqVm = eqVm;
        }

        ~NewFilterViewModel()
        {
        }

        #endregion

        #region public_properties

        #region biquadStructure_management

        public BiquadModel[] BiQuads { get { return mdl.BiQuads; } set { mdl.BiQuads = value; } }

        #endregion

        #region filter_type_related

        public NewFilterModel.EFilterType FilterType
        {
            get
            {
                return mdl.FilterType;
            }
            set
            {
                if (value != mdl.FilterType)
                {
                    // Besides FilterType itself, the enabled states for bandwidth and gain and the
                    // order list depend on the type, so they are re-raised for the view.
                    mdl.FilterType = value;
                    OnPropertyChanged("FilterType");
                    OnPropertyChanged("FilterTypeDebug");
                    OnPropertyChanged("BwEnabled");
                    OnPropertyChanged("GainEnabled");
                    OnPropertyChanged("FilterOrder");
                    if (!freezeReqSend)
                        ReqSend = true;
                }
            }
        }

        public int DefaultFreq { get { return mdl.DefaultFreq; } }

        public NewFilterModel.EFilterType DefaultFilterType { get { return mdl.FilterDefaultType; } }

        public NewFilterModel.EFilterMainType FilterMainType
        {
            get
            {
                return mdl.FilterMainType;
            }
            set
            {
                if (value != mdl.FilterMainType)
                {
                    mdl.FilterMainType = value;
                    OnPropertyChanged("FilterMainType");
                }
            }
        }

        public NewFilterModel.EFilterOrder FilterOrder
        {
            get
            {
                return mdl.FilterOrder;
            }
            set
            {
                if (value != mdl.FilterOrder)
                {
                    // Rebuilding the biquad structure changes how many sections BiQuads holds,
                    // which in turn changes how many bytes ToBuffer writes and how many responses
                    // CalcFreqRisp produces.
                    mdl.FilterOrder = value;
                    CreateBiQuadStructure();
                    OnPropertyChanged("FilterOrder");
                    if (!freezeReqSend)
                        ReqSend = true;
                }
            }
        }

        public NewFilterModel.EFilterShape FilterShape
        {
            get
            {
                return mdl.FilterShape;
            }
            set
            {
                if (value != mdl.FilterShape)
                {
                    mdl.FilterShape = value;
                    OnPropertyChanged("FilterShape");
                }
            }
        }

        public bool IsActivated
        {
            get
            {
                return this.isActivated;
            }
            set
            {
                if (this.IsActivated != value)
                {
                    this.isActivated = value;
                    this.OnPropertyChanged("IsActivated");
                }
            }
        }

        #endregion

        public UInt16 ChnIndex
        {
            get
            {
                return mdl.ChnIndex;
            }
            set
            {
                if (value != mdl.ChnIndex)
                    this.mdl.ChnIndex = value;
            }
        }

        /// <summary>
        /// Gain, Freq, SetGain and SetFreq drop any write while this is false. It starts false and
        /// only UIDraw sets it to true, after it has placed the filter handle.
        /// </summary>
        private bool isGainFreqWritable
        {
            get;
            set;
        }

        public bool BwEnabled
        {
            get
            {
                // Bandwidth is editable only for the PEQ type, and only when IsEnabled (which
                // already includes the global edit option) is true.
                return FilterType == NewFilterModel.EFilterType.PEQ && IsEnabled;
            }
        }
        public bool GainEnabled
        {
            get
            {
                // Gain is editable for every type except low-pass and high-pass, and never while
                // IsEnabled is false.
                return !(this.FilterType == NewFilterModel.EFilterType.HIGH_PASS || this.FilterType == NewFilterModel.EFilterType.LOW_PASS || !this.IsEnabled);
            }
        }

        private double[] assex
        {
            get
            {
                // Yields null when no equalizer was passed to the constructor; SetAsseX,
                // CalcFreqRisp and UIDraw read its Length or elements and so need an equalizer.
                return this.eqVm != null ? this.eqVm.AsseX : null;
            }
        }

        public double FilterHandleX
        {
            get
            {
                return filterHandleX;
            }
            set
            {
                if (filterHandleX != value)
                {
                    this.filterHandleX = value;
                    OnPropertyChanged("FilterHandleX");
                }
            }
        }
        public double FilterHandleY
        {
            get
            {
                return this.filterHandleY;
            }
            set
            {
                if (filterHandleY != value)
                {
                    this.filterHandleY = value;
                    OnPropertyChanged("FilterHandleY");
                }
            }
        }
        public bool IsVisible
        {
            get
            {
                return this.isVisible;
            }
            set
            {
                if (value != this.isVisible)
                {
                    this.isVisible = value;
                    OnPropertyChanged("IsVisible");
                }
            }
        }
        private bool isFilterEditable { get { return (Application.Current as NorroVia.App).Option.IsFilterEditable; } }

        public bool IsInterfaceEditable { get { return isFilterEditable; } }

        public bool IsEnabled
        {
            get
            {
                // The model flag is combined with the application-wide IsFilterEditable option, so
                // the getter can return false while the setter's comparison against mdl.IsEnabled
                // still sees true.
                return mdl.IsEnabled && this.isFilterEditable;
            }
            set
            {
                if (value != mdl.IsEnabled)
                {
                    mdl.IsEnabled = value;
                    this.OnPropertyChanged("IsEnabled");
                    this.OnPropertyChanged("GainEnabled");
                    this.OnPropertyChanged("BwEnabled");
                }
            }
        }
        public bool IsActive
        {
            get
            {
                return mdl.IsActive;
            }
            set
            {
                if (value != mdl.IsActive)
                {
                    // Suppresses ReqSend while FilterType, IsVisible, IsEnabled and Calc run, then
                    // raises it once below. If a filter of type DISABLED is switched on, it first
                    // receives the model's default type.
                    freezeReqSend = true;
                    if (value == true && FilterType == NewFilterModel.EFilterType.DISABLED)
                        FilterType = DefaultFilterType;
                    // mdl.IsActive must already hold the new value when Calc runs, because
                    // calcCoef leaves pass-through coefficients whenever IsActive is false.
                    mdl.IsActive = value;
                    this.IsVisible = value;
                    this.IsEnabled = value;

                    Calc();

                    freezeReqSend = false;
                    ReqSend = true;
                    OnPropertyChanged("IsActive");
                }
            }
        }

        private bool isCurrent = false;

        public bool IsCurrent
        {
            get
            {
                return isCurrent;
            }
            set
            {
                if (value != this.isCurrent)
                {
                    this.isCurrent = value;
                    OnPropertyChanged("IsCurrent");
                }
            }
        }

        public String StringFilterIndex
        {
            get
            {
                // Index is zero-based, so Index 0 is shown as "Filter 1".
                return "Filter " + (this.Index + 1);
            }
        }

        public int Index { get; set; }

        public PointCollection Points { get { return this.points; } set { this.points = value; } }

        public void SetAsseX(double[] _ax)
        {
            // Fills Points with one (0,0) entry for each value in the equalizer's AsseX, so that
            // its length matches the response that UIDraw computes.
            int count = this.assex.Length;
            this.points = new PointCollection(count);
            for (int n = 0; n < count; n++)
                this.points.Add(new Point(0, 0));
        }

        #endregion

        #region create_structure_coefficient

        public void CreateBiQuadStructure() { this.mdl.CreateBiQuadStructure(); }

        private void calcSpecShapeCoef(double samplingFreq)
        {
            // Butterworth and Linkwitz-Riley shape models write their coefficients straight into
            // BiQuads; for any other shape the pass-through values set by calcCoef stay in place.
            switch (FilterShape)
            {
                case NewFilterModel.EFilterShape.BUTTERWORTH_SHAPE:
                    this.calcButterworthCoeff(this.Freq, samplingFreq);
                    break;
                case NewFilterModel.EFilterShape.LINKWITZ_RILEY_SHAPE:
                    this.calcLinkwitzRileyCoeff(this.Freq, samplingFreq);
                    break;
            }
        }

        #endregion

        #region massage_atavico
        public List<NewFilterModel.SFilterType> AvailableTypes
        {
            get
            {
                return mdl.AvailableTypes;
            }
            set
            {
                if (value != mdl.AvailableTypes)
                {
                    mdl.AvailableTypes = value;
                    this.OnPropertyChanged("AvailableTypes");
                }
            }
        }

        public List<NewFilterModel.SFilterOrder> AvailableOrders
        {
            get
            {
                return mdl.AvailableOrders;
            }
            set
            {
                if (value != mdl.AvailableOrders)
                {
                    mdl.AvailableOrders = value;
                    this.OnPropertyChanged("AvailableOrders");
                }
            }
        }

        public NewFilterModel.EFilterType FilterTypeDebug { get { return mdl.FilterType; } }

        public void CheckFilterType()
        {
        }

        #endregion

        public bool ReqSend
        {
            get
            {
                // This class only ever sets the flag to true, and it raises ReqSend only on a real
                // change, so a flag that is already true produces no new notification.
                return reqSend;
            }
            set
            {
                if (value != reqSend)
                {
                    reqSend = value;
                    OnPropertyChanged("ReqSend");
                }
            }
        }

        #region private_methods

        private int validateFreq(int f)
        {
            // Clamps to 20..20000, for example 15 becomes 20 and 25000 becomes 20000.
            if (f < 20) return 20;
            if (f > 20000) return 20000;
            return f;
        }

        private double validateBw(double bw)
        {
            if (bw < MINBW) return MINBW;
            if (bw > MAXBW) return MAXBW;
            return bw;
        }

        private double validateGain(double g)
        {
            // Clamps to -30..15, for example -40 becomes -30.
            if (g < -30) return -30;
            if (g > 15) return 15;
            return g;
        }

        #endregion

        #region public_methods

         #region gestion_Bw

        public void SetBwNormalized(double p)
        {
            disableBwSend = true;
            // Maps p in 0..1 linearly onto MINBW..MAXBW, for example p = 0.5 gives 0.5*2.48+0.02 =
            // 1.26, which the Bw setter clamps again.
            Bw = p * 2.48 + MINBW;
            disableBwSend = false;

        }

        private bool disableBwSend = false;

        public double BwNormalized
        {
            get
            {
                // The inverse of SetBwNormalized, for example Bw = 1.26 gives (1.26-0.02)/2.48 =
                // 0.5.
                return (Bw - MINBW) / 2.48;
            }
        }

        #endregion

        public double Bw
        {
            get
            {
                return mdl.Bw;
            }
            set
            {
                double bw = validateBw(value);
                // Also fires when the input was clamped even though the stored value is unchanged.
                // For example, typing 3 while Bw is already 2.5 still raises Bw, so a bound
                // control snaps back to 2.5.
                if (bw != mdl.Bw || value != bw)
                {
                    mdl.Bw = bw;
                    OnPropertyChanged("Bw");
                    if (!disableBwSend || !freezeReqSend)
                        ReqSend = true;
                }
            }
        }

        public double Gain
        {
            get
            {
                // Truncates toward zero to two decimals: 3.456 becomes 3.45 and -3.456 becomes
                // -3.45. calcPeqCoef and calcShelvCoef use this truncated value.
                return ((int)(mdl.Gain * 100)) / 100.0;
            }
            set
            {
                if (!isGainFreqWritable) return;
                double g = validateGain(value);

                // Same clamped-input rule as Bw: an out-of-range entry notifies the view even if
                // the clamped value equals the stored one.
                if (g != mdl.Gain || g != value)
                {
                    mdl.Gain = g;
                    OnPropertyChanged("Gain");
                    if (!freezeReqSend)
                        ReqSend = true;
                }
            }
        }

        public int Freq
        {
            get
            {
                return mdl.Freq;
            }
            set
            {
                if (!isGainFreqWritable)
                    return;
                int f = validateFreq(value);
                if (f != mdl.Freq)
                {
                    mdl.Freq = f;
                    // The equalizer is told to refresh its frequency axis after the new frequency
                    // is stored; this line requires a non-null eqVm.
                    this.eqVm.AsseXUpdate();
                    OnPropertyChanged("Freq");
                    if (!freezeReqSend)
                        ReqSend = true;
                }
            }
        }

        public void FireAll()
        {
            OnPropertyChanged("Bw");
            OnPropertyChanged("Gain");
            OnPropertyChanged("Freq");
            OnPropertyChanged("FilterOrder");
            OnPropertyChanged("FilterType");
            OnPropertyChanged("FilterTypeDefault");
            OnPropertyChanged("FilterShape");
        }

        void setDefaultCoeff()
        {
            // These values make each biquad a pass-through section (numerator equal to
            // denominator, both 1), so a cascade section with no computed coefficients leaves the
            // signal unchanged.
            double A0 = 1;
            double A1 = 0;
            double A2 = 0;
            double B0 = 1;
            double B1 = 0;
            double B2 = 0;
            foreach (BiquadModel bqm in this.BiQuads)
            {
                bqm.A0 = (float)A0;
                bqm.A1 = (float)A1;
                bqm.A2 = (float)A2;
                bqm.B0 = (float)B0;
                bqm.B1 = (float)B1;
                bqm.B2 = (float)B2;
            }
        }

        private void calcCoef(double samplingFreq)
        {
            // Resets every section first, so an inactive filter, a type with no case below (such
            // as DISABLED), or sections that a calculator leaves untouched all keep a flat
            // response.
            this.setDefaultCoeff();

            if (!this.IsActive)
                return;

            switch (FilterType)
            {
                case NewFilterModel.EFilterType.PEQ:
                    this.calcPeqCoef(samplingFreq);
                    break;
                case NewFilterModel.EFilterType.SHELVING_HIGH:
                case NewFilterModel.EFilterType.SHELVING_LOW:
                    this.calcShelvCoef(samplingFreq);
                    break;
                case NewFilterModel.EFilterType.LOW_PASS:
                case NewFilterModel.EFilterType.HIGH_PASS:
                    this.calcSpecShapeCoef(samplingFreq);
                    break;
            }
        }

        private void calcPeqCoef(double samplingFreq)
        {
            // For example, Freq = 1000 and samplingFreq = 96000 give w0 = 0.06545 rad. With Bw =
            // 1, the factor 2^0.5 - 2^-0.5 = 0.7071 gives bwRad = 0.0463.
            double w0 = 2 * Math.PI * this.Freq / samplingFreq;

            double bwRad = (Math.Pow(2, 0.5 * Bw) - Math.Pow(2, -0.5 * Bw)) * w0;
            double A = Math.Pow(10, Gain / 20);

            double al = (1 - Math.Sin(bwRad)) / Math.Cos(bwRad);
            double al2 = (1 - (1 / A) + (al * (1 + (1 / A)))) / (1 + (1 / A) + (al * (1 - (1 / A))));

            double cosw0 = Math.Cos(w0);

            // Boost (A >= 1) and cut use different feedback coefficients; al2 is the cut-side
            // value derived from al and 1/A.
            if (A >= 1)
            {
                this.BiQuads[0].A1 = (float)(-cosw0 * (1 + al));
                this.BiQuads[0].A2 = (float)al;
            }
            else
            {
                this.BiQuads[0].A1 = (float)(-cosw0 * (1 + (al2)));
                this.BiQuads[0].A2 = (float)(al2);
            }

            // With A = 1 (0 dB) the numerator becomes B0 = 1, B1 = A1 and B2 = A2, which equals
            // the denominator, so the response is flat. B1 always works out to A1, because the two
            // halves sum to 1.
            this.BiQuads[0].B0 = (float)(0.5 * (1 + A) + 0.5 * (1 - A) * (double)this.BiQuads[0].A2);
            this.BiQuads[0].B1 = (float)(0.5 * (1 + A) * (double)this.BiQuads[0].A1 + 0.5 * (1 - A) * (double)this.BiQuads[0].A1);
            this.BiQuads[0].B2 = (float)(0.5 * (1 + A) * (double)this.BiQuads[0].A2 + 0.5 * (1 - A));
        }

        private void calcShelvCoef(double samplingFreq)
        {
            // Uses half the PEQ angle because it is passed to tan. The result is a first-order
            // section: A2 and B2 are forced to 0 below.
            double w0 = Math.PI * this.Freq / samplingFreq;

            double A = Math.Pow(10, Gain / 20);

            double c;
            if (this.FilterType == NewFilterModel.EFilterType.SHELVING_LOW)
            {
                // At zero or positive gain both shelf kinds use the same c, and A only enters the
                // numerator. At negative gain, A also moves the pole.
                if (this.Gain >= 0)
                    c = (Math.Tan(w0) - 1) / (Math.Tan(w0) + 1);
                else
                    c = (Math.Tan(w0) - A) / (Math.Tan(w0) + A);
            }
            else
            {
                if (this.Gain >= 0)
                    c = (Math.Tan(w0) - 1) / (Math.Tan(w0) + 1);
                else
                    c = (A * Math.Tan(w0) - 1) / (A * Math.Tan(w0) + 1);
            }

            this.BiQuads[0].A1 = (float)c;
            this.BiQuads[0].A2 = (float)0;
            if (this.FilterType == NewFilterModel.EFilterType.SHELVING_LOW)
            {
                // At Gain = 0, A = 1, so B0 = 1 and B1 = A1, which matches the denominator and
                // gives a flat response.
                this.BiQuads[0].B0 = (float)(1 + 0.5 * (A - 1) * (1 + this.BiQuads[0].A1));
                this.BiQuads[0].B1 = (float)((double)this.BiQuads[0].A1 + 0.5 * (A - 1) * (this.BiQuads[0].A1 + 1));
                this.BiQuads[0].B2 = 0;
            }
            else
            {
                this.BiQuads[0].B0 = (float)(1 + 0.5 * (A - 1) * (1 - this.BiQuads[0].A1));
                this.BiQuads[0].B1 = (float)((double)this.BiQuads[0].A1 + 0.5 * (A - 1) * (this.BiQuads[0].A1 - 1));
                this.BiQuads[0].B2 = 0;
            }
        }

        public void CalcCoef(double samplingFreq)
        {
            this.calcCoef(samplingFreq);
            // The coefficients stay in BiQuads even when this throws; Calc catches the exception
            // and disables the filter.
            if (!this.isFilterStable())
                throw new Exception("unstable bwShape");
        }

        public void Calc()
        {
            // Coefficients and responses are always computed for 96 kHz, whatever rate any caller
            // of the public methods might pass.
            const double samplingFreq = 96000;
            try
            {
                this.CalcCoef(samplingFreq);
                this.CalcFreqRisp(samplingFreq);
            }
            catch (Exception E)
            {
                MessageBox.Show(E.Message);
                // An unstable or failing calculation shows the message and falls back to DISABLED.
                // Inside the IsActive setter freezeReqSend is true, so this assignment does not
                // raise ReqSend there.
                FilterType = NewFilterModel.EFilterType.DISABLED;
                OnPropertyChanged("FilterType");
            }
        }

        private bool isFilterStable()
        {
            // Checks the second-order stability triangle |A2| < 1 and |A1| < 1 + A2. For example,
            // pass-through sections (A1 = A2 = 0) pass, while A2 = 1 fails.
            foreach (BiquadModel bqm in this.BiQuads)
                if (!(Math.Abs(bqm.A2) < 1 && Math.Abs(bqm.A1) < 1 + bqm.A2))
                    return false;
            return true;
        }

        private List<Complex[]> bqFreqRespList;

        public void CalcFreqRisp(double samplingFreq)
        {
            // When the equalizer is not drawable, this returns without rebuilding bqFreqRespList,
            // so the list from a previous call (or null) stays in place.
            if (!this.eqVm.Drawable)
                return;

            if (!this.isFilterStable())
                throw new Exception("unstable bwShape");

            this.bqFreqRespList = new List<Complex[]>();
            // Holds one response array per biquad, each indexed like AsseX; GetFrequencyResponse
            // multiplies them at a given index.
            foreach (BiquadModel bqm in this.BiQuads)
                this.bqFreqRespList.Add(bqm.ComputeFrequencyResponse(samplingFreq, this.assex));
        }

        public Complex GetFrequencyResponse(int j)
        {
            // Cascaded sections multiply, so the product starts at 1; with an empty list the
            // result is 1 (0 dB).
            Complex rep = new Complex(1.0, 0.0);

            foreach (Complex[] c in this.bqFreqRespList)
                rep *= c[j];

            return rep;
        }

        private void calcButterworthCoeff(double fc, double samplingFreq)
        {
            ButterworthFilterShapeModel shp = new ButterworthFilterShapeModel(this.BiQuads);
            shp.CalcCoeff(fc, samplingFreq, this.FilterType, this.FilterOrder);
        }

        private void calcLinkwitzRileyCoeff(double fc, double samplingFreq)
        {
            LinkwitzRileyFilterShapeModel shp = new LinkwitzRileyFilterShapeModel(this.BiQuads);
            shp.CalcCoeff(fc, samplingFreq, this.FilterType, this.FilterOrder);
        }

        private void UIDraw(SpectrumModel spectrum)
        {
            this.Points.Clear();

            for (int n = 0; n < this.assex.Length; n++)
            {
                Complex freqRisp = this.GetFrequencyResponse(n);

                double module = Complex.Abs(freqRisp);
                // Replaces an exact zero with 1e-20, so Log10 gives -400 dB instead of negative
                // infinity.
                if (module == 0)
                    module = 0.00000000000000000001;
                double gain = 20 * Math.Log10(module);

                var ptX = this.eqVm.GraphData.FreqToScreen(this.assex[n]);
                var ptY = this.eqVm.GraphData.GainToScreen(gain);

                this.Points.Add(new Point(ptX, ptY));
            }

            // The handle is placed while Gain and Freq writes are blocked, so anything that feeds
            // the handle position back into them during this step has no effect. The flag is then
            // left true, which enables those setters from here on.
            this.isGainFreqWritable = false;
            this.FilterHandleX = this.eqVm.GraphData.FreqToScreen(this.Freq);
            this.FilterHandleY = this.eqVm.GraphData.GainToScreen(this.Gain);
            this.isGainFreqWritable = true;
        }

        public void Draw(SpectrumModel spectrum)
        {
            // Points is a WPF PointCollection and the handle properties feed bindings, so the
            // drawing runs on the dispatcher thread; calls from other threads block in Invoke
            // until it is done.
            if (Application.Current.Dispatcher.CheckAccess())
            {
                this.UIDraw(spectrum);
                return;
            }
            Application.Current.Dispatcher.Invoke(new Action<SpectrumModel>(this.UIDraw), spectrum);
        }

        internal void calcDefault()
        {
            // The Gain assignment is dropped while isGainFreqWritable is false. The coefficients
            // are reset directly and are not recalculated here.
            this.Gain = 0;
            this.Bw = 1;

            setDefaultCoeff();
        }

        internal void CopyFrom(NewFilterModel src)
        {
            // IsActive is copied first; its setter can assign the default type and runs Calc
            // before the remaining values are copied. Every setter call below may also raise
            // ReqSend.
            this.IsActive = src.IsActive;
            this.Freq = src.Freq;
            this.Bw = src.Bw;
            this.Gain = src.Gain;
            this.FilterType = src.FilterType;
            this.FilterOrder = src.FilterOrder;
            this.FilterShape = src.FilterShape;
        }

        internal void RefreshModeRelatedStuff()
        {
            // These properties depend on the application-wide edit option, which this class does
            // not observe, so a mode change must be pushed to the view through this call.
            this.OnPropertyChanged("IsFilterEditable");
            this.OnPropertyChanged("IsInterfaceEditable");
            this.OnPropertyChanged("IsEnabled");
            this.OnPropertyChanged("GainEnabled");
            this.OnPropertyChanged("BwEnabled");
        }

        /* BUFFER OPERATIONS ******************************************************************/

        public void ToBuffer(byte[] data, ref int index)
        {
            // Writes 20 bytes per biquad (B0, B1, B2, A1, A2 as 4-byte floats in the machine's
            // byte order; A0 is not written) and advances index past them. For example, two
            // sections need 40 bytes free starting at index.
            byte[] array;
            foreach (BiquadModel bqm in this.BiQuads)
            {
                array = BitConverter.GetBytes(bqm.B0);
                data[index++] = array[0];
                data[index++] = array[1];
                data[index++] = array[2];
                data[index++] = array[3];

                array = BitConverter.GetBytes(bqm.B1);
                data[index++] = array[0];
                data[index++] = array[1];
                data[index++] = array[2];
                data[index++] = array[3];

                array = BitConverter.GetBytes(bqm.B2);
                data[index++] = array[0];
                data[index++] = array[1];
                data[index++] = array[2];
                data[index++] = array[3];

                array = BitConverter.GetBytes(bqm.A1);
                data[index++] = array[0];
                data[index++] = array[1];
                data[index++] = array[2];
                data[index++] = array[3];

                array = BitConverter.GetBytes(bqm.A2);
                data[index++] = array[0];
                data[index++] = array[1];
                data[index++] = array[2];
                data[index++] = array[3];
            }
        }

        #endregion

        internal void FirePairProperties()
        {
            this.OnPropertyChanged("IsActive");
            this.OnPropertyChanged("FilterType");
            this.OnPropertyChanged("FilterOrder");
            this.OnPropertyChanged("FilterShape");
            this.OnPropertyChanged("Gain");
            this.OnPropertyChanged("Bw");
            this.OnPropertyChanged("Freq");
        }

        /// <summary>
        /// Does the same as the Freq setter but never raises ReqSend, and it is likewise ignored
        /// while isGainFreqWritable is false.
        /// </summary>
        internal void SetFreq(int freq)
        {
            if (!isGainFreqWritable)
                return;
            freq = this.validateFreq(freq);
            if (freq != mdl.Freq)
            {
                mdl.Freq = freq;
                this.eqVm.AsseXUpdate();
                OnPropertyChanged("Freq");
            }
        }

        internal void SetGain(double gain)
        {
            if (!isGainFreqWritable) return;
            gain = this.validateGain(gain);

            // Unlike the Gain setter, this notifies only when the stored value changes, and it
            // never raises ReqSend.
            if (gain != mdl.Gain)
            {
                mdl.Gain = gain;
                OnPropertyChanged("Gain");
            }
        }
    }
}
