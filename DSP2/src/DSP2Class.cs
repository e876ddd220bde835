/*
 * Computes digital IIR filter coefficients: peaking, shelving and all-pass sections, basic
 * second-order filters, and Butterworth, Bessel and elliptic low- and high-pass designs. The
 * single-section methods return b0..b2, a1 and a2 through out parameters, with the z^0 denominator
 * term fixed at 1. CalcPEQCoef and CalcShelvCoef return false with a pass-through when the poles
 * fail the stability test. IIR_design works through the shared fields sos and n: a prototype
 * method fills them, szxform prewarps them and applies the bilinear transform, and filterCheck
 * tests each resulting row.
 */
using System;

namespace DSP2

{
    public class DSP2class
    {
        // OSOS output model
        private double[,] sos;
        /// <summary>
        /// sos holds prototype rows [b0 b1 b2 a0 a1 a2], with column 0 the s^2 term and column 2
        /// the s^0 term; a zero in column 3 marks a first-order row. n is its row count.
        /// </summary>
        private int n;
        /// <summary>
        /// Designs a peaking filter centred on f0, with a bandwidth of octaveBand octaves and kdB
        /// of boost or cut. BW is the distance between the band edges arg1 * 2^(±octaveBand / 2),
        /// in radians per sample. For octaveBand = 1 the factor is 1.414 - 0.707, so BW ≈ 0.707 *
        /// arg1. C serves boosts, and D, built from 1 / Gain, serves cuts.
        /// </summary>
        public bool CalcPEQCoef(double f0, double octaveBand, double kdB, double fs, out double az1, out double az2, out double bz0, out double bz1, out double bz2)
        {
            double Gain, c, alpha, a1, a2, b0, b1, b2;
            double arg1 = 2 * Math.PI * f0 / fs;
            double BW = arg1 * (Math.Pow(2, 0.5 * octaveBand) - Math.Pow(2, -0.5 * octaveBand));
            Gain = Math.Pow(10, kdB / 20.0);
            double C = (1 - Math.Sin(BW)) / Math.Cos(BW);
            double D = (1 - (1 / Gain) + C * (1 + (1 / Gain))) / (1 + (1 / Gain) + C * (1 - (1 / Gain)));
            double d = Math.Cos(arg1);

            if (Gain >= 1.0)
            {
                c = -d * (1 + C);
                alpha = C;
            }
            // Gain <1
            else
            {
                c = -d * (1 + D);
                alpha = D;
            }
            // Calc coefficients

            b0 = 0.5 * (1 + Gain) + 0.5 * (1 - Gain) * alpha;
            // b1 reduces to c, matching a1. At kdB = 0, Gain = 1 also makes b0 = 1 and b2 = alpha,
            // so the numerator equals the denominator and H(z) = 1.
            b1 = 0.5 * (1 + Gain) * c + 0.5 * (1 - Gain) * c;
            b2 = 0.5 * (1 + Gain) * alpha + 0.5 * (1 - Gain);

            // verificamos la estabilidad del filtro.
            a2 = alpha;
            a1 = c;
            // Both poles of 1 + a1 z^-1 + a2 z^-2 lie inside the unit circle only when |a2| < 1
            // and |a1| < 1 + a2. Otherwise the outputs become a pass-through, with bz0 = 1 and the
            // rest 0, and false is returned.
            if ((Math.Abs(alpha) >= 1.0) || (Math.Abs(c) >= (1 + alpha)))
            {// filtro inestable:

                bz0 = 1.0f;
                bz1 = 0.0f;
                bz2 = 0.0f;
                az1 = 0.0f;
                az2 = 0.0f;

                return false;
            }

            bz0 = b0;
            bz1 = b1;
            bz2 = b2;
            az2 = a2;
            az1 = a1;

            return true;

        }

