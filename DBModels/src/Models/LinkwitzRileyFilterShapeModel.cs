/*
 * Builds Linkwitz-Riley crossover coefficients by reusing ButterworthFilterShapeModel. The fourth
 * order is one second-order Butterworth section placed twice, and the eighth order is a
 * fourth-order Butterworth pair placed twice, all in the caller's BiquadModel array. The array
 * needs two entries for the fourth order and four for the eighth, and the four biquads
 * NewFilterModel creates for crossover filters cover both.
 */
using NorroVia.Models;
using System;

namespace DBModels.Models
{
    class LinkwitzRileyFilterShapeModel
    {
        private BiquadModel[] _biQuads;

        public LinkwitzRileyFilterShapeModel()
        {

        }

        public LinkwitzRileyFilterShapeModel(BiquadModel[] BiQuads)
        {
            _biQuads = BiQuads;
        }

        /// <summary>
        /// FIRST_ORDER and ORDERS_NUMBER match no case, so the array is left unchanged.
        /// </summary>
        public void CalcCoeff(double fc, double samplingFreq, NewFilterModel.EFilterType filterType, NewFilterModel.EFilterOrder filterOrder)
        {
            ButterworthFilterShapeModel myButterworth = null;
            BiquadModel [] myBiquads = null;

            switch (filterOrder)
            {
                case NewFilterModel.EFilterOrder.SECOND_ORDER:
                    switch (filterType)
                    {
                        case NewFilterModel.EFilterType.HIGH_PASS:
                            // The second-order case moves the cutoff by 3^(1/4) ≈ 1.316, up for
                            // high pass and down for low pass, so 1000 Hz becomes about 1316 or
                            // 760 Hz before the Butterworth design.
                            fc = fc * Math.Sqrt(Math.Sqrt(3));
                            break;

                        case NewFilterModel.EFilterType.LOW_PASS:
                            fc = fc / Math.Sqrt(Math.Sqrt(3));
                            break;
                    }
                    myButterworth = new ButterworthFilterShapeModel(_biQuads);
                    myButterworth.CalcCoeff(fc, samplingFreq, filterType, filterOrder);
                    break;

                case NewFilterModel.EFilterOrder.FOURTH_ORDER:
                    myBiquads = new BiquadModel[1];
                    myBiquads[0] = new BiquadModel();
                    myButterworth = new ButterworthFilterShapeModel(myBiquads);
                    myButterworth.CalcCoeff(fc, samplingFreq, filterType, NewFilterModel.EFilterOrder.SECOND_ORDER);

                    // Placing the same section in the next slot squares the response, which gives
                    // twice the slope of the second-order Butterworth design.
                    _biQuads[0] = myBiquads[0];
                    _biQuads[1] = _biQuads[0];
                    break;

                case NewFilterModel.EFilterOrder.EIGHTH_ORDER:
                    myBiquads = new BiquadModel[2];
                    myBiquads[0] = new BiquadModel();
                    myBiquads[1] = new BiquadModel();

                    myButterworth = new ButterworthFilterShapeModel(myBiquads);
                    myButterworth.CalcCoeff(fc, samplingFreq, filterType, NewFilterModel.EFilterOrder.FOURTH_ORDER);

                    // The two fourth-order sections fill slots 0 and 1 and are then repeated in
                    // slots 2 and 3, squaring the fourth-order response.
                    _biQuads[0] = myBiquads[0];
                    _biQuads[1] = myBiquads[1];
                    _biQuads[2] = _biQuads[0];
                    _biQuads[3] = _biQuads[1];
                    break;
            }
        }
    }
}
