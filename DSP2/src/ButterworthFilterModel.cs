/*
 * Designs a Butterworth low- or high-pass filter of order 2 or 4 as two cascaded second-order
 * sections held in SOS. CalcCoeff resets section 1 and calls Design. Design takes the scaled
 * analog prototype from Butterworth, turns it into z-domain rows with Bilinear and stores them as
 * floats. CalcCoeff then copies A1, A2 and B0..B2 of both sections out; A0 is not returned because
 * Bilinear always sets it to 1.
 */
using System;

namespace DSP2

{
    public class ButterworthFilterModel
    {
        const int numCells = 2;
        BiquadModel[] SOS; // SECOND ORDER SECTIONS

        public ButterworthFilterModel()
        {
            SOS = new BiquadModel[numCells];
            SOS[0] = new BiquadModel();
            SOS[1] = new BiquadModel();
        }

        /// <summary>
        /// Only orders 2 and 4 are accepted; for order 2 the second section is pass-through.
        /// </summary>
        public void CalcCoeff(double fc, double samplingFreq, FilterModel.EFilterType filterType, int order,
            out double az01, out double az02, out double bz00, out double bz01, out double bz02, 
            out double az11, out double az12, out double bz10, out double bz11, out double bz12)
            
        {
            // Order 2 yields one row, so Design writes only section 0. Resetting section 1 keeps
            // an earlier order-4 call from leaking into bz10..az12, which then read as
            // pass-through: bz10 = 1 and the rest 0.
            SOS[1] = new BiquadModel();
            Design(fc, filterType, order, samplingFreq);

            az01 = SOS[0].A1;
            az02 = SOS[0].A2;
            bz00 = SOS[0].B0;
            bz01 = SOS[0].B1;
            bz02 = SOS[0].B2;
            az11 = SOS[1].A1;
            az12 = SOS[1].A2;
            bz10 = SOS[1].B0;
            bz11 = SOS[1].B1;
            bz12 = SOS[1].B2;
        }

        private void Design(double fc, FilterModel.EFilterType filterType, int filterOrder, double sampligFreq)
        {
            // analog prototype with low or high pass transformation
            double[,] SOS_OUT = Butterworth(fc, filterType, filterOrder, sampligFreq);

            // apply bilinear transformation
            double[,] SOS_Z = Bilinear(SOS_OUT, sampligFreq);

            // build configurations for shift operators
            for (int i = 0; i < SOS_Z.GetLength(0); i++)
            {
                 // Narrowing to float here means the values CalcCoeff returns carry single
                 // precision even though its outputs are doubles.
                 SOS[i].B0 = (float)SOS_Z[i,0];
                 SOS[i].B1 = (float)SOS_Z[i,1];
                 SOS[i].B2 = (float)SOS_Z[i,2];
                 SOS[i].A0 = (float)SOS_Z[i,3];
                 SOS[i].A1 = (float)SOS_Z[i,4];
                 SOS[i].A2 = (float)SOS_Z[i,5];
            }
     
        }

