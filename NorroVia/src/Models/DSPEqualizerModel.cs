/*
 * Models a DSP equalizer as a list of filters, and in the base class also gain, delay and phase
 * inversion, packing these into byte buffers and reading them back. EqualizerModel.ToBuffer writes
 * gain, delay and eight filter coefficient blocks. ToBufferDescr writes eight filter descriptors,
 * gain, a delay scaled to the sample rate, then the coefficients, and FromBuffer reads filter
 * data, gain and delay back in that order. CustomEqualizerModel keeps only the filters and writes
 * each filter's descriptor next to its coefficients. AlgoEqModel wraps its own copy of a
 * CustomEqualizerModel as an EQ algorithm.
 */
namespace NorroVia.Models
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Runtime.Serialization;

    using NorroVia.Utils;

    [DataContract]
    public class EqualizerModel
    {
        /// <summary>
        /// These four fields place the low-pass filter and its auxiliary slot in the last two
        /// positions and the high-pass filter and its auxiliary slot in the first two. They are set
        /// by the constructor and again after deserialization.
        /// </summary>
        private int lp_filter_index;
        private int lp_aux_index;

        private int hp_filter_index;
        private int hp_aux_index;

        public List<FilterModel> Filters { get { return filters; } }

        [DataMember]
        private List<FilterModel> filters = new List<FilterModel>();

        public int MaxBiQuad;
        /// <summary>
        /// Spreads _nf peaking filters geometrically between 20 Hz and 20 kHz: p = 10^(3/_nf), and
        /// filter i gets 10 * p^(i+1) truncated to an int. With _nf = 8, p is about 2.371 and the
        /// first frequencies are 23, 56, 133 and 316 Hz. With _nf below 2 the low-pass auxiliary
        /// index is negative.
        /// </summary>
        public EqualizerModel(int _nf = 8, int _maxBiQuad = 8)
        {
            MaxBiQuad = _maxBiQuad;
            double nf0 = Math.Log10(20);
            double nf1 = Math.Log10(20000);
            double p = Math.Pow(10, (nf1 - nf0) / _nf);
            double k = 20 * p / 2;

            lp_filter_index = _nf - 1;
            lp_aux_index = _nf - 2;

            hp_filter_index = 0;
            hp_aux_index = 1;

            for (int i = 0; i < _nf; i++)
            {
                filters.Add(new FilterModel((int)k, FilterModel.EFilterType.PEQ));
                k = k * p;
            }
            Disabled = false;
        }

        [DataMember]
        public float Gain { get; set; } //dB

        [DataMember]
        public uint Delay { get; set; } //Samples

        [DataMember]
        public bool InvertedPhase { get; set; }

        /// <summary>
        /// Static, so every equalizer shares one value; CheckFilterPosition rearranges filters only
        /// while it is 0.
        /// </summary>
        [DataMember]
        public static byte Version { get; set; }

        public static byte CURRENT_EQ_VERSION = 1;

        public bool Disabled { get; set; }

        public const uint MAX_DELAY_SAMPLES = 6000;
        public const float GAIN_MIN = -90;
        public const float GAIN_MAX = 10;

        /// <summary>
        /// Filter positions in version 0 data: low-pass in slot 0 with its auxiliary in slot 7, and
        /// high-pass in slot 1 with its auxiliary in slot 6.
        /// </summary>
        private const int LP_FILTER_INDEX_v0 = 0;
        private const int LP_AUX_INDEX_v0 = 7;

        private const int HP_FILTER_INDEX_v0 = 1;
        private const int HP_AUX_INDEX_v0 = 6;

        /// <summary>
        /// Copies filter settings slot by slot up to this equalizer's filter count, so _src needs
        /// at least as many filters, then copies gain, delay, phase and the disabled flag.
        /// </summary>
        public virtual void CopyFrom(EqualizerModel _src)
        {
            for (int i = 0; i < Filters.Count; i++)
            {
                Filters[i].CopyFrom(_src.Filters[i]);
            }
            Gain = _src.Gain;
            Delay = _src.Delay;
            InvertedPhase = _src.InvertedPhase;
            Disabled = _src.Disabled;            
        }

        /// <summary>
        /// Acts only when Version is 0. A high-pass or low-pass filter found away from its current
        /// slot means the data uses the version 0 layout; this is accepted only if that filter sits
        /// in its version 0 slot, and otherwise an exception is thrown. All four filters are read
        /// into temporaries before any write because the old and new slots overlap. With 8 filters,
        /// old slots 1, 6, 7 and 0 move to slots 0, 1, 6 and 7.
        /// </summary>
        internal virtual void CheckFilterPosition()
        {
            FilterModel tmp_hpf, tmp_aux_hpf, tmp_filter, tmp_aux;

            for (int i = 0; i < Filters.Count; i++)
            {
                if (FilterModel.IsHighPass(Filters[i].FilterType) && (i != hp_filter_index) && 
                    Version == 0)
                {
                    if (i != HP_FILTER_INDEX_v0)
                        throw new Exception("wrong file format");
                    tmp_hpf = Filters[HP_FILTER_INDEX_v0];
                    tmp_aux_hpf = Filters[HP_AUX_INDEX_v0];
                    tmp_filter = Filters[LP_FILTER_INDEX_v0];
                    tmp_aux = Filters[LP_AUX_INDEX_v0];

                    Filters[hp_aux_index] = tmp_aux_hpf;
                    Filters[hp_filter_index] = tmp_hpf;
                    Filters[lp_aux_index] = tmp_aux;
                    Filters[lp_filter_index] = tmp_filter;
                }
            }

            for (int i = 0; i < Filters.Count; i++)
            {
                if ((Filters[i].FilterType == FilterModel.EFilterType.LOW_PASS) 
                    && (i != lp_filter_index) && Version == 0)
                {
                    if (i != LP_FILTER_INDEX_v0)
                        throw new Exception("wrong file format");
                    tmp_hpf = Filters[HP_FILTER_INDEX_v0];
                    tmp_aux_hpf = Filters[HP_AUX_INDEX_v0];
                    tmp_filter = Filters[LP_FILTER_INDEX_v0];
                    tmp_aux = Filters[LP_AUX_INDEX_v0];

                    Filters[hp_aux_index] = tmp_aux_hpf;
                    Filters[hp_filter_index] = tmp_hpf;
                    Filters[lp_aux_index] = tmp_aux;
                    Filters[lp_filter_index] = tmp_filter;

                }
            }
        }

        /// <summary>
        /// Deserialization skips the constructor, which would leave all four slot indices at 0, so
        /// this recomputes them from the restored filter count.
        /// </summary>
        [OnDeserialized]
        private void setDefaultValue(StreamingContext c)
        {
            int nf = filters.Count;
            lp_filter_index = nf - 1;
            lp_aux_index = nf - 2;
            hp_filter_index = 0;
            hp_aux_index = 1;
        }

        public enum EEqType
        {
            BQ8,
            BQ24,
        }

        /// <summary>
        /// Layout: a 4-byte float linear gain, a 4-byte delay in samples, then coefficient blocks
        /// for exactly 8 filters, so the list must hold at least 8. When Disabled, each block comes
        /// from a default 4000 Hz peaking filter instead. Bytes follow BitConverter, which uses the
        /// machine's byte order.
        /// </summary>
        public virtual void ToBuffer(byte[] data, ref int index)
        {
            // Converts dB to linear amplitude: -6 dB gives about 0.501, sent as -0.501 when the
            // phase is inverted. At or below -90 dB the gain is forced to 0.
            float linearGain = (float)Math.Pow(10, Gain / 20f);
            if (InvertedPhase)
            {
                linearGain = -linearGain;
            }
            if(Gain <= GAIN_MIN)
                linearGain = 0.0f;
            byte[] tab = BitConverter.GetBytes(linearGain);
            data[index++] = tab[0];
            data[index++] = tab[1];
            data[index++] = tab[2];
            data[index++] = tab[3];

            tab = BitConverter.GetBytes(Delay);
            data[index++] = tab[0];
            data[index++] = tab[1];
            data[index++] = tab[2];
            data[index++] = tab[3];

            if (Disabled)
            {
                for (int i = 0; i < 8; i++)
                {
                    FilterModel tempFilterModel = new FilterModel(4000, FilterModel.EFilterType.PEQ);
                    tempFilterModel.ToBuffer(data, ref index);
                }
            }
            else
            {
                for (int i = 0; i < 8; i++)
                {
                    filters[i].ToBuffer(data, ref index);
                }
            }
        }

        /// <summary>
        /// Writes eight filter descriptors first, then the same gain as ToBuffer, then the delay
        /// rescaled for fs, then the eight coefficient blocks.
        /// </summary>
        public virtual void ToBufferDescr(byte[] data, ref int index, double fs)
        {
            for (int i = 0; i < 8; i++)
            {
                // Writes the descriptor as inactive, then restores IsActive to its prior value.
                if (Disabled)
                {
                    bool wasActive = filters[i].IsActive;
                    filters[i].IsActive = false;
                    filters[i].ToBufferDescr(data, ref index);
                    filters[i].IsActive = wasActive;
                }
                else
                {
                    filters[i].ToBufferDescr(data, ref index);
                }
            }

            float linearGain = (float)Math.Pow(10, Gain / 20f);
            if (InvertedPhase)
            {
                linearGain = -linearGain;
            }
            if (Gain <= GAIN_MIN)
                linearGain = 0.0f;
            byte[] tab = BitConverter.GetBytes(linearGain);
            data[index++] = tab[0];
            data[index++] = tab[1];
            data[index++] = tab[2];
            data[index++] = tab[3];

            // Delay is kept in samples at 96 kHz and converted to the rate fs with truncation: 960
            // samples at fs = 48000 become 480.
            double dd = (double)Delay;
            uint d = (uint)(dd * (fs / 96000.0));
            tab = BitConverter.GetBytes(d);
            data[index++] = tab[0];
            data[index++] = tab[1];
            data[index++] = tab[2];
            data[index++] = tab[3];

            if (Disabled)
            {
                for (int i = 0; i < 8; i++)
                {
                    FilterModel tempFilterModel = new FilterModel(4000, FilterModel.EFilterType.PEQ);
                    tempFilterModel.ToBuffer(data, ref index);
                }
            }
            else
            {
                for (int i = 0; i < 8; i++)
                {
                    filters[i].ToBuffer(data, ref index);
                }
            }
        }

        /// <summary>
        /// Reads from offset 5, skipping a 5-byte header. A linear 0, the hard mute that ToBuffer
        /// writes for a Gain at or below GAIN_MIN, reads back as GAIN_MIN; any failure, including
        /// an infinite or NaN gain, resets the whole equalizer to defaults.
        /// </summary>
        public virtual void FromBuffer(byte[] data, double fs)
        {
            try
            {
                int index = 5;
                // Read order is filters, gain, delay, the order in which ToBufferDescr writes
                // descriptors, gain and delay.
                for (int i = 0; i < 8; i++)
                {
                    filters[i].FromBuffer(data, ref index);
                }
                float gain = BitConverter.ToSingle(data, index);
                // A negative gain means inverted phase, and its magnitude converts back to dB:
                // -0.501 gives about -6 dB with InvertedPhase true.
                InvertedPhase = Math.Sign(gain) == -1;
                float gaindB;
                if (gain < 0)
                {
                    gaindB = (float)(20 * Math.Log10(-gain));
                }
                else
                {
                    gaindB = (float)(20 * Math.Log10(gain));
                }
                if (gain == 0)
                {
                    gaindB = GAIN_MIN;
                }

                if (!float.IsNaN(gaindB) && !float.IsInfinity(gaindB))
                {
                    Gain = gaindB;
                }
                else
                {
                    throw new Exception("Gain NAN");
                }
                index += 4;

                uint delay = BitConverter.ToUInt32(data, index);
                double delayd = delay;
                // Reverses the ToBufferDescr scaling: 480 samples at fs = 48000 become 960. Both
                // conversions truncate, so a round trip can lose a sample; for example, 961
                // becomes 480 and then 960.
                Delay = (uint)(delayd * (96000.0 / fs));
                index += 4;
            }
            catch
            {
                CopyFrom(new EqualizerModel(8, 8));
            }
        }

        /// <summary>
        /// Fails on the first filter that its own Validate rejects, and that filter may add to log.
        /// It also fails when the filters need more than 8 biquads in total, when Delay exceeds
        /// 6000 samples, or when Gain leaves the range -90 to 10 dB; these last three checks fail
        /// without writing to log. Each filter is counted with its order plus one.
        /// </summary>
        internal virtual bool Validate(ref string log)
        {
            int bqCount = 0;
            foreach (FilterModel f in filters)
            {
                if (!f.Validate(ref log)) return false;
                bqCount += FilterModel.NeededBiQuad(f.FilterType, (int)f.FilterOrder + 1);
            }
            if (bqCount > 8) return false;
            if (Delay > EqualizerModel.MAX_DELAY_SAMPLES) return false;
            if (Gain > GAIN_MAX) return false;
            if (Gain < GAIN_MIN) return false;
            return true;
        }
    }

    /// <summary>
    /// paramétrique EQ
    /// </summary>
    [DataContract]
    public class CustomEqualizerModel : EqualizerModel
    {
        public CustomEqualizerModel(int _nf = 8, int _maxBiQuad = 8)
            : base(_nf, _maxBiQuad)
        {
            
        }

        /// <summary>
        /// Copies only the filter settings and Disabled, since this class writes no gain, delay or
        /// phase.
        /// </summary>
        public override void CopyFrom(EqualizerModel _src)
        {
            for (int i = 0; i < Filters.Count; i++)
            {
                Filters[i].CopyFrom(_src.Filters[i]);
            }
            Disabled = _src.Disabled;            
        }

        /// <summary>
        /// Writes one coefficient block for each filter in the list, not a fixed 8, with no gain or
        /// delay before them. When Disabled, a default 4000 Hz peaking block replaces each filter's
        /// block.
        /// </summary>
        public override void ToBuffer(byte[] data, ref int index)
        {
            foreach (FilterModel filter in Filters)
            {
                if (Disabled)
                {
                    FilterModel tempFilterModel = new FilterModel(4000, FilterModel.EFilterType.PEQ);
                    tempFilterModel.ToBuffer(data, ref index);
                }
                else
                {
                    filter.ToBuffer(data, ref index);
                }
            }
        }

        /// <summary>
        /// Unlike the base layout, each filter's descriptor is followed at once by its
        /// coefficients. When Disabled, the descriptor is written as inactive, IsActive is
        /// restored, and a default 4000 Hz peaking block replaces the coefficients.
        /// </summary>
        public override void ToBufferDescr(byte[] data, ref int index, double fs)
        {
            foreach (FilterModel filter in Filters)
            {
                if (Disabled)
                {
                    bool wasActive = filter.IsActive;
                    filter.IsActive = false;
                    filter.ToBufferDescr(data, ref index);
                    filter.IsActive = wasActive;
                    FilterModel tempFilterModel = new FilterModel(4000, FilterModel.EFilterType.PEQ);
                    tempFilterModel.ToBuffer(data, ref index);
                }
                else
                {
                    filter.ToBufferDescr(data, ref index);
                    filter.ToBuffer(data, ref index);
                }
            }
        }

        /// <summary>
        /// Reads only filter data, starting at offset 5. On any failure, the filters and the
        /// Disabled flag are reset from a default 8-filter equalizer.
        /// </summary>
        public override void FromBuffer(byte[] data, double fs)
        {
            try
            {
                int index = 5;
                foreach (FilterModel filter in Filters)
                {
                    filter.FromBuffer(data, ref index);
                }
            }
            catch
            {
                CopyFrom(new CustomEqualizerModel(8, 8));
            }
        }

        /// <summary>
        /// Runs the same filter checks and 8-biquad budget as the base class, but without delay or
        /// gain limits.
        /// </summary>
        internal override bool Validate(ref string log)
        {
            int bqCount = 0;
            foreach (FilterModel f in Filters)
            {
                if (!f.Validate(ref log)) return false;
                bqCount += FilterModel.NeededBiQuad(f.FilterType, (int)f.FilterOrder + 1);
            }
            if (bqCount > 8) return false;
            return true;
        }
    }

    [DataContract]
    public class AlgoEqModel : AlgorithmModel
    {
        /// <summary>
        /// When an AlgoEqModel is loaded, the deserialized value fills this field; the
        /// constructor's copy is never made.
        /// </summary>
        [DataMember]
        CustomEqualizerModel custEq;
        public AlgoEqModel()
            : this(new CustomEqualizerModel(8, 8))
        {

        }

        /// <summary>
        /// Builds a fresh 8-filter equalizer and copies custEq's filter settings and Disabled flag
        /// into it. custEq must not be null, and the model does not keep custEq itself.
        /// </summary>
        public AlgoEqModel(CustomEqualizerModel custEq)
        {
            Kind = AlgorithmDataSource.EAlgoKind.EQ;
            this.custEq = new CustomEqualizerModel(8, 8);
            this.custEq.CopyFrom(custEq);
        }

        public CustomEqualizerModel CustomEqualizer
        {
            get
            {
                return custEq;
            }
        }
    }

}
