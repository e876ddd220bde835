/*
 * Checks the DSP2class filter designs and ButterworthFilterModel by turning the coefficients they
 * return into a magnitude response at a 48 kHz sample rate and comparing its dB value at chosen
 * frequencies. Both Db helpers evaluate the transfer function on the unit circle, and the array
 * overload adds up the sections of a cascade. xUnit builds a new test-class instance for each
 * test, so each test gets a fresh dsp.
 */
using System;
using System.Numerics;
using DSP2;
using Xunit;

namespace Tests
{
    public class Dsp2Tests
    {
        const double Fs = 48000;
        readonly DSP2class dsp = new DSP2class();

        /// <summary>|H| in dB of b0 + b1 z^-1 + b2 z^-2 over 1 + a1 z^-1 + a2 z^-2 at f.</summary>
        static double Db(double b0, double b1, double b2, double a1, double a2, double f)
        {
            // z1 is z^-1 = e^(-j2πf/Fs): f = 0 gives 1, f = 12000 gives -j and f = Fs/2 = 24000
            // gives -1.
            Complex z1 = Complex.FromPolarCoordinates(1, -2 * Math.PI * f / Fs);
            // The denominator's leading term is fixed at 1, so a1 and a2 must come already divided
            // by a0, with the sign used in 1 + a1 z^-1 + a2 z^-2.
            Complex h = (b0 + b1 * z1 + b2 * z1 * z1) / (1 + a1 * z1 + a2 * z1 * z1);
            return 20 * Math.Log10(h.Magnitude);
        }

        /// <summary>
        /// Sections in cascade multiply, so their dB values add; each row holds b0, b1, b2 in
        /// columns 0 to 2 and a1, a2 in columns 4 and 5, and column 3 is not read.
        /// </summary>
        static double Db(double[,] sos, double f)
        {
            double db = 0;
            for (int i = 0; i < sos.GetLength(0); i++)
                db += Db(sos[i, 0], sos[i, 1], sos[i, 2], sos[i, 4], sos[i, 5], f);
            return db;
        }

