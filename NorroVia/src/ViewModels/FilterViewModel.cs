using System;
using System.Numerics;
using System.Windows;
using System.Windows.Media;
using NorroVia.Models;
using NorroVia.Utils;

namespace NorroVia.ViewModels
{
    /// <summary>
    /// One filter of an equalizer (EVM). Its sections are designed by DSP2 into Model.BiQuad; a
    /// change of a setting raises its name, which the equalizer handles (calculation, drawing,
    /// sending), and then ReqSend unless DisableSend is set.
    /// </summary>
    public class FilterViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// The curves are drawn with the coefficients designed at this rate, whatever the device's.
        /// </summary>
        public const double DRAW_FS = 96000;

        private FilterModel mdl;
        private EqualizerViewModel evm;
        private int index;
        private PointCollection points = new PointCollection();
        private double filterHandleX;
        private double filterHandleY;
        private bool reqSend;
        private bool isCurrent;
        private bool isVisible;
        /// <summary>
        /// Set while Draw moves the handle, so that the handle's echo (SetFreqGain) is ignored.
        /// </summary>
        private bool handleUpdate;

        #endregion

        public FilterViewModel(FilterModel mdl, EqualizerViewModel evm, int index)
        {
            this.mdl = mdl;
            this.evm = evm;
            this.index = index;
            isVisible = mdl.IsActive;
        }

        #region Properties

        public FilterModel Model { get { return mdl; } }

        public EqualizerViewModel EVM { get { return evm; } }

        /// <summary>
        /// Position of the filter in EVM.Filters and in the model's filter list.
        /// </summary>
        public int Index { get { return index; } }

        public double[] AsseX { get { return evm.AsseX; } }

        public PointCollection Points { get { return points; } }

        public bool DisableSend { get; set; }

        public bool ReqSend
        {
            get { return reqSend; }
            set
            {
                if (value != reqSend)
                {
                    reqSend = value;
                    OnPropertyChanged("ReqSend");
                }
            }
        }

        public bool IsInterfaceEnabled
        {
            get { return (Application.Current as App).Option.IsFilterEditable; }
        }

        public bool IsCurrent
        {
            get { return isCurrent; }
            set
            {
                if (value != isCurrent)
                {
                    isCurrent = value;
                    OnPropertyChanged("IsCurrent");
                }
            }
        }

        public bool IsVisible
        {
            get { return isVisible; }
            set
            {
                if (value != isVisible)
                {
                    isVisible = value;
                    OnPropertyChanged("IsVisible");
                }
            }
        }

        public FilterModel.EFilterType FilterType
        {
            get { return mdl.FilterType; }
            set
            {
                if (value != mdl.FilterType)
                {
                    mdl.FilterType = value;
                    OnPropertyChanged("FilterType");
                    requestSend();
                }
            }
        }

        public FilterModel.EFilterOrder FilterOrder
        {
            get { return mdl.FilterOrder; }
            set
            {
                if (value != mdl.FilterOrder)
                {
                    mdl.FilterOrder = value;
                    OnPropertyChanged("FilterOrder");
                    requestSend();
                }
            }
        }

        /// <summary>
        /// An aux filter lends its section to its neighbour and stays off. Switching on a filter of
        /// type DISABLED gives it its default type.
        /// </summary>
        public bool IsActive
        {
            get { return mdl.IsActive; }
            set
            {
                if (mdl.IsAuxFilter)
                    value = false;
                if (value != mdl.IsActive)
                {
                    if (value && mdl.FilterType == FilterModel.EFilterType.DISABLED)
                    {
                        mdl.FilterType = mdl.FilterTypeDefault;
                        OnPropertyChanged("FilterType");
                    }
                    mdl.IsActive = value;
                    IsVisible = value;
                    OnPropertyChanged("IsActive");
                    requestSend();
                }
            }
        }

        public double Gain
        {
            get { return mdl.Gain; }
            set
            {
                double g = FilterModel.ValidateGain(value);
                if (g != mdl.Gain)
                {
                    mdl.Gain = g;
                    FireGain();
                    requestSend();
                }
            }
        }

        /// <summary>
        /// Bandwidth in octaves.
        /// </summary>
        public double Bw
        {
            get { return mdl.Bw; }
            set
            {
                double bw = FilterModel.BwValidate(value);
                if (bw != mdl.Bw)
                {
                    mdl.Bw = bw;
                    FireBw();
                    requestSend();
                }
            }
        }

        public int Freq
        {
            get { return mdl.Freq; }
            set
            {
                int f = mdl.ValidateFreq(value);
                if (f != mdl.Freq)
                {
                    mdl.Freq = f;
                    FireFreq();
                    requestSend();
                }
            }
        }

        public int FreqMin { get { return mdl.FreqMin; } }

        public int FreqMax { get { return mdl.FreqMax; } }

        /// <summary>
        /// Screen position of the handle, set by Draw.
        /// </summary>
        public double FilterHandleX
        {
            get { return filterHandleX; }
            private set
            {
                if (value != filterHandleX)
                {
                    filterHandleX = value;
                    OnPropertyChanged("FilterHandleX");
                }
            }
        }

