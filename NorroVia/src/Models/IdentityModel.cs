/*
 * Decodes a device identity record from a raw byte buffer. It reads the brand, type ID, revision
 * and status length, then a description filtered to letters and digits, and, in the newer format,
 * a 32-bit capability word. Properties test single bits of that word, and FromBufferAdv separately
 * reads a block ID and an advanced capability word.
 */
using System;
using System.Runtime.Serialization;

namespace NorroVia.Models
{
	[DataContract]
	public class IdentityModel
	{
		/// <summary>
		/// Single-bit flags tested against Capability by the boolean properties below.
		/// </summary>
		const uint MASK_LOGIC_ID = 0x00000001;
		const uint MASK_RESTORE_FACTORY = 0x00000002;
		const uint MASK_MULTICAST = 0x00000004;
		const uint MASK_MULTIPACKET = 0x00000008;
		const uint MASK_EQ_DESC = 0x00000010;
		const uint MASK_CUSTOM_EQ_DESC = 0x00000010;
		const uint MASK_MULTICAST_254 = 0x00000020;
		const uint MASK_EVAC_DEVICE = 0x00000040;
		const uint MASK_CUSTOM_EQ = 0x00000080;
		const uint MASK_ADV_CAPABILITY = 0x00000100;
		
		[DataMember]
		public byte Brand { get; set; }
		
		[DataMember]
		public ushort TypeID { get; set; }
		
		[DataMember]
		public byte Revision { get; set; }
		
		[DataMember]
		byte StatusLen { get; set; }
		
		[DataMember]
		public string Description { get; set; }
		//only set if a 32bit capability is reported
		internal byte BlockId { get; set; }
		public uint AdvancedCapability { get; set; }
		internal uint Capability { get; set; }

		public bool LogicId { get { return ( Capability & MASK_LOGIC_ID ) == MASK_LOGIC_ID; } }
		public bool EqDescr { get { return ( Capability & MASK_EQ_DESC ) == MASK_EQ_DESC; } }
		public bool CustomEqDescr { get { return ( Capability & MASK_CUSTOM_EQ_DESC ) == MASK_CUSTOM_EQ_DESC; } }
		public bool CustomEq { get { return ( Capability & MASK_CUSTOM_EQ ) == MASK_CUSTOM_EQ; } }
		public bool Multicast { get { return ( Capability & MASK_MULTICAST ) == MASK_MULTICAST; } }
		public bool Multicast254 { get { return ( Capability & MASK_MULTICAST_254 ) == MASK_MULTICAST_254; } }
		public bool Evacdescr { get { return ( Capability & MASK_EVAC_DEVICE ) == MASK_EVAC_DEVICE; } }
		/// <summary>
		/// Clears only the multicast bit and leaves the other capabilities set.
		/// </summary>
		public void MulticastReset() { Capability = Capability & ~MASK_MULTICAST;  }
		public bool HasAdvancedCapability { get { return ( Capability & MASK_ADV_CAPABILITY ) == MASK_ADV_CAPABILITY; } }

	   
		/// <summary>
		/// Copies every field except BlockId.
		/// </summary>
		public IdentityModel( IdentityModel mdl )
		{
			Brand = mdl.Brand;
			TypeID = mdl.TypeID;
			Revision = mdl.Revision;
			StatusLen = mdl.StatusLen;
			Description = mdl.Description;
			Capability = mdl.Capability;
			AdvancedCapability = mdl.AdvancedCapability;
		}

		public IdentityModel()
		{
			Capability = 0;
		}

		public void FromBuffer( byte[] rawData, int offset )
		{
			int startingbyte = offset;
			Brand = rawData[offset++];
			TypeID = BitConverter.ToUInt16(rawData, offset);
			offset += 2;
			Revision = rawData[offset++];
			StatusLen = rawData[offset++];

			// Bit 7 of the status length selects the longer layout that ends with a capability
			// word.
			if(StatusLen >= 0x80) //this is a new state : the capability WORD is present
			{
				Description = "";
				// With offset 0, the five header bytes end at index 4, the description spans bytes
				// 5 to 40, and the capability is read from 41 to 44.
				for(int i = offset; i < 8*5 + 1 + startingbyte; i++)
				{
					offset++;
					char c = Convert.ToChar(rawData[i]);
					if(char.IsLetterOrDigit(c))
						Description += c;
				}
				Capability = BitConverter.ToUInt32(rawData, offset);
				offset += 4;
			}
			else
			{
				Description = "";
				// In the older layout the description runs to byte 44 from the start, and
				// Capability keeps its previous value.
				for(int i = offset; i < 8*5+5 + startingbyte; i++)
				{
					offset++;
					char c = Convert.ToChar(rawData[i]);
					if(char.IsLetterOrDigit(c))
						Description += c;
				}

			}

			
			

		}

		/// <summary>
		/// Expects a block ID byte immediately followed by the 32-bit advanced capability word.
		/// </summary>
		internal void FromBufferAdv(byte[] rawData, int offset)
		{
			int startingbyte = offset;
			BlockId = rawData[startingbyte]; startingbyte++;
			AdvancedCapability = BitConverter.ToUInt32(rawData, startingbyte);
		}
	}
}
