using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Numerics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using NorroVia.Commands;
using NorroVia.Interfaces;
using NorroVia.Models;
using NorroVia.Utils;
using NorroVia.ViewModels;

namespace DBModels.ViewModels
{
    /// <summary>
    /// Base of the AC26N equalizers (12-band PEQ, crossover): the filters of a model as
    /// NewFilterViewModels, their curves and their sum on the graph, and the send through GenEq
    /// when a filter asks for it. The subclass builds the filters and sends them.
    /// </summary>
    public abstract class Equalizer : AudioTool
    {
        /// <summary>
        /// The frequencies of the graph: log-spaced over the spectrum, to which AsseXUpdate adds
        /// the filters' own frequencies so that every peak is drawn.
        /// </summary>
        const int ASSEX_POINTS = 200;
        static readonly double[] gridAsseX = Enumerable.Range(0, ASSEX_POINTS)
            .Select(i => SpectrumModel.freqMin * Math.Pow(SpectrumModel.freqMax / SpectrumModel.freqMin, i / (ASSEX_POINTS - 1.0))).ToArray();

        protected SynopticObjectViewModel sovm;
        protected SpectrumGraphData spectrumGraphData = new SpectrumGraphData(new SpectrumModel(), new Thickness(10, 10, 30, 20));
        private ObservableCollection<NewFilterViewModel> filters = new ObservableCollection<NewFilterViewModel>();
        private PointCollection points = new PointCollection();
        private double[] asseX = gridAsseX;

        public SynopticObjectViewModel SOVM
        {
            get { return sovm; }
        }

        public IEqualizer GenEq { get; set; }

        public ObservableCollection<NewFilterViewModel> Filters
        {
            get { return filters; }
        }

        /// <summary>
        /// The sampling frequency of the filters.
        /// </summary>
        public double Freq { get; set; }

        public bool Changed { get; set; }

        /// <summary>
        /// Holds back the sends that filter changes ask for, e.g. while settings are copied in.
        /// </summary>
        public bool DisableSend { get; set; }

        /// <summary>
        /// Only a drawable equalizer computes curves; the copies built to send are not.
        /// </summary>
        public bool Drawable { get; set; }

        public SpectrumGraphData GraphData
        {
            get { return spectrumGraphData; }
        }

        /// <summary>
        /// The sum of all filters on the graph.
        /// </summary>
        public PointCollection Points
        {
            get { return points; }
        }

        public double[] AsseX
        {
            get { return asseX; }
        }

        public void AsseXUpdate()
        {
            asseX = gridAsseX.Concat(filters.Select(f => (double)f.Freq)).Distinct().OrderBy(x => x).ToArray();
        }

        #region filters
        /// <summary>
        /// Builds the filters (initFilters), numbers them, gives them the graph's frequencies and
        /// draws them once, after which their frequency and gain take values.
        /// </summary>
        protected void modelAssign()
        {
            initFilters();
            AsseXUpdate();
            for (int i = 0; i < filters.Count; i++)
            {
                filters[i].Index = i;
                filters[i].SetAsseX(asseX);
                filters[i].PropertyChanged += flt_PropertyChanged;
            }
            if (Drawable)
            {
                RecalcAllFilters();
                DrawAllFilters();
            }
        }

        protected virtual void initFilters()
        {
            clearFilters();
        }

        protected void clearFilters()
        {
            foreach (NewFilterViewModel f in filters)
                f.PropertyChanged -= flt_PropertyChanged;
            filters.Clear();
        }

        public void UpdateCurrentFilter(NewFilterViewModel current)
        {
            foreach (NewFilterViewModel f in filters)
                f.IsCurrent = f == current;
        }

        public void RecalcAllFilters()
        {
            foreach (NewFilterViewModel f in filters)
                f.Calc();
        }

        /// <summary>
        /// The coefficients at the given sampling frequency, e.g. the device's before a send.
        /// </summary>
        public virtual void RecalcAllFilterCoef(double samplingFreq)
        {
            foreach (NewFilterViewModel f in filters)
                f.CalcCoef(samplingFreq);
        }

        public void DrawAllFilters()
        {
            if (!Drawable)
                return;
            foreach (NewFilterViewModel f in filters)
                f.Draw(spectrumGraphData.Spectrum);
            DrawResult();
        }

        /// <summary>
        /// The filters are in cascade: the sum is the product of their responses.
        /// </summary>
        public void DrawResult()
        {
            points.Clear();
            for (int n = 0; n < asseX.Length; n++)
            {
                Complex rep = Complex.One;
                foreach (NewFilterViewModel f in filters)
                    rep *= f.GetFrequencyResponse(n);
                double module = Math.Max(Complex.Abs(rep), 1e-20);
                points.Add(new Point(spectrumGraphData.FreqToScreen(asseX[n]), spectrumGraphData.GainToScreen(20 * Math.Log10(module))));
            }
        }

        /// <summary>
        /// A filter that asks for a send is sent unless sends are held back; a frequency change
        /// moves the graph's frequencies, so every curve is computed again, else only the
        /// changed filter's.
        /// </summary>
        protected virtual void flt_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            NewFilterViewModel flt = sender as NewFilterViewModel;
            if (flt == null)
                return;
            switch (e.PropertyName)
            {
                case "ReqSend":
                    if (flt.ReqSend)
                    {
                        flt.ReqSend = false;
                        Changed = true;
                        if (!DisableSend)
                            eqSend();
                    }
                    break;
                case "Freq":
                    RecalcAllFilters();
                    DrawAllFilters();
                    break;
                case "Gain":
                case "Bw":
                case "FilterType":
                case "FilterOrder":
                case "FilterShape":
                case "IsActive":
                    flt.Calc();
                    if (Drawable)
                    {
                        flt.Draw(spectrumGraphData.Spectrum);
                        DrawResult();
                    }
                    break;
            }
        }
        #endregion

        #region send
        protected abstract void eqSend();

        protected void eqSend(ref SynopticObjectViewModel.EConfirm safe)
        {
            if (GenEq != null)
                sendGenEq(ref safe);
        }

        protected virtual void sendGenEq(ref SynopticObjectViewModel.EConfirm safe)
        {
            GenEq.SendEq(ref safe);
        }
        #endregion

        #region commands
        public abstract void EqGet();
        public abstract void EqClose();
        public abstract void EqCheck();
        public abstract void EqFlatten();
        public abstract void EqLoad();
        public abstract void EqSave();

        private DelegateCommand eqLoadCommand, eqSaveCommand, eqFlattenCommand, eqSendCommand, eqCloseCommand;

        public ICommand EqLoadCommand
        {
            get { return eqLoadCommand ?? (eqLoadCommand = new DelegateCommand(EqLoad)); }
        }

        public ICommand EqSaveCommand
        {
            get { return eqSaveCommand ?? (eqSaveCommand = new DelegateCommand(EqSave)); }
        }

        public ICommand EqFlattenCommand
        {
            get { return eqFlattenCommand ?? (eqFlattenCommand = new DelegateCommand(EqFlatten)); }
        }

        public ICommand EqSendCommand
        {
            get { return eqSendCommand ?? (eqSendCommand = new DelegateCommand(eqSend)); }
        }

        public ICommand EqCloseCommand
        {
            get { return eqCloseCommand ?? (eqCloseCommand = new DelegateCommand(EqClose)); }
        }
        #endregion
    }
}