        /// <summary>
        /// Order 1 builds a first-order shelf with a2 = b2 = 0, and every other order value takes
        /// the second-order formulas. The same stability test as in CalcPEQCoef ends the method.
        /// </summary>
        public bool CalcShelvCoef(double fCut, double kdB, FilterModel.EFilterType type, int order, double fs,
                                     out double az1, out double az2, out double bz0, out double bz1, out double bz2)
        {
            double a1, a2, b0, b1, b2, G;

            // low shelv 1rst order
            if (order == 1)
            {
                // Low/High Shelving
                double wc = Math.PI * fCut / fs;
                // wc is pi * fCut / fs, so tan(wc) is the bilinear prewarp factor. q is the linear
                // gain; for example, kdB = 6 gives q ≈ 1.995.
                double q = Math.Pow(10, kdB / 20);
                double alpha;
                // btain H(Z) coefficients using the Tan rule
                if (type == FilterModel.EFilterType.SHELVING_LOW)
                {
                    // For a cut, q also enters alpha: it divides tan(wc) for the low shelf and
                    // multiplies it for the high shelf.
                    if (kdB >= 0)
                        alpha = (Math.Tan(wc) - 1) / (Math.Tan(wc) + 1);
                    else
                        alpha = (Math.Tan(wc) - q) / (Math.Tan(wc) + q);
                }
                else
                {
                    if (kdB >= 0)
                        alpha = (Math.Tan(wc) - 1) / (Math.Tan(wc) + 1);
                    else
                        alpha = (q * Math.Tan(wc) - 1) / (q * Math.Tan(wc) + 1);
                }
                a1 = alpha;
                a2 = 0;

                if (type == FilterModel.EFilterType.SHELVING_LOW)
                {
                    // For the low shelf, b0 + b1 = q(1 + a1) and b0 - b1 = 1 - a1, so the gain is
                    // q at z = 1 and 1 at z = -1. The high-shelf formulas give q at z = -1 and 1
                    // at z = 1. With kdB = 0, q = 1 leaves b0 = 1 and b1 = a1, so H(z) = 1.
                    b0 = 1 + (0.5 * (q - 1) * (1 + a1));
                    b1 = a1 + (0.5 * (q - 1) * (a1 + 1));
                    b2 = 0;
                }
                else
                {
                    b0 = 1 + (0.5 * (q - 1) * (1 - a1));
                    b1 = a1 + (0.5 * (q - 1) * (a1 - 1));
                    b2 = 0;
                }

            }
            // Other Shelving > 1rst order   fCut, kdB, EShelv_Type type
            else
            {
                double wc = Math.PI * fCut / fs;
                double K1 = Math.Tan(wc);
                // G is the gain for |kdB|, so G ≥ 1. Each cut branch inverts the matching boost
                // response by swapping its two quadratics in K1.
                if (kdB >= 0)
                    G = Math.Pow(10, kdB / 20);
                else
                    G = Math.Pow(10, ((-kdB) / 20));

                if (type == FilterModel.EFilterType.SHELVING_LOW)
                {
                    if (kdB >= 0)
                    {
                        // Summing the coefficients gives 4 G K1^2 over 4 K1^2, so the gain is G at
                        // z = 1. The alternating sums give 4 over 4, so the gain is 1 at z = -1.
                        b0 = (1 + ((Math.Sqrt((2 * G))) * K1) + (G * Math.Pow(K1, 2)))
                                 / (1 + ((Math.Sqrt(2)) * K1) + Math.Pow(K1, 2));
                        b1 = 2 * ((G * (Math.Pow(K1, 2))) - 1) / (1 + ((Math.Sqrt(2)) * K1) + (Math.Pow(K1, 2)));
                        b2 = (1 - ((Math.Sqrt((2 * G))) * K1) + (G * (Math.Pow(K1, 2))))
                            / (1 + ((Math.Sqrt(2)) * K1) + (Math.Pow(K1, 2)));
                        a1 = 2 * ((Math.Pow(K1, 2)) - 1) / (1 + ((Math.Sqrt(2)) * K1) + (Math.Pow(K1, 2)));
                        a2 = (1 - ((Math.Sqrt(2)) * K1) + (Math.Pow(K1, 2)))
                            / (1 + ((Math.Sqrt(2)) * K1) + (Math.Pow(K1, 2)));
                    }
                    else
                    {
                        b0 = (1 + ((Math.Sqrt(2)) * K1) + (Math.Pow(K1, 2)))
                            / (1 + ((Math.Sqrt((2 * G))) * K1) + (G * (Math.Pow(K1, 2))));
                        b1 = 2 * ((Math.Pow(K1, 2)) - 1) / (1 + ((Math.Sqrt((2 * G))) * K1) + (G * (Math.Pow(K1, 2))));
                        b2 = (1 - ((Math.Sqrt(2)) * K1) + (Math.Pow(K1, 2)))
                            / (1 + ((Math.Sqrt((2 * G))) * K1) + (G * (Math.Pow(K1, 2))));
                        a1 = 2 * ((G * (Math.Pow(K1, 2))) - 1) / (1 + ((Math.Sqrt((2 * G))) * K1) + (G * (Math.Pow(K1, 2))));
                        a2 = (1 - ((Math.Sqrt((2 * G))) * K1) + (G * (Math.Pow(K1, 2))))
                            / (1 + ((Math.Sqrt((2 * G))) * K1) + (G * (Math.Pow(K1, 2))));
                    }
                }
                else // SHELVING HIGH
                {
                    if (kdB >= 0)
                    {
                        // For the high-shelf boost, the alternating sums give 4 G over 4, so the
                        // gain is G at z = -1 and 1 at z = 1.
                        b0 = (G + ((Math.Sqrt((2 * G))) * K1) + (Math.Pow(K1, 2)))
                            / (1 + ((Math.Sqrt(2)) * K1) + (Math.Pow(K1, 2)));
                        b1 = 2 * ((Math.Pow(K1, 2)) - G) / (1 + ((Math.Sqrt(2)) * K1) + (Math.Pow(K1, 2)));
                        b2 = (G - ((Math.Sqrt((2 * G))) * K1) + (Math.Pow(K1, 2)))
                            / (1 + ((Math.Sqrt(2)) * K1) + (Math.Pow(K1, 2)));
                        a1 = 2 * ((Math.Pow(K1, 2)) - 1) / (1 + ((Math.Sqrt(2)) * K1) + (Math.Pow(K1, 2)));
                        a2 = (1 - ((Math.Sqrt(2)) * K1) + (Math.Pow(K1, 2)))
                            / (1 + ((Math.Sqrt(2)) * K1) + (Math.Pow(K1, 2)));
                    }
                    else
                    {
                        b0 = (1 + ((Math.Sqrt(2)) * K1) + (Math.Pow(K1, 2)))
                            / (G + ((Math.Sqrt((2 * G))) * K1) + (Math.Pow(K1, 2)));
                        b1 = 2 * ((Math.Pow(K1, 2)) - 1) / (G + ((Math.Sqrt((2 * G))) * K1) + (Math.Pow(K1, 2)));
                        b2 = (1 - ((Math.Sqrt(2)) * K1) + (Math.Pow(K1, 2)))
                            / (G + ((Math.Sqrt((2 * G))) * K1) + (Math.Pow(K1, 2)));
                        // Dividing through by G leaves a1 = 2(K1^2 - G) / (G + sqrt(2G) K1 +
                        // K1^2), and a2 likewise. These share the same normaliser as b0..b2, so
                        // the gain at z = -1 is 1 / G.
                        a1 = 2 * ((Math.Pow(K1, 2)) / G - 1) / (1 + ((Math.Sqrt((2 / G))) * K1) + (Math.Pow(K1, 2)) / G);
                        a2 = (1 - ((Math.Sqrt((2 / G))) * K1) + (Math.Pow(K1, 2)) / G)
                            / (1 + ((Math.Sqrt((2 / G))) * K1) + (Math.Pow(K1, 2)) / G);
                    }
                }
            }
            // check filter stability
            if ((Math.Abs(a2) >= 1.0) || (Math.Abs(a1) >= (1 + a2)))
            {// filtro inestable:

                bz0 = 1.0f;
                bz1 = 0.0f;
                bz2 = 0.0f;
                az1 = 0.0f;
                az2 = 0.0f;

                return false;
            }

            bz0 = b0;
            bz1 = b1;
            bz2 = b2;
            az2 = a2;
            az1 = a1;
            return true;
        }

        

