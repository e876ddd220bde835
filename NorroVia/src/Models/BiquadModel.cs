/*
 * Holds the coefficients of one second-order IIR section and computes its complex frequency
 * response. CalcFreqRisp checks stability first. Then, when the owning filter view model's EVM is
 * drawable and the view model supplies a frequency axis, it evaluates ComputeFrequencyResponse
 * over that axis and caches the result for FrequencyResponse.
 */
namespace NorroVia.Models
{
    using System;
    using System.Numerics;
    using NorroVia.Utils;
    using NorroVia.ViewModels;

    public class BiquadModel
    {
        private Complex[] frequencyResponse;

        public FilterViewModel FVM { get; set; }

        public Single B0 { get; set; }

        public Single B1 { get; set; }

        public Single B2 { get; set; }

        public Single A0 { get; set; }

        public Single A1 { get; set; }

        public Single A2 { get; set; }

        /// <summary>
        /// Starts as a pass-through section: B0 = A0 = 1 with all other coefficients 0 gives H(z) =
        /// 1 at every frequency.
        /// </summary>
        public BiquadModel(FilterViewModel vm = null)
        {
            FVM = vm;
            this.A0 = 1;
            this.A1 = 0;
            this.A2 = 0;
            this.B0 = 1;
            this.B1 = 0;
            this.B2 = 0;			
        }

        /// <summary>
        /// Checks the stability triangle for the denominator 1 + A1 z^-1 + A2 z^-2, which needs
        /// |A2| &lt; 1 and |A1| &lt; 1 + A2. For example, A1 = -1.5 with A2 = 0.6 passes because
        /// 1.5 &lt; 1.6, while A2 = 1 fails.
        /// </summary>
        private Boolean IsFilterStable()
        {
            if ((Math.Abs(this.A2) < 1.0) && Math.Abs(this.A1) < (1.0 + this.A2))
            {
                return true;
            }
            return false;
        }

        public Complex[] FrequencyResponse
        {
            get { return frequencyResponse; }
        }

        private Double[] assex
        {
            get
            {
                if (FVM == null)
                    return null;
                return FVM.AsseX;
            }
        }

        /// <summary>
        /// For each frequency f in assex, z^-1 = e^(-j 2 pi f / fs) and H = (B0 + B1 z^-1 + B2
        /// z^-2) / (1 + A1 z^-1 + A2 z^-2). A0 is not read, so the coefficients are taken as
        /// normalized to A0 = 1. At f = 0, z^-1 = 1 and H = (B0+B1+B2)/(1+A1+A2).
        /// </summary>
        public Complex[] ComputeFrequencyResponse(Double samplingFreq, Double[] assex)
        {
            // 2*PI/sampling_freq, pre-compute sequare
            Complex[] complex2M1 = new Complex[assex.Length];
            Double sq = 2 * Math.PI / samplingFreq;

            Complex M1 = new Complex(1,0);

            for (int i = 0; i < complex2M1.Length; i++)
            {
                Double arg = sq * assex[i];

                Complex Omega1 = new Complex(Math.Cos(arg), Math.Sin(arg));

                Complex complexM1 = new Complex(0,0);
                // Dividing 1 by e^(j arg) gives e^(-j arg), which is the unit delay z^-1 at this
                // frequency.
                complexM1 = M1 / Omega1;

                /*	Numberator of the H(Z) function coeffieicent	Numberator -> z	*/
                Complex tempNumeratorCoeff = new Complex(0,0);
                tempNumeratorCoeff = (double)B0 + (double)B1 * complexM1 + (double)B2 * complexM1 * complexM1;

                /*	Denominator of H(Z)-ZPT	*/
                Complex tempDenominatorCoeff = new Complex(0, 0);
                tempDenominatorCoeff = M1 + (double)this.A1 * complexM1 + (double)this.A2 * complexM1 * complexM1;

                complex2M1[i] = tempNumeratorCoeff / tempDenominatorCoeff;
            }
            return complex2M1;
        }

        /// <summary>
        /// FVM must be set, because FVM.EVM is dereferenced. An unstable filter throws even when
        /// nothing would be drawn. When the view is not drawable or there is no axis, the cached
        /// response keeps its previous value.
        /// </summary>
        public void CalcFreqRisp(Double samplingFreq)
        {
            if (!this.IsFilterStable())
            {
                throw new Exception("unstable filter");
            }
            if (!FVM.EVM.drawable)
            {
                return;
            }
            
            if(assex == null)
                return;
            
            frequencyResponse = this.ComputeFrequencyResponse(samplingFreq, assex);
        }
    }
}
