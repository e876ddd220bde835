/*
 * Turns a cutoff frequency, sample rate, low- or high-pass type and second or fourth order into
 * digital biquad coefficients. CalcCoeff stores its arguments in fields. design then runs
 * butterworth, which scales a normalized analog prototype to the pre-warped cutoff, and bilinear,
 * which maps it to the z-plane. Finally design writes one row per section into the caller's
 * BiquadModel array. The second order needs one section and the fourth order two, so the array
 * must have at least that many entries.
 */
using NorroVia.Models;
using System;

namespace DBModels.Models
{
    public class ButterworthFilterShapeModel
    {
        /// <summary>
        /// Each row is one second-order section laid out as b0, b1, b2, a0, a1, a2, where index 0
        /// is the constant term and index 2 the s² term of the numerator and of the denominator.
        /// </summary>
        private double[,] _butterp2; 
        private double[,] _butterp4; 

        private BiquadModel[] _biQuads;
        private NewFilterModel.EFilterOrder _filterOrder;
        private NewFilterModel.EFilterType _filterType;
        private double _samplingFreq;
        private double _fc;

        public ButterworthFilterShapeModel()
        {
            _butterp2 = new double[,] { { 1, 0, 0, 1, 0, 1 } }; //Init 1X6 array with coeff for second order butterworth filter
            // Sets a1 to √2 ≈ 1.414, which gives the prototype 1 / (s² + √2·s + 1).
            _butterp2[0, 4] = Math.Sqrt(2.0f);
            
            // Two sections whose s-terms are the two damping values of the fourth-order prototype;
            // cascading both gives the fourth-order response.
            _butterp4 = new double[,]  //Init 2X6 array with coeff for fourth order butterworth filter
                                        {   {1, 0, 0, 1, 0.765366864730179, 1}, 
                                            {1, 0, 0, 1, 1.847759065022574, 1}
                    };
        }

        public ButterworthFilterShapeModel(BiquadModel [] BiQuads)
        {
            _butterp2 = new double[,] { { 1, 0, 0, 1, 0, 1 } }; //Init 1X6 array with coeff for second order butterworth filter
            _butterp2[0, 4] = Math.Sqrt(2.0f);

            _butterp4 = new double[,]  //Init 2X6 array with coeff for fourth order butterworth filter
                                        {   {1, 0, 0, 1, 0.765366864730179, 1}, 
                                            {1, 0, 0, 1, 1.847759065022574, 1}
                    };
            // design writes coefficients straight into the elements of this array, so the caller
            // sees the results in its own array.
            _biQuads = BiQuads;
        }

        /// <summary>
        /// This is the class's only entry point. It needs the array from the second constructor,
        /// because the parameterless one leaves design nothing to write into.
        /// </summary>
        public void CalcCoeff(double fc, double samplingFreq, NewFilterModel.EFilterType filterType, NewFilterModel.EFilterOrder filterOrder)
        {
            _fc = fc;
            _samplingFreq = samplingFreq;
            _filterOrder = filterOrder;
            _filterType = filterType;
            design();
        }

