using System;
using System.Collections.Generic;
using System.IO;
using NorroVia.Models;

namespace NorroVia.Utils
{
    /// <summary>
    /// Turns a device firmware file (.rdu, FILE_FORMAT_0) into the bridge commands of the upgrade,
    /// addressed to line 0, slave 0: the callers readdress them with EmbedTo, or send them
    /// unembedded to the router. Each section gives 0x84 init [type, device, start as u32 LE],
    /// 0x85 open [length u32 LE], 0x86 update packets of at most 245 bytes, 0x87 close and 0x89 set
    /// hardware [10 bytes], with the timeouts SynopticObjectViewModel uses for the same packets.
    /// The 0x88 reset that ends an upgrade comes from CreateReset.
    /// </summary>
    public class FirmwareUpgradeManager
    {
        internal const int DATA_PACKET_LENGTH = 245;

        private List<CommandModel> packetList = new List<CommandModel>();

        public List<CommandModel> PacketList
        {
            get { return packetList; }
        }

        public void FirmwareUpgrade(string fileName)
        {
            FirmwareUpgradeFile file = new FirmwareUpgradeFile();
            using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                file.Open(stream);
            }
            packetList.Clear();
            uint type, device, start;
            byte[] data;
            while ((data = file.GetCurSection(out type, out device, out start)) != null)
            {
                byte[] init = new byte[12];
                BitConverter.GetBytes(type).CopyTo(init, 0);
                BitConverter.GetBytes(device).CopyTo(init, 4);
                BitConverter.GetBytes(start).CopyTo(init, 8);
                Add(12, ApplicationModel.CMD_RAW_INIT_STREAM, init, 20, 0, 3, 1600, "raw init stream");
                Add(4, ApplicationModel.CMD_RAW_OPEN_STREAM, BitConverter.GetBytes((uint)data.Length), 8, 0, 3, 2000, "raw open stream");
                for (int offset = 0; offset < data.Length; offset += DATA_PACKET_LENGTH)
                {
                    Add((byte)Math.Min(DATA_PACKET_LENGTH, data.Length - offset), ApplicationModel.CMD_RAW_UPDATE_STREAM, data, 8, offset, 0, 2000, "raw update stream");
                }
                Add(0, ApplicationModel.CMD_RAW_CLOSE_STREAM, null, 8, 0, 3, 2000, "raw close stream");
                Add(10, ApplicationModel.CMD_SET_HARDWARE, file.HwSet, 20, 0, 3, 1600, "set hardware");
            }
            file.Close();
        }

        private void Add(byte len, ushort command, byte[] data, byte timeout, int offset, byte retry, int pcTimeout, string description)
        {
            CommandModel packet = new CommandModel();
            packet.Embed(0, 0, len, command, data, timeout, offset, retry, pcTimeout, true, description);
            packetList.Add(packet);
        }

        /// <summary>
        /// The raw system reset (0x88) of one device, which starts its new firmware.
        /// </summary>
        public static CommandModel CreateReset(byte line, byte id)
        {
            CommandModel reset = new CommandModel();
            reset.Embed(line, id, 0, ApplicationModel.CMD_RAW_SYSTEM_RESET, null, 20, 0, 3, 1600, true, "raw system reset");
            return reset;
        }
    }
}