        private double[,] Butterworth(double fc, FilterModel.EFilterType filterType, int filterOrder, double samplingFreq)
        {
            // Each row lists the numerator, then the denominator, from s^0 to s^2, so order2 is 1
            // / (1 + sqrt(2) s + s^2). Both arrays are rebuilt on every call because the switch
            // below alters them in place.
            double[,] order2 = new double[1, 6] { { 1, 0, 0, 1, 0, 1 } };
            order2[0, 4] = Math.Sqrt(2.0); // other coeff = 1.0;

            double[,] order4 = new double[2, 6] { { 1, 0, 0, 1, 0.76536686473017945,  1 },
                                                    {  1, 0, 0, 1, 1.8477590650225735, 1} };

            // wc below is the cutoff prewarped for the bilinear transform. For example, fc = 1000
            // and fs = 48000 give 96000 tan(pi / 48) ≈ 6292 rad/s, slightly above 2 pi fc ≈ 6283.
            double fs = samplingFreq;

            // Convert cutoff frequency
            double wc = 2.0 * fs * Math.Tan(Math.PI * fc / fs);
            double[,] SOS_OUT;

            // Select prototype Butterworth
            switch (filterOrder)
            {
                case 2:
                    SOS_OUT = order2;
                    break;
                case 4:
                    SOS_OUT = order4;
                    break;
                default:
                    throw new System.Exception("Wrong Butterworth Filter Order");
            
            }
            // apply low or high pass transforaltions
            int r1 = SOS_OUT.GetLength(0); // rows
            int r2 = SOS_OUT.GetLength(1);  //columns

            double a0, a1, a2;

            switch (filterType)
            {
                case FilterModel.EFilterType.LOW_PASS:
                    for (int i = 0; i < r1; i++)
                    {
                        // Low pass substitutes s / wc, dividing the s term by wc and the s^2 term
                        // by wc^2 while the numerator 1 stays.
                        SOS_OUT[i, 4] = SOS_OUT[i, 4] / wc;
                        SOS_OUT[i, 5] = SOS_OUT[i, 5] / (Math.Pow(wc, 2));
                    }
                    break;
                case FilterModel.EFilterType.HIGH_PASS:
                    for (int i = 0; i < r1; i++)
                    {
                        a0 = SOS_OUT[i, 3];
                        a1 = SOS_OUT[i, 4];
                        a2 = SOS_OUT[i, 5];

                        // High pass substitutes wc / s and multiplies through by s^2. The
                        // numerator becomes s^2, and the denominator reverses, with a2 wc^2 as its
                        // s^0 term and a0 as its s^2 term.
                        SOS_OUT[i, 0] = 0;
                        SOS_OUT[i, 1] = 0;
                        SOS_OUT[i, 2] = 1.0;
                        SOS_OUT[i, 3] = a2 * Math.Pow(wc, 2);
                        SOS_OUT[i, 4] = a1 * wc;
                        SOS_OUT[i, 5] = a0;
                    }
                    break;
                default:
                    throw new System.Exception("Wrong Butterworth Filter Type");
            }

            return SOS_OUT;
        }

        /// <summary>
        /// Uses s = 2 fs (1 - z^-1) / (1 + z^-1) and multiplies each row by (1 + z^-1)^2. Every
        /// term is then divided by den0 so the z^0 denominator term is 1.
        /// </summary>
        private double[,] Bilinear(double[,] SOS_S, double samplingFreq)
        {
            // create block
            int r1 = SOS_S.GetLength(0);
            int r2 = SOS_S.GetLength(1);

            double num0, den0;
            double K = samplingFreq;

            // aply bilinear H(s) ==> H(z)
            //       b0 + b1 z^-1 + b2 z^-2
            // H(z) =  ----------------------
            //         a0 + a1 z^-1 +a2 z^-2
            double[,] SOS_Z = new double[r1,r2];
            
            for (int i = 0; i < r1; i++)
            {
                // den0 normalises every coefficient; if it is zero the result is infinite.
                num0 = (4 * SOS_S[i, 2] * K * K + 2 * SOS_S[i, 1] * K + SOS_S[i, 0]);
                den0 = (4 * SOS_S[i, 5] * K * K + 2 * SOS_S[i, 4] * K + SOS_S[i, 3]);

                // Example: an order-2 low pass at fc = fs / 4 has wc = 2 fs and den0 ≈ 3.414. That
                // gives the row [0.293, 0.586, 0.293, 1, 0, 0.172], whose gain at z = 1 is 1.172 /
                // 1.172 = 1.
                SOS_Z[i, 0] = num0 / den0;
                SOS_Z[i, 1] = (2.0 * SOS_S[i, 0] - 8.0 * SOS_S[i, 2] * K * K) / den0;
                SOS_Z[i, 2] = ((4.0 * SOS_S[i, 2] * K * K - 2.0 * SOS_S[i, 1] * K + SOS_S[i, 0])) / den0;
                SOS_Z[i, 3] = 1;
                SOS_Z[i, 4] = (2.0 * SOS_S[i, 3] - 8.0 * SOS_S[i, 5] * K * K) / den0;
                SOS_Z[i, 5] = ((4.0 * SOS_S[i, 5] * K * K - 2.0 * SOS_S[i, 4] * K + SOS_S[i, 3])) / den0;
            }

            return SOS_Z;

        }
    }
}
