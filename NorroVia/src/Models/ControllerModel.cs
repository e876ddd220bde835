using System;
using System.Net;
using System.Security.Cryptography;
using System.Runtime.Serialization;

namespace NorroVia.Models 
{
    /// <summary>
    /// Only members marked DataMember are serialized, so Brand, Model and Elapsed are not
    /// persisted.
    /// </summary>
    [DataContractAttribute()]
	public class ControllerModel
    {
        /// <summary>
        /// Ip of the endpoit
        /// </summary>
        [DataMemberAttribute]
        public IPEndPoint Ep { get; set; }
        /// <summary>
        /// Controller ID
        /// </summary>
        [DataMemberAttribute]
        public byte ID { get; set; }

        /// <summary>
        /// Controller brand, obsolete
        /// </summary>
        public byte Brand { get; set; }
        /// <summary>
        /// Controller model, obsolete
        /// </summary>
        public ushort Model { get; set; }

        /// <summary>
        /// Controller Mac adress
        /// </summary>
        [DataMemberAttribute]
        public byte[] Mac { get; set; }

        public TimeSpan Elapsed { get; set; }

        /// <summary>
        /// UDP port where it is opened for communication
        /// </summary>
        [DataMemberAttribute]
        public int UDPPort { get; set; }
        /// <summary>
        /// Saving a controller name found on the net by the autodiscover function
        /// </summary>
        [DataMemberAttribute]
        public String RemoteName { get; set; }

        /// <summary>
        /// The default ID is 255, with an endpoint of address 0 and port 0 and a zeroed 6-byte MAC.
        /// </summary>
        public ControllerModel(byte id = 255)
        {
            this.Ep = new IPEndPoint(0, 0);
            this.Elapsed = new TimeSpan();
            this.ID = id;
            this.Mac = new byte[6];
        }
        public ControllerModel(System.Net.IPEndPoint ep, System.TimeSpan el, int udp, byte[] _mac, byte _id, byte brand, ushort model)
        {
            this.Brand = brand;
            this.Model = model;
            this.Ep = ep;
            Elapsed = el;
            this.UDPPort = udp;
            // A null MAC becomes 6 zero bytes, so Mac is never null after this constructor; a
            // given array is stored without being copied.
            if (_mac != null)
                this.Mac = _mac;
            else
                this.Mac = new byte[6];
            ID = _id;
        }


    }
}
