/*
 * Holds the float coefficients of one second-order section. The B terms form the numerator and the
 * A terms the denominator, both in powers of z^-1. ButterworthFilterModel writes two of these
 * sections and reads them back.
 */
namespace DSP2

{
    public class BiquadModel
    {
        // Numerator b0 + b1 z^-1 + b2 z^-2
        private float B0_;
        public float B0
        {
            get { return B0_;}
            set { B0_ = value; }
        }
        private float B1_;
        public float B1
        {
            get { return B1_; }
            set { B1_ = value; }
        }
        private float B2_;
        public float B2
        {
            get { return B2_; }
            set { B2_ = value; }
        }
        // denominator a0 + a1 z^-1 + a2 z^-2
        private float A0_;
        public float A0
        {
            get { return A0_; }
            set { A0_ = value; }
        }
        private float A1_;
        public float A1
        {
            get { return A1_; }
            set { A1_ = value; }
        }
        private float A2_;
        public float A2
        {
            get { return A2_; }
            set { A2_ = value; }
        }

        /// <summary>
        /// These defaults give H(z) = 1/1, a pass-through, which an order-2 Butterworth design
        /// relies on for its unused second section.
        /// </summary>
        public BiquadModel()
        {
            A0 = 1.0f;
            A1 = 0.0f;
            A2 = 0.0f;
            B0 = 1.0f;
            B1 = 0.0f;
            B2 = 0.0f;

        }
    }
}
