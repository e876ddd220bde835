/*
 * Holds the state of an eight-channel audio processor with two inputs and six outputs at a fixed
 * 48 kHz sampling rate. The constructor builds one AudioChannelModel per channel plus a
 * crossover/equalizer model, and the [DataMember] properties are what DataContract serialization
 * saves and restores. Status values such as Fault, Locked and the active stored preset are not
 * marked, so they are not saved. Command codes and preset size limits are public constants, and
 * static fields give the model's brand and type IDs.
 */
using NorroVia.Models;
using System;
using System.Windows;
using System.Runtime.Serialization;
using NorroVia.ViewModels;


namespace DBModels.Models
{
    [DataContract]
    class AC26NModel : DBSynopticObjectModel
   {

        public const byte INPUT_AUDIO_CHANNELS = 2;
        public const byte OUTPUT_AUDIO_CHANNELS = 6;
        /// <summary>
        /// The sum of 2 inputs and 6 outputs is 8, and createAudioChannelsMdl sizes the channel
        /// array with exactly this count.
        /// </summary>
        public const byte AUDIO_CHANNELS_COUNT = INPUT_AUDIO_CHANNELS + OUTPUT_AUDIO_CHANNELS;
        public const double SAMPLING_FREQUENCY = 48000f;
        
        public const int SET_SWITCH_CMD = 0x27;
        /// <summary>
        /// The advanced-preset commands run consecutively from 0x113 to 0x116, and the lock and
        /// unlock codes 279 and 280 continue the series as 0x117 and 0x118 written in decimal.
        /// </summary>
        public const int RECALL_ADV_PRESET_CMD = 0x113;
        public const int STORE_ADV_PRESET_CMD = 0x114;
        public const int GET_ADV_PRESET_CMD = 0x115;
        public const int CLEAR_ADV_PRESET_CMD = 0x116;
        public const int LOCK_PROCESSOR_PW8_CMD = 279;
        public const int UNLOCK_PROCESSOR_PW8_CMD = 280;

        public const byte PRESETS_MAX_NUMBER = 32; //numero massimo di preset
        public const byte PRESET_MAX_BUFFER_SIZE = 24; //dimensione buffer preset
        public const byte PRESET_NAME_LEN = 16; //lunghezza nome preset
        
        

        
        /// <summary>
        /// Metodo di inizializzazione della sinottica; viene chiamato subito dopo la creazione dell’oggetto connesso al dispositivo,
        /// e dopo il SetSwitch(ON)
        /// </summary>
        public override void OnStartup()
        {
            base.OnStartup();
        }

        public AC26NModel()
            : base()
        {
            // These three inherited flags are set per model: this one turns GroupEnable and
            // FuncEnable off and MultiEnable on, while DVADRK20MModel sets all three false.
            GroupEnable = false;
            FuncEnable = false;
            MultiEnable = true;

            // A DataContractSerializer does not run constructors, so on loading, the channel array
            // and XOversEqMdl come only from the saved data.
            createAudioChannelsMdl();

            XOversEqMdl = new XOversEqualizerModel();
        }

        /// <summary>
        /// Tipo di View da utilizzare
        /// </summary>
        public override Type DetailViewType
        {
            get
            {
                return typeof(Views.AC26NPanel2);
            }
        }

        private void createAudioChannelsMdl()
        {
            AudioChannelsMdl = new AudioChannelModel[AUDIO_CHANNELS_COUNT];

            for (ushort i = 0; i < AUDIO_CHANNELS_COUNT; i++)
            {
                // Every channel, input or output, starts with DBR 0 and RMS 1000.
                AudioChannelsMdl[i] = new AudioChannelModel();
                AudioChannelsMdl[i].DBR = 0;
                AudioChannelsMdl[i].RMS = 1000;
            }
        }

        [DataMember]
        public AudioChannelModel[] AudioChannelsMdl
        {
            get;
            set;
        }

        [DataMember]
        public byte InputSource
        {
            get;
            set;
        }

        [DataMember]
        public byte InPairConf
        {
            get;
            set;
        }

        [DataMember]
        public byte Out12PairConf
        {
            get;
            set;
        }

        [DataMember]
        public byte Out34PairConf
        {
            get;
            set;
        }

        [DataMember]
        public byte Out56PairConf
        {
            get;
            set;
        }

        [DataMember]
        public byte DigOutConf
        {
            get;
            set;
        }

        [DataMember]
        public byte DigInPad
        {
            get;
            set;
        }

        [DataMember]
        public XOversEqualizerModel XOversEqMdl
        {
            get;
            set;
        }

        /// <summary>
        /// Fault, Locked, ActiveStoredPresetID and ActiveStoredPresetName carry no [DataMember], so
        /// they are not saved and hold default values after loading.
        /// </summary>
        public bool Fault { get; set; }

        /// <summary>
        /// Nullable, so a saved model can have no mute state as well as on or off.
        /// </summary>
        [DataMember]
        public bool? Mute { get; set; }

        public bool Locked { get; set; }

        [DataMember]
        public String Name { get; set; }

        [DataMember]
        public uint InputMuteStatesSaved
        {
            get;
            set;
        }

        [DataMember]
        public uint OutputMuteStatesSaved
        {
            get;
            set;
        }

        public byte? ActiveStoredPresetID
        {
            get;
            set;
        }

        public string ActiveStoredPresetName
        {
            get;
            set;
        }

        public override double SamplingFreq
        {
            get
            {
                return SAMPLING_FREQUENCY;
            }
        }

        /// <summary>
        /// Brand 0 with type ID 8 sets this model apart from the other brand-0 models in this
        /// folder, which use type IDs 2 to 7.
        /// </summary>
        public static byte TypeBrand = 0;

        public static ushort TypeTypeID = 8;
        public static uint TypeVID = 0x2551;
        public static uint TypePID = 0x1073;
    }
}
