using System;
using System.Collections.Generic;

namespace UsbBurner.Utils
{
    /// <summary>
    /// A firmware file cut into the packets the view sends. The file's bytes are sent as they are.
    /// </summary>
    public class HexFile
    {
        /// <summary>
        /// Bytes 0-1 of every packet are left for the report ID and the command the view writes
        /// (03 65 or 03 6F); 56 file bytes follow, the size of the view's 56-byte buffers.
        /// </summary>
        const int HEADER_SIZE = 2;
        const int PAYLOAD_SIZE = 56;

        public int ByteCount;
        public List<byte[]> EncryptedDataList = new List<byte[]>();
        /// <summary>
        /// Packets of the legacy TX file kind; LoadBin reads a binary file and leaves it empty.
        /// </summary>
        public List<Packet> PacketList = new List<Packet>();

        public class Packet
        {
            public byte[] Data;

            /// <summary>
            /// Writes the packet number (little-endian) and the data at offset; returns the length
            /// of the report, from buf[0] to its last byte.
            /// </summary>
            public int ToBuffer(ref byte[] buf, int offset, short index)
            {
                buf[offset] = (byte)index;
                buf[offset + 1] = (byte)(index >> 8);
                Array.Copy(Data, 0, buf, offset + 2, Data.Length);
                return offset + 2 + Data.Length;
            }
        }

        /// <summary>
        /// Reads the file into packets of HEADER_SIZE + PAYLOAD_SIZE bytes; the tail of the last
        /// packet is filled with 0xFF (erased flash). ByteCount is the file's length.
        /// </summary>
        public void LoadBin(string path)
        {
            byte[] bytes = System.IO.File.ReadAllBytes(path);
            ByteCount = bytes.Length;
            EncryptedDataList.Clear();
            for (int i = 0; i < bytes.Length; i += PAYLOAD_SIZE)
            {
                byte[] packet = new byte[HEADER_SIZE + PAYLOAD_SIZE];
                int n = Math.Min(PAYLOAD_SIZE, bytes.Length - i);
                for (int j = HEADER_SIZE + n; j < packet.Length; j++)
                    packet[j] = 0xFF;
                Array.Copy(bytes, i, packet, HEADER_SIZE, n);
                EncryptedDataList.Add(packet);
            }
        }
    }
}
