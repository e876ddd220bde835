/*
 * Keeps a list of device entries, each holding a MAC, a one-byte id, a name and an IP address,
 * looked up by IP, id or MAC. The list is stored as JSON through DataContractJsonSerializer in a
 * file with the rcm extension. Load replaces the whole list, and lookups that miss return fixed
 * texts, a zero MAC or 255 instead of null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Net;

namespace NorroVia.Utils
{
    public class MacNameUtil
    {

        #region encapsulations

        [DataContract]
        public class MacNameElement
        {
            [DataMember]
            public byte[] mac { get; set; }
            [DataMember]
            public byte id { get; set; }
            [DataMember]
            public string name { get; set; }
            /// <summary>
            /// Not a data member itself; it reaches the JSON only through ipText.
            /// </summary>
            public IPAddress ip { get; set; }

            /// <summary>
            /// The address is saved as text, since IPAddress cannot be serialized.
            /// </summary>
            [DataMember(Name = "ip")]
            private string ipText
            {
                // Written under the JSON key "ip"; on load the setter parses the text, so a
                // malformed address makes ReadObject throw FormatException.
                get { return ip == null ? null : ip.ToString(); }
                set { ip = value == null ? null : IPAddress.Parse(value); }
            }

            public MacNameElement(byte[] m, string n, byte _id, IPAddress _ip)
            {
                mac = m;
                name = n;
                id = _id;
                ip = _ip;
            }

            /// <summary>
            /// Gives a six-byte MAC of zeros and leaves ip null.
            /// </summary>
            public MacNameElement(string n, byte _id)
            {
                mac = new byte[6];
                name = n;
                id = _id;
            }
        }

        #endregion
        #region class

        List<MacNameElement> macList = new List<MacNameElement>();

        public MacNameUtil()
        {
        }

        /// <summary>
        /// Entries are keyed by IP: a known address only gets its name replaced, and its mac and id
        /// are kept.
        /// </summary>
        public void AddMac(byte[] mac, string name, byte id, IPAddress ip)
        {
            MacNameElement m = macList.FirstOrDefault(x => x.ip.Equals(ip));

            if (m == null)
                macList.Add(new MacNameElement(mac, name, id, ip));
            else
            {
                m.name = name;
            }
        }

        /// <summary>
        /// A miss returns a fresh six-byte array of zeros, not null.
        /// </summary>
        public byte[] GetMac(int id)
        {
            MacNameElement m = macList.FirstOrDefault(x => x.id == id);

            if (m != null)
                return m.mac;

            return new byte[6];
        }

        public string GetName(IPAddress addr)
        {
            if (addr == null) return "null addr";

            MacNameElement m = macList.FirstOrDefault(x => x.ip.Equals(addr));

            if (m != null)
                return m.name;

            return "not found";
        }

        public string GetName(byte id)
        {
            MacNameElement m = macList.FirstOrDefault(x => x.id == id);

            if (m != null)
                return m.name;

            return "not found";
        }

        /// <summary>
        /// Compares only the first six bytes of the given and stored MACs.
        /// </summary>
        public string GetName(byte[] mac)
        {
            if (mac == null) return "null mac";

            MacNameElement m = macList.FirstOrDefault(x => x.mac[0] == mac[0] && x.mac[1] == mac[1] && x.mac[2] == mac[2] && x.mac[3] == mac[3] && x.mac[4] == mac[4] && x.mac[5] == mac[5]);

            if (m != null)
                return m.name;

            return "not found";
        }

        /// <summary>
        /// path is rewritten to the rcm extension and handed back to the caller; when no such file
        /// exists, the current list is kept unchanged. The serializer does not run constructors, so
        /// loaded entries hold only what the JSON carries.
        /// </summary>
        internal void Load(ref string path)
        {
            // file extensione to load
            path = Path.ChangeExtension(path, "rcm");

            if (File.Exists(path))   //load file is present
            {
                using (FileStream fs = File.OpenRead(path))
                {
                    //create a serializer of generic type
                    DataContractJsonSerializer ser =
                        new DataContractJsonSerializer(typeof(List<MacNameElement>));
                    //read and deserialize
                    macList = (List<MacNameElement>)ser.ReadObject(fs);
                }
            }
        }

        /// <summary>
        /// File.Create overwrites any existing file.
        /// </summary>
        internal void Save(ref string path)
        {
            // change extension in case of invalid

            path = Path.ChangeExtension(path, "rcm");
            using (FileStream fs = File.Create(path))
            {
                //create a serializer of List<MacNameElement> type
                DataContractJsonSerializer ser =
                    new DataContractJsonSerializer(typeof(List<MacNameElement>));
                //write and serialize
                ser.WriteObject(fs, macList);
            }
        }

        internal bool IsEmpty
        {
            get
            {
                return macList.Count == 0;
            }
        }

        /// <summary>
        /// Unlike GetName(byte[]), this compares whole arrays, so lengths must match too; 255 means
        /// not found.
        /// </summary>
        internal byte GetID(byte[] mac)
        {
            MacNameElement m = macList.FirstOrDefault(x => x.mac.SequenceEqual<byte>(mac));

            if (m != null)
                return m.id;

            return 255;
        }
        #endregion
    }
}
