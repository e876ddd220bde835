/*
 * Gives each audio channel its own NewEqualizerModel and CompressorModel on top of the inherited
 * signal model, and saves them along with the solo, source, name and lock settings through
 * DataContract serialization.
 */
using NorroVia.Models;
using System.Runtime.Serialization;

namespace DBModels.Models
{
    [DataContract]
    public class AudioChannelModel : AudioSignalModel
    {
        public AudioChannelModel()
            : base()
        {
            EqMdl = new NewEqualizerModel();
            CmpMdl = new CompressorModel();
        }

        /// <summary>
        /// The number of filters that NewEqualizerModel builds.
        /// </summary>
        public const int STANDARD_FILTERS_NUMBER = 12;
        public const int XOVER_FILTERS_NUMBER = 2;
        
        [DataMember]
        public NewEqualizerModel EqMdl { get; set; }

        [DataMember]
        public CompressorModel CmpMdl { get; set; }

        /// <summary>
        /// Nullable, so a channel can be saved with no solo state.
        /// </summary>
        [DataMember]
        public bool? Solo { get; set; }

        [DataMember]
        public byte Source { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public bool Locked { get; set; }

    }
}
