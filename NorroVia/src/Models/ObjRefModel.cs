/*
 * Data-contract reference to an object by controller, line and ID bytes, with a UniqueId given
 * only at construction.
 */
using System.Runtime.Serialization;

namespace NorroVia.Models
{
    [DataContract]
    public class ObjRefModel
    {
        public ObjRefModel(ushort uniqueid)
        {
            UniqueId = uniqueid;
        }

        public string GetStringId()
        {
            return ControllerID.ToString() + "." + Line.ToString() + "." + ID.ToString();
        }

        [DataMember]
        public byte ID { get; set; }

        [DataMember]
        public byte Line { get; set; }

        [DataMember]
        public byte ControllerID { get; set; }

        [DataMember]
        public ushort UniqueId { get; set; }
    }
}
