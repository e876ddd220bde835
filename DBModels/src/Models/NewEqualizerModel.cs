/*
 * Holds one channel's equalizer: twelve filters spaced evenly on a log scale from about 18 Hz to
 * 10 kHz, plus gain, delay, phase inversion and an enable flag, all saved by DataContract
 * serialization. CopyFrom copies another equalizer's settings filter by filter.
 */
using System;
using System.Collections.Generic;
using NorroVia.Models;
using System.Runtime.Serialization;

namespace DBModels.Models
{
    [DataContract]
    public class NewEqualizerModel 
    {
        public const byte EQ12_DESCRIPTOR_BUFFER_SIZE = 104;
        
        public const int SET_12EQ_FILTER_DATA_CMD = 4142;
        public const int SET_12EQ_FILTER_DESCRIPTOR_CMD = 4147;
        public const int GET_12EQ_FILTER_DESCRIPTOR_CMD = 4148;

        public byte Line { get; set; }
        public byte Id { get; set; }
        public UInt16 Index { get; set; }

        [DataMember]
        public List<NewFilterModel> Filters { get; set; }

        [DataMember]
        public float? Gain { get; set; }

        [DataMember]
        public uint? Delay { get; set; }

        [DataMember]
        public bool? InvertedPhase { get; set; }
        /// <summary>
        /// Impostazioni iniziali filtri grafici
        /// </summary>
        public NewEqualizerModel()
        {
            Delay = 0;
            Gain = 0;
            InvertedPhase = false;

            Filters = new List<NewFilterModel>();

            double exp_curr = Math.Log10(20);
            double exp_max = Math.Log10(20e3);
            // k = 10^((log10 20000 − log10 20)/12) = 10^0.25 ≈ 1.778, a quarter-decade step, and
            // the first filter sits at 20·k/2 ≈ 17.8 Hz.
            double k = Math.Pow(10, (exp_max - exp_curr) / AudioChannelModel.STANDARD_FILTERS_NUMBER);
            double freq = 20 * k / 2; //First filter freq


            for (int i = 0; i < AudioChannelModel.STANDARD_FILTERS_NUMBER; i++)
            {
             // Only the stored value is truncated to int. freq keeps full precision, so the
             // steps do not drift.
             Filters.Add(new Models.NewFilterModel((int)freq));
             // Each step multiplies by k, so the filters run 17.8, 31.6, 56.2, 100 and so on up to
             // 10000, and the first three are stored as 17, 31 and 56.
             freq = k * freq;
            }

            Disabled = false;
        }

        internal void CopyFrom(NewEqualizerModel src)
        {
            // The loop counts the source's filters but indexes this list too, so this equalizer
            // needs at least as many filters; any two built by the constructor have twelve each.
            for (int filterIndex = 0; filterIndex < src.Filters.Count; filterIndex++)
            {
                Filters[filterIndex].CopyFrom(src.Filters[filterIndex]);
            }
            Gain = src.Gain;
            Delay = src.Delay;
            InvertedPhase = src.InvertedPhase;
            Disabled = src.Disabled;

        }

        [DataMember]
        public static byte Version { get; set; }
     
        public static byte CURRENT_EQ_VERSION = 1;

        [DataMember]
        public bool Disabled { get; set; }
    }
}
