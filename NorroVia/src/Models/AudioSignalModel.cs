/*
 * Holds one audio signal's level and status values; only the nullable Mute and GP1 flags are
 * serialized. CopyFrom transfers Status, Mute, GP1 and GP2 from another instance and leaves Zero,
 * RMS, DBR and Fault untouched.
 */
namespace NorroVia.Models
{
    using System.Runtime.Serialization;
    
    [DataContract]
    public class AudioSignalModel
    {
        public AudioSignalModel()
        {
            Mute = false;
            RMS = 0xFFFF;
        }

        public byte Zero { get; set; }

        public ushort RMS { get; set; }

        public ushort DBR { get; set; }

        public byte Status { get; set; }

        [DataMember]
        public bool? Mute { get; set; }

        public bool Fault { get; set; }

        [DataMember]
        public bool? GP1 { get; set; }

        public bool GP2 { get; set; }

        public virtual void CopyFrom(AudioSignalModel _asm)
        {
            Status = _asm.Status;
            Mute = _asm.Mute;
            GP1 = _asm.GP1;
            GP2 = _asm.GP2;
        }
    }
}
