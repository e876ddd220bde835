/*
 * Holds the saved settings of a two-stage dynamics compressor: each stage has its own threshold
 * and ratio, and attack, release, hold and post-gain are shared. The constructor starts from the
 * default constants, and command codes and a buffer size are kept as constants for exchanging
 * these settings.
 */
using NorroVia.Models;
using System.Runtime.Serialization;

namespace DBModels.Models
{
    [DataContract]
    public  class CompressorModel 
    {
        public const float DBU_MASKING_VALUE = 24.0f;

        public const float RATIO_1_DEFAULT = 1.0f;
        public const float RATIO_2_DEFAULT = 1.0f;
        public const float THRESHOLD_1_DEFAULT = -18.0f;
        public const float THRESHOLD_2_DEFAULT = -72.0f;
        public const float ATTACK_TIME_DEFAULT = 20.0f;
        public const float RELEASE_TIME_DEFAULT = 100.0f;
        public const float HOLD_TIME_DEFAULT = 0.0f;
        public const float POSTGAIN_DEFAULT = 0.0f;

        /// <summary>
        /// Three consecutive codes from 0x1122 to 0x1124: set a value, set the descriptor and get
        /// the descriptor.
        /// </summary>
        public const int SET_DRC_VALUE_CMD = 0x1122;
        public const int SET_DRC_DESCRIPTOR_CMD = 0x1123;
        public const int GET_DRC_DESCRIPTOR_CMD = 0x1124;

        /// <summary>
        /// Not a [DataMember], so it is neither saved nor restored, and it is false after loading.
        /// </summary>
        public bool DisableSend { get; set; }

        [DataMember]
        public float Attack { get; set; }
        [DataMember]
        public float Release { get; set; }
        [DataMember]
        public float Hold { get; set; }
        [DataMember]
        public float PostGain { get; set; }
        [DataMember]
        public float Threshold { get; set; }
        [DataMember]
        public float Threshold2 { get; set; }
        [DataMember]
        public float Ratio { get; set; }
        [DataMember]
        public float Ratio2 { get; set; }

        public const byte DRC_BUFFER_SIZE = 18;
        /// <summary>
        /// Impostazioni iniziali compressione
        /// </summary>
        public CompressorModel()
        {
            // Ratio 1 in both stages means no gain reduction until changed. PostGain and Disabled
            // keep 0 and false.
            Attack = ATTACK_TIME_DEFAULT;
            Release = RELEASE_TIME_DEFAULT;
            Hold = HOLD_TIME_DEFAULT;
            Threshold = THRESHOLD_1_DEFAULT;
            Ratio = RATIO_1_DEFAULT;
            Threshold2 = THRESHOLD_2_DEFAULT;
            Ratio2 = RATIO_2_DEFAULT;
        }

        /// <summary>
        /// Saved with the other settings; the constructor leaves it false.
        /// </summary>
        [DataMember]
        public bool Disabled { get; set; }
    }
}