        public double FilterHandleY
        {
            get { return filterHandleY; }
            private set
            {
                if (value != filterHandleY)
                {
                    filterHandleY = value;
                    OnPropertyChanged("FilterHandleY");
                }
            }
        }

        /// <summary>
        /// Bw scaled to 0..1 over MINBW..MAXBW: the width of the handle.
        /// </summary>
        public double BwNormalized
        {
            get { return (mdl.Bw - FilterModel.MINBW) / (FilterModel.MAXBW - FilterModel.MINBW); }
        }

        public double QNormalized
        {
            get { return (mdl.Q - FilterModel.MINQ) / (FilterModel.MAXQ - FilterModel.MINQ); }
        }

        #endregion

        #region Methods

        private void requestSend()
        {
            if (!DisableSend)
                ReqSend = true;
        }

        /// <summary>
        /// The Fire methods announce a value written straight into Model (the knobs of FilterView);
        /// they request no send, the end of the knob's turn does.
        /// </summary>
        public void FireGain()
        {
            OnPropertyChanged("Gain");
        }

        public void FireBw()
        {
            OnPropertyChanged("Bw");
        }

        /// <summary>
        /// The frequency axis holds the filters' frequencies, so it is rebuilt first.
        /// </summary>
        public void FireFreq()
        {
            evm.AsseXUpdate();
            OnPropertyChanged("Freq");
        }

        /// <summary>
        /// Moves the filter to where its handle was dragged; the drop requests the send.
        /// </summary>
        public void SetFreqGain(int freq, double gain)
        {
            if (handleUpdate)
                return;
            freq = mdl.ValidateFreq(freq);
            if (freq != mdl.Freq)
            {
                mdl.Freq = freq;
                FireFreq();
            }
            gain = FilterModel.ValidateGain(gain);
            if (gain != mdl.Gain)
            {
                mdl.Gain = gain;
                FireGain();
            }
        }

        /// <summary>
        /// Sets Bw from the width of the handle (the inverse of BwNormalized); the drop requests the send.
        /// </summary>
        public void SetBwNormalized(double p)
        {
            double bw = FilterModel.BwValidate(p * (FilterModel.MAXBW - FilterModel.MINBW) + FilterModel.MINBW);
            if (bw != mdl.Bw)
            {
                mdl.Bw = bw;
                FireBw();
            }
        }

        /// <summary>
        /// Designs the sections at the drawing rate. A design that fails switches the filter off,
        /// as its type cannot be computed.
        /// </summary>
        public void Calc()
        {
            try
            {
                mdl.BiQuad = Design(mdl, DRAW_FS);
            }
            catch (Exception E)
            {
                MessageBox.Show(E.Message);
                FilterType = FilterModel.EFilterType.DISABLED;
                mdl.BiQuad = Design(mdl, DRAW_FS);
            }
        }