        [Fact]
        public void ParametricEqGivesItsGainAtF0AndACutUndoesTheBoost()
        {
            double a1, a2, b0, b1, b2, c1, c2, d0, d1, d2;
            Assert.True(dsp.CalcPEQCoef(1000, 1, 6, Fs, out a1, out a2, out b0, out b1, out b2));
            Assert.Equal(6, Db(b0, b1, b2, a1, a2, 1000), 3);
            Assert.Equal(0, Db(b0, b1, b2, a1, a2, 10), 1);
            // A -6 dB cut at the same f0 and Q, cascaded with the boost, must sum to 0 dB to six
            // decimals below, at and above f0, so each must be the exact inverse of the other.
            Assert.True(dsp.CalcPEQCoef(1000, 1, -6, Fs, out c1, out c2, out d0, out d1, out d2));
            foreach (double f in new[] { 100.0, 707, 1000, 1414, 8000 })
                Assert.Equal(0, Db(b0, b1, b2, a1, a2, f) + Db(d0, d1, d2, c1, c2, f), 6);
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        public void ShelvesHaveTheirGainAtOneEndAndNoneAtTheOther(int order)
        {
            double a1, a2, b0, b1, b2;
            Assert.True(dsp.CalcShelvCoef(1000, 6, FilterModel.EFilterType.SHELVING_LOW, order, Fs, out a1, out a2, out b0, out b1, out b2));
            // At 0 Hz z^-1 = 1 and the gain is (b0+b1+b2)/(1+a1+a2); at Fs/2 z^-1 = -1. The low
            // shelf holds its 6 dB at the first and none at the second, and the high shelf below
            // mirrors this with -6 dB.
            Assert.Equal(6, Db(b0, b1, b2, a1, a2, 0), 2);
            Assert.Equal(0, Db(b0, b1, b2, a1, a2, Fs / 2), 2);
            Assert.True(dsp.CalcShelvCoef(1000, -6, FilterModel.EFilterType.SHELVING_HIGH, order, Fs, out a1, out a2, out b0, out b1, out b2));
            Assert.Equal(0, Db(b0, b1, b2, a1, a2, 0), 2);
            Assert.Equal(-6, Db(b0, b1, b2, a1, a2, Fs / 2), 2);
        }

        [Theory]
        [InlineData(FilterModel.EFilterType.LOW_PASS)]
        [InlineData(FilterModel.EFilterType.HIGH_PASS)]
        public void SecondOrderSectionIsThreeDbDownAtF0(FilterModel.EFilterType type)
        {
            double a1, a2, b0, b1, b2;
            // Q 0.7071 ≈ 1/√2, for which a second-order section should sit at 20·log10(1/√2) ≈
            // -3.01 dB at f0.
            dsp.Calc_IIR_Coeff(1000, 1, 0.7071, type, out a1, out a2, out b0, out b1, out b2, Fs);
            Assert.Equal(-3.01, Db(b0, b1, b2, a1, a2, 1000), 2);
            double pass = type == FilterModel.EFilterType.LOW_PASS ? 10 : 20000;
            Assert.Equal(0, Db(b0, b1, b2, a1, a2, pass), 1);
        }

        [Theory]
        [InlineData(FilterModel.FilterMethod.BUTTER, 5)]
        public void ButterworthDesignIsThreeDbDownAtFc(FilterModel.FilterMethod method, int order)
        {
            double[,] sos;
            double k;
            foreach (var type in new[] { FilterModel.EFilterType.LOW_PASS, FilterModel.EFilterType.HIGH_PASS })
            {
                Assert.True(dsp.IIR_design(1000, Fs, type, order, method, out sos, out k));
                Assert.Equal(-3.0103, Db(sos, 1000), 3);
            }
        }

        [Theory]
        [InlineData(FilterModel.FilterMethod.BESSEL, 1)]
        [InlineData(FilterModel.FilterMethod.BESSEL, 3)]
        [InlineData(FilterModel.FilterMethod.BESSEL, 5)]
        [InlineData(FilterModel.FilterMethod.ELLIPTIC, 5)]
        public void OddOrderDesignsAreStableLowPasses(FilterModel.FilterMethod method, int order)
        {
            double[,] sos;
            double k;
            Assert.True(dsp.IIR_design(1000, Fs, FilterModel.EFilterType.LOW_PASS, order, method, out sos, out k));
            Assert.True(Db(sos, 10) > Db(sos, 10000) + 20);
        }

        [Fact]
        public void DifferenceMethodSectionIsAllPass()
        {
            double a1, a2, b0, b1, b2;
            // An all-pass has |H| = 1 everywhere, so it must read 0 dB to nine decimals at 20 Hz,
            // 1 kHz and 15 kHz.
            Assert.True(dsp.CalcPEQDCoef(1000, 100, Fs, out a1, out a2, out b0, out b1, out b2));
            foreach (double f in new[] { 20.0, 1000, 15000 })
                Assert.Equal(0, Db(b0, b1, b2, a1, a2, f), 9);
        }

        static double ButterworthDb(ButterworthFilterModel model, int order, double f)
        {
            double a01, a02, b00, b01, b02, a11, a12, b10, b11, b12;
            model.CalcCoeff(1000, Fs, FilterModel.EFilterType.LOW_PASS, order, out a01, out a02, out b00, out b01, out b02, out a11, out a12, out b10, out b11, out b12);
            return Db(b00, b01, b02, a01, a02, f) + Db(b10, b11, b12, a11, a12, f);
        }

        [Fact]
        public void ButterworthModelMatchesTheDesignAndForgetsAnEarlierOrder()
        {
            var model = new ButterworthFilterModel();
            double[,] sos;
            double k;
            dsp.IIR_design(1000, Fs, FilterModel.EFilterType.LOW_PASS, 4, FilterModel.FilterMethod.BUTTER, out sos, out k);
            foreach (double f in new[] { 100.0, 1000, 3000 })
                Assert.Equal(Db(sos, f), ButterworthDb(model, 4, f), 3);
            // The same model, asked next for order 2, must give half power at 1 kHz by itself, so
            // nothing left from the order-4 call may show in its output.
            Assert.Equal(-3.0103, ButterworthDb(model, 2, 1000), 3);
        }
    }
}