        /* f= center frequency (corner in case of LPF, HPF)
         * Gain = gain in the center frequency
         * q    = Q-factor
         * Tipo = PEQ,LPF,HPF,BPF
         * 
         * This is an IIR 2º order filter
         * 
         */

        public void Calc_IIR_Coeff(double f, double Gain, double q, FilterModel.EFilterType Tipo,
                          out double az1, out double az2, out double bz0, out double bz1, out double bz2, double samplingFreq)
        {
            // Index 0 of A and B is the s^2 term and index 2 the s^0 term. Gain is a linear
            // factor, and no stability test is made.
            double a0, k, T, w0;
            double A0, A1, A2, B0, B1, B2; // Constants for Analog systems

            // calc of sampling period
            T = 1.0 / samplingFreq;

            // Design according to Tipo
            // 
            // w0=2*pi*f/fs
            //
            //k=2/T*tan(w0/2)
            // H(s)=(B0*s^2+B1*s+B2)/(A0*s^2+A1*s+A2) 


            w0 = ((2.0f * Math.PI * f) / samplingFreq);
            // k is the prewarped cutoff, so the analog point s = jk maps to f. For f = fs / 4, k =
            // 2 fs and k T = 2.
            k = ((2.0 / T) * Math.Tan((w0 / 2.0))); // bilinear variable

            if (Tipo == FilterModel.EFilterType.LOW_PASS)
            {
                // Low pass: the DC gain is Gain k^2 / k^2 = Gain.
                B0 = 0;
                B1 = 0;
                B2 = Gain * k * k;
                A0 = 1;
                A1 = k / q; 
                A2 = k * k; 
            }
            else if (Tipo == FilterModel.EFilterType.BAND_PASS)
            {
                // Band pass: at s = jk the s^2 and k^2 terms cancel, and the response is (Gain k /
                // q) / (k / q) = Gain.
                B0 = 0;
                B1 = Gain * k / q;
                B2 = 0;
                A0 = 1;
                A1 = k / q;
                A2 = k * k;
            }
            else if (Tipo == FilterModel.EFilterType.HIGH_PASS)
            {
                // High pass: only the s^2 numerator term remains, so the gain is 0 at DC and tends
                // to Gain at high frequency.
                B0 = Gain;
                B1 = 0;
                B2 = 0;
                A0 = 1;
                A1 = k / q;
                A2 = k * k;
            }
            // PEQ
            else if (Tipo == FilterModel.EFilterType.PEQ)
            {
                // Peaking: the numerator and denominator differ only in the s term, so the gain is
                // 1 far from f and Gain at s = jk.
                B0 = 1;
                B1 = Gain * k / q;
                B2 = k * k;
                A0 = 1;
                A1 = k / q;
                A2 = k * k;
            }
            else  // other types
            {
                // Any other type has numerator s^2 + k^2, which is zero at s = jk, giving a notch
                // at f.
                B0 = 1;
                B1 = 0;
                B2 = k * k;
                A0 = 1;
                A1 = k / q;
                A2 = k * k;
            }

            // H(z) Coefficients

            bz0 = 4.0 * B0 + 2.0 * B1 * T + B2 * T * T;
            // These terms come from s = (2 / T)(1 - z^-1) / (1 + z^-1), multiplied through by T^2
            // (1 + z^-1)^2; a0 then normalises the rest. Example: a low pass at f = fs / 4 with q
            // = 0.7071 and Gain = 1 gives a0 ≈ 13.66, bz0 ≈ 0.293, bz1 ≈ 0.586, az1 = 0 and az2 ≈
            // 0.172.
            bz1 = -8 * B0 + 2.0 * B2 * T * T;
            bz2 = 4.0 * B0 - 2.0 * B1 * T + B2 * T * T;
            a0 = 4.0 * A0 + 2.0 * A1 * T + A2 * T * T;
            az1 = -8 * A0 + 2.0 * A2 * T * T;
            az2 = 4.0 * A0 - 2.0 * A1 * T + A2 * T * T;
            bz0 = bz0 / a0;
            bz1 = bz1 / a0;
            bz2 = bz2 / a0;
            az1 = az1 / a0;
            az2 = az2 / a0;

        }