        /// <summary>
        /// Redraws the curve of this filter and its handle. Points and the bound handle must be
        /// changed on the dispatcher thread.
        /// </summary>
        public void Draw(SpectrumModel spectrum)
        {
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.Invoke(new Action<SpectrumModel>(Draw), spectrum);
                return;
            }
            SpectrumGraphData graph = evm.GraphData;
            double[] assex = AsseX;
            Complex[] response = EqualizerViewModel.SumResponse(new FilterModel[] { mdl }, DRAW_FS, assex);
            points.Clear();
            for (int n = 0; n < assex.Length; n++)
            {
                points.Add(new Point(graph.FreqToScreen(assex[n]), graph.GainToScreen(EqualizerViewModel.ToDecibel(response[n]))));
            }
            handleUpdate = true;
            FilterHandleX = graph.FreqToScreen(mdl.Freq);
            FilterHandleY = graph.GainToScreen(mdl.Gain);
            handleUpdate = false;
        }

        /// <summary>
        /// Takes the settings of m through the setters, so each change is handled as an edit.
        /// </summary>
        public void CopyFrom(FilterModel m)
        {
            FilterType = m.FilterType;
            FilterOrder = m.FilterOrder;
            IsActive = m.IsActive;
            Freq = m.Freq;
            Bw = m.Bw;
            Gain = m.Gain;
        }

        /// <summary>
        /// Takes the settings found on the device into the model, without any send.
        /// </summary>
        public void MatchFrom(FilterModel m)
        {
            mdl.CopyFrom(m);
            Refresh();
        }

        /// <summary>
        /// After the model was written directly: the visibility follows IsActive and every binding
        /// is read again (an empty name means all properties).
        /// </summary>
        internal void Refresh()
        {
            IsVisible = mdl.IsActive;
            OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// Marks this filter as the aux of its neighbour (whose order needs two sections): it is
        /// switched off and not written to the device.
        /// </summary>
        internal void SetAux(bool aux)
        {
            mdl.IsAuxFilter = aux;
            if (aux && mdl.IsActive)
            {
                mdl.IsActive = false;
                IsVisible = false;
                OnPropertyChanged("IsActive");
            }
        }

        /// <summary>
        /// The sections of m at the sampling frequency fs, as many as FilterModel.NeededBiQuad says
        /// for its type and order, and one pass-through section for a filter that is off, so that
        /// every filter slot is written. The designs come from DSP2: PEQ and shelving from their
        /// formulas, Butterworth, Bessel and elliptic high/low pass from IIR_design, Linkwitz-Riley
        /// as Butterworth sections of Q 0.5 (order 2) or two of Q 0.707 (order 4), band pass and
        /// all pass from their second-order formulas (bandwidth in octaves).
        /// </summary>
        public static BiquadModel[] Design(FilterModel m, double fs)
        {
            DSP2.DSP2class dsp = new DSP2.DSP2class();
            int order = (int)m.FilterOrder + 1;
            bool high = FilterModel.IsHighPass(m.FilterType);
            DSP2.FilterModel.EFilterType pass = high ? DSP2.FilterModel.EFilterType.HIGH_PASS : DSP2.FilterModel.EFilterType.LOW_PASS;
            double bwHz = m.Freq * (Math.Pow(2, 0.5 * m.Bw) - Math.Pow(2, -0.5 * m.Bw));
            double a1, a2, b0, b1, b2, k;
            double[,] sos = null;
            switch (m.IsActive ? m.FilterType : FilterModel.EFilterType.DISABLED)
            {
                case FilterModel.EFilterType.PEQ:
                    dsp.CalcPEQCoef(m.Freq, m.Bw, m.Gain, fs, out a1, out a2, out b0, out b1, out b2);
                    sos = new double[,] { { b0, b1, b2, 1, a1, a2 } };
                    break;
                case FilterModel.EFilterType.SHELVING_HIGH:
                case FilterModel.EFilterType.SHELVING_LOW:
                    dsp.CalcShelvCoef(m.Freq, m.Gain, m.FilterType == FilterModel.EFilterType.SHELVING_HIGH ? DSP2.FilterModel.EFilterType.SHELVING_HIGH : DSP2.FilterModel.EFilterType.SHELVING_LOW,
                        order, fs, out a1, out a2, out b0, out b1, out b2);
                    sos = new double[,] { { b0, b1, b2, 1, a1, a2 } };
                    break;
                case FilterModel.EFilterType.HIGH_PASS:
                case FilterModel.EFilterType.LOW_PASS:
                    if (!dsp.IIR_design(m.Freq, fs, pass, order, DSP2.FilterModel.FilterMethod.BUTTER, out sos, out k))
                        sos = null;
                    break;
                case FilterModel.EFilterType.BESSEL_HIGH:
                case FilterModel.EFilterType.BESSEL_LOW:
                    if (!dsp.IIR_design(m.Freq, fs, pass, order, DSP2.FilterModel.FilterMethod.BESSEL, out sos, out k))
                        sos = null;
                    break;
                case FilterModel.EFilterType.ELLYPTIC_HI:
                case FilterModel.EFilterType.ELLYPTIC_LOW:
                    if (!dsp.IIR_design(m.Freq, fs, pass, order, DSP2.FilterModel.FilterMethod.ELLIPTIC, out sos, out k))
                        sos = null;
                    break;
                case FilterModel.EFilterType.RILEY_LINK_HI:
                case FilterModel.EFilterType.RILEY_LINK_LOW:
                    dsp.Calc_IIR_Coeff(m.Freq, 1, order > 2 ? Math.Sqrt(0.5) : 0.5, pass, out a1, out a2, out b0, out b1, out b2, fs);
                    sos = order > 2 ? new double[,] { { b0, b1, b2, 1, a1, a2 }, { b0, b1, b2, 1, a1, a2 } } : new double[,] { { b0, b1, b2, 1, a1, a2 } };
                    break;
                case FilterModel.EFilterType.BAND_PASS:
                    dsp.Calc_IIR_Coeff(m.Freq, 1, m.Freq / bwHz, DSP2.FilterModel.EFilterType.BAND_PASS, out a1, out a2, out b0, out b1, out b2, fs);
                    sos = new double[,] { { b0, b1, b2, 1, a1, a2 } };
                    break;
                case FilterModel.EFilterType.ALL_PASS:
                    dsp.CalcPEQDCoef(m.Freq, bwHz, fs, out a1, out a2, out b0, out b1, out b2);
                    sos = new double[,] { { b0, b1, b2, 1, a1, a2 } };
                    break;
            }
            if (sos == null)
                return new BiquadModel[] { new BiquadModel() };
            BiquadModel[] bq = new BiquadModel[sos.GetLength(0)];
            for (int i = 0; i < bq.Length; i++)
            {
                bq[i] = new BiquadModel();
                bq[i].B0 = (float)sos[i, 0];
                bq[i].B1 = (float)sos[i, 1];
                bq[i].B2 = (float)sos[i, 2];
                bq[i].A1 = (float)sos[i, 4];
                bq[i].A2 = (float)sos[i, 5];
            }
            return bq;
        }

        #endregion
    }
}
