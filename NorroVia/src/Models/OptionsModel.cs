/*
 * Equalizer, solo, preset and mute options saved through data-contract serialization. A static
 * counter makes only the first OptionsModel restored editable by default.
 */
using System.Runtime.Serialization;

namespace NorroVia.Models
{
    [DataContract]
    public class OptionsModel
    {
        #region Get Set
        /// <summary>
        /// Shared by all instances, incremented on each deserialization and never reset in this
        /// class; it picks the IsFilterEditable default.
        /// </summary>
        static public int count;
        [DataMember]
        public bool EqGainLive { get; set; }
        [DataMember]
        public bool EqFilterLive { get; set; }
        [DataMember]
        public bool EqSendConfirm { get; set; }
        [DataMember]
        public bool SoloSendConfirm { get; set; }
        [DataMember]
        public bool PresetSendConfirm { get; set; }
        [DataMember]
        public bool MuteSendConfirm { get; set; }
        public OptionsModel() {
            EqGainLive = false;
            EqSendConfirm = false;
            EqDelayLive = false;
            SoloSendConfirm = false;
            FastStart = false;
            PresetSendConfirm = false;
            MuteSendConfirm = false;
            IsFilterEditable = true;
        }

        [DataMember]
        public bool EqDelayLive { get; set; }

        [DataMember(Order = 2)]
        public bool IsFilterEditable { get; set; }

        [OnDeserializing()]
        void SetIsFilterEditableDefault(StreamingContext c)
        {
            // Runs before members are read, so count 0 gives true and any later count gives false,
            // while a stored IsFilterEditable still overwrites either value.
            if (count == 0) { IsFilterEditable = true; }
            else { IsFilterEditable = false; }
            count++;

        }

        [DataMember]
        public bool ReadOnly { get; set; }


        [DataMember]
        public bool FastStart { get; set; }

        #endregion
    }
}