        // prototype filters
        private void butter_proto(int order)
        {
            // Butterworth prototypes normalised to 1 rad/s for orders 1 to 6, all with numerator
            // 1. Odd orders begin with the first-order row s + 1. Any other order leaves sos and n
            // unchanged.
            switch (order)
            {
                case 1:
                    sos = new double[1, 6] { { 0, 0, 1, 0, 1, 1 } };
                    n = 1;
                    break;
                case 2:
                    sos = new double[1, 6] { { 0, 0, 1, 1, Math.Sqrt(2), 1 } };
                    n = 1;
                    break;
                case 3:
                    sos = new double[2, 6] { { 0, 0, 1, 0, 1, 1 }, { 0, 0, 1, 1, 1, 1 } };
                    n = 2;
                    break;
                case 4:
                    sos = new double[2, 6] { { 0, 0, 1, 1, .7653668647301795, 1 }, { 0, 0, 1, 1, 1.8477590650225735, 1 } };
                    n = 2;
                    break;
                case 5:
                    sos = new double[3, 6] { { 0, 0, 1, 0, 1, 1 }, { 0, 0, 1, 1, 0.6180339887498948, 1 }, { 0, 0, 1, 1, 1.618033988749895, 1 } };
                    n = 3;
                    break;
                case 6:
                    sos = new double[3, 6] { { 0, 0, 1, 1, .5176380902050415, 1 }, { 0, 0, 1, 1, 1.414213562373095, 1 }, { 0, 0, 1, 1, 1.9318516525781366, 1 } };
                    n = 3;
                    break;
                default:
                    break;
            }
        }

