/*
 * Holds a device firmware identity (brand, type ID, numeric revision, revision label and name) for
 * DataContract serialization; after deserialization a missing numeric revision is rebuilt from the
 * label.
 */
using System;
using System.Runtime.Serialization;

namespace NorroVia.Models
{
	[DataContract]
	public class FirmwareVersionModel
	{
	    public enum ERevisionState
        {
            Old=0,
            New,
            UpToDate,
            Unk
        }

        /// <summary>
        /// Packs a dotted label into nibble-sized fields, shifting the first part by 8, then 4,
        /// then 0; for example "1.2.3" gives 256 + 32 + 3 = 291. A blank label or one starting with
        /// '.' gives 0.
        /// </summary>
        private uint convertRev(string rev)
		{
		    uint ret = 0;
            if (rev.Trim() == "") return ret;
		    if (rev.IndexOf(".") == 0) return ret;
		    byte rot = 8;
		    foreach (var r in rev.Split('.'))
		    {
		        ret += (Convert.ToUInt32(Convert.ToByte(r)<<rot));
		        rot -= 4;
		    }
	        return ret;
		}

		[OnDeserialized]
		internal void OnDeserializedMethod(StreamingContext context)
		{
			// Only a zero revision with a non-null label is rebuilt.
			if(Revision == 0)
				if(RevisionLabel != null)
				Revision = convertRev(RevisionLabel);
		}

		public FirmwareVersionModel(byte brand, ushort id, uint rev, string name, string revLabel = "")
		{
			Brand = brand;
			TypeID = id;
			Revision = rev;
			Name = name;
			RevisionLabel = revLabel;
		}

		[DataMember]
		public byte Brand { get; set; }

		[DataMember]
		public ushort TypeID { get; set; }

		[DataMember]
		public uint Revision { get; set; }

		[DataMember]
		public string RevisionLabel { get; set; }

		[DataMember]
		public string Name { get; set; }
	}
}
