using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Numerics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using NorroVia.Interfaces;
using NorroVia.Models;
using NorroVia.Utils;

namespace NorroVia.ViewModels
{
    /// <summary>
    /// The user equalizer of a synoptic object (or of a group, GroupViewModel): its filters as
    /// FilterViewModels, the summed curve, and the equalizer's gain, delay and phase. Changes are
    /// announced to SOVM (ScreenEqualizerChanged) and sent through SOVM and GenEq.
    /// </summary>
    public class EqualizerViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Number of log-spaced points of the frequency axis; the filters' own frequencies are
        /// added to them, so each peak is drawn where it is.
        /// </summary>
        private const int AXIS_POINTS = 200;

        protected EqualizerModel mdl;
        protected ObservableCollection<FilterViewModel> filters;
        protected SpectrumGraphData spectrumGraphData;
        /// <summary>
        /// Cleared for the copies that only compute what is sent: nothing is drawn.
        /// </summary>
        public bool drawable;
        /// <summary>
        /// Set while several settings are copied, so that they are sent once at the end.
        /// </summary>
        protected bool disableSend;

        private bool enableNotify;
        private bool flag_lp_hp;
        private int freqMin = 20;
        private int freqMax = 20000;
        private double[] asseX;
        private PointCollection points = new PointCollection();
        private PointCollection pointsPhase = new PointCollection();
        private bool changed;
        private uint unlimitedDelay;

        #endregion

        #region Constructors

        public EqualizerViewModel()
        {
            filters = new ObservableCollection<FilterViewModel>();
        }

        /// <summary>
        /// _nf filters of _mdl within _freqMin.._freqMax. With _flag_lp_hp the first and the last
        /// filter are the high and low pass slots, each with an aux neighbour that gives up its
        /// section when they need two. enableNotify announces Changed to the listeners.
        /// </summary>
        public EqualizerViewModel(EqualizerModel _mdl, bool _drawable = true, int _nf = 8, int _freqMin = 20, int _freqMax = 20000, bool _flag_lp_hp = true, bool enableNotify = false)
        {
            mdl = _mdl;
            drawable = _drawable;
            freqMin = _freqMin;
            freqMax = _freqMax;
            flag_lp_hp = _flag_lp_hp;
            this.enableNotify = enableNotify;
            spectrumGraphData = new SpectrumGraphData(new SpectrumModel(), new Thickness(30, 10, 40, 25));
            filters = new ObservableCollection<FilterViewModel>();
            for (int i = 0; i < _nf; i++)
            {
                FilterModel fm = mdl.Filters[i];
                fm.FreqMin = _freqMin;
                fm.FreqMax = _freqMax;
                FilterViewModel f = new FilterViewModel(fm, this, i);
                f.PropertyChanged += EqualizerViewModel_PropertyChanged;
                filters.Add(f);
            }
            AsseXUpdate();
        }

        #endregion

        #region Properties

        public EqualizerModel Model { get { return mdl; } }

        public SynopticObjectViewModel SOVM { get; set; }

        /// <summary>
        /// A second target of the sends (e.g. a channel delay), sent the filter header.
        /// </summary>
        public IEqualizer GenEq { get; set; }

        public bool Changed
        {
            get { return changed; }
            set
            {
                changed = value;
                if (enableNotify)
                    OnPropertyChanged("Changed");
            }
        }

        public ObservableCollection<FilterViewModel> Filters { get { return filters; } }

        public SpectrumGraphData GraphData { get { return spectrumGraphData; } }

        /// <summary>
        /// The summed curve (gain) and its phase, in screen coordinates.
        /// </summary>
        public PointCollection Points { get { return points; } }

        public PointCollection PointsPhase { get { return pointsPhase; } }

        /// <summary>
        /// The frequencies (Hz, ascending) at which the curves are computed.
        /// </summary>
        public double[] AsseX { get { return asseX; } }

        public virtual bool IsGainDelayManagementEnabled { get { return true; } }

        public virtual bool IsStoreManagementEnabled { get { return true; } }

        /// <summary>
        /// Delay in 96 kHz samples.
        /// </summary>
        public uint Delay
        {
            get { return mdl.Delay; }
            set
            {
                if (value != mdl.Delay)
                {
                    mdl.Delay = value;
                    OnPropertyChanged("Delay");
                    modified((Application.Current as App).Option.EqDelayLive);
                }
            }
        }