        private void bessel_proto(int order)
        {
            // Bessel prototypes in the same layout for orders 1 to 6; from order 3 on, the s^0
            // denominator terms differ from 1. Other orders leave sos and n unchanged.
            switch (order)
            {
                case 1:
                    sos = new double[1, 6] { { 0, 0, 1, 0, 1, 1 } };
                    n = 1;
                    break;
                case 2:
                    sos = new double[1, 6] { { 0, 0, 1, 1, Math.Sqrt(3), 1 } };
                    n = 1;
                    break;
                case 3:
                    sos = new double[2, 6] { { 0, 0, 1, 0, 1, .9416000265332067 }, { 0, 0, 1, 1, 1.4912807716961533, 1.062022060132911 } };
                    n = 2;
                    break;
                case 4:
                    sos = new double[2, 6] { { 0, 0, 1, 1, 1.3144223433437662, 1.1210945323396796 }, { 0, 0, 1, 1, 1.8095175935764901, .8919854402581381 } };
                    n = 2;
                    break;
                case 5:
                    sos = new double[3, 6] { { 0, 0, 1, 0, 1, .9264420773877602 }, { 0, 0, 1, 1, 1.181151889223838, 1.1718040453163166 }, { 0, 0, 1, 1, 1.7031072387376786, .9211423195414722 } };
                    n = 3;
                    break;
                case 6:
                    sos = new double[3, 6] { { 0, 0, 1, 1, 1.0771053633386215, 1.214882200559872 }, { 0, 0, 1, 1, 1.8187813660944544, .8614745821226719 }, { 0, 0, 1, 1, 1.5993083716656578, .9554838762085242 } };
                    n = 3;
                    break;
                default:
                    break;
            }
        }

