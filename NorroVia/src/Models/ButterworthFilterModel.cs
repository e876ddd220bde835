/*
 * Designs a fourth-order Butterworth low-pass or high-pass digital filter as two cascaded
 * second-order sections. CalcCoeff runs Design, which does three things: it gets analog sections
 * scaled to a prewarped cut off from Butterworth, maps them to the z domain with Bilinear, and
 * stores them in the two BiquadModel cells of SOS. CalcCoeff then reads the cells back out. Every
 * coefficient row is laid out as b0 b1 b2 a0 a1 a2, in ascending powers of s before the transform
 * and of z^-1 after it.
 */
using System;

namespace NorroVia.Models
{
    public class ButterworthFilterModel
    {
        /// <summary>
        /// Design writes one cell per row of the designed array, so this count must be at least the
        /// number of sections the chosen order produces.
        /// </summary>
        private const int numCells = 2;//SOS cells number

        //deisgned SOS
        private BiquadModel[] SOS;
        public ButterworthFilterModel() 
        {
            SOS = new BiquadModel[numCells];
            SOS[0] = new BiquadModel();
            SOS[1] = new BiquadModel();
        }
        /// <summary>
        /// Calculate DSP Coefficients for Butterworth Order=4 LOW/HIGH_PASS Filter
        /// </summary>
        /// <param name="fc">Cut Off Frequency</param>
        /// <param name="samplingFreq">Frequency Sampling</param>
        /// <param name="filterType">LOW/HIGH filter type</param>
        public void CalcCoeff
        (
            double fc, double samplingFreq,
            FilterModel.EFilterType filterType,
            out double az01, out double az02, out double bz00, out double bz01, out double bz02,
            out double az11, out double az12, out double bz10, out double bz11, out double bz12
        )
        {
            // The order is fixed at 4, so both cells are filled. A0 is not returned because
            // Bilinear normalises every section to a0 = 1. Each output section reads (b0 + b1 z^-1
            // + b2 z^-2) / (1 + a1 z^-1 + a2 z^-2), with the a terms not negated.
            Design(fc, filterType, 4, samplingFreq);
            //DSP Coefficients for Sos0
            az01 = SOS[0].A1;
            az02 = SOS[0].A2;
            bz00 = SOS[0].B0;
            bz01 = SOS[0].B1;
            bz02 = SOS[0].B2;
            //DSP Coefficients for Sos1
            az11 = SOS[1].A1;
            az12 = SOS[1].A2;
            bz10 = SOS[1].B0;
            bz11 = SOS[1].B1;
            bz12 = SOS[1].B2;
        }
        private void Design(double fc, FilterModel.EFilterType filterType, int filterOrder, double sampligFreq) 
        {
            double[,] SOS_NormalizedLPF = Butterworth(fc, filterType, filterOrder, sampligFreq);
            double[,] SOS_Design = Bilinear(SOS_NormalizedLPF,sampligFreq);
            //reading the desidned values in ButterworhtBiQuad SOS[2] array
            for (int i = 0; i < SOS_Design.GetLength(0); i++)
            {
                // The float cast rounds each coefficient to single precision, so the doubles
                // handed out by CalcCoeff carry only float accuracy.
                this.SOS[i].B0 = (float)SOS_Design[i,0];
                this.SOS[i].B1 = (float)SOS_Design[i, 1];
                this.SOS[i].B2 = (float)SOS_Design[i, 2];
                this.SOS[i].A0 = (float)SOS_Design[i, 3];
                this.SOS[i].A1 = (float)SOS_Design[i, 4];
                this.SOS[i].A2 = (float)SOS_Design[i, 5];
            }
        }
        /// <summary>
        /// Analog SOS of a Butterworth filter, scaled to the prewarped cut off
        /// </summary>
        private double[,] Butterworth(double fc, FilterModel.EFilterType filterType, int filterOrder, double samplingFreq)
        {
            //normalized low pass prototypes: b0 b1 b2 a0 a1 a2
            double[,] sosOrder2 = new double[,] { { 1, 0, 0, 1, 0, 1 } };
            sosOrder2[0, 4] = Math.Sqrt(2);
            double[,] sosOrder4 = new double[,] { { 1, 0, 0, 1, 0.765366864730179, 1 }, { 1, 0, 0, 1, 1.847759065022574, 1 } };
            //prewarped cut off pulsation
            double wc = 2 * samplingFreq * Math.Tan(Math.PI * fc / samplingFreq);
            // wc = 2 fs tan(pi fc / fs) prewarps the cut off so that the bilinear transform places
            // it at fc. For fc = 1000 and fs = 48000 this gives about 6292 rad/s, against 2 pi
            // 1000 = 6283. fc must lie strictly between 0 and fs/2 for wc to be positive and
            // finite.
            double[,] sos;
            switch (filterOrder)
            {
                case 2:
                    sos = sosOrder2;
                    break;
                case 4:
                    sos = sosOrder4;
                    break;
                default:
                    throw new Exception("Wrong Butterworth Filter Order");
            }
            // The prototype arrays are rebuilt on every call, so the in-place scaling below never
            // carries into a later design.
            int cells = sos.GetLength(0);
            switch (filterType)
            {
                case FilterModel.EFilterType.LOW_PASS:
                    for (int i = 0; i < cells; i++)
                    {
                        // Substituting s/wc for s turns 1 + a1 s + s^2 into 1 + (a1/wc) s +
                        // s^2/wc^2, and the numerator 1 keeps unity gain at DC.
                        sos[i, 4] = sos[i, 4] / wc;
                        sos[i, 5] = sos[i, 5] / Math.Pow(wc, 2);
                    }
                    break;
                case FilterModel.EFilterType.HIGH_PASS:
                    for (int i = 0; i < cells; i++)
                    {
                        // Substituting wc/s for s turns 1/(a0 + a1 s + a2 s^2) into s^2/(a2 wc^2 +
                        // a1 wc s + a0 s^2): the numerator becomes s^2 and the denominator ends
                        // swap. The originals are saved first because the row is overwritten in
                        // place.
                        double a0 = sos[i, 3];
                        double a1 = sos[i, 4];
                        double a2 = sos[i, 5];
                        sos[i, 0] = 0;
                        sos[i, 1] = 0;
                        sos[i, 2] = 1;
                        sos[i, 3] = a2 * Math.Pow(wc, 2);
                        sos[i, 4] = a1 * wc;
                        sos[i, 5] = a0;
                    }
                    break;
                default:
                    throw new Exception("Wrong Butterworth Filter Type");
            }
            return sos;
        }
        /// <summary>
        /// Bilinear transform of analog SOS into digital SOS
        /// </summary>
        private double[,] Bilinear(double[,] SOS_S, double samplingFreq)
        {
            double fs = samplingFreq;
            int rows = SOS_S.GetLength(0);
            int cols = SOS_S.GetLength(1);
            double[,] sosZ = new double[rows, cols];
            for (int i = 0; i < rows; i++)
            {
                // This substitutes s = 2 fs (1 - z^-1)/(1 + z^-1) and multiplies through by (1 +
                // z^-1)^2. num0 and den0 are the z^0 terms, and dividing every coefficient by den0
                // makes a0 exactly 1.
                double num0 = 4 * SOS_S[i, 2] * fs * fs + 2 * SOS_S[i, 1] * fs + SOS_S[i, 0];
                double den0 = 4 * SOS_S[i, 5] * fs * fs + 2 * SOS_S[i, 4] * fs + SOS_S[i, 3];
                sosZ[i, 0] = num0 / den0;
                sosZ[i, 1] = (2 * SOS_S[i, 0] - 8 * SOS_S[i, 2] * fs * fs) / den0;
                sosZ[i, 2] = (4 * SOS_S[i, 2] * fs * fs - 2 * SOS_S[i, 1] * fs + SOS_S[i, 0]) / den0;
                sosZ[i, 3] = 1;
                sosZ[i, 4] = (2 * SOS_S[i, 3] - 8 * SOS_S[i, 5] * fs * fs) / den0;
                sosZ[i, 5] = (4 * SOS_S[i, 5] * fs * fs - 2 * SOS_S[i, 4] * fs + SOS_S[i, 3]) / den0;
            }
            return sosZ;
        }
        
    }
}
