using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace NorroVia.Utils
{
    /// <summary>
    /// Reads a firmware upgrade file (.rdu). The code holds no layout of it, so this is the plainest
    /// one that carries what the callers read; numbers are little-endian, as the 0x84 init packet
    /// sends them:
    ///   format u8 (0 device firmware, 1 router firmware), brand u8, id u16, rev u8,
    ///   description 32 bytes ASCII zero-padded;
    ///   FILE_FORMAT_1: the router firmware follows up to the end of the file, and Open leaves the
    ///   stream at its start (RouterFirmwareUpgrade sends it from there);
    ///   FILE_FORMAT_0: hardware settings 10 bytes (the set hardware 0x89 payload), section count
    ///   u8, then for each section type u32, device u32, start u32, length u32 and the data.
    /// </summary>
    public class FirmwareUpgradeFile
    {
        public enum EFileFormat { FILE_FORMAT_0, FILE_FORMAT_1 }

        private const int DESCRIPTION_LENGTH = 32;
        private const int HW_SET_LENGTH = 10;

        private class Section
        {
            public uint Type;
            public uint Device;
            public uint Start;
            public byte[] Data;
        }

        private List<Section> sections = new List<Section>();
        private int curSection;

        public EFileFormat FileFormat { get; private set; }
        public byte Brand { get; private set; }
        public ushort Id { get; private set; }
        public byte Rev { get; private set; }
        public string Description { get; private set; }
        public byte[] HwSet { get; private set; }

        /// <summary>
        /// Reads the header and, for device firmware, every section. The stream stays open: it
        /// belongs to the caller.
        /// </summary>
        public void Open(Stream stream)
        {
            using (BinaryReader reader = new BinaryReader(stream, Encoding.ASCII, true))
            {
                FileFormat = (EFileFormat)reader.ReadByte();
                Brand = reader.ReadByte();
                Id = reader.ReadUInt16();
                Rev = reader.ReadByte();
                Description = Encoding.ASCII.GetString(reader.ReadBytes(DESCRIPTION_LENGTH)).TrimEnd('\0');
                sections.Clear();
                curSection = 0;
                if (FileFormat != EFileFormat.FILE_FORMAT_0)
                    return;
                HwSet = reader.ReadBytes(HW_SET_LENGTH);
                int count = reader.ReadByte();
                for (int i = 0; i < count; i++)
                {
                    Section section = new Section();
                    section.Type = reader.ReadUInt32();
                    section.Device = reader.ReadUInt32();
                    section.Start = reader.ReadUInt32();
                    section.Data = reader.ReadBytes((int)reader.ReadUInt32());
                    sections.Add(section);
                }
            }
        }

        public void Close()
        {
            sections.Clear();
            curSection = 0;
        }

        /// <summary>
        /// The number of update packets (0x86, at most 245 bytes each) of every section, which is
        /// what the device acknowledges one by one.
        /// </summary>
        public List<uint> GetSectionLen()
        {
            List<uint> lengths = new List<uint>();
            foreach (Section section in sections)
                lengths.Add((uint)((section.Data.Length + FirmwareUpgradeManager.DATA_PACKET_LENGTH - 1) / FirmwareUpgradeManager.DATA_PACKET_LENGTH));
            return lengths;
        }

        /// <summary>
        /// Returns the next section's data with its type, device and start, or null (and zeros)
        /// once every section has been returned.
        /// </summary>
        public byte[] GetCurSection(out uint streamType, out uint streamDevice, out uint streamStart)
        {
            streamType = 0;
            streamDevice = 0;
            streamStart = 0;
            if (curSection >= sections.Count)
                return null;
            Section section = sections[curSection++];
            streamType = section.Type;
            streamDevice = section.Device;
            streamStart = section.Start;
            return section.Data;
        }
    }
}