        private void elliptic_proto(int order)
        {
            // Elliptic prototypes exist only for orders 2 to 6, and their numerators carry both
            // s^2 and s^0 terms. Odd orders start with a first-order row, and other orders leave
            // sos and n unchanged.
            switch (order)
            {
                case 2:
                    sos = new double[1, 6] { { 9.999999408721771e-05, 0, 3.2761515920179, 1, 2.37223624387, 3.31408763953 } };
                    n = 1;
                    break;
                case 3:
                    sos = new double[2, 6] { { 0, 0, .0047996582189, 0, 1, .9712444360126 }, { 1, 0, 341.7850683240134, 1, .9664447777937, 1.6890202419211 } };
                    n = 2;
                    break;
                case 4:
                    sos = new double[2, 6] { { 9.999999408684571e-05, 0, 0.021898430218812, 1, 1.2829717661666, 0.6345934571151 }, { 1, 0, 37.9884094155123, 1, .517208323785, 1.3260762702941 } };
                    n = 2;
                    break;
                case 5:
                    sos = new double[3, 6] { { 0, 0, .001515511655676, 0, 1, .558117439098496 }, { 1, 0, 27.09715221786098, 1, .867835215087606, .661759546765082 }, { 1, 0, 10.666563626093073, 1, .311233287644786, 1.185991706255136 } };
                    n = 3;
                    break;
                case 6:
                    sos = new double[3, 6] { { 9.999999408685697e-05, 0, 0.006015914126782, 1, .90681301887888, .301725987265666 }, { 1, 0, 8.507245759179874, 1, .597877576115957, .739180112304444 }, { 1, 0, 4.805076035215925, 1, .197783257580314, 1.115392913673614 } };
                    n = 3;
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// k_z is always 1. An unlisted method or order skips the prototype step, so whatever sos
        /// and n an earlier call left are transformed and checked.
        /// </summary>
        public bool IIR_design(double fc, double fs, FilterModel.EFilterType type, int order, FilterModel.FilterMethod method, out double[,] sos_z, out double k_z)
        {
            switch (method)
            {
                case FilterModel.FilterMethod.BUTTER:
                    butter_proto(order);
                    break;
                case FilterModel.FilterMethod.BESSEL:
                    bessel_proto(order);
                    break;
                case FilterModel.FilterMethod.ELLIPTIC:
                    elliptic_proto(order);
                    break;

            }

            sos_z = szxform(sos, n, fc, fs, type);
            k_z = 1;

            return filterCheck(sos_z, n);
        }

        // Low/High pass

        private double[,] szxform(double[,] sos, int n, double fc, double fs, FilterModel.EFilterType type)
        {
            double[,] sos_pre = prewarp(sos, n, fc, fs, type);
            return bilinear(sos_pre, n, fs);
            
        }

        private double [,] prewarp(double[,] sos, int n, double fc, double fs, FilterModel.EFilterType type)
        {
            
            double a0, a1, a2;
            double wc = 2.0 * fs * Math.Tan(Math.PI * fc / fs);
            double[,] sos_pre = new double[n, 6];

            switch (type)
            {
                case FilterModel.EFilterType.LOW_PASS:
                    for (int i = 0; i < n; i++)
                    {
                        // Low pass substitutes s / wc, with wc = 2 fs tan(pi fc / fs). The s^2
                        // terms divide by wc^2 and the s terms by wc, so the row s + 1 becomes s /
                        // wc + 1.
                        sos_pre[i, 0] = sos[i, 0] / (wc * wc);
                        sos_pre[i, 1] = sos[i, 1] / wc;
                        sos_pre[i, 2] = sos[i, 2];
                        sos_pre[i, 3] = sos[i, 3] / (wc * wc);
                        sos_pre[i, 4] = sos[i, 4] / wc;
                        sos_pre[i, 5] = sos[i, 5];
                    }
                        break;

                case FilterModel.EFilterType.HIGH_PASS:
                    // prewarps [a0 a1 a2]->[a2 a1 a0]
                    for (int i = 0; i < n; i++)
                    {
                        // High pass substitutes wc / s and multiplies by s^2, so a second-order
                        // triple [c2, c1, c0] becomes [c0, c1 wc, c2 wc^2].
                        if (sos[i, 3] != 0)
                        {
                            a0 = sos[i, 0];
                            a1 = sos[i, 1];
                            a2 = sos[i, 2];
                            sos_pre[i, 0] = a2; // s^0
                            sos_pre[i, 1] = a1 * wc; // s^1
                            sos_pre[i, 2] = a0 * wc * wc; // s^2

                            a0 = sos[i, 3];
                            a1 = sos[i, 4];
                            a2 = sos[i, 5];
                            sos_pre[i, 3] = a2;
                            sos_pre[i, 4] = a1 * wc;
                            sos_pre[i, 5] = a0 * wc * wc;
                        }// second
                        else
                        {
                            // first order
                            // (0,a1,a2)--> (0,a2,a1)
                            a1 = sos[i, 1];
                            // A first-order row is multiplied by s instead. The s and s^0 terms
                            // swap and the new s^0 term is scaled by wc, so 1 / (s + 1) becomes s
                            // / (s + wc).
                            a2 = sos[i, 2];
                            sos_pre[i, 0] = 0;
                            sos_pre[i, 1] = a2;
                            sos_pre[i, 2] = a1 * wc;

                            // (0,b1,b2)--> (0,b2,b1)
                            a1 = sos[i, 4];
                            a2 = sos[i, 5];
                            sos_pre[i, 3] = 0;
                            sos_pre[i, 4] = a2;
                            sos_pre[i, 5] = a1 * wc;

                        }
                    }
                        break;
               
            }
            return sos_pre;
        }

        private double [,] bilinear(double [,] sos, int n, double fs)
        {
            double[,] sos_z = new double[n, 6];
            double num0, den0;

            for (int i = 0; i < n; i++)
            {
                // Second-order rows use the same bilinear substitution as Calc_IIR_Coeff, with
                // den0 making the z^0 denominator term 1.
                if (sos[i, 3] != 0) // secondorder
                {

                    //apply bilinear H(s)--->H(z)
                    // H(s)=b0*s^2+b1*s+b2)/(a0*s^2+a1*s+a2)
                    num0 = 4 * sos[i, 0] * fs * fs + 2 * sos[i, 1] * fs + sos[i, 2];
                    den0 = 4 * sos[i, 3] * fs * fs + 2 * sos[i, 4] * fs + sos[i, 5];
                    sos_z[i, 0] = num0 / den0;
                    sos_z[i, 1] = (2 * sos[i, 2] - 8 * sos[i, 0] * fs * fs) / den0;
                    sos_z[i, 2] = (4 * sos[i, 0] * fs * fs - 2 * sos[i, 1] * fs + sos[i, 2]) / den0;
                    sos_z[i, 3] = 1;
                    sos_z[i, 4] = (2 * sos[i, 5] - 8 * sos[i, 3] * fs * fs) / den0;
                    sos_z[i, 5] = (4 * sos[i, 3] * fs * fs - 2 * sos[i, 4] * fs + sos[i, 5]) / den0;
                }
                else // first order
                {
                    // A first-order row gives (n0 + n1 z^-1) / (1 - K1 z^-1), with n0 = num0 /
                    // den0 and n1 = (sos[i, 2] - 2 fs sos[i, 1]) / den0. Multiplying top and
                    // bottom by (1 + K1 z^-1) stores it in second-order form with denominator 1 -
                    // K1^2 z^-2, so filterCheck's two-coefficient test applies.
                    num0 = (2 * sos[i, 1] * fs + sos[i, 2]);
                    den0 = (2 * sos[i, 4] * fs + sos[i, 5]);

                    double K1 = -1 * (sos[i, 5] -2*fs*sos[i,4])/den0;

                    // Example: a low pass at fc = fs / 4 prewarps s + 1 to s / (2 fs) + 1. That
                    // gives den0 = 2, K1 = 0 and the row [0.5, 0.5, 0, 1, 0, 0].
                    sos_z[i, 0] = num0 / den0;
                    sos_z[i, 1] = num0 / den0 * K1 + (sos[i, 2] - 2 * fs * sos[i, 1]) / den0;
                    sos_z[i, 2] = K1 * ((sos[i, 2] - 2 * fs * sos[i, 1]) / den0);
                    sos_z[i, 3] = 1;
                    sos_z[i, 4] = 0;
                    sos_z[i, 5] = -(K1 * K1);

                }
            }

            return sos_z;
        }

        //filter checker
        private bool filterCheck(double[,] sos, int n)
        {
            float coef1, coef2;

            // Columns 4 and 5 are rounded to float and tested with the same triangle, |a2| < 1 and
            // |a1| < 1 + a2. The first failing row returns false.
            for (int i = 0; i < n; i++)
            {
                coef1 = (float)sos[i, 4];
                coef2 = (float)sos[i, 5];
                if ((Math.Abs(coef2) >= 1.0) || (Math.Abs(coef1) >= (1.0 + coef2)))
                { // filtro inestable:
                    return false;
                }
            }
            return true;
        }

        // PEQ By the difference method
        public bool CalcPEQDCoef(double f0, double octaveBand, double fs, 
            out double az1, out double az2, out double bz0, out double bz1, out double bz2)
        {
            // The numerator [a2, a1, 1] is the denominator [1, a1, a2] reversed, which makes an
            // all-pass section with magnitude 1 at every frequency. The method returns true
            // without a stability test.
            double c, a1, a2, b0, b1, b2;
            double arg1 = 2 * Math.PI * f0 / fs;
            // octaveBand enters linearly here, scaled by pi / fs. For 0 < BW < pi / 2, tan(BW) is
            // positive, so a2 lies between -1 and 1.
            double BW = Math.PI * octaveBand / fs;
            // For f0 = fs / 4, c = -cos(pi / 2) = 0, so a1 and b1 are 0.
            c = -Math.Cos(arg1);
            a2 = (1 - Math.Tan(BW)) / (1 + Math.Tan(BW));
            a1 = c * (1 + a2);

            b0 = a2;
            b1 = c * (1 + a2);
            b2 = 1;
          
            bz0 = b0;
            bz1 = b1;
            bz2 = b2;
            az2 = a2;
            az1 = a1;

            return true;
        }
    }
}