        /// <summary>
        /// The delay the functions add up to, not limited to MAX_DELAY_SAMPLES as Delay is.
        /// </summary>
        public uint UnlimitedDelay
        {
            get { return unlimitedDelay; }
            set { unlimitedDelay = value; }
        }

        /// <summary>
        /// Gain in dB.
        /// </summary>
        public float Gain
        {
            get { return mdl.Gain; }
            set
            {
                if (value != mdl.Gain)
                {
                    mdl.Gain = value;
                    OnPropertyChanged("Gain");
                    modified((Application.Current as App).Option.EqGainLive);
                }
            }
        }

        public bool InvertedPhase
        {
            get { return mdl.InvertedPhase; }
            set
            {
                if (value != mdl.InvertedPhase)
                {
                    mdl.InvertedPhase = value;
                    OnPropertyChanged("InvertedPhase");
                    modified((Application.Current as App).Option.EqFilterLive);
                }
            }
        }

        /// <summary>
        /// Sent at once; a NO confirmation puts the old value back.
        /// </summary>
        public virtual bool Disabled
        {
            get { return mdl.Disabled; }
            set
            {
                if (value != mdl.Disabled)
                {
                    bool prevDisabled = mdl.Disabled;
                    mdl.Disabled = value;
                    OnPropertyChanged("Disabled");
                    if (SOVM != null)
                    {
                        SOVM.ScreenEqualizerChanged(false);
                        SynopticObjectViewModel.EConfirm confirm = SynopticObjectViewModel.EConfirm.UNK;
                        SOVM.SendEq(false, ref confirm);
                        if (confirm == SynopticObjectViewModel.EConfirm.NO)
                        {
                            mdl.Disabled = prevDisabled;
                            SOVM.ScreenEqualizerChanged(false);
                            OnPropertyChanged("Disabled");
                        }
                    }
                    Changed = (mdl.Disabled != prevDisabled);
                }
            }
        }

        #endregion

        #region Sending

        /// <summary>
        /// A setting of the equalizer changed: the object recomputes what it has to send, and with
        /// live sending on (and no copy in progress) it is sent.
        /// </summary>
        private void modified(bool live)
        {
            Changed = true;
            if (SOVM != null)
                SOVM.ScreenEqualizerChanged(false);
            if (live && !disableSend)
                send();
        }

        private void send()
        {
            SynopticObjectViewModel.EConfirm confirm = SynopticObjectViewModel.EConfirm.UNK;
            if (SOVM != null)
                SOVM.SendEq(false, ref confirm);
            if (GenEq != null)
                GenEq.SendEq(ref confirm, CreateFilterHeader());
        }

        public virtual void EqSend()
        {
            if (SOVM != null)
                SOVM.ScreenEqualizerChanged(false);
            send();
        }

        public virtual void EqStore()
        {
            if (SOVM != null)
                SOVM.SaveEq(false);
        }

        protected virtual void EqCheck()
        {
            if (SOVM != null)
                SOVM.CheckEq();
        }

        /// <summary>
        /// The descriptors of the filters (FilterModel.ToBufferDescr, 5 bytes each), written as
        /// off while the equalizer is disabled.
        /// </summary>
        public List<byte> CreateFilterHeader()
        {
            byte[] data = new byte[filters.Count * 5];
            int index = 0;
            foreach (FilterViewModel f in filters)
            {
                bool active = f.Model.IsActive;
                if (mdl.Disabled)
                    f.Model.IsActive = false;
                f.Model.ToBufferDescr(data, ref index);
                f.Model.IsActive = active;
            }
            return new List<byte>(data);
        }

        #endregion

        #region Filters