        /// <summary>
        /// Calcolo coefficenti di filtri digitali
        /// </summary>
        private void design()
        {

            double[,] SOS_S = butterworth();

            double[,] SOS = bilinear(SOS_S);

            // The row count comes from the prototype, 1 or 2. A0 is 1 for every row because
            // bilinear normalizes it, and all values are narrowed to float.
            for (int i = 0; i < SOS.GetLength(0); i++)
            {
                _biQuads[i].B0 = (float)SOS[i, 0];
                _biQuads[i].B1 = (float)SOS[i, 1];
                _biQuads[i].B2 = (float)SOS[i, 2];
                _biQuads[i].A0 = (float)SOS[i, 3];
                _biQuads[i].A1 = (float)SOS[i, 4];
                _biQuads[i].A2 = (float)SOS[i, 5];
            }

        }
        /// <summary>
        /// Calcolo coefficenti normalizzati di filtri analogici a partire dai coefficenti dei poli
        /// </summary>
        /// <returns></returns>
        private double[,] butterworth()
        {
            int rows;

            double fs = _samplingFreq;
            // Pre-warps the cutoff so the bilinear transform maps it back to exactly fc. Example:
            // fc 1000 Hz at fs 48000 gives 2·48000·tan(π/48) ≈ 6292 rad/s, slightly above 2π·1000
            // ≈ 6283.
            double wc = 2.0f * fs * Math.Tan(((Math.PI * _fc) / fs));

            double tempA, tempB, tempC;
            double[,] matrix;

            switch (_filterOrder)
            {
                case NewFilterModel.EFilterOrder.SECOND_ORDER:
                    matrix = _butterp2;
                    break;

                case NewFilterModel.EFilterOrder.FOURTH_ORDER:
                    matrix = _butterp4;
                    break;

                default:
                    // FIRST_ORDER and EIGHTH_ORDER have no prototype here and end in this
                    // exception; LinkwitzRileyFilterShapeModel asks only for second and fourth
                    // order.
                    throw new Exception("Wrong butterworth Filter Order");
            }



            rows = matrix.GetLength(0);
            matrix.GetLength(1);

            switch (_filterType)
            {
                // Low pass substitutes s/wc for s: a1 is divided by wc and a2 by wc², and the
                // numerator stays 1.
                case NewFilterModel.EFilterType.LOW_PASS:
                    for (int i = 0; i < rows; i++)
                    {
                        matrix[i, 4] = matrix[i, 4] / wc;
                        matrix[i, 5] = matrix[i, 5] / Math.Pow(wc, 2);
                    }
                    break;

                // High pass substitutes wc/s for s and multiplies through by s². The numerator
                // becomes s², and the denominator is reversed and scaled to a0 = a2·wc², a1 =
                // a1·wc, a2 = old a0.
                case NewFilterModel.EFilterType.HIGH_PASS:
                    for (int i = 0; i < rows; i++)
                    {
                        tempA = matrix[i, 3];
                        tempB = matrix[i, 4];
                        tempC = matrix[i, 5];

                        matrix[i, 0] = 0;
                        matrix[i, 1] = 0;
                        matrix[i, 2] = 1;
                        matrix[i, 3] = tempC * Math.Pow(wc, 2);
                        matrix[i, 4] = tempB * wc;
                        matrix[i, 5] = tempA;
                    }
                    break;

                default:
                    // Only LOW_PASS and HIGH_PASS are handled; PEQ, shelving, band pass and notch
                    // reach this exception.
                    throw new Exception("Wrong butterworth Filter Shape");
            }

            return matrix;
        }

        /// <summary>
        /// Calcolo coefficenti digitali filtrati bilinearmente a partire dai coefficenti analogici normalizzati
        /// </summary>
        /// <param name="SOS_S"></param>
        /// <returns></returns>
        private double[,] bilinear(double[,] SOS_S)
        {
            int rows, cols;
            double fs = _samplingFreq;

            rows = SOS_S.GetLength(0);
            cols = SOS_S.GetLength(1);

            double temp, temp1;
            double[,] SOS_Z = new double[rows, cols];

            for (int rowCount = 0; rowCount < rows; rowCount++)
            {
                // This substitutes s = 2·fs·(z−1)/(z+1) and multiplies by (z+1)². temp1 is then
                // the z² coefficient of the numerator and temp that of the denominator.
                temp1 = 4.0f * SOS_S[rowCount, 2] * fs * fs + 2.0f * SOS_S[rowCount, 1] * fs + SOS_S[rowCount, 0]; //Number
                temp = 4.0f * SOS_S[rowCount, 5] * fs * fs + 2.0f * SOS_S[rowCount, 4] * fs + SOS_S[rowCount, 3];  //Denumber

                // All six outputs are divided by temp, so the leading denominator coefficient
                // becomes 1. Each row holds the z², z and 1 coefficients, which read as the 1, z⁻¹
                // and z⁻² taps.
                SOS_Z[rowCount, 0] = temp1 / temp;
                SOS_Z[rowCount, 1] = (2.0f * SOS_S[rowCount, 0] - 8.0f * SOS_S[rowCount, 2] * fs * fs) / temp;
                SOS_Z[rowCount, 2] = (4.0f * SOS_S[rowCount, 2] * fs * fs - 2.0f * SOS_S[rowCount, 1] * fs + SOS_S[rowCount, 0]) / temp;
                SOS_Z[rowCount, 3] = 1;
                SOS_Z[rowCount, 4] = (2.0f * SOS_S[rowCount, 3] - 8.0f * SOS_S[rowCount, 5] * fs * fs) / temp;
                SOS_Z[rowCount, 5] = (4.0f * SOS_S[rowCount, 5] * fs * fs - 2.0f * SOS_S[rowCount, 4] * fs + SOS_S[rowCount, 3]) / temp;
            }

            return SOS_Z;
        }
    }
}