        /// <summary>
        /// A filter changed: its curve and the sum are redrawn (all of them when the frequency
        /// axis moved with Freq), the object recomputes what it has to send, and a send request
        /// is sent at once when EqFilterLive is on.
        /// </summary>
        protected virtual void EqualizerViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            FilterViewModel f = sender as FilterViewModel;
            if (f == null)
                return;
            switch (e.PropertyName)
            {
                case "FilterType":
                case "FilterOrder":
                    CheckEnabledFilterNum();
                    goto case "IsActive";
                case "IsActive":
                case "Gain":
                case "Bw":
                    f.Calc();
                    if (drawable)
                    {
                        f.Draw(spectrumGraphData.Spectrum);
                        DrawResult();
                    }
                    break;
                case "Freq":
                    if (drawable)
                        DrawAll();
                    else
                        f.Calc();
                    break;
                case "ReqSend":
                    if (f.ReqSend)
                    {
                        f.ReqSend = false;
                        if (!disableSend && (Application.Current as App).Option.EqFilterLive)
                            send();
                    }
                    return;
                default:
                    return;
            }
            Changed = true;
            UpdateCurrentFilter(f);
            if (SOVM != null)
                SOVM.ScreenEqualizerChanged(false);
        }

        /// <summary>
        /// The high pass (first slot) and the low pass (last slot) may need two sections; their
        /// neighbour then becomes an aux filter and gives up its own, so the device still gets
        /// one section per slot.
        /// </summary>
        public void CheckEnabledFilterNum()
        {
            if (!flag_lp_hp)
                return;
            checkAux(0, 1);
            checkAux(filters.Count - 1, filters.Count - 2);
        }

        private void checkAux(int main, int aux)
        {
            FilterModel m = filters[main].Model;
            filters[aux].SetAux(m.IsActive && FilterModel.NeededBiQuad(m.FilterType, (int)m.FilterOrder + 1) > 1);
        }

        public void UpdateCurrentFilter(FilterViewModel f)
        {
            foreach (FilterViewModel x in filters)
                x.IsCurrent = (x == f);
        }

        /// <summary>
        /// Designs every filter at the drawing rate.
        /// </summary>
        public void RecalcAllFilters()
        {
            foreach (FilterViewModel f in filters)
                f.Calc();
        }

        /// <summary>
        /// Designs every filter at the device's sampling frequency, for the send.
        /// </summary>
        public void RecalcAllFilterCoef(double samplingFreq)
        {
            foreach (FilterViewModel f in filters)
                f.Model.BiQuad = FilterViewModel.Design(f.Model, samplingFreq);
        }

        /// <summary>
        /// Rebuilds the frequency axis: AXIS_POINTS log-spaced points from the lowest to the highest
        /// frequency, and the frequency of each filter.
        /// </summary>
        public void AsseXUpdate()
        {
            List<double> x = new List<double>(AXIS_POINTS + filters.Count);
            double step = Math.Log10((double)freqMax / freqMin) / (AXIS_POINTS - 1);
            for (int i = 0; i < AXIS_POINTS; i++)
                x.Add(freqMin * Math.Pow(10, i * step));
            foreach (FilterViewModel f in filters)
                x.Add(f.Freq);
            x.Sort();
            asseX = x.ToArray();
        }

        /// <summary>
        /// After the model was read from the device: a filter is on when its type is not
        /// DISABLED (an off filter is sent as type 0); the bindings are read again and the
        /// curves redrawn.
        /// </summary>
        public void UpdateFiltersIsActive()
        {
            foreach (FilterViewModel f in filters)
            {
                f.Model.IsActive = f.Model.FilterType != FilterModel.EFilterType.DISABLED;
                f.Refresh();
            }
            CheckEnabledFilterNum();
            DrawAll();
        }

        /// <summary>
        /// Detaches the filters when the equalizer is dropped.
        /// </summary>
        public void CleanFilters()
        {
            foreach (FilterViewModel f in filters)
                f.PropertyChanged -= EqualizerViewModel_PropertyChanged;
            filters.Clear();
        }

        /// <summary>
        /// The operating mode decides whether the filters can be edited.
        /// </summary>
        public void RefreshModeRelatedStuff()
        {
            foreach (FilterViewModel f in filters)
                f.Refresh();
        }

        /// <summary>
        /// Every filter with a gain back to 0 dB and a bandwidth of one octave, then one send.
        /// </summary>
        public void Flatten()
        {
            disableSend = true;
            foreach (FilterViewModel f in filters)
            {
                if (f.IsActive)
                {
                    f.DisableSend = true;
                    f.FilterType = f.Model.FilterTypeDefault;
                    f.Gain = 0;
                    f.Bw = 1;
                    f.DisableSend = false;
                }
            }
            disableSend = false;
            EqSend();
        }

        /// <summary>
        /// Takes every setting of m as edits, then sends once.
        /// </summary>
        public virtual void CopyFrom(EqualizerModel m)
        {
            disableSend = true;
            foreach (FilterViewModel f in filters)
            {
                f.DisableSend = true;
                f.CopyFrom(m.Filters[f.Index]);
                f.DisableSend = false;
            }
            Gain = m.Gain;
            Delay = m.Delay;
            InvertedPhase = m.InvertedPhase;
            mdl.Disabled = m.Disabled;
            OnPropertyChanged("Disabled");
            disableSend = false;
            EqSend();
        }

        public void PasteExec(EqualizerViewModel src)
        {
            CopyFrom(src.Model);
        }

        /// <summary>
        /// Takes the equalizer found on the device, without sending it back.
        /// </summary>
        public virtual void MatchFrom(EqualizerModel _arg)
        {
            for (int i = 0; i < filters.Count; i++)
                filters[i].MatchFrom(_arg.Filters[i]);
            mdl.Gain = _arg.Gain;
            mdl.Delay = _arg.Delay;
            mdl.InvertedPhase = _arg.InvertedPhase;
            mdl.Disabled = _arg.Disabled;
            OnPropertyChanged("Gain");
            OnPropertyChanged("Delay");
            OnPropertyChanged("InvertedPhase");
            OnPropertyChanged("Disabled");
            DrawAll();
        }

        #endregion

        #region Functions (delay, gain, phase added by the functions applied to the object)

        public void AddDelay(uint samples)
        {
            unlimitedDelay += samples;
            mdl.Delay = Math.Min(mdl.Delay + samples, EqualizerModel.MAX_DELAY_SAMPLES);
            OnPropertyChanged("Delay");
        }

        public void AddGain(float gain)
        {
            mdl.Gain += gain;
            OnPropertyChanged("Gain");
        }

        /// <summary>
        /// An inverting function turns the phase over.
        /// </summary>
        public void ModifyInvertPhase(bool inverted)
        {
            mdl.InvertedPhase ^= inverted;
            OnPropertyChanged("InvertedPhase");
        }

        #endregion

        #region Drawing

        /// <summary>
        /// The cascaded response of the sections of filters at the frequencies of assex: the
        /// product of the sections' responses (BiquadModel.ComputeFrequencyResponse).
        /// </summary>
        public static Complex[] SumResponse(IEnumerable<FilterModel> filters, double samplingFreq, double[] assex)
        {
            Complex[] sum = new Complex[assex.Length];
            for (int j = 0; j < sum.Length; j++)
                sum[j] = Complex.One;
            foreach (FilterModel f in filters)
            {
                if (f.BiQuad == null)
                    continue;
                foreach (BiquadModel bq in f.BiQuad)
                {
                    Complex[] r = bq.ComputeFrequencyResponse(samplingFreq, assex);
                    for (int j = 0; j < sum.Length; j++)
                        sum[j] *= r[j];
                }
            }
            return sum;
        }

        /// <summary>
        /// Gain in dB; a zero is drawn at -400 dB.
        /// </summary>
        internal static double ToDecibel(Complex c)
        {
            return 20 * Math.Log10(Math.Max(Complex.Abs(c), 1e-20));
        }

        public void UpdateGraphParameters(double graphHeight, double graphWidth)
        {
            spectrumGraphData.UpdateParameters(graphHeight, graphWidth);
        }

        /// <summary>
        /// Redraws the summed curve and its phase (on the dispatcher thread, which owns Points).
        /// </summary>
        public void DrawResult()
        {
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.Invoke(new Action(DrawResult));
                return;
            }
            List<FilterModel> models = new List<FilterModel>();
            foreach (FilterViewModel f in filters)
                models.Add(f.Model);
            Complex[] sum = SumResponse(models, FilterViewModel.DRAW_FS, asseX);
            points.Clear();
            pointsPhase.Clear();
            for (int j = 0; j < asseX.Length; j++)
            {
                double x = spectrumGraphData.FreqToScreen(asseX[j]);
                points.Add(new Point(x, spectrumGraphData.GainToScreen(ToDecibel(sum[j]))));
                pointsPhase.Add(new Point(x, spectrumGraphData.PhaseToScreen(sum[j].Phase * 180 / Math.PI)));
            }
        }

        /// <summary>
        /// Designs and redraws every filter and the sum.
        /// </summary>
        public void DrawAll()
        {
            if (!drawable)
                return;
            RecalcAllFilters();
            foreach (FilterViewModel f in filters)
                f.Draw(spectrumGraphData.Spectrum);
            DrawResult();
        }

        /// <summary>
        /// Draws under the graph the band of the object, or of every object of its group.
        /// </summary>
        public virtual void DrawFilterLayer(Canvas m_filter)
        {
            m_filter.Children.Clear();
            if (SOVM != null)
            {
                if (SOVM.Group == 0)
                {
                    addFilterLayer(m_filter, SOVM);
                }
                else if (SOVM.ContainerViewModel != null)
                {
                    foreach (SynopticObjectViewModel sovm in SOVM.ContainerViewModel.SynopticObjects)
                    {
                        if (sovm.Group == SOVM.Group)
                            addFilterLayer(m_filter, sovm);
                    }
                }
            }
        }

        public virtual void RemoveFilterLayer()
        {
            if (SOVM != null)
            {
                if (SOVM.Group == 0)
                {
                    removeFilterLayer(SOVM);
                }
                else if (SOVM.ContainerViewModel != null)
                {
                    foreach (SynopticObjectViewModel sovm in SOVM.ContainerViewModel.SynopticObjects)
                    {
                        if (sovm.Group == SOVM.Group)
                            removeFilterLayer(sovm);
                    }
                }
            }
        }

        /// <summary>
        /// An object with a band of its own (MinFreq above 0, e.g. a subwoofer's preset) gets the
        /// curve of that band, a high pass at MinFreq and a low pass at MaxFreq, drawn dashed; its
        /// changes are followed until the layer is removed.
        /// </summary>
        protected void addFilterLayer(Canvas canvas, SynopticObjectViewModel sovm)
        {
            if (sovm.MinFreq <= 0)
                return;
            sovm.PropertyChanged -= sovm_PropertyChanged;
            sovm.PropertyChanged += sovm_PropertyChanged;
            EqualizerModel band = new EqualizerModel(2, 8);
            band.Filters[0].FilterType = FilterModel.EFilterType.HIGH_PASS;
            band.Filters[0].FilterOrder = FilterModel.EFilterOrder.ORDER_2;
            band.Filters[0].Freq = sovm.MinFreq;
            band.Filters[0].IsActive = true;
            if (sovm.MaxFreq > 0)
            {
                band.Filters[1].FilterType = FilterModel.EFilterType.LOW_PASS;
                band.Filters[1].FilterOrder = FilterModel.EFilterOrder.ORDER_2;
                band.Filters[1].Freq = sovm.MaxFreq;
                band.Filters[1].IsActive = true;
            }
            EqualizerViewModel layer = new EqualizerViewModel(band, true, 2, freqMin, freqMax, false);
            layer.spectrumGraphData = spectrumGraphData;
            layer.DrawAll();
            Polyline result = new Polyline();
            result.Points = layer.Points;
            result.Stroke = Brushes.White;
            result.StrokeDashArray.Add(10);
            result.StrokeDashArray.Add(10);
            canvas.Children.Add(result);
        }

        protected void removeFilterLayer(SynopticObjectViewModel sovm)
        {
            sovm.PropertyChanged -= sovm_PropertyChanged;
        }

        /// <summary>
        /// A new preset redraws the layers; an object that left the group leaves them.
        /// </summary>
        protected virtual void sovm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Preset")
            {
                OnPropertyChanged("DrawFilterLayer");
            }
            if (e.PropertyName == "Group")
            {
                SynopticObjectViewModel sovm = sender as SynopticObjectViewModel;
                if (sovm != null && sovm.Group == 0)
                {
                    sovm.PropertyChanged -= sovm_PropertyChanged;
                    OnPropertyChanged("DrawFilterLayer");
                }
            }
        }

        #endregion
    }
}
